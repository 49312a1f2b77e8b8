/*
 * Stores and reads chat history, @-mention rows, friends-circle posts and company contact
 * directories, each in its own SQLite database. Each public method first gets a cached connection:
 * history is keyed by peer account, the friends circle uses one fixed key in that same history
 * cache, and contacts are keyed by enterprise code. It then runs parameterized selects, inserts or
 * updates on that connection. Inserts check for an existing row by its key (UID, ID, or NodeID
 * plus ParentID plus Type) and skip it when one is found, so repeated calls add nothing new. Most
 * failures are caught and logged through Global.log, so callers get a default result instead of an
 * exception: true, an empty or partial result, or null when no connection opened.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace renrovia
{
    // ReSharper disable once InconsistentNaming
    public partial class MySQLiteClient
    {
        /// <summary>
        /// 更新消息列表
        /// </summary>
        /// <param name="message">离线消息或普通聊天消息</param>
        /// <param name="group">消息类型true群组 false个人</param>
        /// <param name="name">会话显示名</param>
        public async Task<bool> UpdateMessage(string[] message,bool group= false,string name = null)
        {
            //文件消息
            string FileTag = "m1_file_msg@@@cymera-quadatec@@@v1.0";
            // Both markers are matched as plain substrings of the body. The file marker is tested
            // first, so a body holding both markers is handled as a file message.
            string MailTag = "m1_extend_msg@@@cymera-quadatec@@@v1.0";//邮件标志
            try
            {
                string sender = message[3];
                if (group)
                {
                    // In a group, the receiving group name plus a fixed domain suffix is the
                    // history key, so every member's messages in that group go to one database
                    // regardless of who sent them.
                    sender += "@conference.im.chat.example";
                }
                else
                {
                    // For one-to-one chats, the history database is the peer's: the sender, or
                    // the receiver when the current user sent the message.
                    sender = message[2] == Global.CurrentUserName ? message[3] : message[2];
                }

                // A null connection means the peer's history database could not be opened; the
                // message is dropped and false is returned.
                SQLiteConnection con = GetHistorySQLConnection(sender);
                if (con == null)
                {
                    return false;
                }
                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    // A row with the same UID already stored makes the call return true without
                    // inserting, so passing the same message array again adds nothing.
                    query.CommandText = "select * from MessageRecord where UID=@UID;";
                    query.Parameters.Add(new SQLiteParameter("@UID", message[1]));
                    using (SQLiteDataReader sqlite_rd = query.ExecuteReader())
                    {
                        if (sqlite_rd.Read())
                        { //已有记录
                            return true;
                        }
                    }
                }
                MessageRecord record = new MessageRecord();
                record.UID = message[1];
                // SendAccount and MemberAccount both take the sending account; MemberAccount is
                // what later decides Direction.
                record.SendAccount = message[2];
                record.MemberAccount = message[2];
                record.SendName = QueryCompanyContactName(message[2]);
                record.Message = message[4];
                // When no marker and no filetype key matches, Type keeps whatever a new
                // MessageRecord holds.
                if (record.Message.IndexOf(FileTag) >= 0)
                {
                    if (record.Message.IndexOf("filetype=pic") >= 0) record.Type = 2; //图片类型
                    else if (record.Message.IndexOf("filetype=call") >= 0) record.Type = 17; //网络通话
                    else if (record.Message.IndexOf("filetype=video") >= 0) record.Type = 20; //视频
                }
                else if (record.Message.IndexOf(MailTag) >= 0)
                {
                    // The type=8 and type=16 tests are separate ifs, so a body containing both
                    // ends with Type 1 because the second assignment wins.
                    if (record.Message.IndexOf("type=8") >= 0) record.Type = 8;
                    if (record.Message.IndexOf("type=16") >= 0)
                    {
                        record.Type = 1;
                        string WebUrl = string.Empty;
                        string entercode = string.Empty;
                        // Extended bodies carry key=value segments separated by "|||".
                        // StringSplitOptions.None keeps empty segments, which simply match neither
                        // key.
                        string[] segments = record.Message.Split(new[] { "|||" }, StringSplitOptions.None);
                        foreach (string Substr in segments)
                        {
                            if (Substr.IndexOf("webhtml=") >= 0)
                            {
                                // "webhtml=" is 8 characters, so the substring starts right after
                                // the marker: a segment "webhtml=XYZ" yields "XYZ", and any text
                                // before the marker is dropped. The continue keeps that segment
                                // from also being read for entercode.
                                WebUrl = Substr.Substring(Substr.IndexOf("webhtml=") + 8);
                                continue;
                            }
                            if (Substr.IndexOf("entercode=") >= 0)
                            {
                                // "entercode=" is 10 characters, so "entercode=E1" gives "E1".
                                // When several segments carry it, the last one wins.
                                entercode = Substr.Substring(Substr.IndexOf("entercode=") + 10);
                                record.EnterCode = entercode;
                                continue;
                            }
                        }
                        // Without a webhtml value the message is not stored and false is returned;
                        // this is the only content-based false.
                        if (string.IsNullOrEmpty(WebUrl)) return false;
                        // The value must be Base64. Invalid text throws FormatException, which the
                        // outer catch logs, and the method still returns true with nothing
                        // inserted. On success the decoded UTF-8 text replaces the raw body as the
                        // stored Message.
                        var bytes = Convert.FromBase64String(WebUrl);
                        var decoded = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                        record.Message = decoded;
                    }
                }
                // Direction 1 marks a message whose sending account equals Global.CurrentUserName,
                // that is, one sent by the current user. Direction 2 marks one received from
                // someone else.
                if (record.MemberAccount == Global.CurrentUserName) record.Direction = 1;
                else record.Direction = 2;
                record.SendTime = message[0];
                // Group and one-to-one rows get different SendStatus codes. Only outgoing rows get
                // status text, taken from WPF application resources, and FindResource throws when
                // the key is missing, which the outer catch logs before anything is inserted.
                if (group)
                {
                    record.SendStatus = 2;
                    if (record.Direction == 1) record.SendStatusDesc = Application.Current.FindResource("Msg_SomeUnread").ToString();
                    else record.SendStatusDesc = "";
                }
                else
                {
                    record.SendStatus = 4;
                    if (record.Direction == 1) record.SendStatusDesc = Application.Current.FindResource("Msg_HasRead").ToString();
                    else record.SendStatusDesc = "";
                }

                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    // DeviceType, HasRead and QuadatecAt are never set above, so they are written
                    // with whatever a new MessageRecord holds. GetAtRecords later filters on
                    // HasRead and QuadatecAt.
                    query.CommandText = "Insert into MessageRecord" +
                                        "(UID,SendAccount,MemberAccount,SendName,Message,SendStatus,SendStatusDesc,SendTime,DeviceType,Direction,Type,HasRead,EnterCode,QuadatecAt)" +
                                        "Values(@UID,@SendAccount,@MemberAccount,@SendName,@Message,@SendStatus,@SendStatusDesc,@SendTime,@DeviceType,@Direction,@Type,@HasRead,@EnterCode,@QuadatecAt);";
                    query.Parameters.Add(new SQLiteParameter("@UID", record.UID));
                    query.Parameters.Add(new SQLiteParameter("@SendAccount", record.SendAccount));
                    query.Parameters.Add(new SQLiteParameter("@MemberAccount", record.MemberAccount));
                    query.Parameters.Add(new SQLiteParameter("@SendName", record.SendName));
                    query.Parameters.Add(new SQLiteParameter("@Message", record.Message));
                    query.Parameters.Add(new SQLiteParameter("@SendStatus", record.SendStatus));
                    query.Parameters.Add(new SQLiteParameter("@SendStatusDesc", record.SendStatusDesc));
                    query.Parameters.Add(new SQLiteParameter("@SendTime", record.SendTime));
                    query.Parameters.Add(new SQLiteParameter("@DeviceType", record.DeviceType));
                    query.Parameters.Add(new SQLiteParameter("@Direction", record.Direction));
                    query.Parameters.Add(new SQLiteParameter("@Type", record.Type));
                    query.Parameters.Add(new SQLiteParameter("@HasRead", record.HasRead));
                    query.Parameters.Add(new SQLiteParameter("@EnterCode", record.EnterCode));
                    query.Parameters.Add(new SQLiteParameter("@QuadatecAt", record.QuadatecAt));
                    query.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; control falls through to return true, so the caller
                // cannot tell a failed insert from a stored one.
                Global.log.Error("UpdateMessage failed ,the reason is:" + ex.Message);
            }
            return true;
        }
        
        #region @消息
        /// <summary>
        /// 查询@消息记录
        /// </summary>
        ///<param name="account"></param>
        public List<MessageData> GetAtRecords(string account)
        {
            // account selects which history database to scan. The method never returns null: it
            // gives an empty list when no connection opens or the query throws.
            List<MessageData> list = new List<MessageData>();
            try
            {
                SQLiteConnection con = GetHistorySQLConnection(account);
                if (con == null)
                {
                    return list;
                }
                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    // HasRead = 1 combined with a sender other than the current user is the
                    // @-mention filter here. Rows whose column 15 (QuadatecAt) is NULL are skipped
                    // below.
                    query.CommandText = "select * from MessageRecord where HasRead = 1 and MemberAccount != @MemberAccount order by sendtime ASC;";
                    query.Parameters.Add(new SQLiteParameter("@MemberAccount", Global.CurrentUserName));
                    using (SQLiteDataReader sqlite_rd = query.ExecuteReader())
                    {
                        // Each row has its own try, so a row that throws is skipped without
                        // logging while the rest are still collected. For example, GetString
                        // cannot read a NULL in SendAccount, MemberAccount, Message or SendTime.
                        while (sqlite_rd.Read())
                        {
                            try
                            {
                                MessageData record = new MessageData();
                                // Reads by ordinal, so this depends on the MessageRecord column
                                // order: 1 UID, 2 SendAccount, 3 MemberAccount, 4 SendName, 5
                                // Message, 8 SendTime, 15 QuadatecAt.
                                if (!sqlite_rd.IsDBNull(15)) record.QuadatecAt = sqlite_rd.GetString(15);
                                else continue;
                                record.ID = sqlite_rd.GetString(1);
                                record.SendAccount = sqlite_rd.GetString(2);
                                record.MemberAccount = sqlite_rd.GetString(3);
                                if (!sqlite_rd.IsDBNull(4)) record.SenderName = sqlite_rd.GetString(4);
                                record.MessageContent = sqlite_rd.GetString(5);
                                record.SenderTime = sqlite_rd.GetString(8);
                                // Rows arrive in ascending sendtime order and each goes to the
                                // front, so the list ends newest first: times t1 < t2 < t3 give
                                // t3, t2, t1.
                                list.Insert(0, record);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("GetAtRecords failed ,the reason is:" + ex.Message);
            }
            return list;
        }
        #endregion

        #region 朋友圈
        /// <summary>
        /// Friends-circle data sits in one database, cached in the HistorySQL dictionary under the
        /// fixed key "FriendsCircle" next to the per-account history connections. The lock makes
        /// the check and the add one step, so two threads cannot both open a connection and then
        /// collide on Add with the same key. A null from InitSQL is not cached, so the next call
        /// tries again.
        /// </summary>
        SQLiteConnection GetFriendsCircleSQLConnection()
        {
            string account = "FriendsCircle";
            SQLiteConnection con = null;
            lock (HistorySQL)
            {
                if (HistorySQL.ContainsKey(account))
                {
                    con = HistorySQL[account] as SQLiteConnection;
                }
                else
                {
                    //如果数据库文件不存在就自动创建
                    con = InitSQL(HistoryPath, account, SQLType.FriendsCircle);
                    if (con != null)
                        HistorySQL.Add(account, con);
                }
            }
            return con;
        }
        /// <summary>
        /// Returns false only when the database cannot be opened. An existing row with the same ID
        /// returns true and is left unchanged. An insert that throws is logged and also returns
        /// true.
        /// </summary>
        public bool AddDynamicRecord(DynamicRecord record)
        {
            try
            {
                SQLiteConnection con = GetFriendsCircleSQLConnection();
                if (con == null)
                {
                    return false;
                }
                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    query.CommandText = "select * from DynamicRecord where ID=@ID;";
                    query.Parameters.Add(new SQLiteParameter("@ID", record.Id));
                    using (SQLiteDataReader sqlite_rd = query.ExecuteReader())
                    {
                        //已有记录
                        if (sqlite_rd.Read()) return true;
                    }
                }

                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    query.CommandText = "Insert into DynamicRecord" +
                                        "(ID,FeedId,Mobile,Content,CreateTime,Type,HasRead)" +
                                        "Values(@ID,@FeedId,@Mobile,@Content,@CreateTime,@Type,@HasRead);";
                    query.Parameters.Add(new SQLiteParameter("@ID", record.Id));
                    query.Parameters.Add(new SQLiteParameter("@FeedId", record.FeedId));
                    query.Parameters.Add(new SQLiteParameter("@Mobile", record.Mobile));
                    query.Parameters.Add(new SQLiteParameter("@Content", record.Content));
                    query.Parameters.Add(new SQLiteParameter("@CreateTime", record.CreateTime));
                    query.Parameters.Add(new SQLiteParameter("@Type", record.Type));
                    query.Parameters.Add(new SQLiteParameter("@HasRead", record.HasRead));
                    query.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("insert DynamicRecord failed ,the reason is:" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Marks every unread post as read in one statement, so GetUnReadDynamicRecord returns
        /// nothing afterward until new posts arrive. With no connection it does nothing and reports
        /// nothing.
        /// </summary>
        public void SetDynamicRecordHasRead()
        {
            try
            {
                SQLiteConnection con = GetFriendsCircleSQLConnection();
                if (con == null)
                {
                    return;
                }
                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    query.CommandText = "Update DynamicRecord set HasRead=1 Where HasRead=0;";
                    query.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("set DynamicRecord hasread  failed ,the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns null when the database cannot be opened, but an empty collection when the query
        /// throws or nothing is unread, so callers have to handle both. Posts come newest
        /// CreateTime first.
        /// </summary>
        public ObservableCollection<DynamicRecord> GetUnReadDynamicRecord()
        {
            ObservableCollection<DynamicRecord> list = new ObservableCollection<DynamicRecord>();
            try
            {
                SQLiteConnection con = GetFriendsCircleSQLConnection();
                if (con == null)
                {
                    return null;
                }

                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    query.CommandText = "select * from DynamicRecord where HasRead = 0 order by CreateTime Desc";

                    using (SQLiteDataReader sqlite_rd = query.ExecuteReader())
                    {
                        while (sqlite_rd.Read())
                        {
                            try
                            {
                                var record = new DynamicRecord();
                                // Columns are read by position: 0 ID, 1 FeedId, 2 Mobile, 3
                                // Content, 4 CreateTime, 5 Type, 6 HasRead. This assumes the table
                                // stores them in that order. A NULL in any of the first four
                                // throws, and the inner catch drops that row. The last three keep
                                // the DynamicRecord defaults when NULL.
                                record.Id = sqlite_rd.GetString(0);
                                record.FeedId = sqlite_rd.GetString(1);
                                record.Mobile = sqlite_rd.GetString(2);
                                record.Content = sqlite_rd.GetString(3);
                                if (!sqlite_rd.IsDBNull(4)) record.CreateTime = sqlite_rd.GetInt64(4);
                                if (!sqlite_rd.IsDBNull(5)) record.Type = sqlite_rd.GetInt32(5);
                                if (!sqlite_rd.IsDBNull(6)) record.HasRead = sqlite_rd.GetInt32(6);
                                list.Add(record);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query unread dynamic record failed,the reason is:" + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// Pages through all posts, newest first. SQLite's "LIMIT a,b" skips a rows and returns at
        /// most b, so start is the number of rows to skip and offset is the page size: start 20,
        /// offset 10 gives the 21st to 30th newest posts. Returns null when no connection opens and
        /// an empty collection on a query error.
        /// </summary>
        public ObservableCollection<DynamicRecord> GetDynamicRecordList(int start, int offset)
        {
            ObservableCollection<DynamicRecord> list = new ObservableCollection<DynamicRecord>();
            try
            {
                SQLiteConnection con = GetFriendsCircleSQLConnection();
                if (con == null)
                {
                    return null;
                }

                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    query.CommandText = "select * from DynamicRecord order by CreateTime Desc limit " + start + "," + offset + ";";

                    using (SQLiteDataReader sqlite_rd = query.ExecuteReader())
                    {
                        while (sqlite_rd.Read())
                        {
                            try
                            {
                                DynamicRecord record = new DynamicRecord();
                                // Uses the same positional mapping and NULL handling as
                                // GetUnReadDynamicRecord; a row that throws is skipped.
                                record.Id = sqlite_rd.GetString(0);
                                record.FeedId = sqlite_rd.GetString(1);
                                record.Mobile = sqlite_rd.GetString(2);
                                record.Content = sqlite_rd.GetString(3);
                                if (!sqlite_rd.IsDBNull(4)) record.CreateTime = sqlite_rd.GetInt64(4);
                                if (!sqlite_rd.IsDBNull(5)) record.Type = sqlite_rd.GetInt32(5);
                                if (!sqlite_rd.IsDBNull(6)) record.HasRead = sqlite_rd.GetInt32(6);
                                list.Add(record);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query dynamic record failed,the reason is:" + ex.Message);
            }
            return list;
        }
        #endregion

        #region 企业通讯录
        /// <summary>
        /// 按企业码、节点ID和类型查询联系人
        /// </summary>
        public async Task<CompanyContact> GetCompanyContact(string enterCode, string id, int type)
        {
            // There are three outcomes: null when the company's database cannot be opened, an
            // empty CompanyContact when no row matches, and a filled one for the first match. All
            // fifteen columns 0 to 14 are read with non-null getters, so a NULL in any of them
            // throws after the earlier fields are set. The catch logs it and the partly filled
            // contact is returned.
            CompanyContact contact = new CompanyContact();
            try
            {
                SQLiteConnection con = GetCompanyContactSQLConnection(enterCode);
                if (con == null)
                {
                    return null;
                }
                using (SQLiteCommand query = new SQLiteCommand(con))
                {
                    // Only the first matching row is used; further rows with the same EnterCode,
                    // NodeID and Type are ignored.
                    query.CommandText = "select * from CompanyContact where EnterCode=@Entercode and NodeID=@NodeID and Type=@Type;";
                    query.Parameters.Add(new SQLiteParameter("@Entercode", enterCode));
                    query.Parameters.Add(new SQLiteParameter("@NodeID", id));
                    query.Parameters.Add(new SQLiteParameter("@Type", type));
                    using (SQLiteDataReader sqlite_rd = query.ExecuteReader())
                    {
                        if (sqlite_rd.Read())
                        {
                            contact.ID = sqlite_rd.GetInt32(0);
                            contact.EnterCode = sqlite_rd.GetString(1);
                            contact.Name = sqlite_rd.GetString(2);
                            contact.NodeID = sqlite_rd.GetString(3);
                            contact.Mobile = sqlite_rd.GetString(4);
                            contact.DepTab = sqlite_rd.GetString(5);
                            contact.EnterID = sqlite_rd.GetString(6);
                            contact.Type = sqlite_rd.GetInt32(7);
                            contact.ParentID = sqlite_rd.GetString(8);
                            contact.Sex = sqlite_rd.GetInt32(9);
                            contact.Sequence = sqlite_rd.GetString(10);
                            contact.Email = sqlite_rd.GetString(11);
                            contact.Position = sqlite_rd.GetString(12);
                            contact.WPhone = sqlite_rd.GetString(13);
                            contact.FPhone = sqlite_rd.GetString(14);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query id " + id + " company ID" + enterCode + " failed,the reason is:" + ex.Message);
            }
            return contact;
        }

        /// <summary>
        /// 在所有企业通讯录中按条件搜索联系人
        /// </summary>
        /// <param name="value">搜索关键字</param>
        /// <param name="count">最多返回条数</param>
        public async Task<List<CompanyContact>> SearchCompanyContacts(string value, int count)
        {
            List<CompanyContact> list = new List<CompanyContact>();
            SQLiteConnection con = null;
            // QueryCompanyList and InitCompanyContactSQL run outside any try, so an exception from
            // either reaches the caller. The result is null when the company list is null or
            // empty, and an empty list when companies exist but nothing matches.
            List<CompanyInfo> companies = QueryCompanyList();
            if (companies == null)
            {
                return null;
            }
            if (companies.Count <= 0)
            {
                return null;
            }
            // The keyword is wrapped in % for a LIKE substring match, so "li" matches any Mobile,
            // Name, DepTab, Email or EnterID containing "li". SQLite's LIKE ignores case for ASCII
            // letters.
            string pattern = "%" + value + "%";
            int found = 0;
            InitCompanyContactSQL();
            foreach (CompanyInfo company in companies)
            {
                try
                {
                    // Each company is asked only for the results still missing: with count 10 and
                    // 7 already found, the next query uses limit 3. Once found reaches count the
                    // loop breaks, so later companies are not searched.
                    int limit = count - found;
                    // Uses the same lock-and-cache pattern as GetFriendsCircleSQLConnection,
                    // applied to CompanyContactSQL keyed by enterprise code; a null connection is
                    // not cached.
                    lock (CompanyContactSQL)
                    {
                        if (CompanyContactSQL.ContainsKey(company.EnterCode))
                        {
                            con = CompanyContactSQL[company.EnterCode] as SQLiteConnection;
                        }
                        else
                        {
                            con = InitSQL(CompanyContactPath, company.EnterCode, SQLType.CompanyContact);
                            if (con != null)
                                CompanyContactSQL.Add(company.EnterCode, con);
                        }
                    }
                    // A company whose database cannot be opened is skipped, and the search
                    // continues with the next one.
                    if (con == null)
                    {
                        continue;
                    }
                    using (SQLiteCommand query = new SQLiteCommand(con))
                    {
                        // Type=2 limits matches to that contact type. "limit 0,n" returns the
                        // first n rows, and n here is an int computed from count.
                        query.CommandText = "select * from CompanyContact where Type=2 and (Mobile like @Value or Name like @Value or DepTab like @Value or Email like @Value or EnterID like @Value) limit 0," + limit + ";";
                        query.Parameters.Add(new SQLiteParameter("@Value", pattern));
                        using (SQLiteDataReader sqlite_rd = query.ExecuteReader())
                        {
                            while (sqlite_rd.Read())
                            {
                                CompanyContact contact = new CompanyContact();
                                contact.ID = sqlite_rd.GetInt32(0);
                                contact.EnterCode = sqlite_rd.GetString(1);
                                contact.Name = sqlite_rd.GetString(2);
                                contact.NodeID = sqlite_rd.GetString(3);
                                contact.Mobile = sqlite_rd.GetString(4);
                                contact.DepTab = sqlite_rd.GetString(5);
                                contact.EnterID = sqlite_rd.GetString(6);
                                contact.Type = sqlite_rd.GetInt32(7);
                                contact.ParentID = sqlite_rd.GetString(8);
                                contact.Sex = sqlite_rd.GetInt32(9);
                                contact.Sequence = sqlite_rd.GetString(10);
                                contact.Email = sqlite_rd.GetString(11);
                                contact.Position = sqlite_rd.GetString(12);
                                contact.WPhone = sqlite_rd.GetString(13);
                                contact.FPhone = sqlite_rd.GetString(14);
                                // Each hit gets DeptName from the same company's database by its
                                // ParentID, which is one extra lookup per result row.
                                contact.DeptName = GetDeptNmae(con, contact.ParentID);
                                list.Add(contact);
                                found++;
                            }
                        }
                    }
                    if (found >= count)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one company is logged together with the keyword and the loop
                    // moves on, so the list may hold hits from other companies only.
                    Global.log.Error("query the condition search with value of \"" + value + "\" failed,the reason is:" + ex.Message);
                }
            }
            return list;
        }

        /// <summary>
        /// 批量插入企业联系人，已存在的跳过
        /// </summary>
        public async Task<bool> InsertCompanyContacts(List<CompanyContact> list, string enterCode)
        {
            // All inserts for one company run in a single transaction that is committed after the
            // loop. Returns false when the database cannot be opened or the transaction itself
            // fails. A failure for a single contact is only logged, and the remaining contacts are
            // still inserted.
            try
            {
                SQLiteConnection con = GetCompanyContactSQLConnection(enterCode);
                if (con == null)
                {
                    return false;
                }
                using (SQLiteTransaction transaction = con.BeginTransaction())
                {
                    foreach (CompanyContact contact in list)
                    {
                        try
                        {
                            using (SQLiteCommand query = new SQLiteCommand(con))
                            {
                                // A contact counts as present when NodeID, ParentID and Type all
                                // match. The continue then leaves both using blocks, which
                                // disposes them, and moves on to the next contact without
                                // inserting.
                                query.CommandText = "select * from CompanyContact where NodeID=@NodeID and ParentID=@ParentID and Type=@Type;";
                                query.Parameters.Add(new SQLiteParameter("@NodeID", contact.NodeID));
                                query.Parameters.Add(new SQLiteParameter("@ParentID", contact.ParentID));
                                query.Parameters.Add(new SQLiteParameter("@Type", contact.Type));
                                using (SQLiteDataReader sqlite_rd = query.ExecuteReader())
                                {
                                    //已有记录
                                    if (sqlite_rd.Read()) continue;
                                }
                            }

                            using (SQLiteCommand query = new SQLiteCommand(con))
                            {
                                query.CommandText = "Insert into CompanyContact" +
                                                    "(EnterCode,Name,NodeID,Mobile,DepTab,EnterID,Type,ParentID,Sex,Sequence,Email,Position,WPhone,FPhone,Visible)" +
                                                    "Values(@EnterCode,@Name,@NodeID,@Mobile,@DepTab,@EnterID,@Type,@ParentID,@Sex,@Sequence,@Email,@Position,@WPhone,@FPhone,@Visible)";
                                // EnterCode comes from the parameter, not from the contact, so
                                // every row is tagged with the company whose database it is
                                // written to.
                                query.Parameters.Add(new SQLiteParameter("@EnterCode", enterCode));
                                query.Parameters.Add(new SQLiteParameter("@Name", contact.Name));
                                query.Parameters.Add(new SQLiteParameter("@NodeID", contact.NodeID));
                                query.Parameters.Add(new SQLiteParameter("@Mobile", contact.Mobile));
                                query.Parameters.Add(new SQLiteParameter("@DepTab", contact.DepTab));
                                query.Parameters.Add(new SQLiteParameter("@EnterID", contact.EnterID));
                                query.Parameters.Add(new SQLiteParameter("@Type", contact.Type));
                                query.Parameters.Add(new SQLiteParameter("@ParentID", contact.ParentID));
                                query.Parameters.Add(new SQLiteParameter("@Sex", contact.Sex));
                                query.Parameters.Add(new SQLiteParameter("@Sequence", contact.Sequence));
                                query.Parameters.Add(new SQLiteParameter("@Email", contact.Email));
                                query.Parameters.Add(new SQLiteParameter("@Position", contact.Position));
                                query.Parameters.Add(new SQLiteParameter("@WPhone", contact.WPhone));
                                query.Parameters.Add(new SQLiteParameter("@FPhone", contact.FPhone));
                                query.Parameters.Add(new SQLiteParameter("@Visible", contact.Visible));
                                query.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("insert Contact with contactid=" + contact.NodeID + " into company " + enterCode + " failed,the reason is:" + ex.Message);
                        }
                    }
                    // Commit runs even when some contacts failed, which keeps the ones that were
                    // inserted. If an exception escapes before this point, disposing the
                    // uncommitted transaction rolls back the whole batch.
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // This path logs at Info level, unlike the Error level used elsewhere, and reports
                // false to the caller.
                Global.log.Info("insert into company " + enterCode + " failed,the reason is:" + ex.Message);
                return false;
            }
            return true;
        }
        #endregion
    }
}
