/*
 * Each test starts Answer before making the client call. Answer takes one request, keeps its path
 * and raw body in fields, and sends the given reply. Port 8088 is fixed, and xUnit runs the tests
 * of one class one at a time, so the two tests take turns on it. The constructor sets HostName,
 * apiServer and the static service name that the update path is built from.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using renrovia;
using Xunit;

namespace renrovia.Tests
{
    // The start's update check and the log upload against a loopback listener on the port the
    // update query uses (8088); the settings MyHttpClient reads point at it.
    public class StartTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private string path;
        private byte[] body;

        public StartTests()
        {
            ConfigurationManager.AppSettings["HostName"] = "127.0.0.1";
            ConfigurationManager.AppSettings["apiServer"] = "http://127.0.0.1:8088/apis/{0}/v{1}";
            // serviceName is static; the update test expects it in the path, /webapi/imservice.
            SoftConfig.serviceName = "imservice";
            listener.Prefixes.Add("http://127.0.0.1:8088/");
            listener.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// Answer handles exactly one request; if a client sends none, this task keeps waiting, and
        /// the WhenAny race in the test reports it.
        /// </summary>
        private async Task Answer(string reply)
        {
            HttpListenerContext ctx = await listener.GetContextAsync();
            path = ctx.Request.Url.PathAndQuery;
            using (MemoryStream ms = new MemoryStream())
            {
                // The body is copied as raw bytes so the upload test can compare them exactly.
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            byte[] data = Encoding.UTF8.GetBytes(reply);
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        [Fact]
        public async Task UpdateCheckGivesInstallerUrlVersionAndDescription()
        {
            Task server = Answer("{\"status\":0,\"isUpdate\":1,\"url\":\"http://127.0.0.1:8088/setup.exe\",\"UpdateVersion\":\"2.1.0\",\"UpdateDesc\":\"fixes\"}");

            MyHttpClient.UpdateCheckedEventArgs args = await new MyHttpClient().CheckUpdate();

            // Racing Answer against ten seconds after the call confirms that the request reached
            // this listener.
            Assert.Same(server, await Task.WhenAny(server, Task.Delay(TimeSpan.FromSeconds(10))));
            // The update query puts profile in the query string after the service name instead of
            // using the {0}/v{1} pattern, while the body still names its type.
            Assert.Equal("/webapi/imservice?profile=m1_update_query", path);
            Assert.Contains("\"type\":\"m1_update_query\"", Encoding.UTF8.GetString(body));
            Assert.Equal(1, args.isUpdate);
            Assert.Equal("http://127.0.0.1:8088/setup.exe", args.url);
            Assert.Equal("2.1.0", args.UpdateVersion);
            Assert.Equal("fixes", args.UpdateDesc);
        }

        [Fact]
        public async Task LogZipIsUploadedUnderItsName()
        {
            // Arbitrary bytes; the test only checks that they arrive unchanged.
            byte[] zip = { 0x50, 0x4b, 3, 4, 9, 8, 7 };
            Task server = Answer("{\"status\":\"0\"}");

            // Run off the test thread because UploadLogFile is synchronous and returns a bool.
            bool ok = await Task.Run(() => new MyHttpClient().UploadLogFile("1_u_20260101.zip", zip));

            Assert.Same(server, await Task.WhenAny(server, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.True(ok);
            // The file name travels in the query string and the zip travels as the raw body.
            Assert.StartsWith("/apis/upload_file_userlog/v", path);
            Assert.Contains("filename=1_u_20260101.zip", path);
            Assert.Equal(zip, body);
        }
    }
}
