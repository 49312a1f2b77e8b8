/*
 * Tests MyHttpClient's request methods by pointing its settings at a LoopbackServer. The server's
 * Reply delegate returns a canned JSON body only when the request path and JSON fields match what
 * each method should send, and otherwise returns null, which becomes an empty body. The
 * constructor writes the settings before any client is made, so each test's new MyHttpClient reads
 * the listener's address. Login and company-directory results arrive through events, so each is
 * awaited through a TaskCompletionSource set by the handler and raced against a ten-second delay.
 * The last test covers failure, first with a 500 status and then with the listener closed.
 */
using System;
using System.Configuration;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using renrovia;
using Xunit;

namespace renrovia.Tests
{
    // MyHttpClient against a loopback listener; the settings it reads point at the listener.
    public class HttpTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own listener on
        /// its own port, and Dispose closes it.
        /// </summary>
        private readonly LoopbackServer server = new LoopbackServer();

        public HttpTests()
        {
            ConfigurationManager.AppSettings["HostName"] = "127.0.0.1";
            ConfigurationManager.AppSettings["Port"] = server.Port.ToString();
            // The client fills the {0} and {1} placeholders; the login test expects
            // m1_contact_login and 2.0 there, giving /apis/m1_contact_login/v2.0.
            ConfigurationManager.AppSettings["JKPTService"] = "http://127.0.0.1:" + server.Port + "/apis/{0}/v{1}";
            // uploadUrl is a static field, so this value stays in place for every later test in
            // the process; the upload test only checks that the path starts with /upload.
            SoftConfig.uploadUrl = "http://127.0.0.1:" + server.Port + "/upload?domain={0}";
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public async Task LoginRaisesEventWithImAndSipAccounts()
        {
            // Returning null for any other path or username sends an empty body, so a request to
            // the wrong endpoint or with the wrong username can't produce the asserted fields.
            server.Reply = (path, req) => path == "/apis/m1_contact_login/v2.0" && (string)req["username"] == "13800000001"
                ? "{\"type\":\"m1_contact_login\",\"status\":0,\"username\":\"13800000001\",\"sessionId\":\"s1\",\"isBinding\":1,\"isUploadImg\":0," +
                  "\"im_username\":\"im1\",\"im_pwd\":\"imp\",\"sip_username\":\"sip1\",\"sip_pwd\":\"sipp\",\"nickname\":\"Wang\"}"
                : null;
            MyHttpClient client = new MyHttpClient();
            // The login result comes only through RequestLoginEvent; TrySetResult keeps a second
            // raise of the event from throwing.
            TaskCompletionSource<MyHttpClient.RequestLoginEventArgs> done = new TaskCompletionSource<MyHttpClient.RequestLoginEventArgs>();
            client.RequestLoginEvent += (s, e) => done.TrySetResult(e);

            client.RequestLogin("13800000001", "secret", "20260101");

            // WhenAny returns whichever task finishes first; if the ten-second delay wins,
            // Assert.Same fails instead of leaving the test hanging.
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(10000)));
            MyHttpClient.RequestLoginEventArgs args = await done.Task;
            Assert.Equal(0, args.Status);
            Assert.Equal("im1", args.IMAccount);
            Assert.Equal("imp", args.IMPassword);
            Assert.Equal("sip1", args.SIPAccount);
            Assert.Equal("sipp", args.SIPPassword);
            Assert.Equal("Wang", args.nickname);
        }

        [Fact]
        public void NicknameQuery()
        {
            // This reply keys on the body's type field rather than the path, so it checks the JSON
            // the client sends.
            server.Reply = (path, req) => (string)req["type"] == "m1_contact_nickname_query" && (string)req["username"] == "13800000002"
                ? "{\"status\":0,\"nickname\":\"Li\"}" : null;

            // The args come back as the return value, with no event or task involved.
            MyHttpClient.RequestNicknameEventArgs args = new MyHttpClient().RequestQueryNicknameAsyn("13800000002");

            Assert.Equal(0, args.status);
            Assert.Equal("Li", args.nickname);
        }

        [Fact]
        public async Task CreateGroupGivesStatusAndRoomJid()
        {
            server.Reply = (path, req) => path == "/apis/osgroup_createroom/v1.0" && (string)req["chatroom_subject"] == "team"
                ? "{\"status\":0,\"desc\":\"ok\",\"chatroomjid\":\"r1@conference\"}" : null;

            // The reply depends only on the path and chatroom_subject; the other arguments are
            // passed as given.
            MyHttpClient.RequestCreateChatroomEventArgs args = await new MyHttpClient().RequestCreateChatroom("13800000001", "team", "50", "0", "");

            Assert.Equal(0, args.Status);
            Assert.Equal("r1@conference", args.RoomJid);
        }

        [Fact]
        public async Task CompanyDirectoryRaisesUpdateEventWithDownloadList()
        {
            // The reply's filedir holds two URLs joined by '|', and filesize is a number.
            server.Reply = (path, req) => (string)req["mobile"] == "13800000001" && (string)req["lasttime"] == "0"
                ? "{\"status\":0,\"version\":\"1.1\",\"nowtime\":\"20260101\",\"sendnum\":2,\"filedir\":\"http://h/a.zip|http://h/b.zip\",\"filesize\":2048}"
                : null;
            MyHttpClient client = new MyHttpClient();
            TaskCompletionSource<MyHttpClient.CompanyContactUpdatingEventArgs> done = new TaskCompletionSource<MyHttpClient.CompanyContactUpdatingEventArgs>();
            client.CompanyContactUpdateEvent += (s, e) => done.TrySetResult(e);

            client.RequestUpdateCompanyContact("13800000001", "md5", "0");

            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(10000)));
            MyHttpClient.CompanyContactUpdatingEventArgs args = await done.Task;
            Assert.Equal(0, args.status);
            // The test expects filedir to be split on '|' into downloadList in order, and filesize
            // to become totalSize.
            Assert.Equal(new[] { "http://h/a.zip", "http://h/b.zip" }, args.downloadList);
            Assert.Equal(2048, args.totalSize);
            Assert.Equal("20260101", args.nowtime);
        }

        [Fact]
        public async Task FileUploadReturnsServerFileId()
        {
            // The upload reply is plain text, not JSON; the client should return it unchanged as
            // the file id.
            server.Reply = (path, req) => path.StartsWith("/upload") ? "group1/M00/00/00/file.png" : null;

            string fileId = await new MyHttpClient().RequestUploadFile("file.png", new byte[] { 1, 2, 3 });

            Assert.Equal("group1/M00/00/00/file.png", fileId);
        }

        [Fact]
        public void ChangePassword()
        {
            // A mismatch answers status "1" instead of null, so the second call gets a well-formed
            // refusal; status is a string here, unlike the numeric status in the earlier replies.
            server.Reply = (path, req) => path == "/apis/m1_contact_updatepwd/v2.0" && (string)req["password"] == "old" && (string)req["new_password"] == "new"
                ? "{\"status\":\"0\"}" : "{\"status\":\"1\"}";

            Assert.True(new MyHttpClient().RequestModifyPassword("old", "new"));
            Assert.False(new MyHttpClient().RequestModifyPassword("wrong", "new"));
        }

        [Fact]
        public async Task RefusedConnectionOrNon200GivesFailureResult()
        {
            // This reply would count as a success, so only the 500 status can make these two calls
            // fail.
            server.Reply = (path, req) => "{\"status\":0,\"nickname\":\"X\",\"type\":\"m1_contact_login\"}";
            server.StatusCode = 500;
            MyHttpClient client = new MyHttpClient();
            Assert.Equal(1, client.RequestQueryNicknameAsyn("13800000002").status);
            Assert.False(client.RequestModifyPassword("old", "new"));

            // Closing the listener makes later connections fail, which covers the
            // refused-connection path for the event-based and task-based calls.
            server.Dispose();
            TaskCompletionSource<MyHttpClient.RequestLoginEventArgs> login = new TaskCompletionSource<MyHttpClient.RequestLoginEventArgs>();
            TaskCompletionSource<MyHttpClient.CompanyContactUpdatingEventArgs> directory = new TaskCompletionSource<MyHttpClient.CompanyContactUpdatingEventArgs>();
            client.RequestLoginEvent += (s, e) => login.TrySetResult(e);
            client.CompanyContactUpdateEvent += (s, e) => directory.TrySetResult(e);
            client.RequestLogin("13800000001", "secret", "1");
            client.RequestUpdateCompanyContact("13800000001", "md5", "0");

            // Every failure case in this test is expected to report status 1.
            Assert.Equal(1, (await client.RequestCreateChatroom("13800000001", "team", "50", "0", "")).Status);
            Assert.Same(login.Task, await Task.WhenAny(login.Task, Task.Delay(10000)));
            Assert.Equal(1, (await login.Task).Status);
            Assert.Same(directory.Task, await Task.WhenAny(directory.Task, Task.Delay(10000)));
            Assert.Equal(1, (await directory.Task).status);
        }
    }
}
