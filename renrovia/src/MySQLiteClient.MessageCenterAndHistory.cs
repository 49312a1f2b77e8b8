/*
 * Stores and reads chat data in three SQLite stores: the message history returned by
 * GetHistorySQLConnection for an account, the conversation summaries on MessageCenterSQL, and the
 * chatroom list on chatroomSQL. Every method follows the same path: get the shared connection,
 * build a SQLiteCommand with named parameters (or integers formatted into the text), run it, and
 * map result columns by position into MessageData, MessageCenterRecord or ChatroomInfo. Failures
 * are caught and logged through Global.log. They turn into an empty or partial list, null, zero or
 * false instead of an exception, so callers must check for each of these. ClearMessageRecord is
 * the one method that writes to both the history and the message center. The methods marked async
 * contain no await, so their work finishes synchronously before the task is handed back.
 */
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Media;
using System.IO.Compression;
namespace renrovia
{
    public partial class MySQLiteClient
    {
        /// <summary>
        /// Returns one page of history records of Type 0 or 1 whose Message contains keyword,
        /// optionally limited to rows sent after startTime. The page is picked from the newest rows
        /// down, then handed back oldest first. Returns null when there is no history connection
        /// for the account. On a query failure it returns an empty or partly filled list.
        /// </summary>
        public List<MessageData> SearchMessageRecord(string account, string keyword, int start, int offset,string startTime)
        {
            List<MessageData> messageLis = new List<MessageData>();
            try
            {
                // A null connection makes the method return null, while a failed query returns a
                // list, so callers have to handle both outcomes.
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    // The string "0" is the only value that drops the time bound. Any other value,
                    // null included, takes the bounded branch, where null is bound as an empty
                    // string.
                    if(startTime == "0")
                    {
                        // AND binds tighter than OR, so this reads as (Type 0 and match) or (Type
                        // 1 and match). The LIMIT is written as skip,count: start=20 and offset=10
                        // skip the 20 newest matches and return the next 10. The keyword is
                        // wrapped in % on both sides, so it matches anywhere, and an empty keyword
                        // matches every non-null Message.
                        Itemcommand.CommandText = string.Format("select * from MessageRecord where Type = 0 and Message like '%' || @keyword || '%' or Type =1 and Message like '%' || @keyword || '%' order by SendTime Desc limit {0},{1} ", start, offset);
                    }
                    else
                    {
                        // The SendTime bound is repeated inside each OR branch, so it applies to
                        // both types. Because it sits in the SQL as a bound value and not in the
                        // formatted text, only start and offset are spliced in as integers.
                        Itemcommand.CommandText = string.Format("select * from MessageRecord where SendTime > @startTime and Type = 0 and Message like '%' || @keyword || '%' or SendTime > @startTime and Type =1 and Message like '%' || @keyword || '%' order by SendTime Desc limit {0},{1} ", start, offset);
                        Itemcommand.Parameters.Add(new SQLiteParameter("@startTime", startTime ?? string.Empty));
                    }
                    // Added after the branch so that both query texts get @keyword. A null keyword
                    // becomes an empty string, which widens the match to all messages.
                    Itemcommand.Parameters.Add(new SQLiteParameter("@keyword", keyword ?? string.Empty));
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        // Each row is mapped inside its own try, so a row that cannot be read is
                        // dropped and the remaining rows are still returned.
                        while (sqlite_datareader.Read())
                        {
                            try
                            {
                                MessageData data = new MessageData();
                                // Columns are read by position from select *, so the MessageRecord
                                // column order must stay fixed. Column 0 is skipped. Column 1
                                // becomes ID, the value that the update methods match against UID.
                                // Columns 2, 3, 5 and 8 are read without a null check, so a NULL
                                // in any of them drops the row.
                                data.ID = sqlite_datareader.GetString(1);
                                data.SendAccount = sqlite_datareader.GetString(2);
                                data.MemberAccount = sqlite_datareader.GetString(3);
                                // Optional columns are guarded with IsDBNull, so a NULL leaves the
                                // MessageData default in place and does not drop the row.
                                if (!sqlite_datareader.IsDBNull(4))
                                {
                                    data.SenderName = sqlite_datareader.GetString(4);
                                }
                                data.MessageContent = sqlite_datareader.GetString(5);
                                if (!sqlite_datareader.IsDBNull(6))
                                {
                                    // The stored integer is cast straight to the enum without a
                                    // range check, so a number with no named member still becomes
                                    // an enum value.
                                    data.Status = (MessageData.SendStatus)sqlite_datareader.GetInt32(6);
                                }
                                if (!sqlite_datareader.IsDBNull(7))
                                {
                                    data.StatusDescribe = sqlite_datareader.GetString(7);
                                }
                                data.SenderTime = sqlite_datareader.GetString(8);
                                if (!sqlite_datareader.IsDBNull(9))
                                {
                                    data.DeviceType = sqlite_datareader.GetString(9);
                                }
                                if (!sqlite_datareader.IsDBNull(10))
                                {
                                    data.Direction = (MessageData.SendDirection)sqlite_datareader.GetInt32(10);
                                }
                                if (!sqlite_datareader.IsDBNull(11))
                                {
                                    data.MessageType = (MessageData.ClientMessageType)sqlite_datareader.GetInt32(11);
                                }
                                if (!sqlite_datareader.IsDBNull(12))
                                {
                                    data.HasRead = sqlite_datareader.GetInt32(12);
                                }
                                if (!sqlite_datareader.IsDBNull(13))
                                {
                                    data.EnterCode = sqlite_datareader.GetString(13);
                                }
                                if (!sqlite_datareader.IsDBNull(14))
                                {
                                    data.UrgeStatus = (MessageData.UrgeReadStatus)sqlite_datareader.GetInt32(14);
                                }
                                // Rows arrive newest first. Inserting each one at index 0 reverses
                                // them, so newest-first rows t3, t2, t1 end up as the list [t1,
                                // t2, t3], oldest at the top.
                                messageLis.Insert(0, data);
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Rows collected before the failure stay in the list that is returned below.
                Global.log.Error("query message record failed,the reason is:" + e.Message);
            }
            return messageLis;
        }
        /// <summary>
        /// Returns the records stored around the one whose uid matches, oldest first. Returns null
        /// when there is no history connection and an empty list when nothing matches.
        /// </summary>
        public List<MessageData> GetMessageContext(string account, string uid)
        {
            List<MessageData> messageLis = new List<MessageData>();
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    // The self-join takes row a with the given uid and every row b whose integer
                    // id lies within 10 of a.id. For a.id=50 that means ids 40 through 60, up to
                    // 21 rows including a itself. The rows are ordered by SendTime, not by id.
                    Itemcommand.CommandText = "select b.* from MessageRecord a,MessageRecord b where a.uid=@uid and abs(a.id-b.id)<=10 order by b.SendTime Desc ";
                    // A null uid is bound as an empty string, so only a row whose uid is empty
                    // would match.
                    Itemcommand.Parameters.Add(new SQLiteParameter("@uid", uid ?? string.Empty));
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        while (sqlite_datareader.Read())
                        {
                            try
                            {
                                // Uses the same positional column mapping as SearchMessageRecord,
                                // with the same rule that a NULL in a required column drops the
                                // row.
                                MessageData data = new MessageData();
                                data.ID = sqlite_datareader.GetString(1);
                                data.SendAccount = sqlite_datareader.GetString(2);
                                data.MemberAccount = sqlite_datareader.GetString(3);
                                if (!sqlite_datareader.IsDBNull(4))
                                {
                                    data.SenderName = sqlite_datareader.GetString(4);
                                }
                                data.MessageContent = sqlite_datareader.GetString(5);
                                if (!sqlite_datareader.IsDBNull(6))
                                {
                                    data.Status = (MessageData.SendStatus)sqlite_datareader.GetInt32(6);
                                }
                                if (!sqlite_datareader.IsDBNull(7))
                                {
                                    data.StatusDescribe = sqlite_datareader.GetString(7);
                                }
                                data.SenderTime = sqlite_datareader.GetString(8);
                                if (!sqlite_datareader.IsDBNull(9))
                                {
                                    data.DeviceType = sqlite_datareader.GetString(9);
                                }
                                if (!sqlite_datareader.IsDBNull(10))
                                {
                                    data.Direction = (MessageData.SendDirection)sqlite_datareader.GetInt32(10);
                                }
                                if (!sqlite_datareader.IsDBNull(11))
                                {
                                    data.MessageType = (MessageData.ClientMessageType)sqlite_datareader.GetInt32(11);
                                }
                                if (!sqlite_datareader.IsDBNull(12))
                                {
                                    data.HasRead = sqlite_datareader.GetInt32(12);
                                }
                                if (!sqlite_datareader.IsDBNull(13))
                                {
                                    data.EnterCode = sqlite_datareader.GetString(13);
                                }
                                if (!sqlite_datareader.IsDBNull(14))
                                {
                                    data.UrgeStatus = (MessageData.UrgeReadStatus)sqlite_datareader.GetInt32(14);
                                }
                                // The insert at the front turns the descending SendTime order into
                                // ascending, matching the other history queries.
                                messageLis.Insert(0, data);
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message record failed,the reason is:" + e.Message);
            }
            return messageLis;
        }
        /// <summary>
        /// Returns all records whose SendTime text begins with date, oldest first. A null or empty
        /// date makes the pattern just '%', which returns the whole history.
        /// </summary>
        public List<MessageData> GetMessageByDate(string account, string date)
        {
            List<MessageData> messageLis = new List<MessageData>();
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    // The match is a plain text prefix. A value taken from GetMessageDate, which
                    // is the first ten characters of SendTime, selects exactly the rows that share
                    // that prefix.
                    Itemcommand.CommandText = "select * from MessageRecord where SendTime like @date || '%' order by SendTime desc";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@date", date ?? string.Empty));
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        while (sqlite_datareader.Read())
                        {
                            try
                            {
                                MessageData data = new MessageData();
                                data.ID = sqlite_datareader.GetString(1);
                                data.SendAccount = sqlite_datareader.GetString(2);
                                data.MemberAccount = sqlite_datareader.GetString(3);
                                if (!sqlite_datareader.IsDBNull(4))
                                {
                                    data.SenderName = sqlite_datareader.GetString(4);
                                }
                                data.MessageContent = sqlite_datareader.GetString(5);
                                if (!sqlite_datareader.IsDBNull(6))
                                {
                                    data.Status = (MessageData.SendStatus)sqlite_datareader.GetInt32(6);
                                }
                                if (!sqlite_datareader.IsDBNull(7))
                                {
                                    data.StatusDescribe = sqlite_datareader.GetString(7);
                                }
                                data.SenderTime = sqlite_datareader.GetString(8);
                                if (!sqlite_datareader.IsDBNull(9))
                                {
                                    data.DeviceType = sqlite_datareader.GetString(9);
                                }
                                if (!sqlite_datareader.IsDBNull(10))
                                {
                                    data.Direction = (MessageData.SendDirection)sqlite_datareader.GetInt32(10);
                                }
                                if (!sqlite_datareader.IsDBNull(11))
                                {
                                    data.MessageType = (MessageData.ClientMessageType)sqlite_datareader.GetInt32(11);
                                }
                                if (!sqlite_datareader.IsDBNull(12))
                                {
                                    data.HasRead = sqlite_datareader.GetInt32(12);
                                }
                                if (!sqlite_datareader.IsDBNull(13))
                                {
                                    data.EnterCode = sqlite_datareader.GetString(13);
                                }
                                if (!sqlite_datareader.IsDBNull(14))
                                {
                                    data.UrgeStatus = (MessageData.UrgeReadStatus)sqlite_datareader.GetInt32(14);
                                }
                                // The front insert reverses the descending query, so the day's
                                // messages read from earliest to latest.
                                messageLis.Insert(0, data);
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message record failed,the reason is:" + e.Message);
            }
            return messageLis;
        }
        /// <summary>
        /// Lists the distinct ten-character SendTime prefixes present in the account's history, in
        /// ascending SendTime order. Returns null when there is no history connection.
        /// </summary>
        public List<string> GetMessageDate(string account)
        {
            List<string> dateLis = new List<string>();
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    // In SQLite, substr counts position 0 as the place before the first character,
                    // so substr(SendTime,0,11) returns the first ten characters, not eleven. These
                    // values are the prefixes that GetMessageDate callers can pass back to
                    // GetMessageByDate.
                    Itemcommand.CommandText = "select distinct substr(SendTime,0,11) from MessageRecord order by SendTime;";
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        while (sqlite_datareader.Read())
                        {
                            try
                            {
                                // A row whose value cannot be read as a string is skipped, so the
                                // list can be shorter than the number of distinct prefixes.
                                dateLis.Add(sqlite_datareader.GetString(0));
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message record failed,the reason is:" + e.Message);
            }
            return dateLis;
        }
        /// <summary>
        /// Does the same as the single-argument overload, but keeps only SendTime values that begin
        /// with month and returns them newest first.
        /// </summary>
        public List<string> GetMessageDate(string account, string month)
        {
            List<string> dateLis = new List<string>();
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    // The SendTime prefix filter is applied before the ten-character cut. A null
                    // or empty month therefore matches every row, and the result is every distinct
                    // prefix in descending order.
                    Itemcommand.CommandText = "select distinct substr(SendTime,0,11) from MessageRecord where SendTime like @month || '%' order by SendTime Desc;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@month", month ?? string.Empty));
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        while (sqlite_datareader.Read())
                        {
                            try
                            {
                                dateLis.Add(sqlite_datareader.GetString(0));
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message record failed,the reason is:" + e.Message);
            }
            return dateLis;
        }
        /// <summary>
        /// Returns one page of records of the given type, newest rows chosen first and then handed
        /// back oldest first. Returns null when there is no history connection.
        /// </summary>
        public async Task<List<MessageData>> GetMessageRecordByType(int type, string account, int start, int offset)
        {
            List<MessageData> messageLis = new List<MessageData>();
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    // The type, start and offset values are ints formatted into the SQL text. As
                    // in SearchMessageRecord, start is the number of rows skipped and offset is
                    // the page size.
                    Itemcommand.CommandText = string.Format("select * from MessageRecord where type = {0} order by SendTime Desc limit {1},{2};", type, start, offset);
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        while (sqlite_datareader.Read())
                        {
                            try
                            {
                                // Uses the same column positions as the other history readers, so
                                // a schema change has to update every one of these blocks
                                // together.
                                MessageData data = new MessageData();
                                data.ID = sqlite_datareader.GetString(1);
                                data.SendAccount = sqlite_datareader.GetString(2);
                                data.MemberAccount = sqlite_datareader.GetString(3);
                                if (!sqlite_datareader.IsDBNull(4))
                                {
                                    data.SenderName = sqlite_datareader.GetString(4);
                                }
                                data.MessageContent = sqlite_datareader.GetString(5);
                                if (!sqlite_datareader.IsDBNull(6))
                                {
                                    data.Status = (MessageData.SendStatus)sqlite_datareader.GetInt32(6);
                                }
                                if (!sqlite_datareader.IsDBNull(7))
                                {
                                    data.StatusDescribe = sqlite_datareader.GetString(7);
                                }
                                data.SenderTime = sqlite_datareader.GetString(8);
                                if (!sqlite_datareader.IsDBNull(9))
                                {
                                    data.DeviceType = sqlite_datareader.GetString(9);
                                }
                                if (!sqlite_datareader.IsDBNull(10))
                                {
                                    data.Direction = (MessageData.SendDirection)sqlite_datareader.GetInt32(10);
                                }
                                if (!sqlite_datareader.IsDBNull(11))
                                {
                                    data.MessageType = (MessageData.ClientMessageType)sqlite_datareader.GetInt32(11);
                                }
                                if (!sqlite_datareader.IsDBNull(12))
                                {
                                    data.HasRead = sqlite_datareader.GetInt32(12);
                                }
                                if (!sqlite_datareader.IsDBNull(13))
                                {
                                    data.EnterCode = sqlite_datareader.GetString(13);
                                }
                                if (!sqlite_datareader.IsDBNull(14))
                                {
                                    data.UrgeStatus = (MessageData.UrgeReadStatus)sqlite_datareader.GetInt32(14);
                                }
                                // The front insert makes the page oldest first, even though the
                                // LIMIT selected it from the newest end.
                                messageLis.Insert(0, data);
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message record failed,the reason is:" + e.Message);
            }
            return messageLis;
        }
        /// <summary>
        /// Rewrites the status of one history record matched by data.ID. Content and send time are
        /// rewritten only when the flags ask for it. Returns false only when there is no connection
        /// or the statement throws.
        /// </summary>
        public async Task<bool> updateMessageRecord(string account, MessageData data, bool isUpdateTime = false, bool isUpdateContent = false)
        {
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    // The SET list is built in pieces. With both flags true the text becomes
                    // SendStatus, SendStatusDesc, Message, SendTime, followed by the where clause.
                    // With both flags false only the two status columns change.
                    Itemcommand.CommandText = "update MessageRecord set ";
                    Itemcommand.CommandText += "SendStatus=@SendStatus,SendStatusDesc=@SendStatusDesc";
                    if (isUpdateContent)
                    {
                        Itemcommand.CommandText += ",Message=@Message";
                        // Parameters are matched by name, so adding the optional ones before the
                        // always-present status parameters does not matter.
                        Itemcommand.Parameters.Add(new SQLiteParameter("@Message", data.MessageContent));
                    }
                    if (isUpdateTime)
                    {
                        Itemcommand.CommandText += ",SendTime=@SendTime";
                        Itemcommand.Parameters.Add(new SQLiteParameter("@SendTime", data.SenderTime));
                    }
                    // The where clause has to be appended after every optional SET piece, or the
                    // statement text would be malformed.
                    Itemcommand.CommandText += " where UID=@UID;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@SendStatus", (int)data.Status));
                    Itemcommand.Parameters.Add(new SQLiteParameter("@SendStatusDesc", data.StatusDescribe));
                    // data.ID holds the value read from column 1 by the query methods, so a
                    // MessageData obtained from them targets its own row.
                    Itemcommand.Parameters.Add(new SQLiteParameter("@UID", data.ID));
                    // The affected-row count is ignored, so true comes back even when no row has
                    // that UID.
                    Itemcommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("update message record failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sets one status on many history rows at once: every row with SendTime below time and
        /// Direction below 2. Nothing is returned, and failures are only logged.
        /// </summary>
        public void updateMessageRecordStatus(string account, int status, string desc, string time)
        {
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    Itemcommand.CommandText = "update MessageRecord set ";
                    // SendTime is compared as stored text, so "below time" follows the string
                    // order of the stored format. Direction is the column that the readers map to
                    // MessageData.SendDirection from column 10.
                    Itemcommand.CommandText += "SendStatus=@SendStatus,SendStatusDesc=@SendStatusDesc where SendTime<@SendTime and Direction<2;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@SendStatus", status));
                    Itemcommand.Parameters.Add(new SQLiteParameter("@SendStatusDesc", desc));
                    Itemcommand.Parameters.Add(new SQLiteParameter("@SendTime", time));
                    Itemcommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("update message record failed,the reason is:" + e.Message);
            }
        }
        /// <summary>
        /// Casts the enum to its integer value and forwards it, so both overloads write the same
        /// column values.
        /// </summary>
        public void updateMessageRecordStatus(string account, MessageData.SendStatus status, string desc, string time)
        {
            updateMessageRecordStatus(account, (int)status, desc, time);
        }
        /// <summary>
        /// Writes the urge-read status of the single history row whose UID equals msgId. Returns
        /// false when there is no connection or the update throws, and true even if no row matched.
        /// </summary>
        public async Task<bool> updateMessageRecordUrgeStatus(string account, MessageData.UrgeReadStatus urgeStatus, string msgId)
        {
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    Itemcommand.CommandText = "update MessageRecord set ";
                    Itemcommand.CommandText += "UrgeStatus=@UrgeStatus where UID=@UID;";
                    // The enum is stored as its int value, which is the value the readers cast
                    // back from column 14.
                    Itemcommand.Parameters.Add(new SQLiteParameter("@UrgeStatus", (int)urgeStatus));
                    Itemcommand.Parameters.Add(new SQLiteParameter("@UID", msgId));
                    Itemcommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("updateMessageRecordUrgeStatus failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Empties the account's history and blanks that account's last message in the message
        /// center. Returns true only when both statements run without throwing.
        /// </summary>
        public async Task<bool> ClearMessageRecord(string account)
        {
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    // Removes every row in the history connection returned for this account,
                    // without any filter.
                    Itemcommand.CommandText = "delete from MessageRecord;";
                    Itemcommand.ExecuteNonQuery();
                }
                // Runs after the delete, so a failure here returns false even though the history
                // rows are already gone. The message center row stays in place with its
                // lastMessage set to an empty string.
                using (SQLiteCommand Itemcommand = new SQLiteCommand(MessageCenterSQL))
                {
                    Itemcommand.CommandText = "update MessageCenterRecord set lastMessage='' where Account=@Account;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@Account", account));
                    Itemcommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("delete message record failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Counts all history rows for the account. A missing connection, a failed query and an
        /// empty history all yield 0, so 0 does not tell these cases apart.
        /// </summary>
        public async Task<long> GetMessageCount(string account)
        {
            long count = 0;
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return 0;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    Itemcommand.CommandText = "select COUNT(*) from MessageRecord;";
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        if (sqlite_datareader.Read())
                        {
                            // COUNT(*) always produces exactly one row, so the Read check matters
                            // only if the reader fails.
                            count = sqlite_datareader.GetInt64(0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message record count of " + account + " failed,the reason is:" + e.Message);
            }
            return count;
        }
        /// <summary>
        /// Synchronous variant that counts only rows of the given type. The integer is formatted
        /// into the SQL text, and like the other overload it returns 0 on every failure.
        /// </summary>
        public long GetMessageCount(string account, int type)
        {
            long count = 0;
            try
            {
                SQLiteConnection messageSQL = GetHistorySQLConnection(account);
                if (messageSQL == null)
                {
                    return 0;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(messageSQL))
                {
                    Itemcommand.CommandText = string.Format("select COUNT(*) from MessageRecord where type = {0};", type);
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        if (sqlite_datareader.Read())
                        {
                            count = sqlite_datareader.GetInt64(0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message record count of " + account + " failed,the reason is:" + e.Message);
            }
            return count;
        }
        /// <summary>
        /// Loads every message center row, newest SenderTime first. Returns null when
        /// MessageCenterSQL is not set and a possibly partial list on failure.
        /// </summary>
        public async Task<List<MessageCenterRecord>> GetMessageCenterRecord()
        {
            List<MessageCenterRecord> recordLis = new List<MessageCenterRecord>();
            try
            {
                if (MessageCenterSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(MessageCenterSQL))
                {
                    Itemcommand.CommandText = "select * from MessageCenterRecord Order By SenderTime Desc;";
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        while (sqlite_datareader.Read())
                        {
                            try
                            {
                                // Unlike the history readers, records are appended with Add, so
                                // the descending order from the query is kept and the newest
                                // conversation comes first.
                                MessageCenterRecord record = new MessageCenterRecord();
                                // Columns by position: 0 is the integer ID, 1 MCID, 2 Account, 3
                                // Name, 5 MsgId, 6 SenderTime and 7 UnReadCount, all read without
                                // null checks. A NULL in any of them drops the row.
                                record.ID = sqlite_datareader.GetInt32(0);
                                record.MCID = sqlite_datareader.GetString(1);
                                record.Account = sqlite_datareader.GetString(2);
                                record.Name = sqlite_datareader.GetString(3);
                                if (!sqlite_datareader.IsDBNull(4))
                                {
                                    record.MessageContent = sqlite_datareader.GetString(4);
                                }
                                record.MsgId = sqlite_datareader.GetString(5);
                                record.SenderTime = sqlite_datareader.GetString(6);
                                record.UnReadCount = sqlite_datareader.GetInt32(7);
                                if (!sqlite_datareader.IsDBNull(8))
                                {
                                    record.DeviceType = sqlite_datareader.GetString(8);
                                }

                                // Sender, Ext and ConversationType are optional and keep their
                                // defaults when NULL.
                                if (!sqlite_datareader.IsDBNull(9))
                                {
                                    record.Sender = sqlite_datareader.GetString(9);
                                }
                                if (!sqlite_datareader.IsDBNull(10))
                                {
                                    record.Ext = sqlite_datareader.GetString(10);
                                }
                                if (!sqlite_datareader.IsDBNull(11))
                                {
                                    record.ConversationType = sqlite_datareader.GetInt32(11);
                                }
                                recordLis.Add(record);
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message center info failed,the reason is:" + e.Message);
            }
            return recordLis;
        }
        /// <summary>
        /// Sets UnReadCount to 0 on every message center row for the account. Failures are logged
        /// and otherwise ignored.
        /// </summary>
        public void UpdateMessageCenterRecordUnReadCount(string account)
        {
            try
            {
                if (MessageCenterSQL == null)
                {
                    return;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(MessageCenterSQL))
                {
                    Itemcommand.CommandText = "update  MessageCenterRecord Set UnReadCount=0 where Account=@Account;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@Account", account));
                    Itemcommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("reset unread message count of " + account + " failed,the reason is:" + e.Message);
            }
        }
        /// <summary>
        /// Returns message center rows whose Account or Name contains value, newest first. A null
        /// or empty value matches every row that has a non-null Account or Name.
        /// </summary>
        public async Task<List<MessageCenterRecord>> QueryMessageCenterRecordByValue(string value)
        {
            List<MessageCenterRecord> recordLis = new List<MessageCenterRecord>();
            try
            {
                if (MessageCenterSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(MessageCenterSQL))
                {
                    // One bound parameter feeds both LIKE patterns, so the search is a substring
                    // match on either column.
                    Itemcommand.CommandText = "select * from MessageCenterRecord Where Account like '%' || @value || '%' or Name like '%' || @value || '%' Order By SenderTime Desc;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@value", value ?? string.Empty));
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        while (sqlite_datareader.Read())
                        {
                            try
                            {
                                // Uses the same column positions as GetMessageCenterRecord. Both
                                // readers must change together if the table layout changes.
                                MessageCenterRecord record = new MessageCenterRecord();
                                record.ID = sqlite_datareader.GetInt32(0);
                                record.MCID = sqlite_datareader.GetString(1);
                                record.Account = sqlite_datareader.GetString(2);
                                record.Name = sqlite_datareader.GetString(3);
                                if (!sqlite_datareader.IsDBNull(4))
                                {
                                    record.MessageContent = sqlite_datareader.GetString(4);
                                }
                                record.MsgId = sqlite_datareader.GetString(5);
                                record.SenderTime = sqlite_datareader.GetString(6);
                                record.UnReadCount = sqlite_datareader.GetInt32(7);
                                if (!sqlite_datareader.IsDBNull(8))
                                {
                                    record.DeviceType = sqlite_datareader.GetString(8);
                                }

                                if (!sqlite_datareader.IsDBNull(9))
                                {
                                    record.Sender = sqlite_datareader.GetString(9);
                                }
                                if (!sqlite_datareader.IsDBNull(10))
                                {
                                    record.Ext = sqlite_datareader.GetString(10);
                                }
                                if (!sqlite_datareader.IsDBNull(11))
                                {
                                    record.ConversationType = sqlite_datareader.GetInt32(11);
                                }
                                recordLis.Add(record);
                            }
                            catch (Exception ex) { }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query message center info failed,the reason is:" + e.Message);
            }
            return recordLis;
        }
        /// <summary>
        /// Deletes the message center rows for the account. Returns false only when there is no
        /// connection or the delete throws, and true even when no row matched.
        /// </summary>
        public bool DeleteMessageCenterRecord(string account)
        {
            try
            {
                if (MessageCenterSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(MessageCenterSQL))
                {
                    Itemcommand.CommandText = "delete from  MessageCenterRecord where Account=@Account";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@Account", account));
                    Itemcommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("delete message center failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Inserts or updates the message center row keyed by Account. When UnRead is true,
        /// record.UnReadCount is stored as given. Otherwise an existing row's count is adjusted
        /// from the two numbers packed in MsgId, and a new row starts at 0.
        /// </summary>
        public async Task<bool> UpdateMessageCenterRecord(MessageCenterRecord record, bool UnRead)
        {
            try
            {
                if (MessageCenterSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(MessageCenterSQL))
                {
                    // Only the first matching row is read, so its ID decides which row the update
                    // rewrites.
                    Itemcommand.CommandText = "select * from  MessageCenterRecord where Account=@Account;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@Account", record.Account));
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        if (sqlite_datareader.Read())
                        {
                            // The row's ID and current UnReadCount are captured before the reader
                            // is closed, because both are needed after it is gone.
                            int id = sqlite_datareader.GetInt32(0);
                            int count = sqlite_datareader.GetInt32(7);
                            // The reader has to be closed before the same command is given new
                            // text and executed, or the connection would still be busy with the
                            // open reader.
                            sqlite_datareader.Close();

                            // Every column is overwritten from record. Any field left empty in
                            // record replaces the stored value rather than keeping it.
                            Itemcommand.CommandText = "update  MessageCenterRecord set MCID=@MCID,Account=@Account,Name=@Name,MessageContent=@MessageContent,MsgId=@MsgId,SenderTime=@SenderTime,DeviceType=@DeviceType,Sender=@Sender,Ext=@Ext,ConversationType=@ConversationType,UnReadCount=@UnReadCount where ID=@ID;";
                            Itemcommand.Parameters.Add(new SQLiteParameter("@MCID", record.MCID));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@Account", record.Account));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@Name", record.Name));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@MessageContent", record.MessageContent));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@MsgId", record.MsgId));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@SenderTime", record.SenderTime));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@DeviceType", record.DeviceType));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@Sender", record.Sender));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@Ext", record.Ext));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@ConversationType", record.ConversationType));
                            // With UnRead true the caller's count is trusted as the final value.
                            if (UnRead)
                            {
                                Itemcommand.Parameters.Add(new SQLiteParameter("@UnReadCount", record.UnReadCount));
                            }
                            else
                            {
                                // MsgId is expected as two integers joined by '_'. A part that is
                                // not an integer counts as 0. A MsgId with no '_' makes index 1
                                // throw, and that exception ends up in the outer catch, so the
                                // method returns false and writes nothing.
                                if (!Int32.TryParse(record.MsgId.Split('_')[0], out int msgId))
                                {
                                    msgId = 0;
                                }
                                if (!Int32.TryParse(record.MsgId.Split('_')[1], out int lastMsgId))
                                {
                                    lastMsgId = 0;
                                }
                                // Worked example: stored count 3 and MsgId "15_12" give 3 + 15 −
                                // 12 = 6. Stored count 2 and "5_9" give −2.
                                count += msgId - lastMsgId;
                                // The record receives the count before it is clamped. For the −2
                                // case the caller's record shows −2 while the row stores 0.
                                record.UnReadCount = count;
                                if (count < 0)
                                {
                                    count = 0;
                                }
                                Itemcommand.Parameters.Add(new SQLiteParameter("@UnReadCount", count));
                            }
                            Itemcommand.Parameters.Add(new SQLiteParameter("@ID", id));
                        }
                        else
                        {
                            // No existing row: the reader is closed, and the same command is
                            // switched to an insert that creates the conversation.
                            sqlite_datareader.Close();
                            Itemcommand.CommandText = "insert into  MessageCenterRecord(MCID,Account,Name,MessageContent,MsgId,SenderTime,UnReadCount,DeviceType,Sender,Ext,ConversationType) values(@MCID,@Account,@Name,@MessageContent,@MsgId,@SenderTime,@UnReadCount,@DeviceType,@Sender,@Ext,@ConversationType)";
                            Itemcommand.Parameters.Add(new SQLiteParameter("@MCID", record.MCID));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@Account", record.Account));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@Name", record.Name));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@MessageContent", record.MessageContent));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@MsgId", record.MsgId));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@SenderTime", record.SenderTime));
                            if (UnRead)
                            {
                                Itemcommand.Parameters.Add(new SQLiteParameter("@UnReadCount", record.UnReadCount));
                            }
                            else
                            {
                                // A new row begins with 0 unread unless UnRead passed an explicit
                                // count. The (object) cast makes sure 0 is taken as the value, not
                                // as a DbType.
                                Itemcommand.Parameters.Add(new SQLiteParameter("@UnReadCount", (object)0));
                            }
                            Itemcommand.Parameters.Add(new SQLiteParameter("@DeviceType", record.DeviceType));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@Sender", record.Sender));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@Ext", record.Ext));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@ConversationType", record.ConversationType));
                        }
                    }
                    // Runs whichever statement the branch above prepared, the update or the
                    // insert, with its matching parameters.
                    Itemcommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("update message center failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Forwards the record to UpdateMessageCenter with false as the second argument and returns
        /// that task.
        /// </summary>
        public Task<bool> UpdateMessageCenterRecord(MessageCenterRecord record)
        {
            return UpdateMessageCenter(record, false);
        }
        /// <summary>
        /// Renames every message center row for the account. Returns true when the update runs and
        /// false when it throws, without logging the error.
        /// </summary>
        public async Task<bool> UpdateMessageCenterRecordName(string account, string name)
        {
            try
            {
                if (MessageCenterSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(MessageCenterSQL))
                {
                    Itemcommand.CommandText = "update  MessageCenterRecord set Name=@Name where Account=@Account;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@Name", name));
                    Itemcommand.Parameters.Add(new SQLiteParameter("@Account", account));
                    Itemcommand.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Looks up a chatroom's name by its JID. Returns null when there is no chatroom
        /// connection, an empty string when the room is unknown or the query fails, and otherwise
        /// the value of column 2.
        /// </summary>
        public string GetChatroomName(string RoomJid)
        {
            string roomName = string.Empty;
            try
            {
                if (chatroomSQL == null)
                {
                    return null;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(chatroomSQL))
                {
                    Itemcommand.CommandText = "select * from  ChatroomInfo where RoomJID=@RoomJID;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        if (sqlite_datareader.Read())
                        {
                            // Column 2 is RoomName in the ChatroomInfo layout, which is the same
                            // position GetChatroomList reads.
                            roomName = sqlite_datareader.GetString(2);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query chatroom name failed,the reason is:" + e.Message);
                roomName = string.Empty;
            }
            return roomName;
        }
        /// <summary>
        /// Returns every stored chatroom. The result is null when there is no connection or the
        /// query fails, and an empty list only when the table has no rows.
        /// </summary>
        public async Task<List<ChatroomInfo>> GetChatroomList()
        {
            List<ChatroomInfo> infoList = new List<ChatroomInfo>();
            try
            {
                // The query runs while holding chatroomMutex, so it cannot overlap other code that
                // locks the same object. Returning from inside the block still releases the lock.
                lock (chatroomMutex)
                {
                    if (chatroomSQL == null)
                    {
                        return null;
                    }
                    using (SQLiteCommand Itemcommand = new SQLiteCommand(chatroomSQL))
                    {
                        Itemcommand.CommandText = "select * from  ChatroomInfo;";
                        using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                        {
                            while (sqlite_datareader.Read())
                            {
                                try
                                {
                                    ChatroomInfo info = new ChatroomInfo();
                                    // Columns by position: 0 ID, 1 RoomJID, 2 RoomName, 3
                                    // MemberCount. A row with a NULL in any of them is skipped.
                                    info.ID = sqlite_datareader.GetInt32(0);
                                    info.RoomJID = sqlite_datareader.GetString(1);
                                    info.RoomName = sqlite_datareader.GetString(2);
                                    info.MemberCount = sqlite_datareader.GetInt32(3);
                                    infoList.Add(info);
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query chatroom list failed,the reason is:" + e.Message);
                // On failure any rows already gathered are discarded, and null is returned in
                // place of a partial list.
                infoList = null;
            }
            return infoList;
        }
        /// <summary>
        /// Returns the chatrooms whose RoomName contains value, under the same lock and with the
        /// same null rules as GetChatroomList.
        /// </summary>
        public async Task<List<ChatroomInfo>> GetChatroomListByValue(string value)
        {
            List<ChatroomInfo> infoList = new List<ChatroomInfo>();
            try
            {
                lock (chatroomMutex)
                {
                    if (chatroomSQL == null)
                    {
                        return null;
                    }
                    using (SQLiteCommand Itemcommand = new SQLiteCommand(chatroomSQL))
                    {
                        // A null or empty value gives the pattern '%%', which matches every row
                        // with a non-null RoomName.
                        Itemcommand.CommandText = "select * from  ChatroomInfo where RoomName like '%' || @value || '%';";
                        Itemcommand.Parameters.Add(new SQLiteParameter("@value", value ?? string.Empty));
                        using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                        {
                            while (sqlite_datareader.Read())
                            {
                                try
                                {
                                    ChatroomInfo info = new ChatroomInfo();
                                    info.ID = sqlite_datareader.GetInt32(0);
                                    info.RoomJID = sqlite_datareader.GetString(1);
                                    info.RoomName = sqlite_datareader.GetString(2);
                                    info.MemberCount = sqlite_datareader.GetInt32(3);
                                    infoList.Add(info);
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query chatroom list failed,the reason is:" + e.Message);
                infoList = null;
            }
            return infoList;
        }
        /// <summary>
        /// Inserts or updates a chatroom keyed by RoomJID. Returns false when there is no
        /// connection or a statement throws.
        /// </summary>
        public async Task<bool> AddChatroom(ChatroomInfo info)
        {
            try
            {
                if (chatroomSQL == null)
                {
                    return false;
                }
                using (SQLiteCommand Itemcommand = new SQLiteCommand(chatroomSQL))
                {
                    Itemcommand.CommandText = "select * from  ChatroomInfo where RoomJID=@RoomJID;";
                    Itemcommand.Parameters.Add(new SQLiteParameter("@RoomJID", info.RoomJID));
                    using (SQLiteDataReader sqlite_datareader = Itemcommand.ExecuteReader())
                    {
                        if (sqlite_datareader.Read())
                        {
                            // The existing row's ID is captured before the reader is closed, and
                            // the update then targets that ID.
                            int chatroomId = sqlite_datareader.GetInt32(0);
                            sqlite_datareader.Close();
                            // The update changes only the name and member count. RoomJID stays as
                            // stored.
                            Itemcommand.CommandText = "update  ChatroomInfo set RoomName=@RoomName,MemberCount=@MemberCount where ID=@ID;";
                            Itemcommand.Parameters.Add(new SQLiteParameter("@RoomName", info.RoomName));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@MemberCount", info.MemberCount));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@ID", chatroomId));
                        }
                        else
                        {
                            sqlite_datareader.Close();
                            // A new room is inserted with all three values from info. The ID
                            // column is not supplied.
                            Itemcommand.CommandText = "insert into ChatroomInfo(RoomJID,RoomName,MemberCount) values(@RoomJID,@RoomName,@MemberCount)";
                            Itemcommand.Parameters.Add(new SQLiteParameter("@RoomJID", info.RoomJID));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@RoomName", info.RoomName));
                            Itemcommand.Parameters.Add(new SQLiteParameter("@MemberCount", info.MemberCount));
                        }
                    }
                    // Runs whichever statement was prepared above. Because the lookup and this
                    // write are two separate commands, the upsert is not a single atomic step.
                    Itemcommand.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("add chatroom failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }
    }
}
