/*
 * Fetches a user image through a new HttpClient and blocks the caller until it arrives, then
 * writes it under Global.downloadPhotoApp. fileName is appended to that string directly. It
 * returns the given file name on success; on any failure it logs the URL and returns an empty
 * string.
 */
using System;
using System.IO;
using System.Net.Http;

namespace renrovia
{
    /// <summary>
    /// 下载用户头像
    /// </summary>
    public static class Download
    {
        /// <summary>
        /// 把url的图片存到Global.downloadPhotoApp目录下，返回文件名，失败返回空串
        /// </summary>
        public static string GetUserImage(string url, string fileName)
        {
            try
            {
                Directory.CreateDirectory(Global.downloadPhotoApp);
                using (HttpClient client = new HttpClient())
                {
                    byte[] data = client.GetByteArrayAsync(url).Result;
                    File.WriteAllBytes(Global.downloadPhotoApp + fileName, data);
                }
                return fileName;
            }
            catch (Exception ex)
            {
                Global.log.Error("download user image " + url + " failed:" + ex.Message);
                return string.Empty;
            }
        }
    }
}
