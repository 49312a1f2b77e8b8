/*
 * Stores and reads chat data in SQLite across three databases: an avatar path per account in a
 * shared database, message history in a per-account database reached through
 * GetHistorySQLConnection, and conversation-list rows in a message-center database. Each method
 * builds its own command on the connection it needs and maps result columns by ordinal position.
 * Failures are logged through Global.log and then reported as false, null or whatever list had
 * been built when the error hit. History queries page newest-first in SQL and then reverse each
 * page to oldest-first in memory. Deleting an account's history closes that connection, drops its
 * entry from HistorySQL and removes the database file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using System.Data.SQLite;

namespace renrovia
{
    public partial class MySQLiteClient
    {
		/// <summary>
		/// Upserts the avatar row for an account. It returns false when the avatar database is not
		/// open or any step throws, and true otherwise.
		/// </summary>
		public async Task<bool> InsertAvaterImage(string account, string imageFile, string timestamp)
		{
			try
			{
				if (this.avaterSQL == null)
				{
					return false;
				}
				// A null timestamp is replaced by the local time in the current culture's default
				// DateTime.ToString format, so stored timestamps may differ in format from
				// caller-supplied ones.
				if (timestamp == null)
				{
					timestamp = DateTime.Now.ToString();
				}
				using (SQLiteCommand selectCommand = new SQLiteCommand(this.avaterSQL))
				{
					selectCommand.CommandText = "select * from AvaterInfo where Account=@Account;";
					selectCommand.Parameters.Add(new SQLiteParameter("@Account", account));
					// The reader stays open while the update or insert runs on the same
					// connection. The branch depends only on whether Read finds at least one row
					// for the account. If several rows match, the update's where clause rewrites
					// all of them.
					using (SQLiteDataReader reader = selectCommand.ExecuteReader())
					{
						if (reader.Read())
						{
							using (SQLiteCommand updateCommand = new SQLiteCommand(this.avaterSQL))
							{
								updateCommand.CommandText = "update  AvaterInfo set Path=@Path,TimeStamp=@TimeStamp where Account=@Account;";
								updateCommand.Parameters.Add(new SQLiteParameter("@Account", account));
								updateCommand.Parameters.Add(new SQLiteParameter("@Path", imageFile));
								updateCommand.Parameters.Add(new SQLiteParameter("@TimeStamp", timestamp));
								await updateCommand.ExecuteNonQueryAsync();
							}
						}
						else
						{
							using (SQLiteCommand insertCommand = new SQLiteCommand(this.avaterSQL))
							{
								insertCommand.CommandText = "insert into AvaterInfo(Account,Path,TimeStamp) Values(@Account, @Path,@TimeStamp);";
								insertCommand.Parameters.Add(new SQLiteParameter("@Account", account));
								insertCommand.Parameters.Add(new SQLiteParameter("@Path", imageFile));
								insertCommand.Parameters.Add(new SQLiteParameter("@TimeStamp", timestamp));
								await insertCommand.ExecuteNonQueryAsync();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Global.log.Error("insert avater image of " + account + " failed,the reason is:" + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns one page of an account's history. start is the number of newest rows skipped and
		/// offset is the page size, so start 20 and offset 10 give the 21st to 30th newest
		/// messages. The method returns null only when no connection is available; a failing query
		/// returns the rows read before the failure.
		/// </summary>
		public async Task<List<MessageData>> QueryMessageRecord(string account, int start, int offset)
		{
			List<MessageData> list = new List<MessageData>();
			try
			{
				SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
				if (historySQLConnection == null)
				{
					return null;
				}
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand(historySQLConnection))
				{
					// SQLite's "limit a,b" means skip a rows and then take b. Both values are
					// ints, so only numbers reach the statement text.
					sQLiteCommand.CommandText = "select * from MessageRecord order by SendTime Desc limit " + start.ToString() + "," + offset.ToString() + ";";
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						while (sQLiteDataReader.Read())
						{
							try
							{
								MessageData messageData = new MessageData();
								// Columns are read by position, so this mapping depends on the
								// MessageRecord column order, and column 0 is never read. Columns
								// 1, 2, 3, 5 and 8 have no null check. A NULL in any of them
								// throws, and the inner catch silently drops just that row.
								messageData.ID = sQLiteDataReader.GetString(1);
								messageData.SendAccount = sQLiteDataReader.GetString(2);
								messageData.MemberAccount = sQLiteDataReader.GetString(3);
								if (!sQLiteDataReader.IsDBNull(4))
								{
									messageData.SenderName = sQLiteDataReader.GetString(4);
								}
								messageData.MessageContent = sQLiteDataReader.GetString(5);
								if (!sQLiteDataReader.IsDBNull(6))
								{
									messageData.Status = (MessageData.SendStatus)sQLiteDataReader.GetInt32(6);
								}
								if (!sQLiteDataReader.IsDBNull(7))
								{
									messageData.StatusDescribe = sQLiteDataReader.GetString(7);
								}
								messageData.SenderTime = sQLiteDataReader.GetString(8);
								if (!sQLiteDataReader.IsDBNull(9))
								{
									messageData.DeviceType = sQLiteDataReader.GetString(9);
								}
								if (!sQLiteDataReader.IsDBNull(10))
								{
									messageData.Direction = (MessageData.SendDirection)sQLiteDataReader.GetInt32(10);
								}
								if (!sQLiteDataReader.IsDBNull(11))
								{
									messageData.MessageType = (MessageData.ClientMessageType)sQLiteDataReader.GetInt32(11);
								}
								if (!sQLiteDataReader.IsDBNull(12))
								{
									messageData.HasRead = sQLiteDataReader.GetInt32(12);
								}
								if (!sQLiteDataReader.IsDBNull(13))
								{
									messageData.EnterCode = sQLiteDataReader.GetString(13);
								}
								if (!sQLiteDataReader.IsDBNull(14))
								{
									messageData.UrgeStatus = (MessageData.UrgeReadStatus)sQLiteDataReader.GetInt32(14);
								}
								if (!sQLiteDataReader.IsDBNull(15))
								{
									messageData.QuadatecAt = sQLiteDataReader.GetString(15);
								}
								// Inserting at index 0 reverses the descending SQL order, so the
								// returned page runs oldest to newest. For example, rows read with
								// send times 9, 8, 7 end up as 7, 8, 9.
								list.Insert(0, messageData);
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Global.log.Error("query message record failed,the reason is:" + ex.Message);
			}
			return list;
		}

		/// <summary>
		/// Works like QueryMessageRecord, but only rows whose Type column equals the given type are
		/// paged. The type goes into the text as an int.
		/// </summary>
		public async Task<List<MessageData>> QueryMessageRecordByType(int type, string account, int start, int offset)
		{
			List<MessageData> list = new List<MessageData>();
			try
			{
				SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
				if (historySQLConnection == null)
				{
					return null;
				}
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand(historySQLConnection))
				{
					// Same paging as QueryMessageRecord, restricted to one Type value. Column 15
					// is not read here, so QuadatecAt stays unset on these results.
					sQLiteCommand.CommandText = string.Format("select * from MessageRecord where Type = {0} order by SendTime Desc limit {1},{2} ", type, start, offset);
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						while (sQLiteDataReader.Read())
						{
							try
							{
								MessageData messageData = new MessageData();
								messageData.ID = sQLiteDataReader.GetString(1);
								messageData.SendAccount = sQLiteDataReader.GetString(2);
								messageData.MemberAccount = sQLiteDataReader.GetString(3);
								if (!sQLiteDataReader.IsDBNull(4))
								{
									messageData.SenderName = sQLiteDataReader.GetString(4);
								}
								messageData.MessageContent = sQLiteDataReader.GetString(5);
								if (!sQLiteDataReader.IsDBNull(6))
								{
									messageData.Status = (MessageData.SendStatus)sQLiteDataReader.GetInt32(6);
								}
								if (!sQLiteDataReader.IsDBNull(7))
								{
									messageData.StatusDescribe = sQLiteDataReader.GetString(7);
								}
								messageData.SenderTime = sQLiteDataReader.GetString(8);
								if (!sQLiteDataReader.IsDBNull(9))
								{
									messageData.DeviceType = sQLiteDataReader.GetString(9);
								}
								if (!sQLiteDataReader.IsDBNull(10))
								{
									messageData.Direction = (MessageData.SendDirection)sQLiteDataReader.GetInt32(10);
								}
								if (!sQLiteDataReader.IsDBNull(11))
								{
									messageData.MessageType = (MessageData.ClientMessageType)sQLiteDataReader.GetInt32(11);
								}
								if (!sQLiteDataReader.IsDBNull(12))
								{
									messageData.HasRead = sQLiteDataReader.GetInt32(12);
								}
								if (!sQLiteDataReader.IsDBNull(13))
								{
									messageData.EnterCode = sQLiteDataReader.GetString(13);
								}
								if (!sQLiteDataReader.IsDBNull(14))
								{
									messageData.UrgeStatus = (MessageData.UrgeReadStatus)sQLiteDataReader.GetInt32(14);
								}
								list.Insert(0, messageData);
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Global.log.Error("query message record failed,the reason is:" + ex.Message);
			}
			return list;
		}

		/// <summary>
		/// Updates an existing history row matched by the UID from ConvertToMessageRecord. If no
		/// row has that UID, nothing is written and the method still returns true.
		/// </summary>
		public async Task<bool> UpdateMessageRecord(string account, MessageData data, bool isUpdateTime, bool isUpdateContent)
		{
			MessageRecord messageRecord = this.ConvertToMessageRecord(data);
			try
			{
				SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
				if (historySQLConnection == null)
				{
					return false;
				}
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand(historySQLConnection))
				{
					sQLiteCommand.CommandText = "select * from MessageRecord where UID=@UID;";
					sQLiteCommand.Parameters.Add(new SQLiteParameter("@UID", messageRecord.UID));
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						if (sQLiteDataReader.Read())
						{
							// A stored status of 3 can always be overwritten. Any other stored
							// status blocks an update that would lower it. For example, stored 2
							// with new 1 returns false, while stored 1 with new 2 proceeds.
							int storedStatus = sQLiteDataReader.GetInt32(6);
							// Direction comes from the stored row, not from data, so the branch
							// below and the SQL both see the row's own direction.
							messageRecord.Direction = sQLiteDataReader.GetInt32(10);
							if (storedStatus != 3 && storedStatus > messageRecord.SendStatus)
							{
								return false;
							}
							using (SQLiteCommand sQLiteCommand2 = new SQLiteCommand(historySQLConnection))
							{
								sQLiteCommand2.CommandText = "update MessageRecord set ";
								if (isUpdateContent)
								{
									sQLiteCommand2.CommandText += "SendAccount=@SendAccount,Message=@Message,";
								}
								if (isUpdateTime)
								{
									sQLiteCommand2.CommandText += "SendTime=@SendTime,";
								}
								// Status columns are only written when the stored Direction is not
								// 2. The where clause added below also limits the update to rows
								// with Direction below 2.
								if (messageRecord.Direction != 2)
								{
									sQLiteCommand2.CommandText += "SendStatus=@SendStatus,SendStatusDesc=@SendStatusDesc";
								}
								// When neither flag is set and the status part was skipped, the
								// text is still "update MessageRecord set" with no assignments.
								// The method returns true without writing, because that statement
								// would not be valid SQL.
								if (sQLiteCommand2.CommandText.EndsWith("set ")) return true;
								// TrimEnd drops the comma left when the status part was not
								// appended. For example, with only isUpdateTime and Direction 2,
								// "SendTime=@SendTime," becomes "SendTime=@SendTime where UID=@UID
								// and Direction<2;".
								sQLiteCommand2.CommandText = sQLiteCommand2.CommandText.TrimEnd(',') + " where UID=@UID and Direction<2;";
								if (isUpdateContent)
								{
									sQLiteCommand2.Parameters.Add(new SQLiteParameter("@SendAccount", messageRecord.SendAccount));
									sQLiteCommand2.Parameters.Add(new SQLiteParameter("@Message", messageRecord.Message));
								}
								if (isUpdateTime)
								{
									sQLiteCommand2.Parameters.Add(new SQLiteParameter("@SendTime", messageRecord.SendTime));
								}
								sQLiteCommand2.Parameters.Add(new SQLiteParameter("@SendStatus", messageRecord.SendStatus));
								sQLiteCommand2.Parameters.Add(new SQLiteParameter("@SendStatusDesc", messageRecord.SendStatusDesc));
								sQLiteCommand2.Parameters.Add(new SQLiteParameter("@UID", messageRecord.UID));
								sQLiteCommand2.ExecuteNonQuery();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Global.log.Error("update message record failed,the reason is:" + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Removes an account's whole history. When the database file does not exist, nothing
		/// happens and the method returns true.
		/// </summary>
		public async Task<bool> DeleteMessageRecord(string account)
		{
			try
			{
				// The path is built with a backslash separator: HistoryPath, then the account name
				// with ".db3" appended.
				string historyFile = this.HistoryPath + "\\" + account + ".db3";
				if (File.Exists(historyFile))
				{
					SQLiteConnection historySQLConnection = this.GetHistorySQLConnection(account);
					if (historySQLConnection == null)
					{
						return false;
					}
					using (SQLiteCommand sQLiteCommand = new SQLiteCommand(historySQLConnection))
					{
						sQLiteCommand.CommandText = "delete from MessageRecord;";
						await sQLiteCommand.ExecuteNonQueryAsync();
					}
					// The connection is closed and disposed before File.Delete, because an open
					// connection keeps the database file in use.
					historySQLConnection.Close();
					historySQLConnection.Dispose();
					// After Remove, HistorySQL no longer holds the disposed connection for this
					// account.
					this.HistorySQL.Remove(account);
					File.Delete(historyFile);
				}
			}
			catch (Exception ex)
			{
				Global.log.Error("delete message record of " + account + " failed, the reason is:" + ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns every message-center row ordered by lastTime, largest first. lastTime is read as
		/// a string, so the ordering follows SQLite's comparison of the stored values. Returns null
		/// when the message-center database is not open.
		/// </summary>
		public async Task<List<MessageCenterRecord>> GetMessageCenterRecords()
		{
			List<MessageCenterRecord> list = new List<MessageCenterRecord>();
			try
			{
				if (this.MessageCenterSQL == null)
				{
					return null;
				}
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand(this.MessageCenterSQL))
				{
					sQLiteCommand.CommandText = "select * from MessageCenterRecord order by lastTime DESC;";
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						while (sQLiteDataReader.Read())
						{
							try
							{
								MessageCenterRecord messageCenterRecord = new MessageCenterRecord();
								messageCenterRecord.ID = sQLiteDataReader.GetInt32(0);
								messageCenterRecord.Account = sQLiteDataReader.GetString(1);
								messageCenterRecord.Type = sQLiteDataReader.GetInt32(2);
								messageCenterRecord.Name = sQLiteDataReader.GetString(3);
								messageCenterRecord.lastMessage = sQLiteDataReader.GetString(4);
								messageCenterRecord.lastTime = sQLiteDataReader.GetString(5);
								// EnterCode in column 6 may be NULL. In that case GetString
								// throws, and this catch stores an empty string so the row is
								// kept. The other columns have no such fallback, so a NULL in any
								// of them drops the whole row.
								try
								{
									messageCenterRecord.EnterCode = sQLiteDataReader.GetString(6);
								}
								catch
								{
									messageCenterRecord.EnterCode = "";
								}
								messageCenterRecord.UnReadCount = sQLiteDataReader.GetInt32(7);
								list.Add(messageCenterRecord);
							}
							catch
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Global.log.Error("get message center record failed,the reason is:" + ex.Message);
			}
			return list;
		}

		/// <summary>
		/// Searches message-center rows whose Account or Name contains value, newest lastTime
		/// first. Because value is wrapped in % signs, "ab" matches "xaby". An empty or null value
		/// becomes "%%" and matches every row.
		/// </summary>
		public async Task<List<MessageCenterRecord>> QueryMessageCenterRecord(string value)
		{
			List<MessageCenterRecord> list = new List<MessageCenterRecord>();
			try
			{
				if (this.MessageCenterSQL == null)
				{
					return null;
				}
				string text = "%" + value + "%";
				using (SQLiteCommand sQLiteCommand = new SQLiteCommand(this.MessageCenterSQL))
				{
					// The same @Value parameter serves both LIKE tests, so one binding covers
					// Account and Name.
					sQLiteCommand.CommandText = "select * from MessageCenterRecord where Account like @Value or Name like @Value order by lastTime DESC;";
					sQLiteCommand.Parameters.Add(new SQLiteParameter("@Value", text));
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						while (sQLiteDataReader.Read())
						{
							try
							{
								MessageCenterRecord messageCenterRecord = new MessageCenterRecord();
								messageCenterRecord.ID = sQLiteDataReader.GetInt32(0);
								messageCenterRecord.Account = sQLiteDataReader.GetString(1);
								messageCenterRecord.Type = sQLiteDataReader.GetInt32(2);
								messageCenterRecord.Name = sQLiteDataReader.GetString(3);
								messageCenterRecord.lastMessage = sQLiteDataReader.GetString(4);
								messageCenterRecord.lastTime = sQLiteDataReader.GetString(5);
								try
								{
									messageCenterRecord.EnterCode = sQLiteDataReader.GetString(6);
								}
								catch (Exception)
								{
									messageCenterRecord.EnterCode = "";
								}
								messageCenterRecord.UnReadCount = sQLiteDataReader.GetInt32(7);
								list.Add(messageCenterRecord);
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Global.log.Error("query message center record failed,the reason is:" + ex.Message);
			}
			return list;
		}
	}
}
