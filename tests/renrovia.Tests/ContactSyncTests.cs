using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Xunit;

namespace renrovia.Tests
{
    public class ContactSyncTests
    {
        private static void Execute(string dbPath, string sql)
        {
            using (var conn = new SQLiteConnection("Data Source=" + dbPath))
            {
                conn.Open();
                using (var command = new SQLiteCommand(sql, conn))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public async Task DirectoryZipFromAFullReloadIsReadByTheStore()
        {
            string root = Path.Combine(Path.GetTempPath(), "contactsync" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "zip");
            Directory.CreateDirectory(source);

            string company = Path.Combine(source, "company.db3");
            Execute(company, "Create Table CompanyInfo(ID INTEGER PRIMARY KEY AUTOINCREMENT,EnterCode varchar(256) NOT NULL,EnterName Text);" +
                "insert into CompanyInfo(EnterCode,EnterName) values('E1','Acme');");
            string contacts = Path.Combine(source, "E1.db3");
            Execute(contacts, "Create Table CompanyContact(ID INTEGER PRIMARY KEY AUTOINCREMENT,EnterCode varchar(256) NOT NULL,Name varchar(512),NodeID varchar(256),Mobile varchar(50),DepTab Text,EnterID varchar(256),Type INTEGER,ParentID varchar(256),Sex INTEGER,Sequence varchar(50),Email Text,Position Text,WPhone Text,FPhone Text,Visible INTEGER);" +
                "insert into CompanyContact(EnterCode,Name,NodeID,Mobile,DepTab,EnterID,Type,ParentID,Sex,Sequence,Email,Position,WPhone,FPhone,Visible) values('E1','Sales','d1','','Sales','E1',1,'0',0,'1','','','','',0);" +
                "insert into CompanyContact(EnterCode,Name,NodeID,Mobile,DepTab,EnterID,Type,ParentID,Sex,Sequence,Email,Position,WPhone,FPhone,Visible) values('E1','Zhang San','p1','13900000002|010','Sales','E1',2,'d1',1,'1','','','','',0);");
            string zip = Path.Combine(root, "CompanyContacts.zip");
            ZipFile.CreateFromDirectory(source, zip);

            var store = new MySQLiteClient();
            Global.ResourceDir = root + Path.DirectorySeparatorChar;
            Global.CurrentUserName = "13800000001";
            store.ReloadContact();
            Assert.True(store.UnZipCompanyContact(zip));

            var companies = store.QueryCompanyList();
            Assert.Equal("Acme", Assert.Single(companies).EnterName);
            var departments = await store.QueryCompanyContactList("E1", "0");
            Assert.Equal("d1", Assert.Single(departments).NodeID);
            var found = await store.QueryCompanyContacts("Zhang", 15);
            Assert.Equal("13900000002|010", Assert.Single(found).Mobile);
        }
    }
}
