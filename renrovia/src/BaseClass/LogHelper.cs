/*
 * Wraps one shared LogLib logger with level-specific and structured logging calls, and manages
 * per-user log folders on disk. InitBaseInfo stamps the logger with the current user. Then, for
 * each of the folders logs\<user>\1 to 5, it zips any existing contents, overwrites that folder's
 * numbered .txt file with a baseinfo line of app, hardware and OS details, and uploads and deletes
 * the zip. ZipAndLoad zips the existing folders the same way but hands each upload to a background
 * task. Both read the user name and HTTP client from Global, so Global must be filled before
 * either runs.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ICSharpCode.SharpZipLib.Zip;
using LogLib;
using Microsoft.VisualBasic.ApplicationServices;
using System.Management;
using System.IO;
using System.IO.Compression;

namespace renrovia.BaseClass
{
    public class LogHelper
    {
        /// <summary>
        /// Static, so every LogHelper instance writes through the same LogLib logger, obtained once
        /// from GetInstance.
        /// </summary>
        private static readonly LogLib.LogHelper log = LogLib.LogHelper.GetInstance();

        public void Debug(object message)
        {
            log.Debug(message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            // Formatting happens here, so a bad format string throws before anything reaches the
            // logger.
            log.Debug(string.Format(format, args));
        }

        public void Error(object message)
        {
            log.Error(message);
        }

        public void Fatal(object message)
        {
            log.Fatal(message);
        }

        public void Info(object message)
        {
            log.Info(message);
        }

        public void Warn(object message)
        {
            log.Warn(message);
        }

        /// <summary>
        /// 初始化基本信息
        /// </summary>
        public void InitBaseInfo()
        {
            // Copied onto the shared logger, so later entries from any LogHelper carry this user
            // until it is set again.
            log.CurUserName = Global.CurrentUserName;
            log.CurEnterCode = Global.CurrentEnterCode;

            ApplicationBase ab = new ApplicationBase();
            string version = ab.Info.Version.ToString().Substring(0, 5);
            string curVsersion = Environment.OSVersion.ToString();

            string manufacturer = string.Empty;
            string tpye = string.Empty;
            ManagementClass managementClass = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection hardwareInformation = managementClass.GetInstances();

            if (hardwareInformation.Count > 0)
            {
                // Each instance overwrites both values, so the last computer-system instance
                // enumerated wins.
                foreach (ManagementObject data in managementClass.GetInstances())
                {
                    manufacturer = data["Manufacturer"].ToString();
                    tpye = data["SystemType"].ToString();
                }
            }



            // Folders are numbered 1 through 5, one per log stream under logs\<user>.
            for (int i = 1; i < 6; i++)
            {
                string path = string.Format(@"logs\{0}\{1}", Global.CurrentUserName, i);
                string logName = string.Format("{0}.txt", i);
                string logPath = path + "\\" + logName;
                string zipName = string.Format("{0}_{1}_{2}.zip", i, Global.CurrentUserName, DateTime.Now.ToString("yyyyMMddhhmmssfff"));
                // The zip goes in the user folder, the parent of the numbered folder, so it is not
                // swept into the archive it is built from.
                string zipPath = string.Format(@"logs\{0}\{1}", Global.CurrentUserName, zipName);
                bool zipCreated = false;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    // Zipping happens before WriteLog below truncates the .txt file, so the
                    // previous contents are captured for upload.
                    System.IO.Compression.ZipFile.CreateFromDirectory(path, zipPath);
                    zipCreated = true;
                }

                StringBuilder sb = new StringBuilder();
                // Fields are joined with &#&, and the doubled separators leave empty fields in
                // fixed positions.
                sb.Append("baseinfo&#&1.0&#&");
                sb.Append(i);
                sb.Append("&#&");
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff"));
                sb.Append("&#&");
                sb.Append(Global.CurrentNickName);
                sb.Append("&#&");
                sb.Append(Global.CurrentUserName);
                sb.Append("&#&PC&#&");
                sb.Append(Global.APPID);
                sb.Append("&#&");
                sb.Append(version);
                sb.Append("&#&&#&");
                sb.Append(manufacturer);
                sb.Append("&#&&#&");
                sb.Append(curVsersion);
                sb.Append("&#&");
                sb.Append(tpye);
                // With append false the file is replaced, so the baseinfo line becomes the first
                // line of a fresh log.
                WriteLog(logPath, sb.ToString(), false);

                if (zipCreated)
                {
                    LoadAndDeleteZip(zipName, zipPath);
                }
            }

        }

        private void WriteLog(string path, string msg, bool append = true)
        {
            // A new writer on each call opens and closes the file, so nothing stays locked between
            // writes.
            using (StreamWriter sw = new StreamWriter(path, append))
            {
                sw.WriteLine(msg);
            }
        }

        /// <summary>
        /// 操作类日志
        /// </summary>
        public void OperationInfo(int biztype, string opcode, int opState, string prePage, string curPage, int? timecost = null)
        {
            log.OperationInfo(biztype, opcode, opState, prePage, curPage, timecost)
;
        }


        /// <summary>
        /// 异常类日志，记录客户端异常信息，包括UI异常和后台异常
        /// </summary>
        public void ExceptionInfo(int biztype, string message)
        {
            log.ExceptionInfo(biztype, message);
        }

        private long GetTimeStamp()
        {


            // Returns milliseconds elapsed since 1970-01-01, with that start taken as local time
            // rather than UTC.
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (long)(System.DateTime.Now - dtStart).TotalMilliseconds;
        }

        private void LoadAndDeleteZip(string name, string zipPath)
        {
            // FileShare.ReadWrite lets the file open even if another handle still holds it for
            // writing.
            using (FileStream fileStream = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fileStream.Seek(0, SeekOrigin.Begin);

                byte[] fileBytes = GetBytes(fileStream);
                Global.HttpClient.UploadLogFile(name, fileBytes);
                fileStream.Close();
            }

            // Deleted only after the using block releases the handle, and only if the upload call
            // did not throw.
            File.Delete(zipPath);
        }

        /// <summary>
        /// 打包及上传每个文件夹日志
        /// </summary>
        public void ZipAndLoad()
        {

            for (int i = 1; i < 6; i++)
            {
                try
                {
                    string path = string.Format(@"logs\{0}\{1}", Global.CurrentUserName, i);
                    if (!Directory.Exists(path))
                    {
                        // Stops at the first missing folder, so folders numbered after a gap are
                        // not zipped.
                        break;

                    }
                    string name = string.Format("{0}_{1}_{2}.zip", i, Global.CurrentUserName, DateTime.Now.ToString("yyyyMMddhhmmssfff"));
                    string zipPath = string.Format(@"logs\{0}\{1}", Global.CurrentUserName, name);
                    System.IO.Compression.ZipFile.CreateFromDirectory(path, zipPath);




                    // The upload runs in the background and is not awaited, so the loop moves on
                    // at once; any exception inside it is caught and ignored, and the zip then
                    // stays on disk.
                    Task.Run(() =>
                    {
                        try
                        {
                            using (FileStream fileStream = new FileStream(zipPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                fileStream.Seek(0, SeekOrigin.Begin);

                                byte[] fileBytes = GetBytes(fileStream);
                                Global.HttpClient.UploadLogFile(name, fileBytes);
                                fileStream.Close();
                            }

                            File.Delete(zipPath);
                        }
                        catch
                        {
                        }
                    });

                }
                catch (Exception e)
                {
                    // A failure for one folder is logged with a fixed message and the loop
                    // continues with the next folder.
                    Global.log.Info("ZipAndLoad error");
                }
            }
        }

        /// <summary>
        /// 删除所有压缩文件
        /// </summary>
        private void DeleteZip()
        {
            try
            {
                // Removes every file directly in logs\<user>, not only zips, and leaves the
                // numbered subfolders and their logs in place.
                string path = string.Format(@"logs\{0}", Global.CurrentUserName);
                if (!Directory.Exists(path))
                    return;

                string[] files = Directory.GetFiles(path);

                foreach (string file in files)
                {
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                Global.log.Info("DeleteZip error");
            }
        }

        private byte[] GetBytes(FileStream fileStream)
        {
            // Sized to the whole stream and filled by a single Read call from the current
            // position, which callers first seek to the start.
            byte[] bytes = new byte[fileStream.Length];
            fileStream.Read(bytes, 0, (int)fileStream.Length);
            return bytes;
        }

        public int ExecDateDiff(DateTime dateBegin)
        {
            // Gives the absolute difference between dateBegin and now in milliseconds; for
            // example, a start 1.5 seconds ago gives 1500, and the int result fits only spans
            // under about 24.8 days.
            TimeSpan ts1 = new TimeSpan(dateBegin.Ticks);
            TimeSpan ts2 = new TimeSpan(DateTime.Now.Ticks);
            TimeSpan ts = ts1.Subtract(ts2).Duration();
            return (int)ts.TotalMilliseconds;
        }
    }
}
