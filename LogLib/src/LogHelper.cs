/*
 * Wraps a log4net logger in one lazily created shared instance, and also appends "&#&"-separated
 * records to per-user text files. Error and Fatal send the message to log4net, then to
 * ExceptionInfo with biztype 2 or 3, and swallow any exception. OperationInfo and ExceptionInfo
 * build one line each and pass it to WriteLog. Both use CurUserName in the file path, so callers
 * should set it on the instance before logging.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
namespace LogLib
{
    public class LogHelper
    {
        public string CurUserName;
        public string CurEnterCode;
        private static LogHelper instance;
        public static LogHelper GetInstance()
        {
            if (LogHelper.instance == null)
            {
                LogHelper.instance = new LogHelper();
            }
            return LogHelper.instance;
        }

        private LogHelper()
        {
           
        }  

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public void Debug(object message)
        {
            log.Debug(message);
        }

        public void Error(object message)
        {
            try
            {
                log.Error(message);
                // Biztype 2 sends errors to logs\<user>\2\2.txt; a null message throws here, and
                // the catch ignores it.
                ExceptionInfo(2, message.ToString());
            }
            catch { }
        }

        public void Fatal(object message)
        {
            try
            {
                log.Fatal(message);
                ExceptionInfo(3, message.ToString());
            }
            catch { }
        }
        public void Info(object message)
        {
            log.Info(message);
        }
        public void Warn(object message)
        {
            log.Warn(message);
        }

        private void WriteLog(string path, string msg, bool append = true)
        {
            // Opens and closes the file on every call; the folder must already exist, because
            // StreamWriter does not create directories.
            using (StreamWriter sw = new StreamWriter(path, append))
            {
                sw.WriteLine(msg);
            }
        }
        public void OperationInfo(int biztype, string opcode, int opState, string prePage,string curPage, int? timecost =null)
        {
            string strLogPath = string.Format("logs\\{0}\\{1}\\{1}.txt", this.CurUserName,biztype);
            StringBuilder sb = new StringBuilder();
            sb.Append("bizinfo&#&");
            sb.Append(biztype); sb.Append("&#&");
            // A null timecost appends nothing, which leaves that field empty between separators.
            sb.Append(timecost); sb.Append("&#&");
            sb.Append(this.GetTimeStamp()); sb.Append("&#&");
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff")); sb.Append("&#&");
            sb.Append(this.CurEnterCode); sb.Append("&#&");
            sb.Append(opcode); sb.Append("&#&");
            sb.Append(opState); sb.Append("&#&");
            sb.Append(prePage); sb.Append("&#&");
            sb.Append(curPage); sb.Append("&#&");
            sb.Append("");
            WriteLog(strLogPath, sb.ToString(), true);
        }

        public void ExceptionInfo(int biztype, string message)
        {
            string strLogPath = string.Format("logs\\{0}\\{1}\\{1}.txt", this.CurUserName, biztype);
            message = message.Replace("\\n\\r", " ");
            // Percent-encodes the field separator so that a message cannot split into extra
            // fields.
            message = message.Replace("&#&", "%26%23%26");
            StringBuilder sb = new StringBuilder();
            sb.Append("bizinfo&#&");
            sb.Append(biztype); sb.Append("&#&");
            sb.Append(message);
            WriteLog(strLogPath, sb.ToString(), true);
        }

        private long GetTimeStamp()
        {
            // The Unix epoch is converted to local time so that both ends of the span are local,
            // which gives milliseconds since the epoch.
            DateTime timeStampBaseTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            TimeSpan toNow = DateTime.Now - timeStampBaseTime;
            return (long)toNow.TotalMilliseconds;
        }
    }
}
