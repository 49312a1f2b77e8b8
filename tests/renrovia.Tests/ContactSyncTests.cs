/*
 * Builds contact archives the way the server ships them and checks that MySQLiteClient unpacks and
 * queries them. Zip writes company.db3 with a CompanyInfo table plus one .db3 per enterprise code
 * holding a CompanyContact table, then zips the folder. The first test calls ReloadContact on a
 * store that has not been initialised before unpacking. The second test initialises the store
 * first, as at login, and then unpacks two successive archives into it. Global.ResourceDir and
 * CurrentUserName are process-wide, so each test sets them before the store's first call.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Xunit;

namespace renrovia.Tests
{
    public class ContactSyncTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance and therefore its own folder under the temp path.
        /// Dispose removes that folder with everything in it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "contactsync" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Each call opens its own connection. System.Data.SQLite creates a missing database file
        /// on Open, and one command may carry several statements separated by semicolons.
        /// </summary>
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

        /// <summary>
        /// In the rows these tests insert, a department has Type 1 and ParentID '0', and a person
        /// has Type 2 and the department's NodeID 'd1' as ParentID.
        /// </summary>
        private const string ContactTable = "Create Table CompanyContact(ID INTEGER PRIMARY KEY AUTOINCREMENT,EnterCode varchar(256) NOT NULL,Name varchar(512),NodeID varchar(256),Mobile varchar(50),DepTab Text,EnterID varchar(256),Type INTEGER,ParentID varchar(256),Sex INTEGER,Sequence varchar(50),Email Text,Position Text,WPhone Text,FPhone Text,Visible INTEGER);";

        /// <summary>
        /// Values are pasted into the SQL between single quotes, so names and numbers passed here
        /// must not contain a quote. Every person lands in department d1 with DepTab 'Sales'.
        /// </summary>
        private static string Person(string code, string name, string node, string mobile)
        {
            return "insert into CompanyContact(EnterCode,Name,NodeID,Mobile,DepTab,EnterID,Type,ParentID,Sex,Sequence,Email,Position,WPhone,FPhone,Visible) values('" +
                code + "','" + name + "','" + node + "','" + mobile + "','Sales','" + code + "',2,'d1',1,'1','','','','',0);";
        }

        /// <summary>
        /// The enterprises list must come in pairs of code and SQL. For example ("E1", sqlA, "E2",
        /// sqlB) gives E1.db3 and E2.db3 next to company.db3. The folder root/name and the file
        /// root/name.zip are created fresh, so each call in one test uses a different name (zip,
        /// v1, v2).
        /// </summary>
        private static string Zip(string root, string name, string companies, params string[] enterprises)
        {
            string source = Path.Combine(root, name);
            Directory.CreateDirectory(source);
            Execute(Path.Combine(source, "company.db3"), "Create Table CompanyInfo(ID INTEGER PRIMARY KEY AUTOINCREMENT,EnterCode varchar(256) NOT NULL,EnterName Text);" + companies);
            // The step of 2 walks the pairs: i = 0 takes the code at 0 and its SQL at 1, and i = 2
            // takes the next code at 2 and its SQL at 3.
            for (int i = 0; i < enterprises.Length; i += 2)
            {
                Execute(Path.Combine(source, enterprises[i] + ".db3"), ContactTable + enterprises[i + 1]);
            }
            string zip = Path.Combine(root, name + ".zip");
            // Without the base-directory flag the .db3 files sit at the root of the archive rather
            // than inside a folder named after name.
            ZipFile.CreateFromDirectory(source, zip);
            return zip;
        }

        [Fact]
        public async Task DirectoryZipFromAFullReloadIsReadByTheStore()
        {
            // E1 holds the department d1 under parent '0' and one person, p1, inside it. The
            // person's Mobile field carries two numbers joined by '|'.
            string zip = Zip(root, "zip", "insert into CompanyInfo(EnterCode,EnterName) values('E1','Acme');",
                "E1", "insert into CompanyContact(EnterCode,Name,NodeID,Mobile,DepTab,EnterID,Type,ParentID,Sex,Sequence,Email,Position,WPhone,FPhone,Visible) values('E1','Sales','d1','','Sales','E1',1,'0',0,'1','','','','',0);" +
                Person("E1", "Zhang San", "p1", "13900000002|010"));

            var store = new MySQLiteClient();
            Global.ResourceDir = root + Path.DirectorySeparatorChar;
            Global.CurrentUserName = "13800000001";
            store.ReloadContact();
            Assert.True(store.UnZipCompanyContact(zip));

            var companies = store.QueryCompanyList();
            Assert.Equal("Acme", Assert.Single(companies).EnterName);
            // With parent "0" the query returns the department level. The second test passes "d1"
            // to get the people inside that department.
            var departments = await store.QueryCompanyContactList("E1", "0");
            Assert.Equal("d1", Assert.Single(departments).NodeID);
            // The search matches "Zhang" in the name. DeptName comes back as 'Sales', which in
            // this data is both the person's DepTab and the department's Name. The mobile string,
            // '|' included, is returned exactly as stored.
            var found = Assert.Single(await store.QueryCompanyContacts("Zhang", 15));
            Assert.Equal("13900000002|010", found.Mobile);
            Assert.Equal("Sales", found.DeptName);
        }

        // Incremental sync (update button, XMPP type 32): the zip is unpacked into the folder the store
        // opened at login, while its company list is cached and an enterprise database is open.
        [Fact]
        public async Task IncrementalZipIsReadByTheStoreOpenedAtLogin()
        {
            Directory.CreateDirectory(root);
            // On Linux, .NET takes the per-user application data folder from XDG_CONFIG_HOME. This
            // keeps anything the store writes there inside root.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "cfg"));
            Global.ResourceDir = root + Path.DirectorySeparatorChar;
            Global.CurrentUserName = "13800000002";
            Global.CurrentEnterCode = "E1";
            var store = new MySQLiteClient();
            // Init runs before any archive exists, with CurrentEnterCode E1, as the store would be
            // opened at login.
            Assert.True(await store.Init());

            Assert.True(store.UnZipCompanyContact(Zip(root, "v1", "insert into CompanyInfo(EnterCode,EnterName) values('E1','Acme');",
                "E1", Person("E1", "Zhang San", "p1", "13900000002"))));
            Assert.Single(store.QueryCompanyList());
            Assert.Single(await store.QueryCompanyContactList("E1", "d1"));

            // The second archive adds enterprise E2 and a second E1 person. The same initialised
            // store must then see both changes, without Init being called again.
            Assert.True(store.UnZipCompanyContact(Zip(root, "v2", "insert into CompanyInfo(EnterCode,EnterName) values('E1','Acme'),('E2','Beta');",
                "E1", Person("E1", "Zhang San", "p1", "13900000002") + Person("E1", "Li Si", "p2", "13900000003"),
                "E2", Person("E2", "Wang Wu", "p3", "13900000004"))));
            // The codes come back in the order the CompanyInfo rows were inserted.
            Assert.Equal(new[] { "E1", "E2" }, store.GetCompanyEnterCode());
            Assert.Equal(2, (await store.QueryCompanyContactList("E1", "d1")).Count);
            Assert.Equal("13900000004", Assert.Single(await store.QueryCompanyContacts("Wang", 15)).Mobile);
            // A sender's name: the current company first, then the others.
            Assert.Equal("Wang Wu", store.QueryCompanyContactName("13900000004"));
            // UnInit closes the store before Dispose deletes the folder that holds its files.
            await store.UnInit();
        }
    }
}
