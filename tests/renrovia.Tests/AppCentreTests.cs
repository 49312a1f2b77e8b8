using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using renrovia;
using Xunit;

namespace renrovia.Tests
{
    // The settings are process-wide, so these run alone, after the parallel classes.
    [CollectionDefinition("AppCentre", DisableParallelization = true)]
    public class AppCentreCollection { }

    // The HTTP half of the app centre pages against a loopback listener; the settings point at it.
    [Collection("AppCentre")]
    public class AppCentreTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<JObject> requests = new List<JObject>();
        private Func<string, JObject, string> reply;
        private readonly MyHttpClient client;

        public AppCentreTests()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            ConfigurationManager.AppSettings["JKPTService"] = "http://127.0.0.1:" + port + "/apis/{0}/v{1}";
            client = new MyHttpClient();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch { return; }
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject json = null;
                try { json = JObject.Parse(body); } catch { }
                lock (requests) { requests.Add(json); }
                byte[] data = Encoding.UTF8.GetBytes(reply(ctx.Request.Url.AbsolutePath, json) ?? "");
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        // AppStorePage.LoadAdver shows AdverList[0].imageUrl and opens its messageurl. (The app list and the
        // class list calls name Windows Desktop types, so they cannot run here.)
        [Fact]
        public async Task BannerGivesImageAndLink()
        {
            reply = (path, req) => path == "/apis/get_app_advertisement/v1.0" && (string)req["entercode"] == "e1"
                ? "{\"status\":0,\"advertisement\":[{\"imageUrl\":\"http://127.0.0.1/b.png\",\"messageurl\":\"http://127.0.0.1/b.html\"}]}"
                : null;

            MyHttpClient.QueryAdverArgs arg = await client.RequestGetAppAdver("app1", "e1");

            Assert.Equal(0, arg.status);
            Assert.Equal("http://127.0.0.1/b.png", arg.AdverList[0].imageUrl);
            Assert.Equal("http://127.0.0.1/b.html", arg.AdverList[0].messageurl);
        }

        // AppItemDetailInfoPage: the grade summary, then a review as Btn_submit_Click fills it.
        [Fact]
        public async Task DetailGradesAndPostedReview()
        {
            reply = (path, req) => path == "/apis/get_app_calculategrade/v1.0" && (string)req["appid"] == "a1"
                ? "{\"status\":\"0\",\"appid\":\"a1\",\"avgGrade\":\"4.5\",\"gradeMap\":{\"1\":\"0\",\"2\":\"0\",\"3\":\"1\",\"4\":\"0\",\"5\":\"3\"}}"
                : path == "/apis/add_apps_discuss/v1.0" ? "{\"status\":\"0\"}" : null;

            AppGradeInfo grade = await client.GetAppDetails("e1", "a1");
            bool posted = await client.AddAppDiscuss("e1", new DiscussInfo { AppId = "a1", Mobile = "13800000001", Content = "好用", Grade = 4, Isanonymous = "0" });

            Assert.Equal("4.5", grade.AvgGrade);
            Assert.Equal("3", grade.GradeMap["5"]);
            Assert.Equal("1", grade.GradeMap["3"]);
            Assert.True(posted);
            JObject sent = requests.Find(r => (string)r["type"] == "add_apps_discuss");
            Assert.Equal("a1", (string)sent["appid"]);
            Assert.Equal("好用", (string)sent["content"]);
            Assert.Equal(4, (int)sent["grade"]);
            Assert.Equal("0", (string)sent["isanonymous"]);
        }

        // UIAppItemInfoControl.OpApp(1): the install reply's status and install_status decide the button.
        [Fact]
        public async Task InstallReadsTheReply()
        {
            reply = (path, req) => path == "/apis/add_apps_install/v2.0" && (string)req["app_id"] == "a1" && (string)req["opt"] == "1"
                ? "{\"status\":0,\"install_status\":1,\"transact_key\":\"t9\"}" : "{\"status\":5}";

            OperatorAppArgs installed = await client.OperatorApplication("e1", "13800000001", "a1", "web", 1);
            OperatorAppArgs refused = await client.OperatorApplication("e1", "13800000001", "a2", "web", 1);

            Assert.Equal(0, installed.status);
            Assert.Equal(1, installed.installStatus);
            Assert.Equal("t9", installed.transact_key);
            Assert.Equal(5, refused.status);
        }
    }
}
