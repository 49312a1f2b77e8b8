/*
 * Stores chat room data and app catalog data in SQLite for one part of the partial MySQLiteClient
 * class. Room names and member counts live in one ChatroomInfo table on chatroomSQL. Each room's
 * members sit in a separate database, which GetchatroomMemberSQLConnection opens on first use and
 * caches per RoomJID. The methods that add or update members re-read the whole member table, write
 * its row count back to ChatroomInfo, and delete the room row when the table is empty. Admin
 * lists, app classes and apps each use their own connection, and chatroomMutex and
 * adminAndAppMutex serialize some of the work. None of the async methods awaits anything, so each
 * one runs to completion on the calling thread before its task is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using System.Data.SQLite;

using System.Data;
using System.Threading.Tasks;

namespace renrovia
{
    public partial class MySQLiteClient
    {
        /// <summary>
        /// Deletes only the ChatroomInfo row. The room's member database and cached connection are
        /// left in place.
        /// </summary>
        public async Task<bool> RemoveChatroom(string RoomJid)
        {
            // The null check and the delete run together under chatroomMutex. UpdateChatroom and
            // the nick overload of UpdateChatroomMember take the same lock, so a removal and a
            // rename of the same room do not interleave.
            try
            {
                //先删数据库
                lock(chatroomMutex)
                {
                    // False means the chatroom database is not open. Nothing is changed.
                    if(chatroomSQL == null)
                    {
                        return false;
                    }

                    // The using block disposes the command even when the delete throws. The
                    // exception then reaches the outer catch.
                    using (SQLiteCommand cmd = new SQLiteCommand(chatroomSQL))
                    {
                        // RoomJID is the only filter, so every row with that value is removed.
                        cmd.CommandText = "delete from ChatroomInfo where RoomJID=@RoomJID;";
                        // RoomJid is bound as a parameter, so its characters are matched literally
                        // and are not parsed as SQL.
                        cmd.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                        // Deleting a RoomJID that has no row is not an error. Zero rows change and
                        // the method still returns true.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch(Exception ex)
            {
                // A failed delete is logged and reported as false.
                Global.log.Error("remove chatroom failed,the reason is:" + ex.Message);
                return false;
            }
            // True means the delete statement ran. That includes the case where no row matched.
            return true;
        }


     
        /// <summary>
        /// Inserts or renames a room, using ModifyTime so an older message cannot overwrite a newer
        /// stored name.
        /// </summary>
        public async Task<bool> UpdateChatroom(string roomjid,string Roomname,string ModifyTime)
        {
            // A name with "@" is turned away before any lock or database access, and the result is
            // false.
            if (Roomname.IndexOf("@") >= 0)//房间名称中有“@”无效
            {
                // For example, a name such as "a@b" is refused here with false. The same kind of
                // name read from the table below counts as no stored name at all.
                return false;
            }

            try
            {
                // The lock spans the select and the update or insert that follows. Two renames of
                // one room therefore cannot both see no row and both insert.
                lock (chatroomMutex)
                {
                    if (chatroomSQL == null)
                    {
                        // A closed chatroom database also gives false, and nothing is written.
                        return false;
                    }
                    // info only carries the three passed values into the parameters below. Its
                    // other fields keep their defaults.
                    ChatroomInfo info = new ChatroomInfo();
                    info.RoomJID = roomjid;
                    info.RoomName = Roomname;
                    info.ModifyTime = ModifyTime;
                    using(SQLiteCommand cmd = new SQLiteCommand(chatroomSQL))
                    {
                        // The existing row decides between update and insert, so each RoomJID has
                        // at most one row written here.
                        cmd.CommandText = "select * from ChatroomInfo where RoomJID=@RoomJID;";
                        cmd.Parameters.Add(new SQLiteParameter("@RoomJID", roomjid));
                        using (SQLiteDataReader r = cmd.ExecuteReader())
                        {
                            // Reader r stays open while the update or insert below runs on the
                            // same connection. The write therefore happens while the reader still
                            // holds its result set.
                            if (r.Read())
                            {
                                // Empty defaults stand for "no usable stored value". They make the
                                // time guard below let the write through.
                                string ModifyTime1 = string.Empty;
                                string RoomName1 = string.Empty;
                                try
                                {
                                    // Columns 2 and 4 are read by position, so they depend on the
                                    // table's column order. If either value is null or not text,
                                    // both fall back to empty, and the guard below then lets the
                                    // incoming name overwrite the row.
                                    RoomName1 = r.GetString(2);
                                    ModifyTime1 = r.GetString(4);
                                }
                                catch (Exception e1) 
                                {
                                    ModifyTime1 = string.Empty;
                                    RoomName1 = string.Empty;
                                }

                                // The stored name wins only when it is non-empty, has no "@", has
                                // a stored time, and the incoming time sorts before it. For
                                // example, incoming "0900" against stored "1000" returns false and
                                // nothing is written. This is a culture-sensitive string
                                // comparison, so both times must be in the same fixed-width,
                                // sortable text format.
                                if (!string.IsNullOrEmpty(RoomName1) && RoomName1.IndexOf("@") < 0 && !string.IsNullOrEmpty(ModifyTime1) && ModifyTime.CompareTo(ModifyTime1) < 0)
                                {//消息的时间比内存的早，则不做任何更新
                                    // False tells the caller that the stored name was kept. The
                                    // lock and the reader are released on the way out by their
                                    // lock and using blocks.
                                    return false;
                                }
                                // This point is reached when the incoming time is equal or later,
                                // or when the stored row lacks a usable name or time. For example,
                                // incoming "1000" against stored "1000" compares as 0, so the name
                                // is rewritten.
                                using (SQLiteCommand cmd1 = new SQLiteCommand(chatroomSQL))
                                {
                                    // Only RoomName and ModifyTime change. MemberCount keeps
                                    // whatever the last member recount wrote.
                                    cmd1.CommandText = "update ChatroomInfo set RoomName=@RoomName,ModifyTime=@ModifyTime where RoomJID=@RoomJID;";
                                    cmd1.Parameters.Add(new SQLiteParameter("@RoomName", info.RoomName));
                                    cmd1.Parameters.Add(new SQLiteParameter("@ModifyTime", info.ModifyTime));
                                    cmd1.Parameters.Add(new SQLiteParameter("@RoomJID", info.RoomJID));
                                    cmd1.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                // There is no row yet for this RoomJID, so the room is created
                                // here with the passed name and time.
                                using (SQLiteCommand cmd1 = new SQLiteCommand(chatroomSQL))
                                {
                                    // A fresh ChatroomInfo is used, so MemberCount is inserted
                                    // with that type's default value.
                                    cmd1.CommandText = "insert into ChatroomInfo(RoomJID,RoomName,MemberCount,ModifyTime) Values(@RoomJID,@RoomName,@MemberCount,@ModifyTime);";
                                    cmd1.Parameters.Add(new SQLiteParameter("@RoomJID", info.RoomJID));
                                    cmd1.Parameters.Add(new SQLiteParameter("@RoomName", info.RoomName));
                                    cmd1.Parameters.Add(new SQLiteParameter("@MemberCount", info.MemberCount));
                                    cmd1.Parameters.Add(new SQLiteParameter("@ModifyTime", info.ModifyTime));
                                    cmd1.ExecuteNonQuery();
                                }
 
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged, and control falls through to return true. True here
                // does not prove that a row was written.
                Global.log.Error("update chatroom Name failed,the reason is:" + ex.Message);
            }

            // True covers an update, an insert and a logged exception. False comes only from a
            // name with "@", a closed database, or an older ModifyTime.
            return true;
        }

        /// <summary>
        /// 根据人员的群组Jid，得到对应Jid的群组数据库
        /// </summary>
        /// <param name="RoomJid"></param>
        /// <returns></returns>
        private SQLiteConnection  GetchatroomMemberSQLConnection(string RoomJid)
        {
            // If InitSQL returns null, null stays the result. Callers treat that as the room
            // database being unavailable.
            SQLiteConnection sqlChatRoom = null;
            // Locking on the dictionary makes the lookup and the open-and-add one atomic step, so
            // two callers asking for the same room cannot both open a connection. A null from
            // InitSQL is not cached, so the next call tries again.
            lock (chatroomMemberSQL)
            {
                // The ContainsKey check and the indexer read happen under the same lock. No other
                // caller that also locks chatroomMemberSQL can add an entry between them.
                if (chatroomMemberSQL.ContainsKey(RoomJid))
                {
                    // The "as" cast yields null if the stored value is not a SQLiteConnection.
                    // That null is returned as if the database were unavailable.
                    sqlChatRoom = chatroomMemberSQL[RoomJid] as SQLiteConnection;
                }
                else
                {
                    // Each room keeps its members in its own database opened under ChatroomPath,
                    // keyed by RoomJid. Later calls for the same room reuse this connection.
                    sqlChatRoom = InitSQL(ChatroomPath, RoomJid , MySQLiteClient.SQLType.Chatroom);
                    if (sqlChatRoom != null)
                    {
                        // Only successful opens are cached, so every later call for this RoomJid
                        // gets this same connection object.
                        chatroomMemberSQL.Add(RoomJid, sqlChatRoom);
                    }
                }
            }
            // The connection is shared through the cache, so callers must not dispose or close it.
            // The methods here only dispose their commands, readers and transactions.
            return sqlChatRoom;
        }

        /// <summary>
        /// 获取聊天室的成员列表
        /// </summary>
        /// <param name="RoomJid"></param>
        /// <returns></returns>
        public async Task<List<ChatroomMemberInfo>> GetChatroomMemberList(string RoomJid)
        {
            // Rows are added in the order the select returns them. No sort is applied.
            List<ChatroomMemberInfo> list = new List<ChatroomMemberInfo>();
            try
            {
                //一个群组中添加一个人员信息，先从Hashtable(以RoomJid为索引的对象集合)取出对应的SQLiteConnection对象
                SQLiteConnection sqlRoom = GetchatroomMemberSQLConnection(RoomJid);//根据RoomJid得到指定的群组人员信息
                if (sqlRoom == null)
                {
                    // Null here means the room database could not be opened. An empty list means
                    // it opened but held no readable rows.
                    return null;//数据库为空
                }
                using (SQLiteCommand cmd = new SQLiteCommand(sqlRoom))
                {
                    // The positional reads below depend on this select. Columns 0 to 3 must be ID,
                    // UserJID, Nick and UserRole, in that order.
                    cmd.CommandText = "select * from ChatroomMemberInfo;";
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        // The loop ends at the last row, or at the first exception outside the
                        // per-row try, such as a failure of the reader itself.
                        while (r.Read())
                        {
                            try
                            {
                                ChatroomMemberInfo info = new ChatroomMemberInfo();
                                // A row that fails to convert (for example, a null Nick) is
                                // skipped silently, and the rest are still returned.
                                info.ID = r.GetInt32(0);
                                info.UserJID = r.GetString(1);
                                info.Nick = r.GetString(2);
                                info.UserRole = r.GetString(3);
                                // A row reaches the list only after all four reads succeed, so a
                                // partly filled member never appears.
                                list.Add(info);
                            }
                            catch (Exception e1)
                            {
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Query failures are logged, and whatever rows were read before the failure are
                // returned.
                Global.log.Error("query room members of room with jid=" + RoomJid + " failed,the reason is:" + ex.Message);
            }

            // Callers get null only when the database is unavailable. Otherwise they get a list,
            // which may be empty.
            return list;
        }

        /// <summary>
        /// 群组添加人员
        /// </summary>
        /// <param name="RoomJid"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public async Task<bool> AddChatroomMember(string RoomJid, List<ChatroomMemberInfo> list)
        {
            // This overload does not recount members or touch ChatroomInfo afterwards, so a bulk
            // add leaves MemberCount as it was.
            try
            {
                // Each call goes through the cache, so the first member operation on a room is
                // what opens that room's database.
                SQLiteConnection sqlRoom = GetchatroomMemberSQLConnection(RoomJid);//根据RoomJid得到指定的群组人员信息
                if (sqlRoom == null)
                {
                    // False only when the room database cannot be opened, and nothing is inserted.
                    return false;
                }
                // All inserts share one transaction. A failing insert is logged and skipped, and
                // the others are still committed together.
                using (SQLiteTransaction trans = sqlRoom.BeginTransaction())
                {
                    // A null list throws at the foreach. The using block then disposes the
                    // transaction without a commit, and the outer catch logs the error.
                    foreach (ChatroomMemberInfo info in list)
                    {
                        try
                        {
                            // Each command runs on sqlRoom while the transaction is open, so its
                            // insert becomes part of that transaction.
                            using (SQLiteCommand cmd = new SQLiteCommand(sqlRoom))
                            {
                                // No check for an existing UserJID is made here, so adding the
                                // same member twice stores two rows unless the table itself
                                // refuses it.
                                cmd.CommandText =
                                    "Insert into ChatroomMemberInfo(UserJID,Nick,UserRole)Values(@UserJID,@Nick,@UserRole)";
                                cmd.Parameters.Add(new SQLiteParameter("@UserJID", info.UserJID));
                                cmd.Parameters.Add(new SQLiteParameter("@Nick", info.Nick));
                                cmd.Parameters.Add(new SQLiteParameter("@UserRole", info.UserRole));
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failed member is skipped, and the loop moves on to the next one.
                            Global.log.Error("insert room member with jid=" + info.UserJID + " into room " + RoomJid + " failed,the reason is:" + ex.Message);
                        }
                    }

                    // Commit runs even when some inserts failed, so a partial batch is kept.
                    trans.Commit();

                }
            }
            catch (Exception ex)
            {
                Global.log.Error("add members into room failed,the reason is:" + ex.Message);
            }

            // True is returned after any logged exception as well. It only signals that the room
            // database could be opened.
            return true;
        }

        /// <summary>
        /// Adds one member, then recounts the room's members into ChatroomInfo.
        /// </summary>
        public async Task<bool> AddChatroomMember(string RoomJid,ChatroomMemberInfo member)
        {
            // The insert, the recount and the ChatroomInfo write run as separate steps, and no
            // mutex is held. The nick overload of UpdateChatroomMember holds one.
            try
            {
                SQLiteConnection sqlRoom = GetchatroomMemberSQLConnection(RoomJid);//根据RoomJid得到指定的群组人员信息
                if (sqlRoom == null)
                {
                    return false;
                }
                // The single insert runs in its own transaction. If it throws, the using block
                // disposes the transaction without committing.
                using (SQLiteTransaction trans = sqlRoom.BeginTransaction())
                {

                    using (SQLiteCommand cmd = new SQLiteCommand(sqlRoom))
                    {
                        cmd.CommandText =
                            "Insert into ChatroomMemberInfo(UserJID,Nick,UserRole)Values(@UserJID,@Nick,@UserRole)";
                        cmd.Parameters.Add(new SQLiteParameter("@UserJID", member.UserJID));
                        cmd.Parameters.Add(new SQLiteParameter("@Nick", member.Nick));
                        cmd.Parameters.Add(new SQLiteParameter("@UserRole", member.UserRole));
                        // If the insert throws, control jumps to the outer catch. Neither the
                        // recount nor the ChatroomInfo write then happens.
                        cmd.ExecuteNonQuery();
                    }




                    // The commit comes before the recount, so the select below sees the new
                    // member.
                    trans.Commit();
                }


                    //一个群组中添加一个人员信息，先从Hashtable(以RoomJid为索引的对象集合)取出对应的SQLiteConnection对象
                    SQLiteConnection newSQLite = this.GetchatroomMemberSQLConnection(RoomJid);//根据RoomJid得到指定的群组人员信息
        // This second lookup goes through the cache again and gets the connection that the first
        // lookup stored or found.
        if (newSQLite == null)
        {
            return false;
        }

        // This read has no per-row catch. A row with a null Nick or UserRole throws, and the
        // ChatroomInfo write below is skipped.
        List<ChatroomMemberInfo> list = new List<ChatroomMemberInfo>();
        // The member rows are re-read after the write so the count reflects what is actually
        // stored.
        using (SQLiteCommand cmd = new SQLiteCommand(newSQLite))//查询对应群组中的人员信息
        {
            cmd.CommandText = "select * from ChatroomMemberInfo;";
            using (SQLiteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {

                    ChatroomMemberInfo info = new ChatroomMemberInfo();
                    info.ID = r.GetInt32(0);
                    info.UserJID = r.GetString(1);
                    info.Nick = r.GetString(2);
                    info.UserRole = r.GetString(3);
                    // For example, a room holding 3 rows before the insert reads back 4 here, and
                    // 4 is written as MemberCount.
                    list.Add(info);
                }


            }
        }
        // After any member change the room row is brought back in line with the member table. Its
        // MemberCount is set to the number of rows read, and a room with zero members has its
        // ChatroomInfo row deleted.
        if (list != null && list.Count > 0)//如果对应的字典里Hashtable里对应的roomjid有人员信息
        {
            // The chatroomSQL write here is made without chatroomMutex, unlike the other ChatroomInfo
            // writes.
            using (SQLiteCommand cmd = new SQLiteCommand(chatroomSQL))
            {
                // If ChatroomInfo has no row for this room, the update changes nothing. The count
                // is not inserted as a new row.
                cmd.CommandText = "update ChatroomInfo set MemberCount=@MemberCount where RoomJID=@RoomJID;";
                cmd.Parameters.Add(new SQLiteParameter("@MemberCount", list.Count));
                cmd.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                cmd.ExecuteNonQuery();

            }

        }
        else if (list == null || list.Count == 0)
        {
            // The list was created above and is never null, so this branch means that zero rows
            // were read.
            using (SQLiteCommand cmd = new SQLiteCommand(chatroomSQL))
            {
                cmd.CommandText = "delete from ChatroomInfo where RoomJID=@RoomJID;";
                cmd.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                cmd.ExecuteNonQuery();
            }

        }

            }
            catch (Exception ex)
            {
                // This log text is the same as the one in UpdateChatroomMember, so the message
                // alone does not tell which method failed.
                Global.log.Error("add member into room failed,the reason is:" + ex.Message);
            }

            // As in the bulk overload, true is also returned after a logged exception.
            return true;
        }

        /// <summary>
        /// 更新群组人员
        /// </summary>
        /// <param name="RoomJid"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        public async Task<bool> UpdateChatroomMember(string RoomJid, ChatroomMemberInfo member)
        {
            // Nick and UserRole are replaced on the rows matched by UserJID. Then, as after an
            // add, all members are re-read and the count goes to ChatroomInfo. No mutex is taken.
            try
            {
                SQLiteConnection sqlRoom = GetchatroomMemberSQLConnection(RoomJid);//根据RoomJid得到指定的群组人员信息
                if (sqlRoom == null)
                {
                    return false;
                }
                using (SQLiteCommand cmd = new SQLiteCommand(sqlRoom))
                {
                    // A UserJID that is not in the table updates zero rows without an error, and
                    // the recount still runs.
                    cmd.CommandText = 
                        "update ChatroomMemberInfo set Nick=@Nick,UserRole=@UserRole where UserJID=@UserJID;";
                cmd.Parameters.Add(new SQLiteParameter("@UserJID", member.UserJID));
                    cmd.Parameters.Add(new SQLiteParameter("@Nick", member.Nick));
                    cmd.Parameters.Add(new SQLiteParameter("@UserRole", member.UserRole));
                    cmd.ExecuteNonQuery();
                    }


                    //一个群组中添加一个人员信息，先从Hashtable(以RoomJid为索引的对象集合)取出对应的SQLiteConnection对象
                    SQLiteConnection newSQLite = this.GetchatroomMemberSQLConnection(RoomJid);//根据RoomJid得到指定的群组人员信息
                // This repeats the cached lookup from the top of the method. It returns the same
                // connection unless that one was null, and in that case the method has already
                // returned.
                if (newSQLite == null)
                {
                    return false;
                }

                List<ChatroomMemberInfo> list = new List<ChatroomMemberInfo>();
                // The positional read is the same as in GetChatroomMemberList, but without the
                // per-row catch. One unreadable row aborts the recount.
                using (SQLiteCommand cmd = new SQLiteCommand(newSQLite))//查询对应群组中的人员信息
                {
                    cmd.CommandText = "select * from ChatroomMemberInfo;";
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {

                            ChatroomMemberInfo info = new ChatroomMemberInfo();
                            info.ID = r.GetInt32(0);
                            info.UserJID = r.GetString(1);
                            info.Nick = r.GetString(2);
                            info.UserRole = r.GetString(3);
                            list.Add(info);
                        }


                    }
                }
                // Updating a member does not change the row count, so this normally rewrites the
                // same MemberCount. It also brings MemberCount in line after a bulk
                // AddChatroomMember, which does not write it.
                if (list != null && list.Count > 0)//如果对应的字典里Hashtable里对应的roomjid有人员信息
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(chatroomSQL))
                    {
                        cmd.CommandText = "update ChatroomInfo set MemberCount=@MemberCount where RoomJID=@RoomJID;";
                        cmd.Parameters.Add(new SQLiteParameter("@MemberCount", list.Count));
                        cmd.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                        cmd.ExecuteNonQuery();

                    }

                }
                else if (list == null || list.Count == 0)
                {
                    // Updating a member in a room whose table is empty therefore deletes that
                    // room's ChatroomInfo row.
                    using (SQLiteCommand cmd = new SQLiteCommand(chatroomSQL))
                    {
                        cmd.CommandText = "delete from ChatroomInfo where RoomJID=@RoomJID;";
                        cmd.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                        cmd.ExecuteNonQuery();
                    }

                }

            }
            catch (Exception ex)
            {
                Global.log.Error("add member into room failed,the reason is:" + ex.Message);
            }

            // True is also returned after a logged exception.
            return true;
        }

        /// <summary>
        /// Changes one member's nick, then recounts the room's members into ChatroomInfo.
        /// </summary>
        public async Task<bool> UpdateChatroomMember(string RoomJid,string Userjid,string nick)
        {
            // Only the Nick column changes here. UserRole keeps its stored value, unlike the other
            // UpdateChatroomMember overload.
            try
            {
                // chatroomMutex is held across the nick update, the recount and the ChatroomInfo write,
                // so those steps do not interleave with other chatroomMutex holders.
                lock (chatroomMutex)
                {
                //一个群组中添加一个人员信息，先从Hashtable(以RoomJid为索引的对象集合)取出对应的SQLiteConnection对象
                SQLiteConnection newSQLite = this.GetchatroomMemberSQLConnection(RoomJid);//根据RoomJid得到指定的群组人员信息
                // GetchatroomMemberSQLConnection locks chatroomMemberSQL while chatroomMutex is
                // already held. Any code that takes both locks keeps to this order: chatroomMutex
                // first, then the dictionary.
                if (newSQLite == null)
                {
                    // Returning from inside the lock block releases chatroomMutex on the way out.
                    return false;
                }
                using (SQLiteCommand cmd = new SQLiteCommand(newSQLite))
                {
                    // Matches by UserJID only. Every row with that JID in this room gets the new
                    // nick.
                    cmd.CommandText = "update ChatroomMemberInfo set Nick=@Nick where UserJID=@UserJID";
                    cmd.Parameters.Add(new SQLiteParameter("@Nick", nick));
                    cmd.Parameters.Add(new SQLiteParameter("@UserJID", Userjid));
                    // Zero matching rows is not an error, and the recount below still runs.
                    cmd.ExecuteNonQuery();

                }

                //新建聊天列表，用来存放对应的RoomJid的所有人员信息
                List<ChatroomMemberInfo> list = new List<ChatroomMemberInfo>();
                // The re-read has no per-row catch, so one row with a null text column throws.
                // Control then leaves the lock for the outer catch, and MemberCount is not
                // written.
                using (SQLiteCommand cmd = new SQLiteCommand(newSQLite))//查询对应群组中的人员信息
                {
                    cmd.CommandText = "select * from ChatroomMemberInfo;";
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {

                            ChatroomMemberInfo info = new ChatroomMemberInfo();
                            info.ID = r.GetInt32(0);
                            info.UserJID = r.GetString(1);
                            info.Nick = r.GetString(2);
                            info.UserRole = r.GetString(3);
                            list.Add(info);
                        }


                    }
                }
                // The count is written to chatroomSQL while chatroomMutex is still held.
                // RemoveChatroom and UpdateChatroom use that connection under the same lock.
                if (list != null && list.Count > 0)//如果对应的字典里Hashtable里对应的roomjid有人员信息
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(chatroomSQL))
                    {
                        cmd.CommandText = "update ChatroomInfo set MemberCount=@MemberCount where RoomJID=@RoomJID;";
                        cmd.Parameters.Add(new SQLiteParameter("@MemberCount", list.Count));
                        cmd.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                        cmd.ExecuteNonQuery();

                    }

                }
                else if (list == null || list.Count == 0)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(chatroomSQL))
                    {
                        // An empty member table deletes the room row here as well, inside the same
                        // lock.
                        cmd.CommandText = "delete from ChatroomInfo where RoomJID=@RoomJID;";
                        cmd.Parameters.Add(new SQLiteParameter("@RoomJID", RoomJid));
                        cmd.ExecuteNonQuery();
                    }

                }




                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and the method still returns true.
                Global.log.Error("update member nick  failed,the reason is:" + ex.Message);
            }

            // True also follows a logged failure. False comes only from a room database that
            // cannot be opened.
            return true;
        }



        /// <summary>
        /// 添加聊天室管理员
        /// </summary>
        /// <param name="roomjid"></param>
        /// <param name="adminlist"></param>
        /// <returns></returns>
        public async Task AddAdminList(string roomjid, List<string> adminlist)
        {
            // Nothing is reported back. A closed database and a failed query or write all end
            // quietly, because the catch below neither logs nor rethrows.
            try
            {
                // The null check sits outside adminAndAppMutex. The read-then-write below runs inside it, so
                // two calls for one room cannot both insert.
                if (chatroomAdminSQL == null)
                {
                    return;
                }
                lock (adminAndAppMutex)
                {
                    //添加聊天室管理员信息
                    using (SQLiteCommand cmd = new SQLiteCommand(chatroomAdminSQL))
                    {
                        // Only whether a row exists matters here. Its columns are not read.
                        cmd.CommandText = "select * from chatroomAdmin where RoomJID=@RoomJID";
                        cmd.Parameters.Add(new SQLiteParameter("@RoomJID", roomjid));
                        using (SQLiteDataReader r = cmd.ExecuteReader())
                        {
                            // A null adminlist throws at the foreach. The silent catch then leaves
                            // the stored list unchanged.
                            string account = string.Empty;
                            // Admins are stored as one string, each followed by ";". For example,
                            // ["a","b"] becomes "a;b;", and an empty list stores an empty string.
                            foreach (string item in adminlist)
                            {
                                // Items must not contain ";", because IsAdmin splits on it and
                                // would read such an account as two entries.
                                account = account + item + ";";
                            }
                            // An existing row has its whole list replaced, not merged, so the
                            // passed list must be the complete admin set.
                            if (r.Read())
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand(chatroomAdminSQL))
                                {
                                    // This update runs while reader r is still open on the same
                                    // connection.
                                    cmd1.CommandText = "update chatroomAdmin set AccountList=@AccountList where RoomJID=@RoomJID; ";
                                    cmd1.Parameters.Add(new SQLiteParameter("@AccountList", account));
                                    cmd1.Parameters.Add(new SQLiteParameter("@RoomJID", roomjid));
                                    cmd1.ExecuteNonQuery();
                                }
                            }
                            else
                            {
                                using (SQLiteCommand cmd1 = new SQLiteCommand(chatroomAdminSQL))
                                {
                                    // The first admin list for a room creates its row. Later calls
                                    // for that room take the update branch above.
                                    cmd1.CommandText = "Insert into chatroomAdmin(RoomJID,AccountList)Values(@RoomJID,@AccountList);";
                                    cmd1.Parameters.Add(new SQLiteParameter("@RoomJID", roomjid));
                                    cmd1.Parameters.Add(new SQLiteParameter("@AccountList", account));
                                    cmd1.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return;
        }


        /// <summary>
        /// 判断管理员集合中是否有此帐号
        /// </summary>
        /// <param name="roomjid"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public async Task<bool> IsAdmin(string roomjid, string account)
        {

            // The result starts as false, so every early exit and every caught failure reports not
            // admin.
            bool isadmin = false;
            try
            {
                if (chatroomAdminSQL == null)
                {
                    return false;
                }
                // The read also takes adminAndAppMutex, so it cannot run between AddAdminList's
                // select and its write.
                lock (adminAndAppMutex)
                {
                    //判断是否是聊天室管理员
                    using (SQLiteCommand cmd = new SQLiteCommand(chatroomAdminSQL))
                    {
                        // Read is called only once, so only the first row for the RoomJID is
                        // checked.
                        cmd.CommandText = "select * from chatroomAdmin where RoomJID=@RoomJID";
                        cmd.Parameters.Add(new SQLiteParameter("@RoomJID", roomjid));
                        using (SQLiteDataReader r = cmd.ExecuteReader())
                        {
                            if (r.Read())
                            {
                                // Column 2 is taken as AccountList by position. A null list
                                // throws, and the catch below reports not admin.
                                string accountList = r.GetString(2);

                                // The trailing ";" leaves an empty last element. Matching is exact
                                // and case-sensitive.
                                string[] accounts = accountList.Split(new char[] { ';' });
                                // For example, the stored value "a;b;" splits into ["a","b",""].
                                // Checking "b" matches the second item and stops the loop.
                                foreach (var item in accounts)
                                {
                                    if (item == account)
                                    {
                                        isadmin = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing database or bad column, reads as not admin.
                isadmin = false;
            }
            // True only when an exact match was found in the stored list.
            return isadmin;
        }

        /// <summary>
        /// 添加AppClass集合
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task AddClassApp(AppClassInfo info)
        {
            // No lock is taken around the select and the write that follows it.
            try
            {
                if (appClassSQL == null)
                {
                    // A closed app-class database makes the call a no-op with no log entry.
                    return;
                }
                using (SQLiteCommand cmd = new SQLiteCommand(appClassSQL))
                {
                    // ClassID is the key. An existing class is updated and a new one inserted.
                    cmd.CommandText = "select * from AppClass where ClassID=@ClassID";
                    cmd.Parameters.Add(new SQLiteParameter("@ClassID", info.ClassId));
                    // Existence is judged by the first row only. Further rows with the same
                    // ClassID are not counted.
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            using (SQLiteCommand cmd1 = new SQLiteCommand(appClassSQL))
                            {
                                // The update leaves Priority and Image as they were. Only the
                                // insert sets them.
                                cmd1.CommandText = "update AppClass set ClassName=@ClassName,LogoUrl=@LogoUrl,Level=@Level,Code=@Code where ClassID=@ClassID; ";
                                cmd1.Parameters.Add(new SQLiteParameter("@ClassName", info.ClassName));
                                cmd1.Parameters.Add(new SQLiteParameter("@LogoUrl", info.LogoUrl));
                                cmd1.Parameters.Add(new SQLiteParameter("@Level", info.Level));
                                cmd1.Parameters.Add(new SQLiteParameter("@Code", info.Code));
                                cmd1.Parameters.Add(new SQLiteParameter("@ClassID", info.ClassId));
                                // Every row with this ClassID gets the same values.
                                cmd1.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (SQLiteCommand cmd1 = new SQLiteCommand(appClassSQL))
                            {
                                cmd1.CommandText = "Insert into AppClass(ClassID,ClassName,LogoUrl,Level,Code,Priority,Image) Values(@ClassID,@ClassName,@LogoUrl,@Level,@Code,@Priority,@Image);";
                                cmd1.Parameters.Add(new SQLiteParameter("@ClassID", info.ClassId));
                                cmd1.Parameters.Add(new SQLiteParameter("@ClassName", info.ClassName));
                                cmd1.Parameters.Add(new SQLiteParameter("@LogoUrl", info.LogoUrl));
                                cmd1.Parameters.Add(new SQLiteParameter("@Level", info.Level));
                                cmd1.Parameters.Add(new SQLiteParameter("@Code", info.Code));
                                cmd1.Parameters.Add(new SQLiteParameter("@Priority", info.Priority));
                                cmd1.Parameters.Add(new SQLiteParameter("@Image", info.Image));
                                cmd1.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Failures are swallowed by the empty catch, so callers cannot tell whether the class
            // was stored.
            return;
        }


        /// <summary>
        /// 获取分类数据
        /// </summary>
        /// <returns></returns>
        public async Task<List<AppClassInfo>> GetAppClass()
        {
            // An empty list comes back both when the database is closed and when the query fails.
            // Callers cannot tell either case from a table with no rows.
            List<AppClassInfo> list = new List<AppClassInfo>();
            try
            {
                if (appClassSQL == null)
                {
                    return list;
                }


                using (SQLiteCommand cmd = new SQLiteCommand(appClassSQL))
                {
                    // No ORDER BY is given, so classes come back in whatever order SQLite returns
                    // them.
                    cmd.CommandText = "select * from AppClass;";
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            try
                            {

                                AppClassInfo app = new AppClassInfo();
                                // Column 0 is skipped. Columns 1 to 7 are read by position as
                                // text, and any null skips the whole class row.
                                app.ClassId = r.GetString(1);
                                app.ClassName = r.GetString(2);
                                app.LogoUrl = r.GetString(3);
                                app.Level = r.GetString(4);
                                app.Code = r.GetString(5);
                                app.Priority = r.GetString(6);
                                app.Image = r.GetString(7);
                                // A class is added only after all seven reads succeed.
                                list.Add(app);
                            }
                            catch (Exception e1)
                            {
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {


            }

            return list;
        }



        /// <summary>
        /// 添加或更新APP信息
        /// </summary>
        /// <param name="info"></param>
        /// <param name="type">0代表工作台的，1代表应用的</param>
        /// <returns></returns>
        public async Task AddApp(AppInfo info, int type = 0)
        {
            // Unlike DeleteApp and DeleteAllApp, this method runs its select and its write without
            // adminAndAppMutex.
            try
            {
                if (appSQL == null)
                {
                    return;
                }
                using (SQLiteCommand cmd = new SQLiteCommand(appSQL))
                {
                    // Rows are keyed by AppID together with type, so one app can have a row for 0
                    // (workbench) and another for 1 (app list).
                    cmd.CommandText = "select * from APP where AppID=@AppID and type=@type";
                    cmd.Parameters.Add(new SQLiteParameter("@AppID", info.AppID));
                    cmd.Parameters.Add(new SQLiteParameter("@type", type));
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            using (SQLiteCommand cmd1 = new SQLiteCommand(appSQL))
                            {
                                // The update does not touch isNeedUpdate, download_times, grade,
                                // AppSize or package_type. Those keep the values from the first
                                // insert.
                                cmd1.CommandText = "update APP set AppName=@AppName,AppType=@AppType,AppVersion=@AppVersion,AppLogo=@AppLogo,"
                                            + "AppPublishTime=@AppPublishTime,AppAuthor=@AppAuthor,AppRemarks=@AppRemarks,AppDescUrl=@AppDescUrl,"
                                            + "AppInstallURL=@AppInstallURL,AppLoadURL=@AppLoadURL,AppPackge=@AppPackge,Transact_Key=@Transact_Key,"
                                            + "Enter_Code=@Enter_Code,Enter_Name=@Enter_Name,param=@param,CommParam=@CommParam,AppClass1Name=@AppClass1Name,"
                                            + "AppClass1Priority=@AppClass1Priority,AppClass1Code=@AppClass1Code,AppClass2Name=@AppClass2Name,AppClass2Priority=@AppClass2Priority,"
                                            + "AppClass2Code=@AppClass2Code,Priority=@Priority,Image=@Image,AttrCode=@AttrCode,AttrName=@AttrName,UpdateTime=@UpdateTime where AppID=@AppID and type=@type;";
                                cmd1.Parameters.Add(new SQLiteParameter("@AppName", info.AppName));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppType", info.AppType));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppVersion", info.AppVersion));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppLogo", info.AppLogo));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppPublishTime", info.AppPublishTime));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppAuthor", info.AppAuthor));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppRemarks", info.AppRemarks));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppDescUrl", info.AppDescUrl));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppInstallURL", info.AppInstallURL));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppLoadURL", info.AppLoadURL));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppPackge", info.AppPackge));
                                cmd1.Parameters.Add(new SQLiteParameter("@Transact_Key", info.Transact_Key));
                                cmd1.Parameters.Add(new SQLiteParameter("@Enter_Code", info.Enter_Code));
                                cmd1.Parameters.Add(new SQLiteParameter("@Enter_Name", info.Enter_Name));
                                cmd1.Parameters.Add(new SQLiteParameter("@param", info.Param));
                                cmd1.Parameters.Add(new SQLiteParameter("@CommParam", info.CommParam));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass1Name", info.AppClass1Name));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass1Priority", info.AppClass1Priority));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass1Code", info.AppClass1Code));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass2Name", info.AppClass2Name));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass2Priority", info.AppClass2Priority));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass2Code", info.AppClass2Code));
                                cmd1.Parameters.Add(new SQLiteParameter("@Priority", info.Priority));
                                cmd1.Parameters.Add(new SQLiteParameter("@Image", info.Image));
                                cmd1.Parameters.Add(new SQLiteParameter("@AttrCode", info.AttrCode));
                                cmd1.Parameters.Add(new SQLiteParameter("@AttrName", info.AttrName));
                                cmd1.Parameters.Add(new SQLiteParameter("@UpdateTime", info.UpdateTime));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppID", info.AppID));
                                // type is bound in the WHERE clause as well, so only this list's
                                // row for the AppID is overwritten. The app's row under the other
                                // type value is left alone.
                                cmd1.Parameters.Add(new SQLiteParameter("@type", type));
                                // One row per AppID and type is expected, but every matching row
                                // would receive the same values.
                                cmd1.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (SQLiteCommand cmd1 = new SQLiteCommand(appSQL))
                            {
                                // The column list and the Values list match by position. Parameter
                                // names need not equal column names: @Platform fills platform and
                                // @app_size fills AppSize. A new column needs an entry in both
                                // lists and a bound parameter.
                                cmd1.CommandText = "insert into APP(AppID,AppName,AppType,AppVersion,AppLogo,"
                                            + "AppPublishTime,AppAuthor,AppRemarks,AppDescUrl,"
                                            + "AppInstallURL,AppLoadURL,AppPackge,Transact_Key,"
                                            + "Enter_Code,Enter_Name,param,CommParam,AppClass1Name,"
                                            + "AppClass1Priority,AppClass1Code,AppClass2Name,AppClass2Priority,"
                                            + "AppClass2Code,Priority,Image,AttrCode,AttrName,UpdateTime,InstallStatus,type,platform,isNeedUpdate,download_times,grade,AppSize,package_type) "
                                            + "Values(@AppID,@AppName,@AppType,@AppVersion,@AppLogo,"
                                            + "@AppPublishTime,@AppAuthor,@AppRemarks,@AppDescUrl,"
                                            + "@AppInstallURL,@AppLoadURL,@AppPackge,@Transact_Key,"
                                            + "@Enter_Code,@Enter_Name,@param,@CommParam,@AppClass1Name,"
                                            + "@AppClass1Priority,@AppClass1Code,@AppClass2Name,@AppClass2Priority,"
                                            + "@AppClass2Code,@Priority,@Image,@AttrCode,@AttrName,@UpdateTime,@InstallStatus,@type,@Platform,@isNeedUpdate,@download_times,@grade,@app_size,@package_type);";
                                cmd1.Parameters.Add(new SQLiteParameter("@AppID", info.AppID));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppName", info.AppName));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppType", info.AppType));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppVersion", info.AppVersion));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppLogo", info.AppLogo));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppPublishTime", info.AppPublishTime));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppAuthor", info.AppAuthor));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppRemarks", info.AppRemarks));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppDescUrl", info.AppDescUrl));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppInstallURL", info.AppInstallURL));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppLoadURL", info.AppLoadURL));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppPackge", info.AppPackge));
                                cmd1.Parameters.Add(new SQLiteParameter("@Transact_Key", info.Transact_Key));
                                cmd1.Parameters.Add(new SQLiteParameter("@Enter_Code", info.Enter_Code));
                                cmd1.Parameters.Add(new SQLiteParameter("@Enter_Name", info.Enter_Name));
                                cmd1.Parameters.Add(new SQLiteParameter("@param", info.Param));
                                cmd1.Parameters.Add(new SQLiteParameter("@CommParam", info.CommParam));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass1Name", info.AppClass1Name));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass1Priority", info.AppClass1Priority));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass1Code", info.AppClass1Code));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass2Name", info.AppClass2Name));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass2Priority", info.AppClass2Priority));
                                cmd1.Parameters.Add(new SQLiteParameter("@AppClass2Code", info.AppClass2Code));
                                cmd1.Parameters.Add(new SQLiteParameter("@Priority", info.Priority));
                                cmd1.Parameters.Add(new SQLiteParameter("@Image", info.Image));
                                cmd1.Parameters.Add(new SQLiteParameter("@AttrCode", info.AttrCode));
                                cmd1.Parameters.Add(new SQLiteParameter("@AttrName", info.AttrName));
                                cmd1.Parameters.Add(new SQLiteParameter("@UpdateTime", info.UpdateTime));
                                // InstallStatus and platform are also written only here. The
                                // update branch above leaves them as stored.
                                cmd1.Parameters.Add(new SQLiteParameter("@InstallStatus", info.InstallStatus));
                                cmd1.Parameters.Add(new SQLiteParameter("@type", type));
                                cmd1.Parameters.Add(new SQLiteParameter("@Platform", info.Platform));
                                cmd1.Parameters.Add(new SQLiteParameter("@isNeedUpdate", info.IsNeedUpdate));
                                cmd1.Parameters.Add(new SQLiteParameter("@download_times", info.Download_times));
                                cmd1.Parameters.Add(new SQLiteParameter("@grade", info.Grade));
                                cmd1.Parameters.Add(new SQLiteParameter("@app_size", info.AppSize));
                                cmd1.Parameters.Add(new SQLiteParameter("@package_type", info.Package_type));
                                cmd1.ExecuteNonQuery();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // As with AddClassApp, failures are swallowed, and nothing tells the caller whether
            // the app was saved.
            return;
        }


        /// <summary>
        /// 删除应用
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public async Task<bool> DeleteApp(string appid)
        {
            // False comes from a closed database or a thrown exception. Deleting an unknown appid
            // changes nothing and still returns true.
            try
            {
                if (appSQL == null)
                {
                    return false;
                }
                lock (adminAndAppMutex)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(appSQL))
                    {
                        // Deletes the app under every type at once, not just one list.
                        cmd.CommandText = "delete from APP where AppID=@AppID;";
                        cmd.Parameters.Add(new SQLiteParameter("@AppID", appid));
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not logged. Only the false result shows that the delete failed.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 删除所有应用
        /// </summary>
        /// <returns></returns>
        public async Task DeleteAllApp()
        {
            // A closed database and a failure both end quietly, so callers cannot see whether any
            // rows were removed.
            try
            {
                if (appSQL == null)
                {
                    return;
                }
                lock (adminAndAppMutex)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(appSQL))
                    {
                        // Clears both the workbench and the app-list entries.
                        cmd.CommandText = "delete from APP;";

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                return;
            }

            return;
        }

        /// <summary>
        /// 从数据库获取应用列表 
        /// </summary>
        /// <param name="type">APP类型，0代表工作台，1代表应用列表</param>
        /// <returns></returns>
        public async Task<List<AppInfo>> GetAppList(int type)
        {
            // Rows whose conversion fails are dropped one by one, so the result can hold fewer
            // apps than the table does.
            List<AppInfo> list = new List<AppInfo>();
            try
            {
                if (appSQL == null)
                {
                    return list;
                }


                using (SQLiteCommand cmd = new SQLiteCommand(appSQL))
                {
                    // type is 0 for the workbench and 1 for the app list, the same values AddApp
                    // stores.
                    cmd.CommandText = "select * from App where type=@type;";
                    // type is bound as an integer, the same kind of value AddApp stores in that
                    // column.
                    cmd.Parameters.Add(new SQLiteParameter("@type", type));
                    using (SQLiteDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            try
                            {

                                AppInfo app = new AppInfo();
                                // Column 0 is not read. Columns 1 to 28 are read by position as
                                // text, so the column order must match the insert layout, and any
                                // null skips the row.
                                app.AppID = r.GetString(1);
                                app.AppName = r.GetString(2);
                                app.AppType = r.GetString(3);
                                app.AppVersion = r.GetString(4);
                                app.AppLogo = r.GetString(5);
                                app.AppPublishTime = r.GetString(6);
                                app.AppAuthor = r.GetString(7);
                                app.AppRemarks = r.GetString(8);
                                app.AppDescUrl = r.GetString(9);
                                app.AppInstallURL = r.GetString(10);
                                app.AppLoadURL = r.GetString(11);
                                app.AppPackge = r.GetString(12);
                                app.Transact_Key = r.GetString(13);
                                app.Enter_Code = r.GetString(14);
                                app.Enter_Name = r.GetString(15);
                                app.Param = r.GetString(16);
                                app.CommParam = r.GetString(17);
                                app.AppClass1Name = r.GetString(18);
                                app.AppClass1Priority = r.GetString(19);
                                app.AppClass1Code = r.GetString(20);
                                app.AppClass2Name = r.GetString(21);
                                app.AppClass2Priority = r.GetString(22);
                                app.AppClass2Code = r.GetString(23);
                                app.Priority = r.GetString(24);
                                app.Image = r.GetString(25);
                                app.AttrCode = r.GetString(26);
                                app.AttrName = r.GetString(27);
                                // Columns 1 to 28 follow the same order as the AddApp insert list,
                                // from AppID to UpdateTime.
                                app.UpdateTime = r.GetString(28);
                                // Column 30 is never read. Columns 31 to 36 are read through
                                // GetValue and converted, so they tolerate any stored type. A null
                                // Download_times or Grade makes Convert throw on DBNull, and that
                                // row is then skipped.
                                app.InstallStatus = r.GetInt32(29);
                                // GetValue on a null column gives DBNull, whose ToString is an
                                // empty string, so these text fields come back empty rather than
                                // null.
                                app.Platform = r.GetValue(31).ToString();
                                app.IsNeedUpdate = r.GetValue(32).ToString();
                                // If the column holds text, for example "12", it converts to 12.
                                // Text that is not numeric throws FormatException, and the row is
                                // skipped.
                                app.Download_times = Convert.ToInt32(r.GetValue(33));
                                app.Grade = Convert.ToDouble(r.GetValue(34));
                                app.AppSize = r.GetValue(35).ToString();
                                app.Package_type = r.GetValue(36).ToString();
                                // An app is added only after every positional read and conversion
                                // above has succeeded.
                                list.Add(app);
                            }
                            catch (Exception e1)
                            {
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {


            }

            // The list may be empty or partial, but it is never null.
            return list;
        }
    }
}
