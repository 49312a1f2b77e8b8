/*
 * Handles the chat page's toolbar, input box and group member actions: pictures put into the
 * input, sent pictures, files and video invitations, leaving or dissolving a group, removing
 * members, system notices, voice and video calls, screen capture and the paged list for choosing
 * conference members. SendImg puts a picture into the input and sets isImg and PhotoPath.
 * send_Click reads them and chooses between SendPhoto and SendAsyn, then clears them and _copyDic.
 * Each outgoing item updates the message-center record, is stored through Global.SQLiteClient and
 * is appended to MessageList, which keeps at most 30 entries by dropping the oldest. Work that
 * finishes off the UI thread, such as server replies and downloads, goes back through the
 * Dispatcher before it touches controls or Members.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using renrovia.MyUserControl;

namespace renrovia
{
    public partial class ChatPage : UserControl
    {
        #region 插入自定义文本框消息

        /// <summary>
        /// 获取发送图片的方法
        /// </summary>
        /// <returns></returns>
        public OnSendScreenImg get_send_img_fun()
        {
            // With no open conversation there is no picture callback, so callers must handle a
            // null result.
            if (string.IsNullOrEmpty(this.CurrentAccount))
            {
                return null;
            }
            // The returned delegate goes to SendImg on this page instance, so a capture finished
            // later adds its picture to this page's input.
            return new OnSendScreenImg(SendImg);
        }

        /// <summary>
        /// 发送图片
        /// </summary>
        /// <param name="fileName"></param>
        void SendImg(string fileName)
        {
            // isImg tells send_Click to check whether the input holds only one picture. PhotoPath
            // is cleared first, so it stays empty if loading the image fails below.
            isImg = true;
            PhotoPath = string.Empty;
            System.Windows.Controls.Image _img = new System.Windows.Controls.Image();
            BitmapImage bm = Global.InitImage(fileName);
            _img.Source = bm;
            // Width and height are each capped at 100 on their own. A 640x480 picture shows at
            // 100x100, and a 80x40 picture keeps 80x40.
            _img.Width = bm.PixelWidth > 100 ? 100 : bm.PixelWidth;
            _img.Height = bm.PixelHeight > 100 ? 100 : bm.PixelHeight;
            // The file path is kept in Tag. IsPhoto reads it to test the extension, and
            // img_MouseLeftButtonDown reads it to open the viewer.
            _img.Tag = fileName;
            _img.MouseLeftButtonDown += new MouseButtonEventHandler(img_MouseLeftButtonDown);
            // The InlineUIContainer constructor that takes a TextPointer places the image at the
            // selection start. The variable itself is not used again.
            InlineUIContainer container = new InlineUIContainer(_img, input.Selection.Start);

            TextPointer pointer = input.CaretPosition;
            // The caret is moved to the end of the document, so typing after the picture goes
            // behind it.
            pointer = pointer.DocumentEnd;
            input.CaretPosition = pointer;
            PhotoPath = fileName;
        }

        /// <summary>
        /// 剪切图片
        /// </summary>
        /// <param name="fileName"></param>
        void SendPhoto(string fileName)
        {

            // The input is cleared first, because the whole input was this one picture.
            this.input.Document.Blocks.Clear();

            MessageData data = new MessageData();
            string _lasttime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Each outgoing message gets a new id from GenerateUUid, so records in the database
            // and in MessageList can be told apart.
            string _ID = GenerateUUid();

            data.Direction = MessageData.SendDirection.Outing;
            data.ID = _ID;
            data.MessageContent = fileName;
            data.MessageType = MessageData.ClientMessageType.Picture;
            data.SendAccount = CurrentAccount;
            data.MemberAccount = Global.CurrentUserName;
            data.CurAccount = CurrentAccount;
            data.SenderName = Global.CurrentNickName;
            data.SenderTime = _lasttime;
            data.Status = MessageData.SendStatus.Unknown;//发送状态
            data.IsChatroom = this.IsChatroom;
            // In a group the message is marked as received right away. In a one-to-one chat it
            // starts as Unknown.
            if (IsChatroom)
            {
                data.Status = MessageData.SendStatus.HasReceived;//发送状态
            }
            data.StatusDescribe = "";//状态描述

            //添加消息中心记录
            MessageCenterRecord record = new MessageCenterRecord();
            record.Account = this.CurrentAccount;
            record.Name = this.name.Text;
            // The message-center entry shows a fixed picture notice from the resources, not the
            // file path.
            record.lastMessage = Application.Current.Resources["SendPicNotify"].ToString();
            record.lastTime = data.SenderTime;
            // Type 0 marks a one-to-one conversation and Type 1 a group, as set just below.
            record.Type = 0;
            record.UnReadCount = 0;
            if (IsChatroom)
            {
                record.Type = 1;
            }
            // The record is stored before the page is told about it, so the stored state is
            // already updated when AddNewMessageRecord runs.
            Global.SQLiteClient.UpdateMessageCenterRecord(record);
            if (Global.MessageCenterPage != null)
            {
                Global.MessageCenterPage.AddNewMessageRecord(record);
            }

            Global.SQLiteClient.AddMessageRecord(CurrentAccount, data);

            // _msgLocker guards MessageList while the oldest entry is dropped and the new one
            // added. With 30 entries, entry 0 is removed and the count stays at 30.
            lock (_msgLocker)
            {
                if (MessageList.Count >= 30)
                {
                    MessageList.RemoveAt(0);
                }
                MessageList.Add(data);
            }
            scrolltoEnd();
        }

        /// <summary>
        /// 点击图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any failure while opening the viewer, such as a sender without a Tag, is only
            // logged.
            try
            {
                System.Windows.Controls.Image _img = (sender) as System.Windows.Controls.Image;
                string file = _img.Tag.ToString();

                ViewWindow _vw = new ViewWindow();
                //标识是否是复制的图片
                if (!File.Exists(file) && _copyDic.ContainsKey(file))
                {
                    file = _copyDic[file][1];
                    _vw.IsFile = false;
                }
                else
                {
                    _vw.IsFile = true;
                }
                _vw.Width = 1024;
                _vw.Height = 600;
                _vw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Init gets the kind "image" and the path or copied value. ShowDialog then blocks
                // until the viewer closes.
                _vw.Init("image", file);

                _vw.ShowDialog();
            }
            catch (Exception ex)
            {
                Global.log.Error("img_MouseLeftButtonDown异常：" + ex.Message);
            }
        }
        void keyBtn_Click(object sender, RoutedEventArgs e)
        {
            // keyBtnCheck follows whether serviceAccountGrid is shown. The first click shows it,
            // and the second hides it and unchecks keyBtn.
            if (!keyBtnCheck)
            {
                serviceAccountGrid.Visibility = System.Windows.Visibility.Visible;
                keyBtnCheck = true;
                return;
            }
            keyBtn.IsChecked = false;
            serviceAccountGrid.Visibility = System.Windows.Visibility.Hidden;
            keyBtnCheck = false;
        }
        #endregion

        #region 群相关
        /// <summary>
        /// 群成员管理
        /// </summary>
        public void MemberManager()
        {
            // The group popup is closed before the modal admin window opens, so it does not stay
            // over the dialog.
            chatroomPopup.IsOpen = false;
            // HttpClient_SetAdminEvent is attached before the window opens, so role changes made
            // in the dialog update Members on this page.
            Global.HttpClient.SetAdminEvent += new MyHttpClient.SetAdminEventHandler(HttpClient_SetAdminEvent);
            SetAdminWindow _win = new SetAdminWindow(Members);
            _win.GroupID = this.CurrentAccount;
            _win.ShowDialog();
            // Logs the use of the admin screen with its operation code and path.
            Global.log.OperationInfo(1, "252007", 0,
                "/PrilaLix/IM/DialogInfo",
                "/PrilaLix/IM/DialogInfo/SetAdmin");
        }

        /// <summary>
        /// 设置管理员
        /// </summary>
        /// <param name="member"></param>
        public void HttpClient_SetAdminEvent(ChatroomMemberInfo member)
        {
            // First throws when no member has the given JID. Matching is by exact UserJID
            // equality.
            ChatroomMemberInfo existingMember = Members.First((d) =>
            {
                return d.UserJID.Equals(member.UserJID);
            });
            // The member is removed and inserted again at index 0 with its new role, so a member
            // made admin moves to the top. For example, a member at index 5 ends up at index 0 and
            // the others shift down by one.
            Members.Remove(existingMember);
            existingMember.UserRole = member.UserRole;//设定角色
            Members.Insert(0, existingMember);
        }

        /// <summary>
        /// 聊天记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void getHistory_Clicked_1(object sender, RoutedEventArgs e)
        {
            // The wait overlay on the main page stays up until the dispatcher callback below hides
            // it, on success or on failure.
            chatroomPopup.IsOpen = false;
            Global.MainPage.waitGrid.Visibility = System.Windows.Visibility.Visible;
            Global.MainPage.wait.Active();
            Global.MainPage.tipText.Text = Application.Current.FindResource("Tip_Waiting").ToString();
            // The download, unzip and parsing run on a pool thread, so the UI stays responsive.
            // Controls are only touched inside Dispatcher.Invoke.
            Task.Run(() =>
            {
                try
                {

                    //服务器获取聊天记录文件ftp地址
                    string accout = this.CurrentAccount.Substring(0, this.CurrentAccount.IndexOf('@'));
                    // Only the part of the group account before '@' is sent. An account without
                    // '@' makes Substring throw, and the catch block reports a failed download.
                    string address = Global.HttpClient.GetGroupMessageRecordUrl(accout);

                    //文件夹地址
                    string path = AppDomain.CurrentDomain.BaseDirectory;
                    // The zip and its unpacked folder use fixed names under MessageRecord in the
                    // application folder, so each download replaces the last.
                    string zip_path = path + @"MessageRecord\GroupDay7.zip";
                    string files_path = path + @"MessageRecord\GroupDay7";
                    string record_path = path + @"MessageRecord";

                    //判断文件夹是否存在
                    if (!Directory.Exists(record_path))
                    {
                        // Only the MessageRecord folder is created here. The zip and the unpacked
                        // folder are made by the download and unzip calls.
                        Directory.CreateDirectory(record_path);
                    }
                    //从FTP下载文件,解压,处理
                    Global.HttpClient.DwonLoadMessageRecordZip(address, zip_path);
                    Global.UnZipFile(zip_path, files_path);
                    Global.ParseRecordFile(files_path);
                    Global.DeleteRecordFile(files_path, zip_path);

                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        Global.MainPage.wait.Stop();
                        Global.MainPage.waitGrid.Visibility = System.Windows.Visibility.Hidden;
                        MyMessageBox.Show(Application.Current.Resources["Tip_DnldCmplt"].ToString());
                        // After parsing, the history view is reloaded from the local store with
                        // argument 5.
                        LoadHistoryMessage(5);
                    }));
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                    // The overlay is also removed on failure, and the error is logged before the
                    // user sees the failure message.
                    Global.MainPage.wait.Stop();
                    Global.MainPage.waitGrid.Visibility = System.Windows.Visibility.Hidden;
                    Global.log.Error("下载失败：" + ex.Message);
                    MyMessageBox.Show(Application.Current.Resources["DownloadFail"].ToString());
                    }));
                }
            });
        }
        #endregion

        #region 退出删除群

        /// <summary>
        /// 退出群
        /// </summary>
        public void QuitChatroom()
        {
            // isQuiting blocks a second quit while one is in progress. RemoveChatroomMemberAsync
            // resets it once the server has answered.
            if (isQuiting)
            {
                // Returns quietly while a quit is already in progress.
                return;
            }
            // StaysOpen keeps the group popup open while the confirmation dialog is shown. It is
            // set back to false when the user cancels.
            chatroomPopup.StaysOpen = true;
            string button1 = Application.Current.Resources["NotQuit"].ToString();//不要退出
            string button2 = Application.Current.Resources["QuiteGroup"].ToString();//退出群
            // For the owner, leaving means dissolving the group. Other members leave by removing
            // themselves.
            if (IsOwner)
            {
                string tip1 = Application.Current.Resources["QuiteGroupTip1"].ToString();//作为群管理退群将解散该群?
                // MessageBoxResult.OK means the second button, "quit", was chosen.
                if (MyMessageBox.ShowMessageBox(tip1, "", button1, button2) == MessageBoxResult.OK)
                {
                    ChatrootDissolution(CurrentAccount);
                }
                else
                {
                    chatroomPopup.StaysOpen = false;
                }
            }
            else
            {
                string tip2 = Application.Current.Resources["QuiteGroupTip2"].ToString();//确定退出该群?
                if (MyMessageBox.ShowMessageBox(tip2, "", button1, button2) == MessageBoxResult.OK)
                {
                    // isQuiting is set before the asynchronous removal starts, so a second click
                    // cannot start another one.
                    isQuiting = true;
                    RemoveChatroomMemberAsync(this.CurrentAccount, Global.CurrentUserName);
                }
                else
                {
                    chatroomPopup.StaysOpen = false;
                }
            }
        }

        /// <summary>
        /// 删除群
        /// </summary>
        /// <param name="roomjid"></param>
        private void ChatrootDissolution(string roomjid)
        {
            string _roomjid = "";
            // When CurrentAccount has an '@' after its first character, the domain part is cut
            // from roomjid. For example, "room1@host" becomes "room1". Otherwise roomjid is used
            // as given.
            if (CurrentAccount.IndexOf("@") > 0)
            {
                _roomjid = roomjid.Substring(0, roomjid.IndexOf("@"));
            }
            else
            {
                _roomjid = roomjid;
            }
            bool bresult = false;
            try
            {
                // The dissolution request returns true only when the server accepted it. A false
                // result closes the popup and leaves the page as it is.
                bresult = Global.HttpClient.RequestQueryChatroomdissolution(_roomjid, Global.CurrentUserName);
                // When the server has dissolved the group, UI cleanup is queued on the dispatcher.
                // It detaches the chat page, drops the message-center entry and disables this page.
                if (!bresult)
                {
                    chatroomPopup.StaysOpen = false;
                    return;
                }
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    // Clearing MainWindow.chatPage detaches this page. The message-center entry is
                    // removed, and the page is disabled so no more messages can be sent from it.
                    Global.MainWindow.chatPage = null;
                    if (Global.MessageCenterPage != null)
                    {
                        Global.MessageCenterPage.RemoveMessageRecord(CurrentAccount);
                    }
                    this.IsEnabled = false;
                }));
            }
            catch (Exception ex)
            {
                // Errors from the request are only logged, and the popup keeps its StaysOpen
                // setting.
                Global.log.Error("ChatrootDissolution异常：" + ex.Message);
            }
        }

        public async Task OnChatroomDestoryed(string roomjid, int status)
        {
            // Only the page showing the destroyed group reacts. The match is an exact comparison
            // with the full room JID.
            if (this.CurrentAccount == roomjid)
            {
                // Raised on the XMPP reader thread: the page is changed on its own thread.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    // Same cleanup as after a dissolution: detach the page, drop its
                    // message-center entry and disable it.
                    Global.MainWindow.chatPage = null;
                    if (Global.MessageCenterPage != null)
                    {
                        Global.MessageCenterPage.RemoveMessageRecord(CurrentAccount);
                    }
                    this.IsEnabled = false;
                }));
            }
        }
        #endregion

        #region 成员操作相关方法
        /// <summary>
        /// 成员操作（添加，删除，会话）
        /// </summary>
        /// <param name="args"></param>
        public void ChatroomMemberAvaterClicked(object args)
        {
            try
            {
                // args is read as a string. "@Add" and "@Remove" are the action entries in the
                // member list, and any other value is a member JID.
                string str = args as String;
                // A value that is not a string becomes null here, and str.IndexOf in the last
                // branch then throws. The catch block logs it.
                if (str == "@Add")
                {
                    chatroomPopup.IsOpen = false;
                    InviteChatroomWindow icWin = new InviteChatroomWindow();
                    icWin.RoomJid = this.CurrentAccount;
                    // The invite window gets the current members, Add and Remove entries included,
                    // through its CurretnMembers collection.
                    foreach (ChatroomMemberInfo m in Members)
                    {
                        icWin.CurretnMembers.Add(m);
                    }
                    icWin.ShowDialog();
                    icWin.Activate();
                    // Logs the invite action with its operation code and path.
                    Global.log.OperationInfo(1, "252008", 0,
                    "/PrilaLix/IM/DialogInfo",
                    "/PrilaLix/IM/DialogInfo/InviteMember");
                }
                else if (str == "@Remove")
                {
                    // "@Remove" switches remove mode on or off for each real member. Entries whose
                    // JID contains the current user's name are skipped, and so are the "@Add" and
                    // "@Remove" entries, so the user cannot mark themselves.
                    for (int i = 0; i < Members.Count; i++)
                    {
                        if (Members[i].UserJID.IndexOf(Global.CurrentUserName) >= 0 || Members[i].UserJID == "@Remove" || Members[i].UserJID == "@Add")
                        {
                            continue;
                        }
                        // IsReMoving is flipped, so a second click on "@Remove" turns the marks
                        // off again.
                        Members[i].IsReMoving = !Members[i].IsReMoving;
                    }
                }
                else
                {
                    chatroomPopup.IsOpen = false;
                    // Any other entry opens a one-to-one chat, using the JID part before '@' when
                    // there is one after the first character.
                    if (str.IndexOf("@") > 0)
                    {
                        str = str.Substring(0, str.IndexOf("@"));
                    }
                    Global.MainPage.ChatWithBody(str, false, "", false, true);
                }
            }
            catch (Exception e)
            {
                Global.log.Error("ChatroomMemberInfoUIControl_AvaterClicked_1异常：" + e.Message);
            }
        }

        public async Task RemoveMember(String roomjid, String account)
        {
            try
            {

                // Only the owner may remove members. Other users see a notice and nothing is sent.
                if (!this.IsOwner)
                {
                    MyMessageBox.Show(Application.Current.Resources["NotGroupAdminTip"].ToString()); ;//您不是群管理员，不能执行此操作
                    return;
                }
                chatroomPopup.StaysOpen = true;
                // Waits for the XMPP server's answer on deleting this one account from the room.
                YXAsyncOutcome outcome = await XMPPControl.XMPP_ChatroomDeleteMember(roomjid, new List<string>() { account });
                if (outcome == YXAsyncOutcome.OK)
                {
                    // The reply may arrive off the UI thread, so the Members lookup and page
                    // changes are queued on the Dispatcher.
                    this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                    {
                        string name = "";
                        // Removing oneself shows a quit notice with the user's own nickname, then
                        // detaches and disables the page like a dissolution does.
                        if (account.IndexOf(Global.CurrentUserName) >= 0)
                        {
                            account = Global.CurrentUserName;
                            // account is narrowed to the plain user name before the lookup, so any
                            // member whose JID contains it matches.
                            name = this.Members.First((m) =>
                            {
                                return m.UserJID.IndexOf(account) >= 0;
                            }).Nick;
                            this.ShowSystemStatus(CurrentAccount, name + Application.Current.Resources["SystemMsg_QuitGroup"].ToString(), DateTime.Now.ToString(), MessageData.SendDirection.Outing);

                            //统一聊天界面

                            Global.MainWindow.chatPage = null;
                            if (Global.MessageCenterPage != null)
                            {
                                Global.MessageCenterPage.RemoveMessageRecord(CurrentAccount);
                            }
                            this.IsEnabled = false;

                        }
                        else
                        {
                            // For another member, the nickname is looked up and a "member removed"
                            // system notice is shown in this conversation.
                            this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                            {
                                name = this.Members.First((m) =>
                                {
                                    return m.UserJID.IndexOf(account) >= 0;
                                }).Nick;
                                this.ShowSystemStatus(CurrentAccount, Application.Current.Resources["SystemMsg_DeleteMember1"].ToString() + name + Application.Current.Resources["SystemMsg_DeleteMember2"].ToString(), DateTime.Now.ToString());
                            }));
                        }
                    }));
                }
                else if (outcome == YXAsyncOutcome.TimeOut)
                {
                    // On a timeout the user is told and the popup may close again. On other
                    // outcomes the popup closes without a message.
                    MyMessageBox.Show(Application.Current.Resources["OpenChatroomInfoTimeout"].ToString()); ;
                    chatroomPopup.StaysOpen = false;
                }
                else
                {
                    chatroomPopup.StaysOpen = false;
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("ChatroomMemberInfoUIControl_Removed_1异常：" + ex.Message);
            }
            finally
            {
                // isQuiting is reset on every path, including errors, so QuitChatroom can be used
                // again.
                isQuiting = false;
            }
        }

        /// <summary>
        /// 删除成员
        /// </summary>
        /// <param name="account"></param>
        public void ChatroomMemberRemoved(String account)
        {
            try
            {
                // Same owner check as RemoveMember. The removal itself is started without waiting
                // for it.
                if (!IsOwner)
                {
                    MyMessageBox.Show(Application.Current.Resources["NotGroupAdminTip"].ToString()); ;//您不是群管理员，不能执行此操作
                    return;
                }
                // StaysOpen keeps the popup open while the removal runs.
                chatroomPopup.StaysOpen = true;
                RemoveChatroomMemberAsync(this.CurrentAccount, account);
            }
            catch (Exception ex)
            {
                Global.log.Error("ChatroomMemberInfoUIControl_Removed_1异常：" + ex.Message);
            }
        }

        public void AddNewMember(List<string> list)
        {
            // Queues the addition on the UI thread, so callers on other threads can pass new
            // member accounts safely.
            this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
            {
                AddMemberAsyn(list);
            }));
        }

        public void RemoveMember(List<String> list)
        {
            // Queues the removal on the UI thread in the same way as AddNewMember.
            this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
            {
                RemoveMemberAsyn(list);
            }));
        }

        private async Task RemoveMemebersAsyn(List<string> list)
        {
            try
            {
                // All listed accounts are deleted in one XMPP request.
                YXAsyncOutcome outcome = await XMPPControl.XMPP_ChatroomDeleteMember(CurrentAccount, list);
                if (outcome == YXAsyncOutcome.OK)
                {
                    foreach (string member in list)
                    {
                        // When the current user is in the list, a quit notice is shown as
                        // outgoing. For other accounts, the nickname is found in Members before
                        // the list is reloaded.
                        if (member.IndexOf(Global.CurrentUserName) >= 0)
                        {
                            this.ShowSystemStatus(CurrentAccount, Application.Current.Resources["SystemMsg_QuitGroup"].ToString(), DateTime.Now.ToString(), MessageData.SendDirection.Outing);
                        }
                        else
                        {
                            string name = this.Members.FirstOrDefault((m) => { return m.UserJID.IndexOf(member) >= 0; }).Nick;
                            ShowSystemStatus(CurrentAccount, Application.Current.Resources["SystemMsg_DeleteMember1"].ToString() + name + Application.Current.Resources["SystemMsg_DeleteMember2"].ToString(), DateTime.Now.ToString());
                        }
                    }
                    // Members is replaced with a fresh list from the server only after a
                    // successful delete.
                    Members = await XMPPControl.XMPP_ChatroomGetMembers(CurrentAccount);
                }
                else if (outcome == YXAsyncOutcome.TimeOut)
                {
                    MyMessageBox.Show(Application.Current.Resources["OpenChatroomInfoTimeout"].ToString());
                }
                // The member count is updated through HTTP and the header rebuilt whatever the
                // outcome, including a timeout.
                await Global.HttpClient.InterUpdataChatroomMemberCount(CurrentAccount);
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    InitHeader();
                }));
            }
            catch (Exception ex)
            {
                Global.log.Error("RemoveMemebersAsyn异常：" + ex.Message);
            }
        }
        #endregion

        #region 视频会议通知
        public async Task UpdateConfMemberCount(string account, int count)
        {
            // A count of zero hides the conference button and resets its count to 0.
            if (count == 0)
            {
                Global.MainPage.conf_btn.Visibility = Visibility.Hidden;
                Global.MainPage.conf_btn.VideoCount = count;
                return;
            }
            // When IsConfCalling is true for this account, the button stays hidden. Otherwise it
            // is shown with the number of people in the conference.
            if (IsConfCalling(account))
            {
                Global.MainPage.conf_btn.Visibility = Visibility.Hidden;
                Global.MainPage.conf_btn.VideoCount = count;
            }
            else
            {
                Global.MainPage.conf_btn.Visibility = Visibility.Visible;
                Global.MainPage.conf_btn.VideoCount = count;
            }
        }
        #endregion

        #region 显示聊天系统消息

        /// <summary>
        /// 显示系统消息
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="message"></param>
        /// <param name="time"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public async Task ShowSystemStatus(string confno, string message, string time, MessageData.SendDirection direction = MessageData.SendDirection.Incoming)
        {
            DateTime t;
            // Any parsable time keeps only its clock part, so "14:05:09" stays "14:05:09". Text
            // that does not parse becomes the current time.
            if (DateTime.TryParse(time, out t))
            {
                time = t.ToString("HH:mm:ss");
            }
            else
            {
                time = DateTime.Now.ToString("HH:mm:ss");
            }

            // A notice without a conversation id is dropped.
            if (String.IsNullOrEmpty(confno))
            {
                return;
            }
            // A notice for the open conversation is only shown, not stored. A notice for any other
            // conversation is only stored, through SaveSystemStatus.
            if (confno == CurrentAccount)
            {
                // An empty message is ignored for the open conversation.
                if (!string.IsNullOrEmpty(message))
                {
                    MessageData data = new MessageData();
                    data.Direction = direction;
                    data.MessageType = MessageData.ClientMessageType.SystemNotify;
                    data.MessageContent = message;
                    data.SenderTime = time;

                    // Keeps MessageList at 30 entries, like the other paths, by dropping the
                    // oldest one.
                    if (MessageList.Count >= 30)
                    {
                        MessageList.RemoveAt(0);
                    }
                    MessageList.Add(data);
                    scrolltoEnd();
                }
            }
            else
            {
                //保存到数据库
                SaveSystemStatus(confno, message, time, direction);
            }
        }

        /// <summary>
        /// 保存系统通知信息
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="message"></param>
        /// <param name="time"></param>
        public static async void SaveSystemStatus(string confno, string message, string time, MessageData.SendDirection direction = MessageData.SendDirection.Incoming)
        {
            // static, so notices can be stored for conversations that have no open page. The time
            // is normalized as in ShowSystemStatus.
            MessageData data = new MessageData();
            data.Direction = direction;
            data.MessageType = MessageData.ClientMessageType.SystemNotify;
            data.MessageContent = message;
            DateTime t;
            if (DateTime.TryParse(time, out t))
            {
                time = t.ToString("HH:mm:ss");
            }
            else
            {
                time = DateTime.Now.ToString("HH:mm:ss");
            }
            data.SenderTime = time;
            // The notice is stored under confno. An empty message is stored as well.
            Global.SQLiteClient.AddMessageRecord(confno, data);
        }

        #endregion

        #region 发送视频会议邀请
        public async Task sendVideoInvite(string roomjid, string url)
        {
            // The invitation text is the user's nickname, a resource text and a line break, with
            // the conference URL passed separately.
            YXAsyncOutcome outcome = await
                XMPPControl.XMPP_SendVideoConfereInviteMessageAsync(roomjid, CurrentAccount, Global.CurrentNickName + Application.Current.Resources["AboutVideoConf2"].ToString() + "\r\n", url);

            // The local record is built on the UI thread once the send call has returned, whatever
            // its outcome.
            this.Dispatcher.Invoke((Action)(() =>
            {
                //刷新聊天记录
                MessageData data = new MessageData();
                string _lasttime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string _ID = GenerateUUid();

                data.Direction = MessageData.SendDirection.Outing;
                data.ID = _ID;
                data.MessageType = MessageData.ClientMessageType.VideoInvite;
                // SendAccount and CurAccount take roomjid, while the record is stored under
                // CurrentAccount further down.
                data.SendAccount = roomjid;
                data.MemberAccount = Global.CurrentUserName;
                data.CurAccount = roomjid;
                data.SenderName = Global.CurrentNickName;
                data.SenderTime = _lasttime;
                data.Status = MessageData.SendStatus.Unknown;//发送状态
                data.IsChatroom = this.IsChatroom;
                if (IsChatroom)
                {
                    data.Status = MessageData.SendStatus.HasReceived;//发送状态
                }
                data.StatusDescribe = "";//状态描述
                // VideoRoomUrl keeps the conference link on the message, so the chat item can open
                // it.
                data.VideoRoomUrl = url;
                // The text shown locally is the same as the one sent, without the trailing line
                // break.
                data.MessageContent = Global.CurrentNickName + Application.Current.Resources["AboutVideoConf2"].ToString();
                //添加消息中心记录
                MessageCenterRecord record = new MessageCenterRecord();
                record.Account = this.CurrentAccount;
                record.Name = this.name.Text;
                // The message-center entry shows a fixed video-conference notice from the
                // resources.
                record.lastMessage = Application.Current.FindResource("AboutVideoConf").ToString();
                record.lastTime = data.SenderTime;
                record.Type = 0;
                record.UnReadCount = 0;
                if (IsChatroom)
                {
                    record.Type = 1;
                }
                Global.SQLiteClient.UpdateMessageCenterRecord(record);
                if (Global.MessageCenterPage != null)
                {
                    Global.MessageCenterPage.AddNewMessageRecord(record);
                }
                Global.SQLiteClient.AddMessageRecord(CurrentAccount, data);

                // Same 30-entry cap under _msgLocker as the other send paths.
                lock (_msgLocker)
                {
                    if (MessageList.Count >= 30)
                    {
                        MessageList.RemoveAt(0);
                    }
                    MessageList.Add(data);
                }
                scrolltoEnd();
            }));


        }
        #endregion

        #region 截图
        /// <summary>
        /// 截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sectionPicBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is unchecked at once, so it acts as a push button.
                this.sectionPicBtn.IsChecked = false;

                // The capture result comes back through SendImg, so the snippet is placed in the
                // input like a chosen picture and is sent with the next send.
                Global.MainWindow.NewCutScreen(new OnSendScreenImg(this.SendImg));

            }
            catch (Exception ex)
            {
                Global.log.Error("发送图片异常：" + ex.Message);
            }
        }
        #endregion

        #region 视频电话回调办法
        private void videoConfBnt_Click(object sender, RoutedEventArgs e)
        {
            // Both toggle buttons are unchecked and only open their popups, so they never stay
            // pressed.
            videoConfBnt.IsChecked = false;
            videoPopup.IsOpen = true;
        }


        private void callBtn_Click(object sender, RoutedEventArgs e)
        {
            callBtn.IsChecked = false;
            callPopup.IsOpen = true;
        }

        private void mute_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {


                //检查设备
                if (Global.waveInGetNumDevs() <= 0 && Global.waveOutGetNumDevs() <= 0)
                {
                    MyMessageBox.Show(Application.Current.FindResource("WaveDevError").ToString());
                    return;
                }

                if (Global.waveOutGetNumDevs() <= 0)
                {
                    MyMessageBox.Show(Application.Current.FindResource("WaveOutDevError").ToString());
                    return;
                }

                if (Global.waveInGetNumDevs() <= 0)
                {
                    MyMessageBox.Show(Application.Current.FindResource("WaveInDevError").ToString());
                    return;
                }

                // CallBody gives the SIP address for the current account, and DialPage starts the
                // call on it. The main page then switches to its call view.
                string sipAddr = Global.LinphoneManager.CallBody(CurrentAccount, false, false, "");
                Global.DialPage.StartSip(sipAddr);

                Global.MainPage.ReceiveCall();
                callPopup.IsOpen = false;
                // Logs the voice call with its operation code and path.
                Global.log.OperationInfo(1, "252020", 0,
                "/PrilaLix/IM/DialogInfo",
                "/PrilaLix/IM/DialogInfo/VoicePhone");
            }
            catch (Exception ex)
            {
                Global.log.Error("语音通话异常：" + ex.Message);
            }
        }

        private void video_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //检查设备
            if (Global.waveInGetNumDevs() <= 0 && Global.waveOutGetNumDevs() <= 0)
            {
                MyMessageBox.Show(Application.Current.FindResource("WaveDevError").ToString());
                return;
            }

            if (Global.waveOutGetNumDevs() <= 0)
            {
                MyMessageBox.Show(Application.Current.FindResource("WaveOutDevError").ToString());
                return;
            }

            if (Global.waveInGetNumDevs() <= 0)
            {
                MyMessageBox.Show(Application.Current.FindResource("WaveInDevError").ToString());
                return;
            }
            Global.DialPage.StartVideo(CurrentAccount);
            Global.MainPage.ReceiveCall();
            callPopup.IsOpen = false;
            // Logs the video call with its operation code and path.
            Global.log.OperationInfo(1, "252019", 0,
            "/PrilaLix/IM/DialogInfo",
            "/PrilaLix/IM/DialogInfo/VideoPhone");
        }
        #endregion

        #region 发送消息
        private void send_Click(object sender, RoutedEventArgs e)
        {
            // The mention popup is closed and tp1 cleared. The send button is disabled while the
            // send runs.
            atPopup.IsOpen = false;
            tp1 = null;
            send.IsEnabled = false;
            bool ispic = false;
            if (isImg)
            {
                // IsPhoto is only checked when a picture was put into the input since the last
                // send.
                ispic = IsPhoto();
            }
            // The picture path is taken only when the whole input is a single picture. Anything
            // else goes to SendAsyn: the text, then each picture of the input on its own.
            if (ispic)
            {
                // If the input is a single picture but PhotoPath is empty, nothing is sent and the
                // input is kept.
                if (!string.IsNullOrEmpty(PhotoPath))
                {
                    SendPhoto(PhotoPath);
                }
            }
            else
            {
                SendAsyn();
            }
            // isImg and _copyDic are reset after each send, so copied pictures cannot be looked up
            // after this point.
            isImg = false;
            send.IsEnabled = true;
            _copyDic.Clear();
        }

        /// <summary>
        /// 判断发送消息是否是图片
        /// </summary>
        /// <returns></returns>
        bool IsPhoto()
        {
            bool flag = false;
            // True only when the input has one block, that block has at most one inline, and that
            // inline is an image whose Tag path contains a known extension. An empty paragraph
            // gives false.
            if (input.Document.Blocks.Count == 1)
            {
                Paragraph p = (input.Document.Blocks.FirstBlock) as System.Windows.Documents.Paragraph;
                if (p.Inlines.Count <= 1)
                {
                    foreach (Inline inline in p.Inlines)
                    {
                        if (inline is InlineUIContainer)
                        {
                            InlineUIContainer container = (InlineUIContainer)inline;
                            try
                            {
                                if (container.Child is System.Windows.Controls.Image)
                                {
                                    System.Windows.Controls.Image image = (System.Windows.Controls.Image)container.Child;
                                    // The extensions are matched only in all lower case or all
                                    // upper case. "photo.Png" does not count as a picture and goes
                                    // to the text path.
                                    if (image.Tag.ToString().Contains(".jpg") ||
                                        image.Tag.ToString().Contains(".bmp") ||
                                        image.Tag.ToString().Contains(".ico") ||
                                        image.Tag.ToString().Contains(".png") ||
                                        image.Tag.ToString().Contains(".jpeg") ||
                                        image.Tag.ToString().Contains(".JPG") ||
                                        image.Tag.ToString().Contains(".BMP") ||
                                        image.Tag.ToString().Contains(".ICO") ||
                                        image.Tag.ToString().Contains(".PNG") ||
                                        image.Tag.ToString().Contains(".JPEG"))
                                    {
                                        flag = true;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while reading the Tag is logged, and the result stays
                                // false.
                                Global.log.Error("判断发送消息异常：" + ex.Message);
                            }
                        }
                    }
                }
            }
            return flag;
        }

        private void pop_expression_Closed(object sender, EventArgs e)
        {
            // Unchecks the emoji button when its popup closes, so the button matches the popup.
            btn_expression.IsChecked = false;
        }
        #endregion

        #region 拖拽文件
        private void input_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // flag is cleared by each DragOver and set once a drop is handled. A Drop event
            // without a new DragOver is ignored.
            if (flag)
            {
                return;
            }
            string message = Application.Current.Resources["SendFileTip"].ToString();//您确定要发送所选择的文件？
            string title = Application.Current.Resources["Tip_Title"].ToString();//提示
            string button1 = Application.Current.Resources["Btn_No"].ToString(); //取消
            string button2 = Application.Current.Resources["Btn_Yes"].ToString(); //确定
            // Only file drops are handled. The user confirms once for all dropped items.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (MyMessageBox.ShowMessageBox(message, title, button1, button2) == MessageBoxResult.OK)
                {
                    string[] pathList = (string[])e.Data.GetData(DataFormats.FileDrop);
                    //文件循环
                    foreach (string item in pathList)
                    {
                        // Each existing file is sent on its own. Each folder shows a "files only"
                        // message, and paths that are neither are skipped.
                        if (System.IO.File.Exists(item))
                        {
                            //文件
                            this.SendFile(item);

                        }
                        else if (System.IO.Directory.Exists(item))
                        {
                            //文件夹提示不能只能发送文件
                            MyMessageBox.Show(Application.Current.Resources["NotFolderTip"].ToString());
                        }
                    }
                    flag = true;
                }
                else
                {
                    // flag is also set when the user declines, so the same drop is not asked about
                    // again.
                    flag = true;
                }
            }
        }

        private void input_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) // 判断拖拽项是否为当前TextBox支持的类型
            {
                // File drops are accepted with every effect, and other data is refused.
                e.Effects = DragDropEffects.All;  // 如果是，则允许放置操作
            }
            else
            {
                e.Effects = DragDropEffects.None;  // 如果不是，则拒绝放置操作
            }
            // The event is left unhandled, and flag is cleared so the next Drop is processed.
            e.Handled = false;
            flag = false;
        }
        #endregion

        #region 发送文件
        private void sendFile_Click(object sender, RoutedEventArgs e)
        {
            // A WinForms open-file dialog is used. Choosing nothing only unchecks the button.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.RestoreDirectory = false;
            openFileDialog.Title = Application.Current.Resources["WindTitle"].ToString();

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = openFileDialog.FileName;
                if (string.IsNullOrEmpty(path))
                {
                    System.Windows.MessageBox.Show(Application.Current.Resources["SelectFileTip"].ToString()); ;//请指定要发送的文件!
                    return;
                }
                else
                {
                    // The chosen path goes to SendFile, the same path a drag-and-drop uses.
                    this.SendFile(path);
                }
            }
            this.sendFile.IsChecked = false;
        }

        /// <summary>
        /// 发送文件
        /// </summary>
        void SendFile(string fileName)
        {
            // Builds an outgoing SendFile message in the same way as SendPhoto, but leaves the
            // input as it is.
            MessageData data = new MessageData();

            string _lasttime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string _ID = GenerateUUid();

            data.Direction = MessageData.SendDirection.Outing;
            data.ID = _ID;
            data.MessageContent = fileName;
            data.MessageType = MessageData.ClientMessageType.SendFile;
            data.SendAccount = CurrentAccount;
            data.MemberAccount = Global.CurrentUserName;
            data.CurAccount = CurrentAccount;
            data.SenderName = Global.CurrentNickName;
            data.SenderTime = _lasttime;
            data.Status = MessageData.SendStatus.Unknown;//发送状态
            data.IsChatroom = IsChatroom;
            if (IsChatroom)
            {
                data.Status = MessageData.SendStatus.HasReceived;//发送状态
            }
            data.StatusDescribe = "";//状态描述

            //添加消息中心记录
            MessageCenterRecord record = new MessageCenterRecord();
            record.Account = this.CurrentAccount;
            record.Name = this.name.Text;
            // The message-center entry shows a fixed file notice, not the file name.
            record.lastMessage = Application.Current.Resources["SendFileNotify"].ToString();
            record.lastTime = data.SenderTime;
            record.Type = 0;
            record.UnReadCount = 0;
            if (IsChatroom)
            {
                record.Type = 1;
            }
            Global.SQLiteClient.UpdateMessageCenterRecord(record);
            if (Global.MessageCenterPage != null)
            {
                Global.MessageCenterPage.AddNewMessageRecord(record);
            }


            Global.SQLiteClient.AddMessageRecord(CurrentAccount, data);

            lock (_msgLocker)
            {
                if (MessageList.Count >= 30)
                {
                    MessageList.RemoveAt(0);
                }
                // MaxWidth is set only for file messages, from _msgMaxWidth, before the item is
                // added.
                data.MaxWidth = _msgMaxWidth;
                MessageList.Add(data);
            }
            scrolltoEnd();
            // Logs the file send with its operation code and path.
            Global.log.OperationInfo(1, "252016", 0,
            "/PrilaLix/IM/DialogInfo",
            "/PrilaLix/IM/DialogInfo/SendFile");
        }
        #endregion

        #region 裁剪隐藏窗体
        private void hidewindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The setting is a string read without regard to case. Each click flips it between
            // "true" and "false" and flips the check mark with it, then closes the popup.
            if (Global.CutHideMainwindow.ToLower() == "true")
            {
                cutCheck.Visibility = Visibility.Visible;
                Global.CutHideMainwindow = "false";
            }
            else
            {
                cutCheck.Visibility = Visibility.Hidden;
                Global.CutHideMainwindow = "true";
            }
            cutPopup.IsOpen = false;
        }

        private void cutscreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The popup closes first, then a screen capture starts with SendImg as the callback.
            cutPopup.IsOpen = false;
            Global.MainWindow.NewCutScreen(new OnSendScreenImg(this.SendImg));//聊天窗口
        }

        private void sectStateBtn_Click(object sender, RoutedEventArgs e)
        {
            // The check mark is set from the current setting before the popup opens.
            if (Global.CutHideMainwindow.ToLower() == "true")
            {
                cutCheck.Visibility = Visibility.Visible;
            }
            else
            {
                cutCheck.Visibility = Visibility.Hidden;
            }
            cutPopup.IsOpen = true;
        }
        #endregion

        #region 仅视频邀请
        //仅视频邀请
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts the conference through AddConf without choosing members, then closes the
            // popup and logs the action.
            AddConf();
            videoPopup.IsOpen = false;
            Global.log.OperationInfo(1, "252021", 0,
            "/PrilaLix/IM/DialogInfo",
            "/PrilaLix/IM/DialogInfo/DirAccVideoConfereing");
        }
        #endregion

        #region 选择群成员进行视频邀请
        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // With two or fewer entries in Members, only the loading text is shown and no
            // selection list opens.
            if (Members.Count <= 2)
            {
                tb_load.Visibility = Visibility.Visible;
                return;
            }
            // ShowSelectMembers is started without waiting. The action is logged right away.
            ShowSelectMembers();
            Global.log.OperationInfo(1, "252022", 0,
            "/PrilaLix/IM/DialogInfo",
            "/PrilaLix/IM/DialogInfo/InvitOthersVideoConfereing");
        }

        async Task ShowSelectMembers()
        {
            // The loading text stays visible until the first page of members has been added.
            tb_load.Visibility = Visibility.Visible;
            if (IsChatroom)
            {
                // In a group, an invitation event starts a conference through AddConf. The handler
                // is taken off first, so opening the selection again does not add a second one.
                Global.ConfManager.HttpClient.ChatRoomVideoConfInvitationEvent -= ChatRoomVideoConfInvitation;
                Global.ConfManager.HttpClient.ChatRoomVideoConfInvitationEvent += ChatRoomVideoConfInvitation;
            }

            // A new MemberSource replaces the LocalMemberSource resource each time, so selections
            // from an earlier opening are dropped.
            MemberSource _space = new MemberSource();
            this.Resources["LocalMemberSource"] = _space;

            // selectMembers is the collection of the new source, emptied and bound to the list.
            // index goes back to 0, so paging starts at the first member.
            selectMembers = _space.DataSource as ObservableCollection<SelectChatroomMember>;
            selectMembers.Clear();
            selectMemerList.ItemsSource = selectMembers;
            index = 0;
            LoadSelectMembers();
            tb_load.Visibility = Visibility.Hidden;
            select_border.Visibility = Visibility.Visible;
            videoPopup.IsOpen = false;
        }

        private void ChatRoomVideoConfInvitation(string m_roomAccount, string m_url, string m_confNo)
        {
            // The event's room, URL and number are not used. Any invitation event starts a
            // conference through AddConf.
            AddConf();
        }

        private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //获取ScrollBar
            System.Windows.Controls.Primitives.ScrollBar _scrollBar = (System.Windows.Controls.Primitives.ScrollBar)sender;
            //获取当前Value
            object _value = _scrollBar.GetValue(System.Windows.Controls.Primitives.RangeBase.ValueProperty);
            //获取ScrollBar的最大值
            object _maxValue = _scrollBar.GetValue(System.Windows.Controls.Primitives.RangeBase.MaximumProperty);
            //获取ScrollBar的最小值
            object _minValue = _scrollBar.GetValue(System.Windows.Controls.Primitives.RangeBase.MinimumProperty);

            // When the scroll value reaches the maximum, the next page of members is loaded. For
            // example, a value of 300 with a maximum of 300 loads more.
            if (_value != null && _maxValue != null)
            {
                double _ivalue = (double)_value;
                double _imaxvalue = (double)_maxValue;
                if (_ivalue >= _imaxvalue)
                {
                    LoadSelectMembers();
                }
            }
        }

        /// <summary>
        /// 下拉加载群选择成员
        /// </summary>
        private void LoadSelectMembers()
        {
            // LoadVideoMember runs before each page, even when every member is already loaded.
            LoadVideoMember();
            if (index >= Members.Count)
            {
                return;
            }
            // Pages hold up to 20 entries. With 45 members and index 40, end becomes 45 and the
            // last 5 are read. A later call returns at once.
            int end = index + 20;
            if (end >= Members.Count)
            {
                end = Members.Count;
            }
            for (int i = index; i < end; i++)
            {
                // Entries with no nickname are skipped, and so is any entry whose nickname equals
                // the user's. index still advances past skipped entries.
                if (!string.IsNullOrEmpty(Members[i].Nick) && Members[i].Nick != Global.CurrentNickName)
                {
                    // Avatars are loaded only when missing, using the JID part before '@', and
                    // kept on the member for later pages.
                    if (Members[i].AvaterSource == null)
                    {
                        string uid = Members[i].UserJID;
                        if (uid.IndexOf("@") > 0)
                        {
                            uid = uid.Substring(0, uid.IndexOf("@"));
                        }
                        Members[i].AvaterSource = Global.AvaterManager.GetAvaterImage(uid);
                    }

                    // Each listed member starts unchecked in the selection.
                    SelectChatroomMember _member = new SelectChatroomMember();
                    _member.Member = Members[i];
                    _member.IsChecked = false;
                    selectMembers.Add(_member);
                }
                index++;
            }
        }
        #endregion
    }
}
