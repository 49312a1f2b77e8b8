/*
 * Keeps one SQLite contact database per company, a shared list of companies, and public-account
 * (GZAccount) records, and answers lookups on them for the rest of the client. InitSQL opens or
 * creates a .db3 file and brings its schema up to date. GetCompanyContactSQLConnection keeps one
 * such connection per enterCode in the locked CompanyContactSQL map, and every per-company contact
 * query goes through that lookup, so asking about a company with no file creates an empty one.
 * Company rows come from CompanyInfoSQL and are cached in _companyList, which QueryCompanyList and
 * QueryCompanys fill and AddCompany empties. Name lookup and text search walk that company list,
 * querying each company's file in turn, and search paging is carried in ref index and start
 * values. Most methods log failures and return null, false, an empty list or a blank object
 * instead of throwing.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace renrovia
{
    public partial class MySQLiteClient
    {
        /// <summary>
        /// init the sql of the local 
        /// </summary>
        /// <param name="path">The path of the sql</param>
        /// <param name="name">The name of the sql</param>
        /// <param name="type">The type of the sql table</param>
        private SQLiteConnection InitSQL(string path, string name, SQLType type)
        {
            // conn stays null until the object is built, so a failure in CreateFile returns null,
            // while a failure after construction returns the connection as it stands, possibly
            // already open.
            SQLiteConnection conn = null;
            try
            {
                // The file is named after name inside path; for example, path C:\data and name E01
                // give C:\data\E01.db3.
                string databasePath = path + "\\" + name + ".db3";
                // Set only when the file is created here, because a fresh file from CreateFile
                // holds no tables yet.
                bool bNeedCreateTable = false;
                if (!System.IO.File.Exists(databasePath))
                {
                    SQLiteConnection.CreateFile(databasePath);
                    bNeedCreateTable = true;
                }

                conn = new SQLiteConnection();
                SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
                builder.DataSource = databasePath;
                conn.ConnectionString = builder.ToString();
                // The connection is opened before any schema work and stays open for the caller,
                // who owns it from then on; only the command below is disposed.
                conn.Open();
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    if (bNeedCreateTable)
                    {
                        // Only one statement runs per call. A new file gets the full current
                        // schema, including Visible and QuadatecAt, so no ALTER is needed for it.
                        // Types not listed here leave CommandText empty, and nothing runs.
                        switch (type)
                        {
                            case SQLType.CompanyInfo:
                                // CompanyInfo rows are read by position in QueryCompanyList (0 ID,
                                // 1 EnterCode, 2 EnterName), so this column order must not change.
                                command.CommandText = "Create Table CompanyInfo(ID INTEGER PRIMARY KEY AUTOINCREMENT,EnterCode varchar(256) NOT NULL,EnterName Text);";
                                break;
                            case SQLType.CompanyContact:
                                // Contact readers map columns 0 to 15 by index in exactly this
                                // order, with Visible last at 15; inserting a column in the middle
                                // would shift every GetString and GetInt32 call.
                                command.CommandText = "Create Table CompanyContact(ID INTEGER PRIMARY KEY AUTOINCREMENT,EnterCode varchar(256) NOT NULL,Name varchar(512),NodeID varchar(256),Mobile varchar(50),DepTab Text,EnterID varchar(256),Type INTEGER,ParentID varchar(256),Sex INTEGER,Sequence varchar(50),Email Text,Position Text,WPhone Text,FPhone Text,Visible INTEGER);";
                                break;
                            case SQLType.History:
                                // QuadatecAt is the last column here, the same column the ALTER
                                // below adds to older files.
                                command.CommandText = "Create Table MessageRecord(ID INTEGER PRIMARY KEY AUTOINCREMENT,UID varchar(256) NOT NULL,SendAccount varchar(512) Not NULL,MemberAccount varchar(50) Not NULL,SendName Text,Message Text,SendStatus INTEGER,SendStatusDesc varchar(128),SendTime varchar(128),DeviceType varchar(128),Direction INTEGER,Type INTEGER,HasRead INTEGER,EnterCode varchar(256),UrgeStatus INTEGER,QuadatecAt Text);";
                                break;
                            case SQLType.Chatroom:
                                command.CommandText = "Create Table ChatroomMemberInfo(ID INTEGER PRIMARY KEY AUTOINCREMENT,UserJID varchar(512) NOT NULL,Nick text,UserRole varchar(512));";
                                break;
                            case SQLType.FriendsCircle:
                                // Unlike the other tables, DynamicRecord keys on a varchar ID
                                // supplied with the row instead of an autoincrement integer.
                                command.CommandText = "Create Table DynamicRecord(ID varchar(50) PRIMARY KEY,FeedId varchar(50) NOT NULL,Mobile varchar(50) Not NULL,Content Text,CreateTime INTEGER,Type INTEGER,HasRead INTEGER);";
                                break;
                            default:
                                break;
                        }

                    }
                    else
                    {
                        // An existing file may predate the Visible and QuadatecAt columns, so the
                        // ALTER is tried on every open. Once the column exists, SQLite rejects it
                        // with "duplicate column name", and the catch below treats that as
                        // success.
                        if (type == SQLType.CompanyContact)
                        {
                            command.CommandText = "Alter Table CompanyContact add Visible INTEGER";
                        }
                        if (type == SQLType.History)
                        {
                            command.CommandText = "Alter Table MessageRecord add QuadatecAt Text";
                        }
                    }
                    // For an existing file whose type has no ALTER, CommandText stays empty and
                    // this check skips execution.
                    if (!string.IsNullOrEmpty(command.CommandText))
                    {
                        command.ExecuteNonQuery(); 
                    }
                }
            }
            catch (Exception ex)
            {
                // The match depends on the text of SQLite's error message. Any other failure,
                // including a failed CREATE TABLE, is only logged, and the connection is still
                // returned at the end.
                if (ex.Message.Contains("duplicate column name: Visible") ||ex.Message.Contains("duplicate column name: QuadatecAt"))
                {
                    //该列已存在 不需要任何处理
                    return conn;
                }
                // Only the stack trace is logged here, not the exception message.
                Global.log.Error("init sql failed,the reason is:" + ex.StackTrace);
            }
            return conn;
        }

        /// <summary>
        /// Insert the gzAccount info to the sql.
        /// </summary>
        public async Task<bool> InsertGZAccount(PulicAccountInfo info)
        {

            // The method contains no await, so it runs synchronously on the caller's thread and
            // returns an already-completed task.
            try
            {
                // With no GZAccount connection the insert is skipped and reported as false, the
                // same result as a failed insert.
                if (GZAccountSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand command = new SQLiteCommand(GZAccountSQL))
                {
                    // Each call adds a new row, and no check for an existing AccountID is made
                    // here. Values are bound as parameters, so text containing quotes is stored as
                    // given.
                    command.CommandText = "insert into GZAccount(AccountID,Name,Desc,IsAuth,IsReceive,isAttend) Values(@AccountID,@Name,@Desc,@IsAuth,@IsReceive,@isAttend);";
                    command.Parameters.Add(new SQLiteParameter("@AccountID", info.AccountID));
                    command.Parameters.Add(new SQLiteParameter("@Name", info.Name));
                    command.Parameters.Add(new SQLiteParameter("@Desc", info.Desc));
                    command.Parameters.Add(new SQLiteParameter("@IsAuth", info.IsAuth));
                    command.Parameters.Add(new SQLiteParameter("@IsReceive", info.IsReceive));
                    command.Parameters.Add(new SQLiteParameter("@isAttend", info.IsAttend));
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("update GZAccount sql failed,the reason is:" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Query the gzaccount info 
        /// </summary>
        /// <param name="AccountID">The account ID of the public account.</param>
        public PulicAccountInfo QueryGZAccount(string AccountID)
        {
            // A blank PulicAccountInfo is returned when there is no connection, no matching row or
            // an error, so callers cannot tell these cases apart from the result.
            PulicAccountInfo info = new PulicAccountInfo();
            try
            {
                if (GZAccountSQL == null)
                {
                    return info;
                }
                using (SQLiteCommand command = new SQLiteCommand(GZAccountSQL))
                {
                    command.CommandText = "select * from GZAccount where AccountID=@AccountID;";
                    command.Parameters.Add(new SQLiteParameter("@AccountID", AccountID));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Only the first matching row is used.
                        if (reader.Read())
                        {
                            // Reading starts at index 1 and skips column 0, so AccountID, Name,
                            // Desc, IsAuth, IsReceive and isAttend must sit at positions 1 to 6. A
                            // NULL in any of them makes the Get call throw, which leaves info
                            // partly filled.
                            info.AccountID = reader.GetString(1);
                            info.Name = reader.GetString(2);
                            info.Desc = reader.GetString(3);
                            info.IsAuth = reader.GetInt32(4);
                            info.IsReceive = reader.GetInt32(5);
                            info.IsAttend =reader.GetInt32(6);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query gzAccount info failed,the reason is:" + ex.Message);

            }
            return info;
        }

        /// <summary>
        /// get the CompanyContact sql connection through the enterCode
        /// </summary>
        private SQLiteConnection GetCompanyContactSQLConnection(string enterCode)
        {
            SQLiteConnection conn = null;
            // This runs before the map is locked or read.
            InitCompanyContactSQL();
            // The lock makes the lookup and the add a single step, so two threads asking for the
            // same new enterCode cannot both open the file and both call Add with the same key.
            lock (CompanyContactSQL)
            {
                if (CompanyContactSQL.ContainsKey(enterCode))
                {
                    conn = CompanyContactSQL[enterCode] as SQLiteConnection;
                }
                else
                {
                    // A missing company file is created and its contact table is built by InitSQL.
                    // The connection stays cached for later calls and is not closed here.
                    conn = InitSQL(CompanyContactPath, enterCode, SQLType.CompanyContact);
                    // A null connection is not cached, so the next call for this enterCode tries
                    // InitSQL again.
                    if (conn != null)
                    {
                        CompanyContactSQL.Add(enterCode, conn);
                    }
                }
            }
            return conn;
        }

        /// <summary>
        /// Query the current department has children node.
        /// </summary>
        /// <param name="enterCode">The coding of the company.</param>
        /// <param name="parentId">The node id of company</param>
        public bool HasChilden(string enterCode, string parentId)
        {
            bool has = false;
            try
            {
                SQLiteConnection conn = GetCompanyContactSQLConnection(enterCode);
                if (conn == null)
                {
                    return false;
                }
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    // Any row whose ParentID equals parentId counts as a child. Read is called
                    // once, so the method tests for existence only and does not count.
                    command.CommandText = "select * from CompanyContact where EnterCode=@Entercode and ParentID=@ParentID;";
                    command.Parameters.Add(new SQLiteParameter("@Entercode", enterCode));
                    command.Parameters.Add(new SQLiteParameter("@ParentID", parentId));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            has = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query the sql of company contact exsit failed,the reason is:" + ex.Message);
                has = false;
            }
            return has;
        }

        /// <summary>
        /// Query the company contact list
        /// </summary>
        /// <param name="enterCode">The coding of the company</param>
        public List<string> GetCompanyContactList(string enterCode)
        {
            // The result is null when the connection is missing or the query fails, and an empty
            // list when the company has no Type 2 rows.
            List<string> list = null;
            try
            {
                SQLiteConnection conn = GetCompanyContactSQLConnection(enterCode);
                if (conn == null)
                {
                    return null;
                }
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    // Only rows with Type 2 are returned.
                    command.CommandText = "select * from CompanyContact where EnterCode=@Entercode and type=2;";
                    command.Parameters.Add(new SQLiteParameter("@Entercode", enterCode));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        list = new List<string>();
                        while (reader.Read())
                        {
                            // Column 4 is Mobile, so the list holds mobile numbers, not names or
                            // IDs.
                            string m = reader.GetString(4);
                            list.Add(m);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query  company ID" + enterCode + " failed,the reason is:" + ex.Message);
                list = null;
            }
            return list;
        }


        /// <summary>
        /// Query the all of company info list.
        /// </summary>
        public List<CompanyInfo> QueryCompanyList()
        {
            try
            {
                // _companyList acts as a cache. Once it holds any company, the database is not
                // read again here. AddCompany empties this list after inserting, so the next call
                // reloads it. The shared list instance itself is returned, so changes made by a caller
                // show up in later calls.
                if (_companyList.Count != 0)
                {
                    return _companyList; 
                }
                // This check is reached only when the cache is empty. With no CompanyInfo
                // connection the result is null, unlike the empty list returned after a failed
                // read.
                if (CompanyInfoSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand command = new SQLiteCommand(CompanyInfoSQL))
                {
                    command.CommandText = "select * from CompanyInfo;";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            CompanyInfo company = new CompanyInfo();
                            company.ID = reader.GetInt32(0);
                            // EnterCode is declared NOT NULL, so it is read without a NULL check.
                            company.EnterCode = reader.GetString(1);
                            // The schema allows a NULL EnterName, which is read as an empty
                            // string.
                            company.EnterName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                            _companyList.Add(company);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("get company info list failed,the reason is:" + ex.Message);
                // Clearing drops the rows added before the failure, so a half-read list is never
                // served from the cache later. The now-empty list itself is returned.
                _companyList.Clear();
            }
            return _companyList;
        }
        /// <summary>
        /// Repeats the steps of QueryCompanyList on the same _companyList, so a load by either
        /// method also serves the other.
        /// </summary>
        public List<CompanyInfo> QueryCompanys()
        {
            try
            {
                if (_companyList.Count != 0)
                {
                    return _companyList;
                }
                if (CompanyInfoSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand command = new SQLiteCommand(CompanyInfoSQL))
                {
                    command.CommandText = "select * from CompanyInfo;";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {

                        while (reader.Read())
                        {
                            CompanyInfo company = new CompanyInfo();
                            company.ID = reader.GetInt32(0);
                            company.EnterCode = reader.GetString(1);
                            company.EnterName = reader.IsDBNull(2) ? string.Empty : reader.GetString(2);
                            _companyList.Add(company);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("get company info list failed,the reason is:" + ex.Message);
                _companyList.Clear();
            }
            return _companyList;
        }
        /// <summary>
        /// Query the company's contact list.
        /// </summary>
        /// <param name="enterCode">The coding of the company</param>
        /// <param name="parentId">the ID of the parent of the node in the company.</param>
        public async Task<List<CompanyContact>> QueryCompanyContactList(string enterCode, string parentId)
        {
            // Unlike the other contact lookups, a failed read keeps and returns the rows gathered
            // before the error. Null comes only from a missing connection. The method has no await
            // and completes synchronously.
            List<CompanyContact> list = new List<CompanyContact>();
            try
            {
                SQLiteConnection conn = GetCompanyContactSQLConnection(enterCode);
                if (conn == null)
                {
                    return null;
                }
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    // Rows are picked by ParentID, giving the direct children of node parentId.
                    // There is no ORDER BY, so the order is whatever SQLite returns.
                    command.CommandText = "select * from CompanyContact where EnterCode=@Entercode and ParentID=@ParentID;";
                    command.Parameters.Add(new SQLiteParameter("@Entercode", enterCode));
                    command.Parameters.Add(new SQLiteParameter("@ParentID", parentId));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            CompanyContact contact = new CompanyContact();
                            contact.ID = reader.GetInt32(0);
                            contact.EnterCode = reader.GetString(1);
                            // Columns 2 to 14 are read with GetString or GetInt32 and must not be
                            // NULL. A NULL throws, ends the loop and lands in the catch.
                            contact.Name = reader.GetString(2);
                            contact.NodeID = reader.GetString(3);
                            contact.Mobile = reader.GetString(4);
                            contact.DepTab = reader.GetString(5);
                            contact.EnterID = reader.GetString(6);
                            contact.Type = reader.GetInt32(7);
                            contact.ParentID = reader.GetString(8);
                            contact.Sex = reader.GetInt32(9);
                            contact.Sequence = reader.GetString(10);
                            contact.Email = reader.GetString(11);
                            contact.Position = reader.GetString(12);
                            contact.WPhone = reader.GetString(13);
                            contact.FPhone = reader.GetString(14);
                            // Visible can be NULL in rows that existed before the column was added
                            // by the ALTER in InitSQL, so NULL is read as 0.
                            if (!reader.IsDBNull(15))
                            {
                                contact.Visible = reader.GetInt32(15);
                            }
                            else
                            {
                                contact.Visible = 0;
                            }
                            list.Add(contact);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query parentID " + parentId + " company ID" + enterCode + " failed,the reason is:" + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// Query the detail info of the contact through distinguishing the enterCode and the mobile
        /// </summary>
        /// <param name="enterCode">The coding of the company</param>
        /// <param name="mobile">The phone to sign the contact</param>
        public CompanyContact QueryCompanyContact(string enterCode, string mobile)
        {
            // Stays null when no row matches the mobile, when there is no connection, or when
            // reading fails.
            CompanyContact contact = null;
            try
            {
                SQLiteConnection conn = GetCompanyContactSQLConnection(enterCode);
                if (conn == null)
                {
                    return null;
                }
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    // Only the first row for this mobile is used, even if several match.
                    command.CommandText = "select * from CompanyContact where EnterCode=@Entercode and Mobile=@Mobile;";
                    command.Parameters.Add(new SQLiteParameter("@Entercode", enterCode));
                    command.Parameters.Add(new SQLiteParameter("@Mobile", mobile));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {

                            contact = new CompanyContact();
                            contact.ID = reader.GetInt32(0);
                            contact.EnterCode = reader.GetString(1);
                            contact.Name = reader.GetString(2);
                            contact.NodeID = reader.GetString(3);
                            contact.Mobile = reader.GetString(4);
                            contact.DepTab = reader.GetString(5);
                            contact.EnterID = reader.GetString(6);
                            contact.Type = reader.GetInt32(7);
                            contact.ParentID = reader.GetString(8);
                            contact.Sex = reader.GetInt32(9);
                            contact.Sequence = reader.GetString(10);
                            contact.Email = reader.GetString(11);
                            contact.Position = reader.GetString(12);
                            contact.WPhone = reader.GetString(13);
                            contact.FPhone = reader.GetString(14);
                            if (!reader.IsDBNull(15))
                            {
                                contact.Visible = reader.GetInt32(15);
                            }
                            else
                            {
                                contact.Visible = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query the contact with mobile " + mobile + " in company " + enterCode + " failed,the reason is:" + ex.Message);
                contact = null;
            }
            return contact;
        }
        /// <summary>
        /// Query the contact name with the mobile phone of the contact
        /// </summary>
        /// <param name="mobile">The mobile phone of the contact.</param>
        /// <returns>Contact name</returns>
        public string QueryCompanyContactName(string mobile)
        {
            // Returns null when no companies are known or when the mobile matches in none of them.
            string contactName = null;
            string noteid = string.Empty;
            // Uses QueryCompanyList, so the search runs over the cached company list.
            List<CompanyInfo> list = QueryCompanyList();
            if (list == null)
            {
                return null;
            }
            if (list.Count <= 0)
            {
                return null;
            }
            // The current company is searched first. Its enterCode is tried even if it is absent
            // from the list.
            contactName = GetContactName(mobile, Global.CurrentEnterCode, ref noteid);
            if (string.IsNullOrEmpty(contactName))
            {
                foreach (CompanyInfo info in list)
                {
                    // Skips the current company, which was already searched above, so its file is
                    // not queried twice.
                    if (info.EnterCode == Global.CurrentEnterCode)
                    {
                        continue;
                    }
                    contactName = GetContactName(mobile, info.EnterCode, ref noteid);
                    // The first company that gives a non-empty name wins, and later companies are
                    // not searched.
                    if (!string.IsNullOrEmpty(contactName))
                    {
                        return contactName;
                    }
                }
            }
            return contactName;
        }

        /// <summary>
        /// Query the contact name with the mobile phone of the contact
        /// </summary>
        /// <param name="mobile">The mobile phone of the contact.</param>
        /// <returns>Contact name</returns>
        public string QueryCompanyContactName(string mobile, ref string noteid)
        {
            string contactName = null;
            // Same search order as the one-argument overload, but the company list comes from
            // QueryCompanys and noteid is handed back to the caller.
            List<CompanyInfo> list = QueryCompanys();
            if (list == null)
            {
                return null;
            }
            if (list.Count <= 0)
            {
                return null;
            }
            // Each GetContactName call that finds a row overwrites noteid with that row's EnterID.
            // After a match, noteid belongs to the matched row. With no match, it keeps the
            // caller's value unless a row with an empty name was found along the way.
            contactName = GetContactName(mobile, Global.CurrentEnterCode, ref noteid);
            if (string.IsNullOrEmpty(contactName))
            {
                foreach (CompanyInfo info in list)
                {
                    if (info.EnterCode == Global.CurrentEnterCode)
                    {
                        continue;
                    }
                    contactName = GetContactName(mobile, info.EnterCode, ref noteid);
                    if (!string.IsNullOrEmpty(contactName))
                    {
                        return contactName;
                    }
                }
            }
            return contactName;
        }
        /// <summary>
        /// Get the name of contact in the indicate company
        /// </summary>
        /// <param name="mobile">The mobile of contact</param>
        /// <param name="enterCode">The company the contact belongs to</param>
        private string GetContactName(string mobile, string enterCode, ref string noteid)
        {
            try
            {
                string contactName = null;
                // Goes through the per-company connection cache, so looking up a company that has
                // no file yet creates an empty one.
                SQLiteConnection conn = GetCompanyContactSQLConnection(enterCode);
                if (conn == null)
                {
                    return null;
                }
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    command.CommandText = "select * from CompanyContact where EnterCode=@Entercode and Mobile = @Mobile;";
                    command.Parameters.Add(new SQLiteParameter("@Entercode", enterCode));
                    command.Parameters.Add(new SQLiteParameter("@Mobile", mobile));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Column 2 is Name, and column 6 is EnterID, which is what the noteid
                            // reference receives.
                            contactName = reader.GetString(2);
                            noteid = reader.GetString(6);
                        }
                        // Returns null when no row matched, leaving noteid unchanged.
                        return contactName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at Info level and treated as no match.
                Global.log.Info("query the name of mobile " + mobile + " failed,the reason is:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Query thr company detail info with the company code and company id.
        /// </summary>
        public async Task<CompanyContact> QueryCompanyConactById(string enterCode, string id, int type = 2)
        {
            CompanyContact contact = null;
            try
            {
                // The method has no await, so the lookup runs synchronously before the task is
                // returned.
                SQLiteConnection conn = GetCompanyContactSQLConnection(enterCode);
                if (conn == null)
                {
                    return null;
                }
                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    // The filter uses NodeID and Type only. enterCode just chooses which company
                    // file is queried.
                    command.CommandText = "select * from CompanyContact where NodeID=@id and Type=@type;";
                    // type defaults to 2, the same Type value that GetCompanyContactList and the
                    // text search filter on.
                    command.Parameters.Add(new SQLiteParameter("@id", id));
                    command.Parameters.Add(new SQLiteParameter("@type", type));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {

                            contact = new CompanyContact();
                            contact.ID = reader.GetInt32(0);
                            contact.EnterCode = reader.GetString(1);
                            contact.Name = reader.GetString(2);
                            contact.NodeID = reader.GetString(3);
                            contact.Mobile = reader.GetString(4);
                            contact.DepTab = reader.GetString(5);
                            contact.EnterID = reader.GetString(6);
                            contact.Type = reader.GetInt32(7);
                            contact.ParentID = reader.GetString(8);
                            contact.Sex = reader.GetInt32(9);
                            contact.Sequence = reader.GetString(10);
                            contact.Email = reader.GetString(11);
                            contact.Position = reader.GetString(12);
                            contact.WPhone = reader.GetString(13);
                            contact.FPhone = reader.GetString(14);
                            if (!reader.IsDBNull(15))
                            {
                                contact.Visible = reader.GetInt32(15);
                            }
                            else
                            {
                                contact.Visible = 0;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query the id " + id + " in company " + enterCode + " failed,the reason is:" + ex.Message);
                contact = null;
            }
            return contact;
        }

        /// <summary>
        /// Query the contacts with the condition
        /// </summary>
        /// <param name="value">The condition to search the contact in the local</param>
        /// <param name="count">the query count at the first.</param>
        /// <returns>The all of the contact list reached the condition</returns>
        public async Task<List<CompanyContact>> QueryCompanyContacts(string value, int count)
        {
            List<CompanyContact> list = new List<CompanyContact>();
            int start = 0;
            int index = 0;
            // With no known companies the result is null, not an empty list. The method has no
            // await and completes synchronously.
            List<string> entercodes = GetCompanyEnterCode();
            if (entercodes == null || entercodes.Count == 0)
            {
                return null;
            }
            // Loops until count contacts are gathered or every company has been visited. index and
            // start carry the paging position between calls.
            while (count > list.Count)
            {
                if (index >= entercodes.Count)
                {
                    break;
                }
                // Example: count 20, company A with 15 matches and B with 30. The inner call takes
                // 15 from A, moves to B with start 0, takes 20 there and stops with start 20, so
                // 35 contacts come back and this loop ends.
                List<CompanyContact> contactList = QueryCompanyContacts(entercodes, ref index, value, ref start, count);
                if (contactList == null)
                {
                    break;
                }
                list.AddRange(contactList);
            }
            return list;
        }


        /// <summary>
        /// Query the all of the company 's enter code in the local.
        /// </summary>
        public List<string> GetCompanyEnterCode()
        {
            // Order follows _companyList, which is the order the rows were read from CompanyInfo.
            // null is returned when there are no companies or no connection.
            List<CompanyInfo> list = QueryCompanyList();
            if (list == null || list.Count == 0)
            {
                return null;
            }
            List<string> reslut = new List<string>();
            foreach (CompanyInfo info in list)
            {
                reslut.Add(info.EnterCode);
            }
            return reslut;
        }

        /// <summary>
        /// Query the contact value from all of company ,reached the count of the condition.
        /// </summary>
        /// <param name="entercodes">The all of entercode of the company.</param>
        /// <param name="index">The index of the enter code at first</param>
        /// <param name="value">The condition to query the contact,may be mobile,name,deptname,email,Enter Id</param>
        /// <param name="start">Sql 中 start 下标  是已加载数据量的下标</param>
        /// <param name="count">The count of query.</param>
        /// <returns> return the contact list in the local</returns>
        public List<CompanyContact> QueryCompanyContacts(List<string> entercodes, ref int index, string value, ref int start, int count)
        {

            // contactList gathers results across companies, and count is compared with this
            // running total, not with each company's share.
            List<CompanyContact> contactList = new List<CompanyContact>();
            // index and start are ref, so on return they mark where the next page begins: the
            // company to resume at and the row offset inside it.
            for (int i = index; i < entercodes.Count; i++)
            {
                List<CompanyContact> list = QueryCompanyContacts(entercodes[i], value, start, count);
                // An empty or failed company is passed over, and the offset resets to 0 for the
                // next one.
                if (list == null || list.Count == 0)
                {
                    index = index + 1;
                    start = 0;
                }
                else
                {
                    contactList.AddRange(list);

                    // Still short of count means this company had no more matching rows at this
                    // offset, so the search moves to the next company from its first row.
                    if (contactList.Count < count)
                    {
                        index = index + 1;
                        start = 0;
                    }
                    else
                    {
                        // Enough rows: the search stays on this company and advances the offset by
                        // the rows just read, so the next page continues after them. The total can
                        // exceed count, because each company is asked for up to count rows.
                        start = start + list.Count;
                        break;
                    }
                }


            }
            return contactList;
        }


        /// <param name="entercode">The company's entercode.</param>
        /// <param name="value">The condition to query the contact,may be mobile,name,deptname,email,Enter Id</param>
        /// <param name="start">Sql 中 start 下标  是已加载数据量的下标</param>
        /// <param name="count">The limit count of the query.</param>
        /// <returns>The collection of the</returns>
        private List<CompanyContact> QueryCompanyContacts(string entercode, string value, int start, int count)
        {
            List<CompanyContact> list = new List<CompanyContact>();
            SQLiteConnection conn = null;
            // The value is wrapped in % so LIKE matches it anywhere in a field. An empty value
            // therefore matches any non-NULL field.
            string v = "%" + value + "%";
            // Same cached-connection lookup as GetCompanyContactSQLConnection, done inline under
            // the same lock.
            InitCompanyContactSQL();
            lock (CompanyContactSQL)
            {
                if (CompanyContactSQL.ContainsKey(entercode))
                {
                    conn = CompanyContactSQL[entercode] as SQLiteConnection;
                }
                else
                {
                    conn = InitSQL(CompanyContactPath, entercode, SQLType.CompanyContact);
                    if (conn != null)
                    {
                        CompanyContactSQL.Add(entercode, conn);
                    }
                }
            }

            try
            {
                if (conn == null)
                {
                    return null;
                }

                using (SQLiteCommand command = new SQLiteCommand(conn))
                {
                    // limit start,count is SQLite's offset-then-limit form: skip start rows and
                    // return up to count. Both values are integers, so building them into the text
                    // adds no free-form input. Only Type 2 rows match.
                    command.CommandText = "select * from CompanyContact where Type=2 and (Mobile like @v or Name like @v or DepTab like @v or Email like @v or EnterID like @v) limit " + start.ToString() + "," + count.ToString() + ";";
                    // One parameter serves all five LIKE tests, on Mobile, Name, DepTab, Email and
                    // EnterID.
                    command.Parameters.Add(new SQLiteParameter("@v", v));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            CompanyContact contact = new CompanyContact();
                            contact.ID = reader.GetInt32(0);
                            contact.EnterCode = reader.GetString(1);
                            contact.Name = reader.GetString(2);
                            contact.NodeID = reader.GetString(3);
                            contact.Mobile = reader.GetString(4);
                            contact.DepTab = reader.GetString(5);
                            contact.EnterID = reader.GetString(6);
                            contact.Type = reader.GetInt32(7);
                            contact.ParentID = reader.GetString(8);
                            contact.Sex = reader.GetInt32(9);
                            contact.Sequence = reader.GetString(10);
                            contact.Email = reader.GetString(11);
                            contact.Position = reader.GetString(12);
                            contact.WPhone = reader.GetString(13);
                            // Visible at column 15 is not read here, so search results keep the
                            // CompanyContact default for it.
                            contact.FPhone = reader.GetString(14);
                            // DeptName costs one extra query per contact, run on the same
                            // connection while this reader is still open.
                            contact.DeptName = GetDeptNmae(conn, contact.ParentID);
                            list.Add(contact);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query the condition search with value of \"" + value + "\" failed,the reason is:" + ex.Message);
            }
            return list;
        }

        public string GetDeptNmae(SQLiteConnection conn, string nodeId)
        {
            // Returns an empty string when no row has this NodeId.
            string deptName = string.Empty;
            using (var command = new SQLiteCommand(conn))
            {
                // There is no catch here, so errors pass to the caller; for the search, that is
                // the catch in the private QueryCompanyContacts.
                command.CommandText = "select * from CompanyContact where NodeId=@NodeId;";
                command.Parameters.Add(new SQLiteParameter("@NodeId", nodeId));
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // Every matching row is read, and the Name of the last one is kept.
                    while (reader.Read())
                    {
                        deptName = reader.GetString(2);
                    }
                }
            }
            return deptName;
        }


        /// <summary>
        /// Add the comany info to the sql
        /// </summary>
        public async Task<bool> AddCompany(CompanyInfo company)
        {
            // Returns false for no connection, an EnterCode already present, or any error; true
            // only after the insert ran. The method has no await and completes synchronously.
            try
            {
                if (CompanyInfoSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand command = new SQLiteCommand(CompanyInfoSQL))
                {
                    // Checking first keeps EnterCode unique in practice, because the CompanyInfo
                    // table declares no unique constraint on it.
                    command.CommandText = "select * from CompanyInfo where EnterCode=@EnterCode;";
                    command.Parameters.Add(new SQLiteParameter("@EnterCode", company.EnterCode));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // The using blocks dispose the reader and command even on this early
                            // return.
                            return false;
                        }
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(CompanyInfoSQL))
                {
                    // After the insert _companyList is emptied, so the next QueryCompanyList
                    // reloads it and includes this company.
                    command.CommandText = "Insert into CompanyInfo(EnterCode,EnterName) values(@EnterCode,@EnterName);";
                    command.Parameters.Add(new SQLiteParameter("@EnterCode", company.EnterCode));
                    command.Parameters.Add(new SQLiteParameter("@EnterName", company.EnterName));
                    command.ExecuteNonQuery();
                    _companyList.Clear();
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("insert company info failed,the reason is:" + ex.Message);
                return false;
            }
            return true;
        }


    }

}
