/*
 * Tests UpdateDownload against a one-shot HttpListener on a free loopback port, with a fresh temp
 * target file for each test that Dispose deletes. Serve starts the listener and answers a single
 * request in the background, sending either the whole body or only half of it. Run hooks the
 * progress and finish events to a TaskCompletionSource, starts the download, and blocks until the
 * finish event arrives. The tests treat finish status 0 as success, 2 as an abort, and any other
 * value with a message as a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Update;
using Xunit;

namespace renrovia.Tests
{
    public class UpdateDownloadTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name gives each test instance its own temp file, so tests never share a
        /// download target.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "setup" + Guid.NewGuid().ToString("N") + ".exe");
        private readonly HttpListener listener = new HttpListener();
        private readonly string url;

        public UpdateDownloadTests()
        {
            url = "http://127.0.0.1:" + LoopbackServer.FreePort() + "/setup.exe";
            listener.Prefixes.Add(url.Substring(0, url.LastIndexOf('/') + 1));
        }

        public void Dispose()
        {
            listener.Close();
            File.Delete(file);
        }

        // Serves one request: the given bytes, or only the first half and then holds the line open.
        private void Serve(byte[] data, bool stall)
        {
            // The listener starts only here, so in a test that never calls Serve the port has
            // nothing listening.
            listener.Start();
            Task.Run(async () =>
            {
                HttpListenerContext context = await listener.GetContextAsync();
                // The full length is declared even when stalling. With 200000 bytes the client is
                // told 200000 but receives only 100000, so the download cannot complete on its
                // own.
                context.Response.ContentLength64 = data.Length;
                int count = stall ? data.Length / 2 : data.Length;
                await context.Response.OutputStream.WriteAsync(data, 0, count);
                await context.Response.OutputStream.FlushAsync();
                if (stall)
                {
                    // The 10-second hold keeps the transfer open while the abort runs, and it
                    // stays within Run's 20-second limit.
                    await Task.Delay(TimeSpan.FromSeconds(10));
                }
                context.Response.Close();
            });
        }

        private static (int status, string err) Run(UpdateDownload download, Action<double> onProgress = null)
        {
            TaskCompletionSource<(int, string)> done = new TaskCompletionSource<(int, string)>();
            download.DownLoadProgressEvent += (sender, value) => onProgress?.Invoke(value);
            // TrySetResult keeps a second finish event from throwing, and only the first status is
            // kept.
            download.DownLoadFinishEvent += (sender, status, err) => done.TrySetResult((status, err));
            download.DownloadAsyn();
            // A download that never finishes fails this assertion after 20 seconds instead of
            // hanging the test run.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(20)), "download did not finish");
            return done.Task.Result;
        }

        [Fact]
        public void DownloadAsyn_FetchesFileAndReportsProgressToOne()
        {
            byte[] data = new byte[300000];
            new Random(1).NextBytes(data);
            Serve(data, false);
            List<double> progress = new List<double>();

            // Progress events may come from other threads, so every add to the list takes the
            // lock.
            var result = Run(new UpdateDownload { URL = url, FileName = file }, v => { lock (progress) progress.Add(v); });

            Assert.Equal(0, result.status);
            Assert.Equal(data, File.ReadAllBytes(file));
            Assert.Equal(1, progress[progress.Count - 1]);
            Assert.All(progress, v => Assert.InRange(v, 0, 1));
        }

        [Fact]
        public void Abort_EndsWithStatusTwo()
        {
            Serve(new byte[200000], true);
            UpdateDownload download = new UpdateDownload { URL = url, FileName = file };

            // Abort is triggered from the progress callback, which only fires after the first half
            // of the body has arrived.
            var result = Run(download, v => download.Abort());

            Assert.Equal(2, result.status);
        }

        [Fact]
        public void RefusedAddress_EndsWithFailureAndMessage()
        {
            // Serve is never called here, so the connection to the port is refused.
            var result = Run(new UpdateDownload { URL = url, FileName = file });

            Assert.NotEqual(0, result.status);
            Assert.NotEqual(2, result.status);
            Assert.False(string.IsNullOrEmpty(result.err));
        }
    }
}
