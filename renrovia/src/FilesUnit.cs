/*
 * Copies a remote file to dir/fileName, creating dir first and replacing any existing file of that
 * name. The call blocks the caller until the whole stream has been copied. It returns true on
 * success; on any error it logs the URL and returns false.
 */
using System;
using System.IO;
using System.Net.Http;

namespace renrovia
{
    public static class FilesUnit
    {
        /// <summary>
        /// 下载远程文件到本地目录
        /// </summary>
        public static bool DownloadHttpRemoteFile(bool isAdministrator, string url, string dir, string fileName)
        {
            try
            {
                Directory.CreateDirectory(dir);
                using (HttpClient client = new HttpClient())
                using (Stream stream = client.GetStreamAsync(url).Result)
                using (FileStream file = new FileStream(Path.Combine(dir, fileName), FileMode.Create, FileAccess.Write))
                {
                    // Streams the body straight into the file, so the whole download is never held
                    // in memory.
                    stream.CopyTo(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                Global.log.Error("download " + url + " failed:" + ex.Message);
                return false;
            }
        }
    }
}
