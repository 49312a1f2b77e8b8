/*
 * Reads and writes the client's local SQLite stores: a company table, per-company contact
 * databases, an avatar table and per-account message history databases. Company and avatar methods
 * use the shared connections in CompanyInfoSQL and avaterSQL. Contact methods use a connection
 * found by enterprise code. Message methods use a per-account connection that
 * GetHistorySQLConnection opens on first use and caches. Most methods catch their own exceptions,
 * log them through Global.log and report failure as false, zero, an empty string, null or an empty
 * list instead of throwing. Messages are keyed by UID, contacts by the EnterCode, NodeID and Type
 * triple, and avatars by Account, and the insert paths query that key first so they skip or update
 * rather than add a second row.
 */
namespace renrovia
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;

    public partial class MySQLiteClient
    {
        /// <summary>
        /// Removes the company's row from CompanyInfo and then deletes its contact database file.
        /// The body has no await, so it runs to completion on the caller's thread and returns an
        /// already finished task. It returns false without touching the file when there is no
        /// company connection or the delete statement throws. A code with no matching row is not an
        /// error, because the affected-row count is ignored.
        /// </summary>
        public async Task<bool> RemoveCompany(string enterCode)
        {
            try
            {
                if (this.CompanyInfoSQL == null)
                {
                    return false;
                }
                using (var command = new SQLiteCommand(this.CompanyInfoSQL))
                {
                    command.CommandText = "Delete from CompanyInfo where EnterCode=@EnterCode;";
                    command.Parameters.Add(new SQLiteParameter("@EnterCode", enterCode));
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("delete company " + enterCode + " failed,the reason is:" + exception.Message);
                return false;
            }
            // The path is CompanyContactPath, a backslash, the code and ".db3", so code A01 gives
            // the file A01.db3 in that folder. This step sits outside the try, so an IO error from
            // File.Delete is not logged here and faults the returned task instead.
            string path = this.CompanyContactPath + @"\" + enterCode + ".db3";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return true;
        }

        /// <summary>
        /// Renames a company by writing only EnterName to the row found by EnterCode. It returns
        /// true even when no row has that code, since the count from ExecuteNonQuery is not
        /// checked.
        /// </summary>
        public async Task<bool> UpdateCompany(CompanyInfo info)
        {
            try
            {
                if (this.CompanyInfoSQL == null)
                {
                    return false;
                }
                using (var command = new SQLiteCommand(this.CompanyInfoSQL))
                {
                    command.CommandText = "Update CompanyInfo Set EnterName=@EnterName where EnterCode=@EnterCode;";
                    command.Parameters.Add(new SQLiteParameter("@EnterCode", info.EnterCode));
                    command.Parameters.Add(new SQLiteParameter("@EnterName", info.EnterName));
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("update company " + info.EnterCode + " failed,the reason is:" + exception.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overwrites the editable columns of one contact, found by the EnterCode, NodeID and Type
        /// triple that AddCompanyContact also uses as its identity; the triple itself is not
        /// changed. It returns false when no contact database connection exists for the contact's
        /// company, whereas RemoveCompanyContact treats that case as success.
        /// </summary>
        public async Task<bool> UpdateCompanyContact(CompanyContact contact)
        {
            try
            {
                SQLiteConnection companyContactSQLConnection = this.GetCompanyContactSQLConnection(contact.EnterCode);
                if (companyContactSQLConnection == null)
                {
                    return false;
                }
                using (var command = new SQLiteCommand(companyContactSQLConnection))
                {
                    command.CommandText = "update CompanyContact set  Name=@Name,DepTab=@DepTab,EnterID=@EnterID,Mobile=@Mobile,ParentID=@ParentID,Sequence=@Sequence,Sex=@Sex,Email=@Email,Position=@Position,WPhone=@WPhone,FPhone=@FPhone,Visible=@Visible where EnterCode=@Entercode and NodeID=@NodeID and Type=@Type;";
                    command.Parameters.Add(new SQLiteParameter("@Name", contact.Name));
                    command.Parameters.Add(new SQLiteParameter("@DepTab", contact.DepTab));
                    command.Parameters.Add(new SQLiteParameter("@EnterID", contact.EnterID));
                    command.Parameters.Add(new SQLiteParameter("@Mobile", contact.Mobile));
                    command.Parameters.Add(new SQLiteParameter("@ParentID", contact.ParentID));
                    command.Parameters.Add(new SQLiteParameter("@Sequence", contact.Sequence));
                    command.Parameters.Add(new SQLiteParameter("@Sex", contact.Sex));
                    command.Parameters.Add(new SQLiteParameter("@Email", contact.Email));
                    command.Parameters.Add(new SQLiteParameter("@Position", contact.Position));
                    command.Parameters.Add(new SQLiteParameter("@WPhone", contact.WPhone));
                    command.Parameters.Add(new SQLiteParameter("@FPhone", contact.FPhone));
                    command.Parameters.Add(new SQLiteParameter("@Entercode", contact.EnterCode));
                    command.Parameters.Add(new SQLiteParameter("@NodeID", contact.NodeID));
                    command.Parameters.Add(new SQLiteParameter("@Type", contact.Type));
                    command.Parameters.Add(new SQLiteParameter("@Visible", contact.Visible));
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                Global.log.Error(string.Concat(new object[] { "update contact with id ", contact.NodeID, " and type=", contact.Type, " in company ", contact.EnterCode, "failed, the reason is:", exception.Message }));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the contact whose EnterCode, NodeID and Type match enterCode, id and type; zero
        /// matching rows still returns true.
        /// </summary>
        public async Task<bool> RemoveCompanyContact(string enterCode, string id, int type)
        {
            try
            {
                SQLiteConnection companyContactSQLConnection = this.GetCompanyContactSQLConnection(enterCode);
                if (companyContactSQLConnection == null)
                {
                    // With no database for the company there is nothing to delete, so this counts
                    // as success.
                    return true;
                }
                using (var command = new SQLiteCommand(companyContactSQLConnection))
                {
                    command.CommandText = "delete from CompanyContact where EnterCode=@Entercode and NodeID=@NodeID and Type=@Type;";
                    command.Parameters.Add(new SQLiteParameter("@Type", type));
                    command.Parameters.Add(new SQLiteParameter("@Entercode", enterCode));
                    command.Parameters.Add(new SQLiteParameter("@NodeID", id));
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("delete company contact with id " + id + " and type " + type.ToString() + " in company " + enterCode + " failed,the reason is:" + exception.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts a batch of contacts into one company's contact database inside a single
        /// transaction. It skips each contact whose EnterCode, NodeID and Type already exist,
        /// leaving the stored row unchanged. A contact whose own query or insert throws is dropped
        /// silently and the rest still commit. Only an error outside the per-contact block, such as
        /// failing to begin or commit, rolls back and returns false.
        /// </summary>
        public async Task<bool> AddCompanyContact(List<CompanyContact> list, string enterCode)
        {
            // The connection comes straight from the CompanyContactSQL table, so nothing is opened
            // here. If no connection is registered for enterCode, the Hashtable indexer yields
            // null and BeginTransaction throws. The outer catch then logs the error and returns
            // false. The argument only chooses the database: the per-contact queries use each
            // contact's own EnterCode.
            SQLiteConnection connection = this.CompanyContactSQL[enterCode] as SQLiteConnection;
            SQLiteTransaction transaction = null;
            bool flag = false;
            try
            {
                transaction = connection.BeginTransaction();
                // flag records that BeginTransaction succeeded; the rollback-failure handler
                // checks it before disposing.
                flag = true;
                foreach (CompanyContact contact in list)
                {
                    // The empty catch at the end of this block swallows per-contact errors, so one
                    // bad contact ends neither the loop nor the transaction.
                    try
                    {
                        // Reading a first row is enough to know the triple exists; continue then
                        // moves to the next contact without inserting or updating.
                        using (var command = new SQLiteCommand(connection))
                        {
                            command.CommandText = "select * from CompanyContact where Entercode=@Entercode and NodeID=@NodeID and Type=@Type;";
                            command.Parameters.Add(new SQLiteParameter("@Entercode", contact.EnterCode));
                            command.Parameters.Add(new SQLiteParameter("@NodeID", contact.NodeID));
                            command.Parameters.Add(new SQLiteParameter("@Type", contact.Type));
                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    continue;
                                }
                            }
                        }
                        // The insert writes the same columns that UpdateCompanyContact sets, plus
                        // NodeID, Entercode and Type, so a contact added here can later be updated
                        // or removed by its triple.
                        using (var command = new SQLiteCommand(connection))
                        {
                            command.CommandText = "Insert into CompanyContact(NodeID,Entercode,Name,EnterID,ParentID,Sequence,Mobile,Sex,Email,Position,WPhone,FPhone,DepTab,Visible,Type)Values(@NodeID,@Entercode,@Name,@EnterID,@ParentID,@Sequence,@Mobile,@Sex,@Email,@Position,@WPhone,@FPhone,@DepTab,@Visible,@Type);";
                            command.Parameters.Add(new SQLiteParameter("@NodeID", contact.NodeID));
                            command.Parameters.Add(new SQLiteParameter("@Entercode", contact.EnterCode));
                            command.Parameters.Add(new SQLiteParameter("@Name", contact.Name));
                            command.Parameters.Add(new SQLiteParameter("@EnterID", contact.EnterID));
                            command.Parameters.Add(new SQLiteParameter("@ParentID", contact.ParentID));
                            command.Parameters.Add(new SQLiteParameter("@Sequence", contact.Sequence));
                            command.Parameters.Add(new SQLiteParameter("@Mobile", contact.Mobile));
                            command.Parameters.Add(new SQLiteParameter("@Sex", contact.Sex));
                            command.Parameters.Add(new SQLiteParameter("@Email", contact.Email));
                            command.Parameters.Add(new SQLiteParameter("@Position", contact.Position));
                            command.Parameters.Add(new SQLiteParameter("@WPhone", contact.WPhone));
                            command.Parameters.Add(new SQLiteParameter("@FPhone", contact.FPhone));
                            command.Parameters.Add(new SQLiteParameter("@DepTab", contact.DepTab));
                            command.Parameters.Add(new SQLiteParameter("@Visible", contact.Visible));
                            command.Parameters.Add(new SQLiteParameter("@Type", contact.Type));
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Commit runs only after every contact has been tried. An empty list commits an
                // empty transaction and the method returns true.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                Global.log.Error("insert contact failed,the reason is:" + ex.Message);
                try
                {
                    // transaction is still null when BeginTransaction was the step that failed, so
                    // there is nothing to roll back.
                    if (transaction != null)
                    {
                        transaction.Rollback();
                    }
                }
                catch (Exception exception2)
                {
                    // Only when the rollback itself fails is the transaction disposed.
                    if (flag && (transaction != null))
                    {
                        transaction.Dispose();
                    }
                    Global.log.Error("rollback contact failed,the reason is:" + exception2.Message);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the contact-connection table with a fresh empty one when Global.IsReloadContact
        /// is set, then clears the flag, so the reset happens once each time the flag is raised.
        /// Afterwards AddCompanyContact finds no connection for any company until one is registered
        /// again.
        /// </summary>
        private void InitCompanyContactSQL()
        {
            if (Global.IsReloadContact)
            {
                this.CompanyContactSQL = new Hashtable();
                Global.IsReloadContact = false;
            }
        }

        /// <summary>
        /// Stores an account's avatar image path as an upsert keyed by Account. An existing row
        /// gets both Path and TimeStamp replaced; otherwise a new row is inserted. The update
        /// always writes the given timestamp, so calling without one replaces an earlier timestamp
        /// with null.
        /// </summary>
        public async Task<bool> InsertAvater(string account, string imageFile, string timestamp = null)
        {
            try
            {
                if (this.avaterSQL == null)
                {
                    return false;
                }
                using (var command = new SQLiteCommand(this.avaterSQL))
                {
                    command.CommandText = "select * from AvaterInfo where Account=@Account;";
                    command.Parameters.Add(new SQLiteParameter("@Account", account));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // The reader only decides which statement to issue; the update or insert
                        // runs on the same connection while this reader is still open.
                        if (reader.Read())
                        {
                            using (var command2 = new SQLiteCommand(this.avaterSQL))
                            {
                                command2.CommandText = "Update AvaterInfo Set Path=@Path,TimeStamp=@TimeStamp where Account=@Account;";
                                command2.Parameters.Add(new SQLiteParameter("@Path", imageFile));
                                command2.Parameters.Add(new SQLiteParameter("@Account", account));
                                command2.Parameters.Add(new SQLiteParameter("@TimeStamp", timestamp));
                                command2.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (var command2 = new SQLiteCommand(this.avaterSQL))
                            {
                                command2.CommandText = "Insert Into AvaterInfo(Account,Path,TimeStamp)Values(@Account,@Path,@TimeStamp);";
                                command2.Parameters.Add(new SQLiteParameter("@Path", imageFile));
                                command2.Parameters.Add(new SQLiteParameter("@Account", account));
                                command2.Parameters.Add(new SQLiteParameter("@TimeStamp", timestamp));
                                command2.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("insert Avater failed ,the reason is:" + exception.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the stored avatar path for one account from column 2 of the first matching row.
        /// It returns an empty string when the avatar connection is missing, no row matches or the
        /// query throws, so callers cannot tell these cases apart. Nothing is awaited, so the task
        /// is already complete on return.
        /// </summary>
        public async Task<string> GetAvaterAsync(string account)
        {
            string path = "";
            try
            {
                if (this.avaterSQL == null)
                {
                    return string.Empty;
                }
                using (var command = new SQLiteCommand(this.avaterSQL))
                {
                    command.CommandText = "select * from AvaterInfo where Account=@Account;";
                    command.Parameters.Add(new SQLiteParameter("@Account", account));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Column 2 is taken as the path by position, the same position
                            // GetLocalAvater reads.
                            path = reader.GetString(2);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("query avater path of " + account + " failed,the reason is:" + exception.Message);
                path = string.Empty;
            }
            return path;
        }

        /// <summary>
        /// Synchronous twin of GetAvaterAsync with the same query and the same empty-string results
        /// for no connection, no row or an error.
        /// </summary>
        public string GetAvater(string account)
        {
            string path = "";
            try
            {
                if (this.avaterSQL == null)
                {
                    return string.Empty;
                }
                using (var command = new SQLiteCommand(this.avaterSQL))
                {
                    command.CommandText = "select * from AvaterInfo where Account=@Account;";
                    command.Parameters.Add(new SQLiteParameter("@Account", account));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            path = reader.GetString(2);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("query avater path of " + account + " failed,the reason is:" + exception.Message);
                path = string.Empty;
            }
            return path;
        }

        /// <summary>
        /// Loads every avatar row into a dictionary keyed by Account, reading columns by position:
        /// 1 as Account, 2 as Path, 3 as TimeStamp.
        /// </summary>
        public Dictionary<string, AvaterInfo> GetLocalAvater()
        {
            Dictionary<string, AvaterInfo> dictionary = null;
            try
            {
                if (this.avaterSQL == null)
                {
                    // A missing connection gives null, while a table with no rows gives an empty
                    // dictionary, so callers must handle both.
                    return null;
                }
                using (var command = new SQLiteCommand(this.avaterSQL))
                {
                    command.CommandText = "select * from AvaterInfo";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // The dictionary is created only after the reader opens, so an exception
                        // from ExecuteReader leaves the method returning null.
                        dictionary = new Dictionary<string, AvaterInfo>();
                        while (reader.Read())
                        {
                            AvaterInfo info = new AvaterInfo();
                            info.Account = reader.GetString(1);
                            info.Path = reader.GetString(2);
                            // GetValue yields DBNull for a NULL column and DBNull's ToString is an
                            // empty string, so NULL and empty timestamps both leave TimeStamp at
                            // its default.
                            if (reader.GetValue(3).ToString() != "")
                            {
                                info.TimeStamp = reader.GetString(3);
                            }
                            // Dictionary.Add throws on a repeated Account. The catch below logs
                            // that error, and the method then returns the entries read so far
                            // rather than null.
                            dictionary.Add(reader.GetString(1), info);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("query all avater failed,the reason is:" + exception.Message);
            }
            return dictionary;
        }

        /// <summary>
        /// Copies an in-memory message into its history-table record field by field, turning the
        /// three enum fields into their underlying int values so they fit integer columns.
        /// </summary>
        private MessageRecord ConvertToMessageRecord(MessageData data)
        {
            return new MessageRecord
            {
                UID = data.ID,
                Type = (int)data.MessageType,
                SendTime = data.SenderTime,
                SendStatus = (int)data.Status,
                SendStatusDesc = data.StatusDescribe,
                SendAccount = data.SendAccount,
                MemberAccount = data.MemberAccount,
                Message = data.MessageContent,
                Direction = (int)data.Direction,
                SendName = data.SenderName,
                DeviceType = data.DeviceType,
                EnterCode = data.EnterCode,
                HasRead = data.HasRead,
                QuadatecAt = data.QuadatecAt,
            };
        }

        /// <summary>
        /// Reverse of ConvertToMessageRecord. The stored ints are cast back to the enums without
        /// range checks, so an int matching no declared member still becomes a value of that enum
        /// type.
        /// </summary>
        private MessageData ConvertToMessageData(MessageRecord record)
        {
            return new MessageData
            {
                Direction = (MessageData.SendDirection)record.Direction,
                ID = record.UID,
                MessageContent = record.Message,
                MessageType = (MessageData.ClientMessageType)record.Type,
                SenderName = record.SendName,
                SendAccount = record.SendAccount,
                MemberAccount = record.MemberAccount,
                SenderTime = record.SendTime,
                Status = (MessageData.SendStatus)record.SendStatus,
                StatusDescribe = record.SendStatusDesc,
                DeviceType = record.DeviceType,
                EnterCode = record.EnterCode,
                HasRead = record.HasRead,
            };
        }

        /// <summary>
        /// Returns the history database connection for an account, opening it through InitSQL on
        /// first use and caching it in HistorySQL for later calls. The lock makes the
        /// check-then-add step atomic. Without it, two threads asking for the same new account
        /// could both open a connection, and the second Add would throw on the duplicate key.
        /// </summary>
        private SQLiteConnection GetHistorySQLConnection(string account)
        {
            SQLiteConnection sQLConnection = null;
            lock (this.HistorySQL)
            {
                if (this.HistorySQL.ContainsKey(account))
                {
                    sQLConnection = this.HistorySQL[account] as SQLiteConnection;
                }
                else
                {
                    sQLConnection = this.InitSQL(this.HistoryPath, account, SQLType.History);
                    // A failed open is not cached, so the next call for the same account tries
                    // InitSQL again.
                    if (sQLConnection != null)
                    {
                        this.HistorySQL.Add(account, sQLConnection);
                    }
                }
            }
            return sQLConnection;
        }

        /// <summary>
        /// Appends one message to the account's history database, keyed by the message ID stored as
        /// UID. It returns false only when no history connection is available.
        /// </summary>
        public async Task<bool> AddMessageRecord(string account, MessageData data)
        {
            try
            {
                SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
                if (historySQLConnection == null)
                {
                    return false;
                }
                // The record mapping also copies QuadatecAt, which the reverse mapping below does
                // not set, so a round trip through both loses that value.
                MessageRecord record = this.ConvertToMessageRecord(data);
                using (var command = new SQLiteCommand(historySQLConnection))
                {
                    command.CommandText = "select * from MessageRecord where UID=@UID;";
                    command.Parameters.Add(new SQLiteParameter("@UID", record.UID));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // A row with this UID already exists, so the message counts as stored and
                        // nothing is written; receiving the same message again adds no duplicate
                        // row.
                        if (reader.Read())
                        {
                            return true;
                        }
                    }
                }
                using (var command2 = new SQLiteCommand(historySQLConnection))
                {
                    command2.CommandText = "Insert into MessageRecord(UID,SendAccount,MemberAccount,SendName,Message,SendStatus,SendStatusDesc,SendTime,DeviceType,Direction,Type,HasRead,EnterCode,QuadatecAt)Values(@UID,@SendAccount,@MemberAccount,@SendName,@Message,@SendStatus,@SendStatusDesc,@SendTime,@DeviceType,@Direction,@Type,@HasRead,@EnterCode,@QuadatecAt);";
                    command2.Parameters.Add(new SQLiteParameter("@UID", record.UID));
                    command2.Parameters.Add(new SQLiteParameter("@SendAccount", record.SendAccount));
                    command2.Parameters.Add(new SQLiteParameter("@MemberAccount", record.MemberAccount));
                    command2.Parameters.Add(new SQLiteParameter("@SendName", record.SendName));
                    command2.Parameters.Add(new SQLiteParameter("@Message", record.Message));
                    command2.Parameters.Add(new SQLiteParameter("@SendStatus", record.SendStatus));
                    command2.Parameters.Add(new SQLiteParameter("@SendStatusDesc", record.SendStatusDesc));
                    command2.Parameters.Add(new SQLiteParameter("@SendTime", record.SendTime));
                    command2.Parameters.Add(new SQLiteParameter("@DeviceType", record.DeviceType));
                    command2.Parameters.Add(new SQLiteParameter("@Direction", record.Direction));
                    command2.Parameters.Add(new SQLiteParameter("@Type", record.Type));
                    command2.Parameters.Add(new SQLiteParameter("@HasRead", record.HasRead));
                    command2.Parameters.Add(new SQLiteParameter("@EnterCode", record.EnterCode));
                    command2.Parameters.Add(new SQLiteParameter("@QuadatecAt", record.QuadatecAt));
                    command2.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("insert MessageRecord failed ,the reason is:" + exception.Message);
            }
            return true;
        }

        /// <summary>
        /// Counts rows with HasRead equal to 1 and SendTime earlier than time, then sets HasRead to
        /// 0 on every row before time, so the count is consumed. With three such rows, the first
        /// call for a given time returns 3 and a repeat call returns 0. SendTime is compared with
        /// the time string exactly as passed.
        /// </summary>
        public int GetUnReadMessageCountByTime(string account, string time)
        {
            int num = 0;
            try
            {
                SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
                if (historySQLConnection == null)
                {
                    return 0;
                }
                using (var command = new SQLiteCommand(historySQLConnection))
                {
                    command.CommandText = "select COUNT(*) from MessageRecord where HasRead=@HasRead and SendTime<@SendTime;";
                    command.Parameters.Add(new SQLiteParameter("@HasRead", 1));
                    command.Parameters.Add(new SQLiteParameter("@SendTime", time));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            num = reader.GetInt32(0);
                        }
                    }
                }
                // The reset is a separate statement, and no transaction wraps the count and the
                // reset together.
                using (var command2 = new SQLiteCommand(historySQLConnection))
                {
                    command2.CommandText = "Update  MessageRecord Set HasRead=0 Where SendTime<@SendTime;";   
                    command2.Parameters.Add(new SQLiteParameter("@SendTime", time));
                    command2.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                // This path also runs when the count succeeded but the reset threw, so the caller
                // then receives 0.
                num = 0;
                Global.log.Error("query MessageRecord unread count  failed ,the reason is:" + exception.Message);
            }
            return num;
        }

        /// <summary>
        /// Sets HasRead from 1 to 0 on every message in the account's history with no time bound,
        /// the unbounded form of the reset in GetUnReadMessageCountByTime. A missing connection
        /// makes the call do nothing, and errors are only logged.
        /// </summary>
        public async Task UpdateMessageUnReadCount(string account)
        {
            try
            {
                SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
                if (historySQLConnection != null)
                {
                    using (var command = new SQLiteCommand(historySQLConnection))
                    {
                        command.CommandText = "Update MessageRecord set HasRead=0 Where HasRead=1;";
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("update MessageRecord unread count  failed ,the reason is:" + exception.Message);
            }
        }

        /// <summary>
        /// Reports whether the account's history holds a message with UID equal to id. A missing
        /// connection or a query error also gives false, the same answer as an absent message.
        /// </summary>
        public bool syncIsExsitMessage(string account, string id)
        {
            bool flag = false;
            try
            {
                SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
                if (historySQLConnection == null)
                {
                    return false;
                }
                using (var command = new SQLiteCommand(historySQLConnection))
                {
                    command.CommandText = "select * from MessageRecord where UID=@UID;";
                    command.Parameters.Add(new SQLiteParameter("@UID", id));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                flag = false;
                Global.log.Error("query MessageRecord is existed failed ,the reason is:" + exception.Message);
            }
            return flag;
        }

        /// <summary>
        /// Same query and the same false fallbacks as syncIsExsitMessage.
        /// </summary>
        public bool IsExsitMessage(string account, string id)
        {
            bool flag = false;
            try
            {
                SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
                if (historySQLConnection == null)
                {
                    return false;
                }
                using (var command = new SQLiteCommand(historySQLConnection))
                {
                    command.CommandText = "select * from MessageRecord where UID=@UID;";
                    command.Parameters.Add(new SQLiteParameter("@UID", id));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                flag = false;
                Global.log.Error("query MessageRecord is existed failed ,the reason is:" + exception.Message);
            }
            return flag;
        }

        /// <summary>
        /// Returns one page of the account's history sorted newest first by SendTime. SQLite's
        /// "LIMIT a,b" form skips start rows and then takes offset rows. Each row is inserted at
        /// index 0, so the returned page runs oldest to newest. For example, start 0 with offset 20
        /// gives the 20 latest messages in time order, and start 20 gives the 20 before them.
        /// </summary>
        public async Task<List<MessageData>> GetMessageRecord(string account, int start, int offset)
        {
            List<MessageData> list = new List<MessageData>();
            try
            {
                SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
                if (historySQLConnection == null)
                {
                    // null comes back only when no history connection exists; a query error
                    // instead returns the list filled so far.
                    return null;
                }
                using (var command = new SQLiteCommand(historySQLConnection))
                {
                    command.CommandText = "select * from MessageRecord order by SendTime Desc Limit @Start,@Offset;";
                    command.Parameters.Add(new SQLiteParameter("@Start", start));
                    command.Parameters.Add(new SQLiteParameter("@Offset", offset));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position. ID, SendAccount, MemberAccount,
                            // MessageContent and SenderTime have no NULL check, so a NULL in any
                            // of them throws, the empty catch below absorbs it, and that row is
                            // left out of the page. The other fields keep their MessageData
                            // defaults when their column is NULL.
                            try
                            {
                                MessageData item = new MessageData();
                                item.ID = reader.GetString(1);
                                item.SendAccount = reader.GetString(2);
                                item.MemberAccount = reader.GetString(3);
                                if (!reader.IsDBNull(4))
                                {
                                    item.SenderName = reader.GetString(4);
                                }
                                item.MessageContent = reader.GetString(5);
                                if (!reader.IsDBNull(6))
                                {
                                    item.Status = (MessageData.SendStatus)reader.GetInt32(6);
                                }
                                if (!reader.IsDBNull(7))
                                {
                                    item.StatusDescribe = reader.GetString(7);
                                }
                                item.SenderTime = reader.GetString(8);
                                if (!reader.IsDBNull(9))
                                {
                                    item.DeviceType = reader.GetString(9);
                                }
                                if (!reader.IsDBNull(10))
                                {
                                    item.Direction = (MessageData.SendDirection)reader.GetInt32(10);
                                }
                                if (!reader.IsDBNull(11))
                                {
                                    item.MessageType = (MessageData.ClientMessageType)reader.GetInt32(11);
                                }
                                if (!reader.IsDBNull(12))
                                {
                                    item.HasRead = reader.GetInt32(12);;
                                }
                                if (!reader.IsDBNull(13))
                                {
                                    item.EnterCode = reader.GetString(13);
                                }
                                if (!reader.IsDBNull(14))
                                {
                                    item.UrgeStatus = (MessageData.UrgeReadStatus)reader.GetInt32(14);
                                }
                                list.Insert(0, item);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("query message record failed,the reason is:" + exception.Message);
            }
            return list;
        }

        /// <summary>
        /// Same paging, ordering and row mapping as the other overload, limited to rows whose Type
        /// column equals type. The type value is formatted into the SQL text as a number instead of
        /// being bound as a parameter.
        /// </summary>
        public List<MessageData> GetMessageRecord(string account, int start, int offset,int type)
        {
            List<MessageData> list = new List<MessageData>();
            try
            {
                SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
                if (historySQLConnection == null)
                {
                    return null;
                }
                using (var command = new SQLiteCommand(historySQLConnection))
                {
                    command.CommandText = "select * from MessageRecord where type =" + type + " order by SendTime Desc Limit @Start,@Offset;";
                    command.Parameters.Add(new SQLiteParameter("@Start", start));
                    command.Parameters.Add(new SQLiteParameter("@Offset", offset));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                MessageData item = new MessageData();
                                item.ID = reader.GetString(1);
                                item.SendAccount = reader.GetString(2);
                                item.MemberAccount = reader.GetString(3);
                                if (!reader.IsDBNull(4))
                                {
                                    item.SenderName = reader.GetString(4);
                                }
                                item.MessageContent = reader.GetString(5);
                                if (!reader.IsDBNull(6))
                                {
                                    item.Status = (MessageData.SendStatus)reader.GetInt32(6);
                                }
                                if (!reader.IsDBNull(7))
                                {
                                    item.StatusDescribe = reader.GetString(7);
                                }
                                item.SenderTime = reader.GetString(8);
                                if (!reader.IsDBNull(9))
                                {
                                    item.DeviceType = reader.GetString(9);
                                }
                                if (!reader.IsDBNull(10))
                                {
                                    item.Direction = (MessageData.SendDirection)reader.GetInt32(10);
                                }
                                if (!reader.IsDBNull(11))
                                {
                                    item.MessageType = (MessageData.ClientMessageType)reader.GetInt32(11);
                                }
                                if (!reader.IsDBNull(12))
                                {
                                    item.HasRead = reader.GetInt32(12); ;
                                }
                                if (!reader.IsDBNull(13))
                                {
                                    item.EnterCode = reader.GetString(13);
                                }
                                if (!reader.IsDBNull(14))
                                {
                                    item.UrgeStatus = (MessageData.UrgeReadStatus)reader.GetInt32(14);
                                }
                                list.Insert(0, item);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("query message record failed,the reason is:" + exception.Message);
            }
            return list;
        }

        /// <summary>
        /// Counts messages of Type 0 or 1 whose text contains keyword, optionally limited to those
        /// sent after startTime; the string "0" means no lower time bound. It returns 0 when there
        /// is no connection and after a logged error.
        /// </summary>
        public long SearchMessageCount(string account, string keyword, string startTime)
        {
            long result = 0;
            try
            {
                SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
                if (historySQLConnection == null)
                {
                    return 0;
                }
                using (var command = new SQLiteCommand(historySQLConnection))
                {
                    if (startTime == "0")
                    {
                        // AND binds tighter than OR, so this reads as Type 0 with a match, or Type
                        // 1 with a match. The time-bounded form below repeats the SendTime test
                        // inside each branch for the same reason.
                        command.CommandText = "select COUNT(Id) from MessageRecord where Type = 0 and Message like @Keyword or Type =1 and Message like @Keyword;";
                    }
                    else
                    {
                        command.CommandText = "select COUNT(Id) from MessageRecord where SendTime > @StartTime and Type = 0 and Message like @Keyword or SendTime > @StartTime and Type =1 and Message like @Keyword;";
                        // A null startTime reaches this branch and is bound as an empty string.
                        command.Parameters.Add(new SQLiteParameter("@StartTime", startTime ?? string.Empty));
                    }
                    // The keyword is wrapped in % on both sides for a substring match, so an empty
                    // keyword matches every non-NULL message. Any % or _ inside the keyword keeps
                    // its LIKE meaning, and SQLite's LIKE ignores case only for ASCII letters.
                    command.Parameters.Add(new SQLiteParameter("@Keyword", "%" + keyword + "%"));
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // COUNT always returns one row, so a search with no matches reads 0
                            // here rather than leaving result unset.
                            result = reader.GetInt64(0);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Global.log.Error("search message record count of " + account + " failed,the reason is:" + exception.Message);
            }
            return result;
        }
    }
}
