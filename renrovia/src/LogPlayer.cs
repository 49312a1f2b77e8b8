/*
 * A single shared instance holds a StartTime for its callers; AddPlayer writes the message to
 * Global.log at Info level.
 */
using System;

namespace renrovia
{
    /// <summary>
    /// 下载过程的计时和日志
    /// </summary>
    public class LogPlayer
    {
        public static readonly LogPlayer Instance = new LogPlayer();

        public DateTime StartTime { get; set; }

        public void AddPlayer(string message)
        {
            Global.log.Info(message);
        }
    }
}
