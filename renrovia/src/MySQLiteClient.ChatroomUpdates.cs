/*
 * Stores chat-related data in SQLite through connections held elsewhere on this partial class: one
 * table of message-center rows, one of chatrooms, per-room member databases and an App table. Most
 * writers first select by key, then update the row if it exists or insert a new one. They have
 * async signatures but contain no awaits, so each runs synchronously on the calling thread.
 * Failures are written to Global.log; some methods turn them into false, while others still return
 * true. Chatroom writes and deletes share chatroomMutex.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Windows;
using System.Threading.Tasks;
using Newtonsoft.Json;

#endregion

namespace renrovia
{
    /// <summary>
    /// SQLite操作
    /// </summary>
    public partial class MySQLiteClient
    {
        /// <summary>
        /// Each member is given an explicit number so its integer value stays fixed even if members
        /// are reordered or new ones are inserted between them.
        /// </summary>
        private enum SQLType
        {
            CompanyContact = 0,
            CompanyInfo = 1,
            History = 2,
            Chatroom = 3,
            FriendsCircle = 4,
        }
        #region 消息中心

        /// <summary>
        /// 更新消息中心
        /// </summary>
        /// <param name="record"></param>
        /// <param name="UnRead"></param>
        /// <returns></returns>
        public async Task<bool> UpdateMessageCenter(MessageCenterRecord record, bool UnRead)
        {
            // Upserts one row keyed by Account. It returns false when the connection is missing or
            // any step throws, and true otherwise, including when the existing row is left
            // unchanged apart from its unread count.
            try
            {
                if (this.MessageCenterSQL == null)
                {
                    return false;
                }

                using (SQLiteCommand sqliteCommand = new SQLiteCommand(this.MessageCenterSQL))
                {
                    // Because the query uses select *, the reads below go by column position.
                    // Ordinal 5 must be the stored time and ordinal 7 the unread count, so a
                    // change to the table's column order breaks them.
                    sqliteCommand.CommandText = "select * from  MessageCenterRecord where Account=@Account;";
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Account", record.Account));
                    using (SQLiteDataReader reader = sqliteCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A NULL in this column makes GetInt32 throw, which lands in the catch
                            // and gives false. Example: if 3 is stored and UnRead is true, the
                            // record carries 4 into the update. If UnRead is false, the caller's
                            // own UnReadCount is written as it is.
                            int unread = reader.GetInt32(7);
                            if (UnRead)
                            {
                                record.UnReadCount = unread + 1;
                            }

                            // Both times are parsed from strings with the current culture. A
                            // stored or incoming value that will not parse throws, and the method
                            // returns false without writing anything.
                            DateTime lastTime = Convert.ToDateTime(reader.GetString(5));
                            DateTime newLastReadTime = Convert.ToDateTime(record.lastTime);

                            //比较结果4月14日比3月14日晚,则dtnewLastReadTime>dtoldLastReadTime
                            int result = newLastReadTime.CompareTo(lastTime);

                            // CompareTo returns a positive value only when the incoming time is
                            // strictly later. Equal times fall into the else branch, so a message
                            // with the same timestamp changes only the unread count.
                            using (SQLiteCommand cmd = new SQLiteCommand(this.MessageCenterSQL))
                            {
                                //如果newLastReadTime相对比较新,就修改数据库的最新消息为要新增的消息记录
                                if (result > 0)
                                {
                                    cmd.CommandText = "update  MessageCenterRecord Set UnReadCount=@UnReadCount,EnterCode=@EnterCode,lastMessage=@lastMessage,lastTime=@lastTime,Name=@Name where Account=@Account;";
                                    cmd.Parameters.Add(new SQLiteParameter("@UnReadCount", record.UnReadCount));
                                    cmd.Parameters.Add(new SQLiteParameter("@EnterCode", record.EnterCode));
                                    cmd.Parameters.Add(new SQLiteParameter("@lastMessage", record.lastMessage));
                                    cmd.Parameters.Add(new SQLiteParameter("@lastTime", record.lastTime));
                                    cmd.Parameters.Add(new SQLiteParameter("@Name", record.Name));
                                    cmd.Parameters.Add(new SQLiteParameter("@Account", record.Account));
                                }
                                else//如果newLastReadTime相对比较旧,寻修改未读消息数量
                                {
                                    // The older message still updates the counter, but the stored
                                    // name, last message and time are kept. This keeps a
                                    // late-arriving old message from replacing the newest preview.
                                    cmd.CommandText = "update  MessageCenterRecord Set UnReadCount=@UnReadCount where Account=@Account;";
                                    cmd.Parameters.Add(new SQLiteParameter("@UnReadCount", record.UnReadCount));
                                    cmd.Parameters.Add(new SQLiteParameter("@Account", record.Account));
                                }
                                cmd.ExecuteNonQuery();
                            }

                        }
                        else  //不存在此数据新增一条
                        {
                            // On first sight of an Account, the caller's UnReadCount is inserted
                            // as given. The UnRead flag adds nothing here, so the caller must set
                            // the count it wants.
                            using (SQLiteCommand cmd = new SQLiteCommand(this.MessageCenterSQL))
                            {
                                cmd.CommandText = "Insert into MessageCenterRecord(Account,Type,Name,lastMessage,lastTime,EnterCode,UnReadCount)Values(@Account,@Type,@Name,@lastMessage,@lastTime,@EnterCode,@UnReadCount);";
                                cmd.Parameters.Add(new SQLiteParameter("@Account", record.Account));
                                cmd.Parameters.Add(new SQLiteParameter("@Type", record.Type));
                                cmd.Parameters.Add(new SQLiteParameter("@Name", record.Name));
                                cmd.Parameters.Add(new SQLiteParameter("@lastMessage", record.lastMessage));
                                cmd.Parameters.Add(new SQLiteParameter("@lastTime", record.lastTime));
                                cmd.Parameters.Add(new SQLiteParameter("@EnterCode", record.EnterCode));
                                cmd.Parameters.Add(new SQLiteParameter("@UnReadCount", record.UnReadCount));

                                cmd.ExecuteNonQuery();
                            }

                        }
                    }



                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the stack trace, before the caller
                // gets false.
                Global.log.Error("update message center failed,the reason is:" + ex.Message);
                return false;
            }
        }
        #endregion

        #region 聊天室

        /// <summary>
        /// 写入或者更新会议室信息
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task<bool> UpdateChatroom(ChatroomInfo info)
        {
            // Returns false when the connection is missing, when an existing room arrives without
            // a usable name, or on any exception. Otherwise it returns true after one update or
            // insert.
            try
            {
                // A name containing "@" is treated as no name at all. For example, a bare address
                // such as "room@host" becomes empty, so the steps below handle it as unnamed.
                if (info.RoomName.IndexOf("@") >= 0)
                {
                    info.RoomName = string.Empty;
                }
                // chatroomMutex serializes use of chatroomSQL. The delete method takes the same lock, so
                // a delete cannot interleave with the select-then-update/insert sequence below.
                lock (chatroomMutex)
                {
                    // The null check sits inside the lock, so it and the select that follows see
                    // the same connection state.
                    if (this.chatroomSQL == null)
                    {
                        return false;
                    }

                    using (SQLiteCommand sqliteCommand = new SQLiteCommand(this.chatroomSQL))
                    {
                        sqliteCommand.CommandText = "select * from  ChatroomInfo where RoomJID=@RoomJID;";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@RoomJID", info.RoomJID));
                        using (SQLiteDataReader reader = sqliteCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                //如果列表没有此房间的名称,而retSDK返回来的不为空,则修改
                                if (string.IsNullOrEmpty(info.RoomName))
                                {
                                    // An existing room is left unchanged when no usable name came
                                    // in. Even MemberCount is not refreshed in that case, and the
                                    // caller gets false.
                                    return false;
                                }
                                using (SQLiteCommand cmd = new SQLiteCommand(this.chatroomSQL))
                                {
                                    // At this point RoomName is known to be non-empty, so both
                                    // checks below pass and the statement always sets MemberCount
                                    // and RoomName. ModifyTime is not touched on updates.
                                    cmd.CommandText = "update ChatroomInfo set  MemberCount=@MemberCount";
                                    if (!string.IsNullOrEmpty(info.RoomName))
                                    {
                                        cmd.CommandText += ",RoomName=@RoomName";
                                    }
                                    cmd.CommandText += " where RoomJID=@RoomJID;";
                                    if (!string.IsNullOrEmpty(info.RoomName))
                                    {
                                        cmd.Parameters.Add(new SQLiteParameter("@RoomName", info.RoomName));
                                    }
                                    cmd.Parameters.Add(new SQLiteParameter("@MemberCount", info.MemberCount));
                                    cmd.Parameters.Add(new SQLiteParameter("@RoomJID", info.RoomJID));
                                    cmd.ExecuteNonQuery();
                                }

                            }
                            else  //不存在此数据新增一条
                            {
                                if (string.IsNullOrEmpty(info.RoomName))
                                {
                                    // A new room without a name takes the localized "Group_UnName"
                                    // resource. FindResource throws if that key is missing, which
                                    // ends in the catch and returns false; Application.Current
                                    // must also be available.
                                    info.RoomName = Application.Current.FindResource("Group_UnName").ToString();
                                }

                                using (SQLiteCommand cmd = new SQLiteCommand(this.chatroomSQL))
                                {
                                    // ModifyTime is written only here, at first insert, taken
                                    // straight from the caller's object.
                                    cmd.CommandText = "insert into ChatroomInfo(RoomJID,RoomName,MemberCount,ModifyTime) Values(@RoomJID,@RoomName,@MemberCount,@ModifyTime);";
                                    cmd.Parameters.Add(new SQLiteParameter("@RoomJID", info.RoomJID));
                                    cmd.Parameters.Add(new SQLiteParameter("@RoomName", info.RoomName));
                                    cmd.Parameters.Add(new SQLiteParameter("@MemberCount", info.MemberCount));
                                    cmd.Parameters.Add(new SQLiteParameter("@ModifyTime", info.ModifyTime));

                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Global.log.Error("Add new Chatroom failed,the reason is:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除聊天室
        /// </summary>
        /// <param name="RoomJid"></param>
        /// <returns></returns>
        public async Task<bool> DeleteChatroomCenter(string RoomJid)
        {
            // Removes only the ChatroomInfo row; no member data is touched here. A RoomJID with no
            // row deletes nothing and still returns true.
            try
            {
                lock (chatroomMutex)
                {
                    if (this.chatroomSQL == null)
                    {
                        return false;
                    }
                    using (SQLiteCommand sqliteCommand = new SQLiteCommand(this.chatroomSQL))
                    {
                        sqliteCommand.CommandText = "delete from  ChatroomInfo where RoomJID=@RoomJID;";
                        sqliteCommand.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                        sqliteCommand.ExecuteNonQuery();
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                Global.log.Error("delete Chatroom failed,the reason is:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 写入或更新会议室成员
        /// </summary>
        /// <param name="RoomJid"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public async Task<bool> Update_New_Chatroommember(string RoomJid, ChatroomMemberInfo member)
        {
            #region 新增用户经常出现 Index and length must refer to a location within the string的错误
            // Wraps the single member in a one-item list so it goes through the same path as bulk
            // adds. Whatever AddChatroomMember produces is not used, and any exception is
            // swallowed without logging, so this method always returns true.
            try
            {
                List<ChatroomMemberInfo> members = new List<ChatroomMemberInfo>();
                members.Add(member);
                AddChatroomMember(RoomJid, members);
            }
            catch (Exception)
            {
            }
            #endregion

            return true;
        }

        /// <summary>
        /// 修改会议室成员的昵称和角色
        /// </summary>
        /// <param name="RoomJid"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public async Task<bool> Update_Chatroommember(string RoomJid, ChatroomMemberInfo member)
        {
            try
            {
                // Each room has its own member connection, looked up by room JID. When none is
                // found the method gives false, and that is its only false result.
                SQLiteConnection con = GetchatroomMemberSQLConnection(RoomJid);
                if (con == null)
                {
                    return false;
                }
                using (SQLiteCommand cmd = new SQLiteCommand(con))
                {
                    // In the per-room member database, the members are kept in a table named
                    // ChatroomMemberInfo. Only Nick and UserRole are changed. An unknown UserJID
                    // updates nothing and raises no error.
                    cmd.CommandText = "update ChatroomMemberInfo set Nick=@Nick,UserRole=@UserRole where UserJID=@UserJID;";
                    cmd.Parameters.Add(new SQLiteParameter("@Nick", member.Nick));
                    cmd.Parameters.Add(new SQLiteParameter("@UserRole", member.UserRole));
                    cmd.Parameters.Add(new SQLiteParameter("@UserJID", member.UserJID));
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // After logging, execution falls through to return true, so callers cannot tell a
                // failed update from a successful one.
                Global.log.Error("udpate chatroom Member failed,the reason is:" + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// 修改会议室成员的昵称
        /// </summary>
        /// <param name="RoomJid"></param>
        /// <param name="Userjid"></param>
        /// <param name="nick"></param>
        /// <returns></returns>
        public async Task<bool> Update_chatroomNick(string RoomJid, string Userjid, string nick)
        {
            try
            {
                // Uses the same per-room connection lookup as the role update. Only a missing
                // connection yields false.
                SQLiteConnection con = GetchatroomMemberSQLConnection(RoomJid);
                if (con == null)
                {
                    return false;
                }
                using (SQLiteCommand sqliteCommand = new SQLiteCommand(con))
                {
                    // Unlike the full member update, only Nick changes and UserRole is kept. An
                    // unknown UserJID matches no row and is not reported.
                    sqliteCommand.CommandText = "update ChatroomMemberInfo set Nick=@Nick where UserJID=@UserJID;";
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@Nick", nick));
                    sqliteCommand.Parameters.Add(new SQLiteParameter("@UserJID", Userjid));
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and the method still returns true, as the member update
                // does.
                Global.log.Error("update room nikc failed,the reason is:" + ex.Message);
            }

            return true;
        }
        #endregion

        #region 应用

        /// <summary>
        /// 删除所有的App
        /// </summary>
        public async Task DeleteApp()
        {
            // Deletes every row in the App table. There is no null check on appSQL here, so a
            // missing connection surfaces as an exception that is only logged; the Task itself
            // completes normally.
            try
            {
                using (SQLiteCommand sqliteCommand = new SQLiteCommand(this.appSQL))
                {
                    sqliteCommand.CommandText = "delete from App;";
                    sqliteCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The appid slot in the message is always filled with an empty string because this
                // method works on all apps rather than one.
                Global.log.Error(string.Format("DeleteApp appid->{0}, error：{1}", string.Empty, ex.Message));
            }
        }
        #endregion
    }
}
