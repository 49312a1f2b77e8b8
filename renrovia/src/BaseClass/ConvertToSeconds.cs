/*
 * Holds a whole number of seconds and prints it as that number followed by a double-prime mark, so
 * 90 prints as 90″.
 */
using System;

namespace renrovia.BaseClass
{
    /// <summary>
    /// 秒数的转换,TimeSpan.ToString()可以转换为一种特定的字符串
    /// </summary>
    public class ConvertToSeconds
    {
        public int Seconds { get; set; }
        public override string ToString()
        {
            return Seconds.ToString() + "″";
        }
    }
}
