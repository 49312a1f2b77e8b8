/*
 * The constructor points two API settings at one LoopbackServer. JKPTService carries typed JSON
 * requests, whose replies switch on the body's type field, and api2 carries the feed calls, which
 * the server sees as paths with query strings. It sets Global's shared client, user name and
 * nickname, and points XDG_CONFIG_HOME into the temporary folder. Most tests call a client method
 * and then read what the server received through Sent, which returns the last request of a given
 * type.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using renrovia;
using renrovia.BaseClass;
using Xunit;

namespace renrovia.Tests
{
    // The settings window's calls (ConfigControl pages, EduExp/Labellist controls, the feed cards)
    // against a loopback listener, and the settings it saves through MyConfig, under a temporary folder.
    public class SettingsTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
        private readonly LoopbackServer server = new LoopbackServer();

        public SettingsTests()
        {
            ConfigurationManager.AppSettings["JKPTService"] = "http://127.0.0.1:" + server.Port + "/apis/{0}/v{1}";
            ConfigurationManager.AppSettings["api2"] = "http://127.0.0.1:" + server.Port + "/api2";
            Global.HttpClient = new MyHttpClient();
            Global.CurrentUserName = "13800000001";
            Global.CurrentNickName = "Wang";
            Directory.CreateDirectory(dir);
            // The folder is inside dir, so anything stored under this variable's path is deleted
            // in Dispose.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "cfg"));
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PersonalCardEducationAndLabels()
        {
            server.Reply = (path, req) =>
            {
                // One reply per request type; any type not listed gets null, which sends an empty
                // body.
                switch ((string)req["type"])
                {
                    case "account_baseinfo_set": return "{\"status\":\"0\"}";
                    case "account_background_show": return "{\"status\":\"0\",\"edulist\":[{\"eduid\":\"e1\",\"ename\":\"School\",\"emajor\":\"Math\",\"edegree\":\"2\",\"etime\":\"2008-2012\",\"edesc\":\"\"}]}";
                    // The labels come back as one newline-separated string, and the client should
                    // return it unchanged.
                    case "m1_contact_label_query": return (string)req["username"] == "13800000001" ? "{\"status\":\"0\",\"labels\":\"a\\nb\"}" : null;
                    case "m1_contact_label": return "{\"status\":\"0\"}";
                }
                return null;
            };
            MyHttpClient client = Global.HttpClient;

            // The test expects mobile to come from Global.CurrentUserName rather than from
            // PersonInfo; only the asserted fields are checked.
            Assert.True(client.SetPerInfo(new PersonInfo { Name = "Li", Sex = "2", Direction = "IT,Dev", WorkAddress = "110000", Email = "li@example.com" }));
            JObject set = server.Sent("account_baseinfo_set");
            Assert.Equal("13800000001", (string)set["mobile"]);
            Assert.Equal("Li", (string)set["name"]);
            Assert.Equal("2", (string)set["sex"]);
            Assert.Equal("110000", (string)set["workaddress"]);

            Edu edu = client.GetAccountBackground().Edulist.Single();
            Assert.Equal("e1", edu.Eduid);
            // The server sends degree code "2", and the client should turn it into whatever
            // GetDegree maps that code to.
            Assert.Equal(Global.GetDegree()["2"], edu.Edegree);

            Assert.Equal("a\nb", client.GetPersonLabels());
            Assert.True(client.SetPersonLabel("a\nb\nc"));
            Assert.Equal("a\nb\nc", (string)server.Sent("m1_contact_label")["label_content"]);
        }

        [Fact]
        public void AvatarUploadSendsTypeAndBase64Content()
        {
            // Any other path answers status "1", so a wrong endpoint makes the call return false.
            server.Reply = (path, req) => path == "/apis/m1_contact_photo_upload/v1.0" ? "{\"status\":\"0\"}" : "{\"status\":\"1\"}";

            Assert.True(Global.HttpClient.RequestUploadAvater("png", "AQID"));
            JObject sent = server.Sent("m1_contact_photo_upload");
            Assert.Equal("13800000001", (string)sent["username"]);
            Assert.Equal("png", (string)sent["photo_type"]);
            Assert.Equal("AQID", (string)sent["photo_content"]);
        }

        [Fact]
        public void CloudSwitchQueryAndTurn()
        {
            // switch_status is 1 only for switch_type 2, so the two queries below read true and
            // then false; every other request type succeeds.
            server.Reply = (path, req) => (string)req["type"] == "m1_switch_query"
                ? "{\"status\":\"0\",\"switch_status\":\"" + ((string)req["switch_type"] == "2" ? "1" : "0") + "\"}"
                : "{\"status\":\"0\"}";

            Assert.True(Global.HttpClient.QueryMessageSwitch("13800000001", 2));
            Assert.False(Global.HttpClient.QueryMessageSwitch("13800000001", 1));
            // The numeric arguments reach the server as strings in switch_type and turn_type.
            Assert.True(Global.HttpClient.SetMessageSwitch("13800000001", 1, 1));
            JObject turn = server.Sent("m1_switch_turn");
            Assert.Equal("1", (string)turn["switch_type"]);
            Assert.Equal("1", (string)turn["turn_type"]);
        }

        [Fact]
        public void OperationSettingsArePersistedUnderTheNamesTheyAreReadBy()
        {
            // Each setter should save immediately, because a new MyConfig reads the values back
            // with no explicit save.
            Global.Shortcuts = true;
            Global.CutScreen = true;
            Global.NotShowInTaskBar = true;
            Global.SetIsAutoLogin("13800000001", true);

            MyConfig saved = new MyConfig();
            Assert.Equal("True", saved.GetValue("Shortcuts"));
            Assert.Equal("True", saved.GetValue("CutScreen"));
            Assert.Equal("True", saved.GetValue("NotShowInTaskBar"));
            // Auto-login is stored per account as a sub-value under the user name, and an account
            // that was never set reads false.
            Assert.Equal("True", saved.GetSubValue("13800000001", "IsAutoLogin"));
            Assert.True(Global.Shortcuts && Global.CutScreen && Global.NotShowInTaskBar);
            Assert.True(Global.GetIsAutoLogin("13800000001"));
            Assert.False(Global.GetIsAutoLogin("13800000002"));

            Global.Shortcuts = false;
            Assert.Equal("False", new MyConfig().GetValue("Shortcuts"));
        }

        [Fact]
        public void FeedNoticeIsStoredAndCardActionsReachTheFeedApi()
        {
            Global.ResourceDir = dir + Path.DirectorySeparatorChar;
            Global.CurrentEnterCode = "e1";
            MySQLiteClient store = new MySQLiteClient();
            // Init returns a task, so .Result blocks until it is done; UnInit in the finally block
            // runs even if an assertion fails.
            Assert.True(store.Init().Result);
            try
            {
                // The record's type survives the round trip, and after SetDynamicRecordHasRead the
                // unread list is empty.
                store.AddDynamicRecord(new DynamicRecord { Id = "c1", FeedId = "f1", Mobile = "13800000002", Content = "nice", CreateTime = 1, Type = 5 });
                DynamicRecord unread = store.GetUnReadDynamicRecord().Single();
                Assert.Equal("f1", unread.FeedId);
                Assert.Equal(5, unread.Type);
                store.SetDynamicRecordHasRead();
                Assert.Empty(store.GetUnReadDynamicRecord());
            }
            finally
            {
                store.UnInit().Wait();
            }

            // addComment gets a reply carrying the new comment's id, every other api2 path
            // succeeds with result "0", and anything else gets an empty body.
            server.Reply = (path, req) => path.StartsWith("/api2/comment/addComment.json")
                ? "{\"response\":{\"result\":\"0\",\"object\":{\"id\":\"c2\",\"createTime\":5}}}"
                : path.StartsWith("/api2/") ? "{\"response\":{\"result\":\"0\"}}" : null;
            MyHttpClient client = Global.HttpClient;
            Assert.True(client.FeedLike("f1"));
            Assert.True(client.CancelFeedLike("f1"));
            // Only the returned id and the resId query value, taken from the third argument, are
            // checked.
            CommentEntity comment = client.AddComment("f1", "1", 7, "好 & ok", "");
            Assert.Equal("c2", comment.Id);
            Assert.True(client.DelComment("c2"));
            Assert.True(client.DelFeedFollowers("f1"));
            // Requests is locked because Serve appends to it from another thread.
            lock (server.Requests)
            {
                // Feed calls put the current user first as the phone parameter, with the feed id
                // later in the query string.
                Assert.Contains(server.Requests, r => r.Item1.StartsWith("/api2/like/feedLike.json?phone=13800000001&") && r.Item1.Contains("feedId=f1"));
                Assert.Contains(server.Requests, r => r.Item1.StartsWith("/api2/comment/addComment.json") && r.Item1.Contains("resId=7"));
            }
        }

        [Fact]
        public void FeedPageAndOnePostAreParsed()
        {
            // The post mixes an empty likeNum string with a numeric commentNum, so parsing it
            // covers both shapes.
            const string post = "{\"id\":\"f1\",\"commentNum\":0,\"likeNum\":\"\",\"detail\":\"hello\",\"mobile\":\"13800000002\",\"nickName\":\"Li\",\"postType\":\"1\",\"resType\":\"1\","
                + "\"icon\":\"\",\"link\":\"\",\"location\":\"\",\"path\":\"\",\"shareContent\":\"\",\"shareType\":\"\",\"singer\":\"\",\"source\":\"\",\"title\":\"\",\"type\":\"1\"}";
            // The list matches only page 2 and the single post only feedId f1; the &-delimited
            // Contains checks need another parameter after each value.
            server.Reply = (path, req) => path.StartsWith("/api2/feed/list4followerByPhone.json?phone=13800000001&") && path.Contains("&pageNo=2&")
                ? "{\"response\":{\"object\":{\"result\":[" + post + "]}}}"
                : path.StartsWith("/api2/feed/findById.json") && path.Contains("&feedId=f1&") ? "{\"response\":{\"result\":\"0\",\"object\":" + post + "}}" : null;
            FeedFollower feed = Global.HttpClient.GetFriendsCircleList(2).Single();
            Assert.Equal("hello", feed.Detail);
            Assert.Equal("13800000002", Global.HttpClient.GetFeedFollower("f1").Mobile);
            // A pushed comment with no recipient carries toUserId null and is still listed.
            FeedFollower commented = Global.HttpClient.GetFeedFollowerByComment("{\"object\":" + post.Replace("\"commentNum\":0",
                "\"commentList\":[{\"id\":\"c1\",\"content\":\"hi\",\"dynamicType\":\"1\",\"feedId\":\"f1\",\"mobile\":\"13800000001\",\"resType\":\"1\",\"source\":\"\",\"topicId\":\"\",\"toUserId\":null,\"type\":1}]") + "}");
            Assert.Equal("c1", Assert.Single(commented.CommentList).Id);
        }
    }
}
