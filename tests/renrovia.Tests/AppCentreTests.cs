/*
 * Checks that MyHttpClient's app centre calls post the expected JSON and read the replies the
 * pages use. Each test sets server.Reply, a function of the request path and the parsed JSON body
 * that returns the reply text. It then calls one client method and asserts on the parsed result.
 * One test also reads the posted body back through server.Sent. The replies mix numeric and string
 * status values ("status":0 and "status":"0"), so the parsing of both forms is covered.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using renrovia;
using Xunit;

namespace renrovia.Tests
{
    // The HTTP half of the app centre pages against a loopback listener; the settings point at it.
    public class AppCentreTests : IDisposable
    {
        private readonly LoopbackServer server = new LoopbackServer();
        private readonly MyHttpClient client;

        public AppCentreTests()
        {
            // The template gets an API name and a version: get_app_advertisement with 1.0 gives
            // /apis/get_app_advertisement/v1.0, the path the Reply functions compare against.
            ConfigurationManager.AppSettings["JKPTService"] = "http://127.0.0.1:" + server.Port + "/apis/{0}/v{1}";
            client = new MyHttpClient();
        }

        public void Dispose()
        {
            server.Dispose();
        }

        // AppStorePage.LoadAdver shows AdverList[0].imageUrl and opens its messageurl. (The app list and the
        // class list calls name Windows Desktop types, so they cannot run here.)
        [Fact]
        public async Task BannerGivesImageAndLink()
        {
            // The banner is returned only for this path with entercode "e1", so the passing
            // asserts also show that RequestGetAppAdver posted its second argument as entercode to
            // version 1.0.
            server.Reply = (path, req) => path == "/apis/get_app_advertisement/v1.0" && (string)req["entercode"] == "e1"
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
            // The numbers in the map agree with avgGrade: one grade of 3 and three grades of 5
            // give (3 + 15) / 4 = 4.5. Every request except the grade query and add_apps_discuss
            // gets a null reply.
            server.Reply = (path, req) => path == "/apis/get_app_calculategrade/v1.0" && (string)req["appid"] == "a1"
                ? "{\"status\":\"0\",\"appid\":\"a1\",\"avgGrade\":\"4.5\",\"gradeMap\":{\"1\":\"0\",\"2\":\"0\",\"3\":\"1\",\"4\":\"0\",\"5\":\"3\"}}"
                : path == "/apis/add_apps_discuss/v1.0" ? "{\"status\":\"0\"}" : null;

            AppGradeInfo grade = await client.GetAppDetails("e1", "a1");
            // Grade is given as an int, and the assert below reads it back as a JSON number rather
            // than a string.
            bool posted = await client.AddAppDiscuss("e1", new DiscussInfo { AppId = "a1", Mobile = "13800000001", Content = "好用", Grade = 4, Isanonymous = "0" });

            Assert.Equal("4.5", grade.AvgGrade);
            Assert.Equal("3", grade.GradeMap["5"]);
            Assert.Equal("1", grade.GradeMap["3"]);
            Assert.True(posted);
            // Sent looks up the body that was posted under the add_apps_discuss API name, so the
            // field names the server receives are checked directly (appid, content, grade,
            // isanonymous).
            JObject sent = server.Sent("add_apps_discuss");
            Assert.Equal("a1", (string)sent["appid"]);
            Assert.Equal("好用", (string)sent["content"]);
            Assert.Equal(4, (int)sent["grade"]);
            Assert.Equal("0", (string)sent["isanonymous"]);

            // From here on every request gets status "1", so AddAppDiscuss reports false. In this
            // call Mobile, Grade and Isanonymous are left unset.
            server.Reply = (path, req) => "{\"status\":\"1\"}";
            Assert.False(await client.AddAppDiscuss("e1", new DiscussInfo { AppId = "a1", Content = "好用" }));
        }

        // UIAppItemInfoControl.OpApp(1): the install reply's status and install_status decide the button.
        [Fact]
        public async Task InstallReadsTheReply()
        {
            // Install uses version 2.0 with the keys app_id and opt. Any other app, here a2, gets
            // {"status":5} with no install_status or transact_key.
            server.Reply = (path, req) => path == "/apis/add_apps_install/v2.0" && (string)req["app_id"] == "a1" && (string)req["opt"] == "1"
                ? "{\"status\":0,\"install_status\":1,\"transact_key\":\"t9\"}" : "{\"status\":5}";

            OperatorAppArgs installed = await client.OperatorApplication("e1", "13800000001", "a1", "web", 1);
            // For the refused install only status is checked. The reply carries no install fields,
            // so nothing is asserted about them.
            OperatorAppArgs refused = await client.OperatorApplication("e1", "13800000001", "a2", "web", 1);

            Assert.Equal(0, installed.status);
            // install_status is read into installStatus, and transact_key keeps its JSON name.
            Assert.Equal(1, installed.installStatus);
            Assert.Equal("t9", installed.transact_key);
            Assert.Equal(5, refused.status);
        }
    }
}
