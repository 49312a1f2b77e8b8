using System;
using System.Collections.Generic;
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
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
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
        public void RoomIsAddedRenamedAndListed()
        {
            string room = "dev@conference.im.chat.example";
            Assert.True(client.AddChatroom(new ChatroomInfo { RoomJID = room, RoomName = "项目组", MemberCount = 3 }).Result);
            Assert.True(client.AddChatroom(new ChatroomInfo { RoomJID = room, RoomName = "项目组", MemberCount = 4 }).Result);
            Assert.True(client.UpdateChatroom(room, "新项目组", "2").Result);

            Assert.Equal("新项目组", client.GetChatroomName(room));
            var rooms = client.GetChatroomList().Result;
            Assert.Equal(4, Assert.Single(rooms).MemberCount);
            Assert.Single(client.GetChatroomListByValue("新项目").Result);
        }

        [Fact]
        public void CompanyContactsAreFoundByMobileAndSearch()
        {
            Assert.True(client.AddCompany(new CompanyInfo { EnterCode = "e1", EnterName = "公司" }).Result);
            var dept = new CompanyContact { EnterCode = "e1", Name = "研发部", NodeID = "10", ParentID = "0", Type = 1 };
            var person = new CompanyContact { EnterCode = "e1", Name = "张三", NodeID = "11", ParentID = "10", Type = 2, Mobile = "13900000001", Sex = 1 };
            Assert.True(client.InsertCompanyContacts(new List<CompanyContact> { dept, person }, "e1").Result);

            Assert.Equal("张三", client.QueryCompanyContactName("13900000001"));
            var found = Assert.Single(client.QueryCompanyContacts("张", 15).Result);
            Assert.Equal("研发部", found.DeptName);
            Assert.Equal(new[] { "10" }, client.QueryCompanyContactList("e1", "0").Result.Select(c => c.NodeID));
        }

        [Fact]
        public void AddCompanyContactReportsFailureWhenNoCompanyIsOpen()
        {
            Assert.False(client.AddCompanyContact(new List<CompanyContact> { new CompanyContact() }, "e9").Result);
        }

        [Fact]
        public void AppIsAddedUpdatedListedAndDeleted()
        {
            var app = new AppInfo { AppID = "a1", AppName = "考勤", AppVersion = "1.0", AttrCode = "100" };
            client.AddApp(app).Wait();
            app.AppVersion = "1.1";
            client.AddApp(app).Wait();

            Assert.Equal("1.1", Assert.Single(client.GetAppList(0).Result).AppVersion);
            Assert.Empty(client.GetAppList(1).Result);
            Assert.True(client.DeleteApp("a1").Result);
            Assert.Empty(client.GetAppList(0).Result);
        }

        [Fact]
        public void AvatarPathIsStoredAndRead()
        {
            Assert.True(client.InitAvater().Result);
            Assert.True(client.InsertAvater("13900000001", "a.png", "1").Result);
            Assert.True(client.InsertAvater("13900000001", "b.png", "2").Result);
            Assert.Equal("b.png", client.GetAvater("13900000001"));
            Assert.Equal(string.Empty, client.GetAvater("13900000002"));
        }

        [Fact]
        public void MissingConversationIsEmpty()
        {
            Assert.Empty(client.GetMessageRecord("13900000009", 0, 20).Result);
            Assert.Equal(0, client.GetMessageCount("13900000009").Result);
            Assert.False(client.IsExsitMessage("13900000009", "m1"));
        }
    }
}
