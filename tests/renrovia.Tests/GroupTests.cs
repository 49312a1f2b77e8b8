/*
 * Each test gets a new loopback server, temp folder and store. The constructor points JKPTService
 * at the server, sets the user and enterprise globals, blocks until store.Init succeeds and then
 * makes the store Global.SQLiteClient. Tests set server.Reply so that matching requests get a
 * success status and others a failing one. They check both the client's return value and the JSON
 * posted, taken from server.Requests, where Item2 is the parsed body. Some tests then carry on
 * into the store: adding and removing a room, renaming it through
 * XMPPClinet.UpdateChatroomSubject, and keeping a service account's name.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace renrovia.Tests
{
    /// <summary>
    /// Group and service-account requests (MyHttpClient against a loopback listener the settings
    /// point at) and what the store keeps of them, called as the windows and pages call them.
    /// </summary>
    public class GroupTests : IDisposable
    {
        private readonly LoopbackServer server = new LoopbackServer();
        /// <summary>
        /// The folder is unique per test instance and is removed in Dispose.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "groups-" + Guid.NewGuid().ToString("N"));
        private readonly MySQLiteClient store = new MySQLiteClient();
        private readonly MyHttpClient client;

        public GroupTests()
        {
            ConfigurationManager.AppSettings["JKPTService"] = "http://127.0.0.1:" + server.Port + "/apis/{0}/v{1}";
            client = new MyHttpClient();

            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "cfg"));
            Global.ResourceDir = dir + Path.DirectorySeparatorChar;
            Global.CurrentUserName = "13800000001";
            Global.CurrentEnterCode = "e1";
            // A constructor cannot await, so it blocks on Result. The assert stops the test here
            // if Init reports failure.
            Assert.True(store.Init().Result);
            // The rename test builds an XMPPClinet without passing it a store, yet its change
            // shows up in this store's GetChatroomName.
            Global.SQLiteClient = store;
        }

        public void Dispose()
        {
            server.Dispose();
            // The store is shut down, waiting for UnInit, before its folder is deleted.
            store.UnInit().Wait();
            Directory.Delete(dir, true);
        }

        // The group-creation window's location picker: the shipped provinces, each keyed to its cities.
        [Fact]
        public void LocationPickerListsComeFromTheShippedAddresses()
        {
            // Load fills Global.provinceList and Global.cityList, the latter keyed by province ID.
            // The assert requires a non-empty city list for every province loaded.
            Direction.DirectionData.Load();
            Assert.NotEmpty(Global.provinceList);
            Assert.All(Global.provinceList, province => Assert.NotEmpty(Global.cityList[province.ID]));
        }

        [Fact]
        public async Task InviteSendsTheMembersToTheRoom()
        {
            // Only room r1 is accepted, so the second call below, for r2, gets status 1.
            server.Reply = (path, req) => path == "/apis/osgroup_addrealmemeber/v1.0" && (string)req["account_chatroom"] == "r1@conference.im.chat.example"
                ? "{\"status\":0}" : "{\"status\":1}";

            Assert.Equal(0, await client.RequestAddChatroomMember("r1@conference.im.chat.example", "13800000001", new List<string> { "13900000001", "13900000002" }));
            // Single requires that the first call made exactly one request.
            JObject sent = server.Requests.Single().Item2;
            Assert.Equal("13800000001", (string)sent["account_owner"]);
            // The member list goes out as a JSON array, in the list's order.
            Assert.Equal(new[] { "13900000001", "13900000002" }, sent["users"].Select(u => (string)u));
            // A failing status is returned as a non-zero value, not mapped to a fixed code.
            Assert.NotEqual(0, await client.RequestAddChatroomMember("r2@conference.im.chat.example", "13800000001", new List<string> { "13900000001" }));
        }

        [Fact]
        public async Task QuitRemovesTheRoomAndDissolveSendsTheBareRoom()
        {
            string room = "r1@conference.im.chat.example";
            Assert.True(await store.AddChatroom(new ChatroomInfo { RoomJID = room, RoomName = "team" }));
            // Both the quit and the dissolution APIs answer status 0, so this one Reply serves the
            // whole test.
            server.Reply = (path, req) => path == "/apis/m1_chatroom_quit/v1.0" || path == "/apis/m1_chatroom_dissolution/v1.0" ? "{\"status\":0}" : "{\"status\":1}";

            // ChatPage.RemoveChatroomMemberAsync: the server first, then the store when it was oneself.
            Assert.Equal(0, await client.RequestQuitChatroom(room, "13800000001", "13800000001@im.chat.example"));
            // The quit body names the acting account as a bare number and the removed account as a
            // full JID.
            JObject quit = server.Requests.Last().Item2;
            Assert.Equal(room, (string)quit["roomjid"]);
            Assert.Equal("13800000001", (string)quit["op_account"]);
            Assert.Equal("13800000001@im.chat.example", (string)quit["remove_account"]);
            // RemoveChatroom returning true, followed by an empty list, shows the room added above
            // was deleted.
            Assert.True(await store.RemoveChatroom(room));
            Assert.Empty(await store.GetChatroomList());

            // ChatPage.ChatrootDissolution sends the room without its domain.
            Assert.True(client.RequestQueryChatroomdissolution("r1", "13800000001"));
            // The dissolution call returns a bool directly and sends the bare room r1 as roomname,
            // together with the owner.
            Assert.Equal("r1", (string)server.Requests.Last().Item2["roomname"]);
            Assert.Equal("13800000001", (string)server.Requests.Last().Item2["owner"]);
        }

        [Fact]
        public void RoleSetIsAcceptedOnlyOnStatusZero()
        {
            // Success here is the string "0". Only the role "owner" gets it.
            server.Reply = (path, req) => path == "/apis/m1_chatroom_role_set/v1.0" && (string)req["role"] == "owner" ? "{\"status\":\"0\"}" : "{\"status\":\"1\"}";

            Assert.True(client.SetChatroomRole("r1@conference.im.chat.example", "13800000001", "13900000001", "owner"));
            JObject sent = server.Requests.Single().Item2;
            Assert.Equal("r1@conference.im.chat.example", (string)sent["roomJID"]);
            Assert.Equal("13900000001", (string)sent["user"]);
            // sysflag is posted as a JSON boolean, and it is true for this call.
            Assert.True((bool)sent["sysflag"]);
            // Role "member" gets status "1", so SetChatroomRole returns false.
            Assert.False(client.SetChatroomRole("r1@conference.im.chat.example", "13800000001", "13900000001", "member"));
        }

        [Fact]
        public async Task RenameIsSentAndTheSubjectPushRenamesTheStoredRoom()
        {
            string room = "r1@conference.im.chat.example";
            server.Reply = (path, req) => path == "/apis/m1_group_update/v1.0" && (string)req["roomJID"] == room ? "{\"status\":0}" : "{\"status\":1}";
            // The new name is posted as subject to m1_group_update, keyed by the full room JID.
            Assert.True(await client.UpdateChatroomName(room, "新名字"));
            Assert.Equal("新名字", (string)server.Requests.Single().Item2["subject"]);

            Assert.True(await store.AddChatroom(new ChatroomInfo { RoomJID = room, RoomName = "旧名字" }));
            // This XMPPClinet is never connected. UpdateChatroomSubject is called directly, as an
            // incoming subject push would call it.
            XMPPClinet xmpp = new XMPPClinet();
            XMPPClinet.ChatroomSubjectChangedEventArgs changed = null;
            xmpp.ChatroomSubjectChangedEvent += (s, e) => changed = e;
            // The push is timestamped 10:00 UTC. The store name changes and the event carries the
            // room JID and its new name.
            await xmpp.UpdateChatroomSubject(room, "新名字", "2026-12-13T10:00:00Z");

            Assert.Equal("新名字", store.GetChatroomName(room));
            Assert.Equal(room, changed.roomjid);
            Assert.Equal("新名字", changed.roomname);
            // An older push does not undo the newer name.
            await xmpp.UpdateChatroomSubject(room, "旧名字", "2026-12-13T09:00:00Z");
            Assert.Equal("新名字", store.GetChatroomName(room));
        }

        [Fact]
        public async Task ServiceAccountListAndItsMenu()
        {
            // The account list is answered only for username 13800000001. The menu is answered
            // only for account gz_news asked by the same mobile.
            server.Reply = (path, req) =>
                path == "/apis/public_account_industryquery/v1.0" && (string)req["username"] == "13800000001"
                    ? "{\"status\":0,\"data\":[{\"pubaccount_id\":\"gz_news\",\"pubaccount_name\":\"新闻\",\"is_auth\":1,\"is_attend\":1}]}"
                : path == "/apis/public_account_menuquery/v1.0" && (string)req["pubaccountid"] == "gz_news" && (string)req["mobile"] == "13800000001"
                    ? "{\"status\":0,\"button\":[{\"type\":\"view\",\"name\":\"首页\",\"url\":\"http://127.0.0.1/news\"}," +
                      "{\"name\":\"更多\",\"sub_button\":[{\"type\":\"click\",\"name\":\"签到\",\"key\":\"sign\"}]}]}"
                : "{\"status\":1}";

            MyHttpClient.PublicAccountListEventArg list = await client.GetPublicAccountList("13800000001");
            Assert.Equal(0, list.status);
            // pubaccount_id is read into AccountID and pubaccount_name into Name.
            PulicAccountInfo info = Assert.Single(list.InfoList);
            Assert.Equal("gz_news", info.AccountID);
            Assert.Equal("新闻", info.Name);

            // ChatPage.ChangeServiceAccount asks for the menu of a listed account.
            List<PublicMenuInfo> menu = await client.GetPublicMenu(info.AccountID, "13800000001");
            // The first button has no sub_button, so HasChildren is false. The second button's
            // sub_button array becomes its SubMenuList, here a single click item with key "sign".
            Assert.Equal(2, menu.Count);
            Assert.Equal("view", menu[0].type);
            Assert.Equal("http://127.0.0.1/news", menu[0].url);
            Assert.False(menu[0].HasChildren);
            Assert.True(menu[1].HasChildren);
            Assert.Equal("click", menu[1].SubMenuList[0].type);
            Assert.Equal("sign", menu[1].SubMenuList[0].key);
        }

        [Fact]
        public async Task FeedbackAccountNameIsAskedOnceAndKept()
        {
            server.Reply = (path, req) => path == "/apis/public_account_getdetail/v1.0" && (string)req["pubaccount_id"] == "gz_feedback_service"
                ? "{\"status\":0,\"pubaccount_id\":\"gz_feedback_service\",\"pubaccount_name\":\"意见反馈\",\"pubaccount_desc\":\"\",\"is_auth\":1,\"is_receive\":1}"
                : "{\"status\":1}";

            // MyMessageHandler.PublicAccount: the store first, the server when the store has no name.
            Assert.Equal("", store.QueryGZAccount("gz_feedback_service").Name);
            // This call returns its result directly, not a Task.
            MyHttpClient.PublicAccountInfoEventArg args = client.RequestQueryGZAccountAsyn("13800000001", "gz_feedback_service");
            Assert.Equal("意见反馈", args.info.Name);
            // Once inserted, the server's name is what QueryGZAccount returns for the account.
            Assert.True(await store.InsertGZAccount(args.info));
            Assert.Equal("意见反馈", store.QueryGZAccount("gz_feedback_service").Name);
        }
    }
}
