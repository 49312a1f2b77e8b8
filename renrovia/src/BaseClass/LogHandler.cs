using LogLib;

namespace renrovia.BaseClass
{
    /// <summary>
    /// 日志类
    /// </summary>
    public class LogHandler
    {
        /// <summary>
        /// 写info日志
        /// </summary>
        /// <param name="info">info信息</param>
        public static void LogInfo(string info)
        {
        }

        /// <summary>
        /// 写异常日志
        /// </summary>
        /// <param name="exception">异常信息</param>
        public static void LogException(string exception)
        {
        }

        /// <summary>
        /// 写error日志
        /// </summary>
        /// <param name="error">error信息</param>
        public static void LogError(string error)
        {
        }
    }
}
