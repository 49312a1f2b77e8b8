/*
 * Handles chatroom membership changes, system notices and a few chatroom UI actions for a chat
 * page. Leaving or removing a member sends a server request on a background task, then marshals
 * the UI and SQLite cleanup back through the Dispatcher. Member add and remove update the bound
 * Members collection. System notices are written to SQLite and the message center, and are shown
 * in MessageList only when they belong to the room this page displays. Bare accounts are turned
 * into JIDs by appending the chat domain for users or the conference domain for rooms.
 */
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace renrovia
{
    /// <summary>
    /// ChatPage.xaml 的交互逻辑
    /// </summary>
    public partial class ChatPage : UserControl
    {
        /// <summary>
        /// Sends a quit or remove request for account in roomjid. When account equals the current
        /// user, this page's user is leaving the room, and the whole room is torn down locally
        /// after the request.
        /// </summary>
        private async System.Threading.Tasks.Task RemoveChatroomMemberAsync(string roomjid, string account)

        {
            try

            {
                // The server call runs off the UI thread. Every control, Members and
                // page-dictionary change is deferred to the Dispatcher callback below.
                Task.Run(async () =>

                {
                    try

                    {
                        int ret = 1;

                        string ujid = account;

                        // A bare account gets the chat domain appended for the server request, and
                        // the local lookup of the member below compares against the same completed
                        // JID.
                        if (ujid.IndexOf("@") < 0)

                            ujid = ujid + "@im.chat.example";

                        //向服务器发送删除群成员命令
                        ret = await Global.HttpClient.RequestQuitChatroom(roomjid, Global.CurrentUserName, ujid);
                        // The flag is cleared as soon as the server answers, whether the request
                        // succeeded or not.
                        isQuiting = false;

                        Dispatcher.BeginInvoke(new ThreadDelegate(async () =>

                        {
                            // Member-list and popup changes apply only when the room is the one
                            // this page displays.
                            if (roomjid == CurrentAccount)

                            {
                                chatroomPopup.StaysOpen = false;


                                string name = string.Empty;


                                // The nick is looked up before any removal so the failure message
                                // can name the member.
                                ChatroomMemberInfo _member = Members.FirstOrDefault(d => d.UserJID == ujid);

                                if (_member != null) name = _member.Nick;

                                // A nonzero ret is treated as failure. The message is shown, an
                                // entry is logged with 1 in the third argument, and the method
                                // returns before any local cleanup. The success paths log the same
                                // codes with 0 in that argument.
                                if (ret != 0)

                                {
                                    MyMessageBox.Show(Application.Current.Resources["DelGroupMemberFailedTip"].ToString(), name, "");

                                    // The log code depends on whether the user left the room or
                                    // removed someone else.
                                    if (account == Global.CurrentUserName)
                                    {
                                        Global.log.OperationInfo(1, "252010", 1,
                                            "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/QuiteGroup");
                                    }
                                    else
                                    {
                                        Global.log.OperationInfo(1, "252009", 1,
                                            "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/RemoveMember");
                                    }

                                    return;
                                }

                                if (_member != null)

                                    Members.Remove(_member);

                                chatroomPopup.IsOpen = false;
                            }


                            // When the current user has left, the room's messages, the room entry
                            // and its message-center record are deleted from SQLite before the UI
                            // lists are updated.
                            if (account == Global.CurrentUserName)

                            {

                                await Global.SQLiteClient.ClearMessageRecord(roomjid);

                                await Global.SQLiteClient.RemoveChatroom(roomjid);

                                Global.SQLiteClient.DeleteMessageCenterRecord(roomjid);

                                //通知contactpage 将该聊天室从列表中删除
                                if (Global.ContactPage != null)

                                {

                                    Global.ContactPage.RemoveChatroom(roomjid);

                                }


                                if (Global.MessageCenterPage != null)

                                {

                                    Global.MessageCenterPage.RemoveMessageRecord(roomjid);

                                }


                                // Uses the room's own page when the dictionary has one, otherwise
                                // falls back to the currently shown page. That page is then
                                // removed from both the dictionary and the main frame.
                                ChatPage leftPage = Global.ChatPageDic.ContainsKey(roomjid) ? Global.ChatPageDic[roomjid] : Global.CurChatPage;

                                if (Global.ChatPageDic.ContainsKey(roomjid))

                                {

                                    Global.ChatPageDic.Remove(roomjid);

                                }

                                // Removes the left room's page from the frame.
                                Global.MainPage.dataFrame.Children.Remove(leftPage);

                                // CurChatPage is cleared first, so it stays null if no pages
                                // remain.
                                Global.CurChatPage = null;


                                if (Global.ChatPageDic.Values.Count > 0)

                                {

                                    // The first page that the dictionary enumerates becomes
                                    // visible and current, and the message handler is switched to
                                    // that page's account.
                                    ChatPage nextPage = Global.ChatPageDic.Values.ToList()[0];

                                    nextPage.Visibility = Visibility.Visible;

                                    Global.CurChatPage = nextPage;
                                    Global.MessageHandler.CurrentAccount = nextPage.CurrentAccount;
                                    // The message-center record is refreshed for the next page
                                    // only when that page is a different one from this page.
                                    if (this != nextPage)
                                    {
                                        UpdateMessageCenterRecord(nextPage.CurrentAccount);
                                    }
                                }
                                Global.log.OperationInfo(1, "252010", 0,
                                    "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/QuiteGroup");
                            }

                            else
                            {
                                Global.log.OperationInfo(1, "252009", 0,
                                    "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/RemoveMember");
                            }
                        }));

                    }

                    catch (Exception ex)

                    {

                        // Only the stack trace is logged, not the exception message.
                        Global.log.Info("request quit group failed,the reason is:" + ex.StackTrace);

                    }

                });
            }

            catch (Exception ex)

            {

                Global.log.Error("remove chatroom member failed,the reason is:" + ex.Message);

            }
        }

        /// <summary>
        /// Adds a member entry for each account with role "member", resolving the nick and note
        /// from the local contact table.
        /// </summary>
        private async System.Threading.Tasks.Task AddMemberAsyn(List<string> list)

        {
            try
            {
                foreach (var account in list)
                {
                    ChatroomMemberInfo member = new ChatroomMemberInfo();

                    member.UserRole = "member";
                    string ujid = account;
                    if (ujid.IndexOf("@") >= 0)
                    {
                        ujid = ujid.Substring(0, ujid.IndexOf("@"));
                        member.UserJID = account;
                    }

                    else {
                        member.UserJID = ujid + "@im.chat.example";
                    }

                    string remark = String.Empty;
                    // The contact query fills remark through the ref argument, which is then
                    // stored as NoteId.
                    member.Nick = Global.SQLiteClient.QueryCompanyContactName(ujid, ref remark);
                    member.NoteId = remark;
                    member.Mobile = ujid;
                    LoadMemberAvater(member);
                    // Inserts before the last two entries, so those two stay at the end. With
                    // Count 5, the new member goes to index 3. With fewer than two entries the
                    // index is negative, Insert throws, and the catch logs it and stops adding the
                    // remaining accounts.
                    Members.Insert(Members.Count - 2, member);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("AddMemberAsyn异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Removes each listed account from Members. Accounts are expected to be bare, because the
        /// chat domain is appended unconditionally before comparing with UserJID.
        /// </summary>
        private async System.Threading.Tasks.Task RemoveMemberAsyn(List<string> list)
        {
            try
            {
                foreach (var account in list)
                {
                    bool @lock = false;
                    try
                    {
                        // The lock is taken per account. The @lock flag makes finally release it
                        // only if Enter actually acquired it.
                        System.Threading.Monitor.Enter(Members, ref @lock);
                        string ujid = account + "@im.chat.example";
                        ChatroomMemberInfo member = Members.FirstOrDefault(d => d.UserJID == ujid);

                        if (member != null)

                            Members.Remove(member);
                    }
                    finally
                    {
                        if (@lock)
                            System.Threading.Monitor.Exit(Members);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("remove chatroom member failed,the reason is:" + ex.Message);
            }
        }


        #region video function

        //调用摄像头
        public async System.Threading.Tasks.Task AddConf(bool iscall = false)
        {
            try
            {
                // Opens the video conference for this page's account, passing whether the user
                // owns the room and whether this is a call.
                Global.MainPage.ChatWithVideoConf(CurrentAccount, IsOwner, iscall);
            }
            catch (Exception ex)
            {
                Global.log.Info("AddConf异常：" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows or hides the conference banner for a room. Calls for any room other than the one
        /// this page displays are ignored after the JID is completed.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateVideoConfNotifyGrid(string account, int count)
        {
            // 根据当前会议成员数来合理应置会议成员按钮的值

            if (account.IndexOf("@") < 0)

                account = account + "@conference.im.chat.example";



            if (account != this.CurrentAccount)

                return;



            Dispatcher.BeginInvoke(new ThreadDelegate(() =>

            {

                // A positive count shows the 40-high banner with the count formatted into the
                // resource text. With count 3, the "CurrentMember" format receives "3". Zero or a
                // negative count collapses the banner to height 0.
                if (count > 0)

                {

                    videoConfNotifyGrid.Height = 40;



                    videoConfTip.Text = string.Format(Application.Current.FindResource("CurrentMember").ToString(), count.ToString());

                }

                else

                {

                    videoConfNotifyGrid.Height = 0;

                }

            }));
        }

        #endregion
        
        /// <summary>
        /// Records a system notice for a conference and shows it here when that conference is open.
        /// All of the work runs inside the Dispatcher callback.
        /// </summary>
        private async System.Threading.Tasks.Task AddMessageRecord(string confno, string message, string time, MessageData.SendDirection direction)
        {
            Dispatcher.BeginInvoke(new ThreadDelegate(async () =>
            {
                string jid = confno + "@conference.im.chat.example";

                string uuid = GenerateUUid();

                MessageData mess = new MessageData()
                {
                    Direction = direction,

                    ID = uuid,

                    MessageContent = message,

                    MessageType = MessageData.ClientMessageType.SystemNotify,

                    SendAccount = jid,

                    MemberAccount = jid,

                    CurAccount = CurrentAccount,

                    SenderName = Global.CurrentNickName,

                    SenderTime = time,

                    Status = MessageData.SendStatus.Unknown,

                    StatusDescribe = ""

                };


                // Chatroom pages store the notice as already received, while other pages leave the
                // status Unknown.
                if (IsChatroom)

                    mess.Status = MessageData.SendStatus.HasReceived;



                MessageCenterRecord MCRRecord = new MessageCenterRecord();
                MCRRecord.Account = jid;
                MCRRecord.Name = Global.SQLiteClient.GetChatroomName(jid);
                MCRRecord.lastMessage = message;
                MCRRecord.lastTime = mess.SenderTime;
                MCRRecord.Type = 1;

                MCRRecord.UnReadCount = 0;


                bool isMakeUnRead = false;
                // A notice for a room other than the one shown here sets the unread count to 1 and
                // asks SQLite to mark the record unread.
                if (jid != CurrentAccount)

                {

                    MCRRecord.UnReadCount = 1;

                    isMakeUnRead = true;

                }

                Global.SQLiteClient.UpdateMessageCenter(MCRRecord, isMakeUnRead);

                if (Global.MessageCenterPage != null)

                {

                    Global.MessageCenterPage.AddNewMessageRecord(MCRRecord, false);

                }


                // The notice is persisted before it is added to the visible list, so it is stored
                // even when the room is not open.
                Global.SQLiteClient.AddMessageRecord(jid, mess);



                if (jid == CurrentAccount)
                {
                    lock (_msgLocker)
                    {                            //当前聊天室的系统消息需提示到此聊天室                       
                        // Caps the visible list: at 30 or more entries the oldest is dropped
                        // before adding. A list of 30 therefore stays at 30.
                        if (MessageList.Count >= 30)
                        MessageList.RemoveAt(0);

                        mess.MaxWidth = _msgMaxWidth;

                        MessageList.Add(mess);

                    }
                }

            }), null);
        }
        #region IM mehods
        #region 聊天室消息发送

        /// <summary>
        /// Like AddMessageRecord, this persists a system notice and a message-center record. It
        /// runs on the caller's thread, never marks the record unread, sets no CurAccount and never
        /// touches MessageList.
        /// </summary>
        private async void SaveSystemStatusMessage(string confno, string message, string time, MessageData.SendDirection direction)
        {
            try
            {
                string jid = confno + "@conference.im.chat.example";
                string uuid = System.Guid.NewGuid().ToString();

                MessageData mess = new MessageData()
                {
                    Direction = direction,

                    ID = uuid,

                    MessageContent = message,

                    MessageType = MessageData.ClientMessageType.SystemNotify,

                    SendAccount = jid,

                    MemberAccount = jid,

                    SenderName = Global.CurrentNickName,

                    SenderTime = time,

                    Status = MessageData.SendStatus.HasReceived,

                    StatusDescribe = ""

                };
                MessageCenterRecord record = new MessageCenterRecord();
                record.Account = jid;
                record.Name = Global.SQLiteClient.GetChatroomName(jid);
                record.lastMessage = message;
                record.lastTime = mess.SenderTime;
                record.Type = 1;

                record.UnReadCount = 0;


                bool isMakeUnRead = false;
                Global.SQLiteClient.UpdateMessageCenter(record, isMakeUnRead);
                if (Global.MessageCenterPage != null)

                {
                    Global.MessageCenterPage.AddNewMessageRecord(record, false);

                }
                Global.SQLiteClient.AddMessageRecord(jid, mess);
            }
            catch (Exception ex)
            {
                Global.log.Error("SaveSystemStatus 异常：" + ex.Message);
            }
        }
        #endregion

        #endregion
        private async System.Threading.Tasks.Task ReSendMessage(string roomjid, string url)
        {
            try
            {
                // Nothing is sent while the XMPP client is disconnected, and no retry is
                // scheduled.
                if (!Global.XMPPClient.IsConnected)

                    return;



                var id = GenerateUUid();

                Message msg = new Message();

                msg.Id = id;

                if (roomjid.IndexOf("@") < 0)

                    roomjid = roomjid + "@conference.im.chat.example";



                roomjid = roomjid + "/" + Global.CurrentUserName + "_" + Global.ResourceKey;



                msg.From = new Jid(roomjid);

                // The message is addressed to this page's account, not to the completed roomjid.
                msg.To = new Jid(CurrentAccount);

                msg.Body = url;



                // Adds a custom x child element in the "jabber:x:quadatec_devicetype" namespace,
                // carrying value "2".
                Element el = new Element("x", "", "jabber:x:quadatec_devicetype");
                el.SetAttribute("value", "2");
                msg.AddChild(el);

                msg.Type = MessageType.groupchat; //直接修改成其他状态


                Global.XMPPClient.SendMessage(msg);
            }
            catch (Exception ex)
            {
                Global.log.Error("retry to resend the message failed,the reason is:" + ex.Message);
            }
        }

        //聊天室弹出框
        private async System.Threading.Tasks.Task GetChatroomSelectFrm()
        {
            // Opens the member-selection panel and resets index to 0 each time it is shown.
            index = 0;

            select_border.Visibility = Visibility.Visible;

            // The selection collection is created and bound to the list only on first use. Later
            // calls reuse it and just reload the members.
            if (selectMembers == null)
            {
                selectMembers = new ObservableCollection<SelectChatroomMember>();
                selectMemerList.ItemsSource = selectMembers;

                LoadSelectMembers();
                System.Threading.Tasks.Task.Run(new Action(() =>
                {
                }));
            }
            else
            {
                LoadSelectMembers();

            }



            // Closes the video popup whenever the selection panel opens.
            videoPopup.IsOpen = false;
        }
    }
}
