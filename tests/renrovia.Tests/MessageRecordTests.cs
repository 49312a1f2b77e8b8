/*
 * One HttpListener serves two things. A request to the record-URL API has relator read from its
 * JSON body and gets a file_url pointing back at the same listener; any other path gets the zip
 * bytes the test built. The test must fill zip before asking for the URL, because Serve reads that
 * field on each request. Global's user name and the JKPTService setting are set before
 * MyHttpClient is created. The unzipped file is compared line by line with its source, and the
 * cleanup done by DeleteRecordFile is checked last.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace renrovia.Tests
{
    // The 7-day download of a one-to-one chat, step by step as ChatPage.Btn_getP2PMsg_Click runs it:
    // the record URL from a loopback listener and the zip it names, unzipped. The next step,
    // ParseRecordFile, stores through MySQLiteClient.UpdateMessage, which touches WPF's Application
    // and so cannot run here.
    public class MessageRecordTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "msgrecord-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener listener = new HttpListener();
        private readonly int port;
        private byte[] zip;
        private string relator;

        public MessageRecordTests()
        {
            // Only LoopbackServer's port helper is reused, not its server, because this listener
            // must return raw zip bytes and record relator.
            port = LoopbackServer.FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(dir, true);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch { return; }
                // The zip is the default answer for every path other than the URL API, which
                // covers the P2PDay7.zip download.
                byte[] data = zip;
                if (ctx.Request.Url.AbsolutePath.StartsWith("/apis/download_p2p_msg/"))
                {
                    // Saved so the test can check which chat the client asked for.
                    relator = (string)Newtonsoft.Json.Linq.JObject.Parse(new StreamReader(ctx.Request.InputStream).ReadToEnd())["relator"];
                    // status is a string here, and the URL points back at this listener, so the
                    // download goes through the same Serve loop.
                    data = Encoding.UTF8.GetBytes("{\"status\":\"0\",\"file_url\":\"http://127.0.0.1:" + port + "/P2PDay7.zip\"}");
                }
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        [Fact]
        public void SevenDayZipOfAChatIsFetchedAndUnpacked()
        {
            string source = Path.Combine(dir, "zip");
            Directory.CreateDirectory(source);
            // Lines hold fields separated by '|', and the second message splits its parts with
            // '|||'; the test only checks that the lines survive the round trip.
            File.WriteAllText(Path.Combine(source, "13900000002.txt"),
                "2026-12-10 10:00:00|m1|13900000002|13800000001|你好|||在吗\n" +
                "2026-12-10 10:01:00|m2|13900000002|13800000001|m1_file_msg@@@cymera-quadatec@@@v1.0|||fileid=group1/M00/a.jpg|||smallfileid=group1/M00/a_s.jpg|||filename=iphone_image_file|||filesize=10|||filetype=pic\n",
                Encoding.UTF8);
            string zipFile = Path.Combine(dir, "built.zip");
            // CreateFromDirectory stores only the folder's contents, so 13900000002.txt sits at
            // the archive root, which is where the check below looks for it.
            ZipFile.CreateFromDirectory(source, zipFile);
            zip = File.ReadAllBytes(zipFile);

            Global.CurrentUserName = "13800000001";
            ConfigurationManager.AppSettings["JKPTService"] = "http://127.0.0.1:" + port + "/apis/{0}/v{1}";
            Global.HttpClient = new MyHttpClient();

            // The chat partner's account goes into the request body as relator; see Serve.
            string url = Global.HttpClient.GetP2PMessageRecordUrl("13900000002");
            string recordZipFile = Path.Combine(dir, "P2PDay7.zip");
            string unZipPath = Path.Combine(dir, "P2PDay7");
            Global.HttpClient.DwonLoadMessageRecordZip(url, recordZipFile);
            Global.UnZipFile(recordZipFile, unZipPath);

            Assert.Equal("13900000002", relator);
            // Both files are read the same way, so this checks that the text lines, including the
            // non-ASCII message, survived zipping and unzipping.
            Assert.Equal(File.ReadAllLines(Path.Combine(source, "13900000002.txt")), File.ReadAllLines(Path.Combine(unZipPath, "13900000002.txt")));
            Global.DeleteRecordFile(unZipPath, recordZipFile);
            // Both the downloaded zip and the unpacked folder must be gone.
            Assert.False(File.Exists(recordZipFile) || Directory.Exists(unZipPath));
        }
    }
}
