/*
 * Downloads one file in the background and reports the outcome through two events: progress as a
 * fraction of the Content-Length, and a finish status with an error text. DownloadAsyn starts the
 * work on the thread pool and returns at once; Abort cancels the token source of the latest start.
 * Both events are raised on the worker thread, so UI handlers must marshal back to their own
 * thread.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Update
{
    public delegate void DownLoadProgressEventHandler(object sender, double value);
    public delegate void DownLoadFinishEventHandler(object sender, int status, string err);

    /// <summary>
    /// 下载更新安装包:后台下载 URL 到 FileName,报告进度(0~1)与结果(0 完成,2 取消,其他 失败)
    /// </summary>
    public class UpdateDownload
    {
        public string URL { get; set; }
        public string FileName { get; set; }

        public event DownLoadProgressEventHandler DownLoadProgressEvent;
        public event DownLoadFinishEventHandler DownLoadFinishEvent;

        /// <summary>
        /// The initial source lets Abort run before any download without a null check; each
        /// DownloadAsyn replaces it, so Abort reaches only the latest run.
        /// </summary>
        private CancellationTokenSource cancel = new CancellationTokenSource();

        /// <summary>
        /// 开始下载,立即返回
        /// </summary>
        public void DownloadAsyn()
        {
            cancel = new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            Task.Run(() => Download(token));
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        public void Abort()
        {
            cancel.Cancel();
        }

        private async Task Download(CancellationToken token)
        {
            int status = 0;
            string err = "";
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed to
                // disk in chunks instead of being buffered whole in memory.
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(URL, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    // A missing Content-Length gives -1, and then the loop reports no progress;
                    // only the final 1 is sent. Example: with total 200000, the first full
                    // 81920-byte read reports 0.4096.
                    long total = response.Content.Headers.ContentLength ?? -1;
                    using (Stream input = await response.Content.ReadAsStreamAsync(token))
                    using (FileStream output = new FileStream(FileName, FileMode.Create))
                    {
                        byte[] buffer = new byte[81920];
                        long received = 0;
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read, token);
                            received += read;
                            if (total > 0 && DownLoadProgressEvent != null)
                            {
                                DownLoadProgressEvent(this, (double)received / total);
                            }
                        }
                    }
                }
                // Reached only when the copy finished without an exception, so progress 1 always
                // means success.
                if (DownLoadProgressEvent != null)
                {
                    DownLoadProgressEvent(this, 1);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                status = 2;
            }
            catch (Exception e)
            {
                status = 1;
                err = e.Message;
            }
            // Raised on every path: 0 done, 2 cancelled, 1 failed. A cancelled or failed run
            // leaves whatever was already written in FileName.
            if (DownLoadFinishEvent != null)
            {
                DownLoadFinishEvent(this, status, err);
            }
        }
    }
}
