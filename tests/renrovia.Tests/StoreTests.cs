/*
 * Each test instance gets its own temporary folder as ResourceDir, a fixed current user and
 * enterprise code, and an initialised MySQLiteClient. The client is released by UnInit before the
 * folder is deleted. Most calls return tasks and are blocked on with .Result or .Wait(). Adding
 * the same key twice checks that the store updates the row instead of duplicating it. The history
 * test writes a row straight into the conversation's SQLite file to check that the client reads
 * what is stored there.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using renrovia;
using Xunit;

namespace renrovia.Tests
{
    // The local store (MySQLiteClient) on a temporary Global.ResourceDir, called as the program calls it.
    // MessageData, MessageCenterRecord and ChatroomMemberInfo build WPF objects, so the message,
    // message-centre and member paths cannot run here.
    public class StoreTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
        private readonly MySQLiteClient client = new MySQLiteClient();

        public StoreTests()
        {
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "cfg"));
            Global.ResourceDir = dir + Path.DirectorySeparatorChar;
            Global.CurrentUserName = "13800000000";
            Global.CurrentEnterCode = "e1";
            Assert.True(client.Init().Result);
        }

        public void Dispose()
        {
            client.UnInit().Wait();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RoomIsAddedUpdatedListedAndFound()
        {
            string room = "dev@conference.im.chat.example";
            Assert.True(client.AddChatroom(new ChatroomInfo { RoomJID = room, RoomName = "项目组", MemberCount = 3 }).Result);
            // The same RoomJID a second time updates the member count rather than adding a second
            // room, as the single-room check below requires.
            Assert.True(client.AddChatroom(new ChatroomInfo { RoomJID = room, RoomName = "项目组", MemberCount = 4 }).Result);

            var rooms = client.GetChatroomList().Result;
            Assert.Equal(4, Assert.Single(rooms).MemberCount);
            // A partial name match on 项目 finds the room.
            Assert.Single(client.GetChatroomListByValue("项目").Result);
        }

        [Fact]
        public void AppIsAddedUpdatedListedAndDeleted()
        {
            var app = new AppInfo { AppID = "a1", AppName = "考勤", AppVersion = "1.0", AttrCode = "100" };
            client.AddApp(app).Wait();
            app.AppVersion = "1.1";
            // Adding the same AppID again replaces its version.
            client.AddApp(app).Wait();

            Assert.Equal("1.1", Assert.Single(client.GetAppList(0).Result).AppVersion);
            // The app is listed under argument 0 but not under 1, and DeleteApp empties the list.
            Assert.Empty(client.GetAppList(1).Result);
            Assert.True(client.DeleteApp("a1").Result);
            Assert.Empty(client.GetAppList(0).Result);
        }

        [Fact]
        public void AvatarPathIsStoredAndRead()
        {
            // InitAvater runs before the other avatar calls; a second insert for the same account
            // replaces its path, and an unknown account gives an empty string.
            Assert.True(client.InitAvater().Result);
            Assert.True(client.InsertAvater("13900000001", "a.png", "1").Result);
            Assert.True(client.InsertAvater("13900000001", "b.png", "2").Result);
            Assert.Equal("b.png", client.GetAvater("13900000001"));
            Assert.Equal(string.Empty, client.GetAvater("13900000002"));
        }

        // ChatPage.ChangeChatAccount / AllHistory: a conversation's history database is made on first use,
        // and the messages stored in it are counted and found by id.
        [Fact]
        public void ConversationHistoryIsMadeOnFirstUseAndCountsItsMessages()
        {
            // These first reads on an unseen account create its history database, which the file
            // search below depends on.
            Assert.Empty(client.GetMessageRecord("13900000009", 0, 20).Result);
            Assert.Equal(0, client.GetMessageCount("13900000009").Result);
            Assert.False(client.IsExsitMessage("13900000009", "m1"));

            // The file is found by name suffix anywhere under dir, because the test does not fix
            // which subfolder the store uses.
            string history = Directory.GetFiles(dir, "*13900000009.db3", SearchOption.AllDirectories).Single();
            using (var conn = new SQLiteConnection("Data Source=" + history))
            {
                conn.Open();
                // The row is inserted directly with only the needed columns, so the count and
                // lookup below read what is on disk rather than what the client wrote.
                new SQLiteCommand("insert into MessageRecord(UID,SendAccount,MemberAccount,Message) values('m1','13900000009','13800000000','hi');", conn).ExecuteNonQuery();
            }
            Assert.Equal(1, client.GetMessageCount("13900000009").Result);
            Assert.True(client.IsExsitMessage("13900000009", "m1"));
        }
    }
}
