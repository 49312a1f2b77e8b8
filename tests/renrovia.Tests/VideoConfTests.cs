/*
 * Points the VideoServer and JKPTService app settings at a LoopbackServer, so MyHttpClient's
 * requests reach that server. The reply function returns a canned conference JSON for the query
 * path and {"status":0} for every other request. The test checks how memlist is mapped onto
 * Conf.MemberList. It then passes a member id taken from that list to the kick call, and inspects
 * the JSON bodies the server recorded for the kick and mode API paths.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using renrovia;
using Xunit;

namespace renrovia.Tests
{
    // The group video conference's HTTP calls as MainPage makes them (OpenVideoConf / the timer query the
    // video server, KickUserAsync and SetMode go to the API), against a loopback listener.
    public class VideoConfTests : IDisposable
    {
        private readonly LoopbackServer server = new LoopbackServer();

        public VideoConfTests()
        {
            // The setting ends in '?', so the query text is appended directly after it. The reply
            // below matches this on the unescaped form "…?8001 json_list".
            ConfigurationManager.AppSettings["VideoServer"] = "http://127.0.0.1:" + server.Port + "/webapi/video_conference?";
            // As the recorded paths show, {0} receives the API name and {1} the version, for
            // example "/apis/m1_video_mode/v1.0".
            ConfigurationManager.AppSettings["JKPTService"] = "http://127.0.0.1:" + server.Port + "/apis/{0}/v{1}";
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public async Task QueryFillsConfAndItsMemberIdsDriveKickAndModeChange()
        {
            // The path is unescaped before the comparison, so the encoded space in the query still
            // matches.
            server.Reply = (path, req) => Uri.UnescapeDataString(path) == "/webapi/video_conference?8001 json_list"
                ? "{\"ret\":0,\"errcode\":\"\",\"errmsg\":\"\",\"data\":{\"confno\":\"8001\",\"mode\":\"1\",\"count\":2,\"memlist\":[" +
                  "{\"mobile\":\"13900000001\",\"memberid\":\"5\",\"speak\":1,\"floor\":1},{\"mobile\":\"13900000002\",\"memberid\":\"6\",\"speak\":0,\"floor\":0}]}}"
                : "{\"status\":0}";
            MyHttpClient client = new MyHttpClient();

            MyHttpClient.QueryVideoConfArgs args = await client.QueryVideoConf("8001");

            Assert.Equal(0, args.status);
            Assert.Equal("8001", args.Conf.confno);
            Assert.Equal("1", args.Conf.mode);
            Assert.Equal(2, args.Conf.count);
            Assert.Equal(new[] { "13900000001", "13900000002" }, args.Conf.MemberList.Select(m => m.mobile));
            Assert.Equal(new[] { "5", "6" }, args.Conf.MemberList.Select(m => m.id));
            // speak and floor come in as 1 and 0 and are checked as true and false.
            Assert.Equal(new[] { true, false }, args.Conf.MemberList.Select(m => m.floor));
            Assert.Equal(new[] { true, false }, args.Conf.MemberList.Select(m => m.speak));
            // For this data, a member's name is expected to equal its mobile number.
            Assert.Equal("13900000002", args.Conf.MemberList[1].name);

            // The id "6" of the second parsed member should reach the request body as kicked_user.
            Assert.Equal(0, await client.RequetKickVideoConfUser("8001", MyHttpClient.VideoMemberMode.MemberID, args.Conf.MemberList[1].id));
            Assert.Equal(0, await client.ReuqestSetVideoConf("8001", MyHttpClient.VideoConfMode.AdminMode));

            JObject kick, mode;
            // Requests is filled on the server's thread, so it is read under the lock. Single also
            // asserts that each API path was requested exactly once.
            lock (server.Requests)
            {
                kick = server.Requests.Single(r => r.Item1 == "/apis/m1_video_member_manager/v1.0").Item2;
                mode = server.Requests.Single(r => r.Item1 == "/apis/m1_video_mode/v1.0").Item2;
            }
            Assert.Equal("m1_video_kicked_member", (string)kick["type"]);
            Assert.Equal("8001", (string)kick["confno"]);
            // Both VideoMemberMode.MemberID and VideoConfMode.AdminMode are expected to be sent as
            // the number 1.
            Assert.Equal(1, (int)kick["mode"]);
            Assert.Equal("6", (string)kick["kicked_user"]);
            Assert.Equal("8001", (string)mode["confno"]);
            Assert.Equal(1, (int)mode["mode"]);
        }
    }
}
