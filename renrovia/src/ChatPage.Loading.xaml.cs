/*
 * Switches the chat page to a new conversation and fills it from local and server data.
 * ChangeServiceAccount resets the page state, reports the conversation it is leaving when that is
 * flagged, and then starts the header, recent history and menu loads for a service account.
 * LoadPersonalInfo chooses the avatar, name and buttons from the IsServiceAccount and IsChatroom
 * flags, so those flags must be set first. LoadHistoryMessage reads SQLite records for
 * CurrentAccount. The status methods, the member loader and the menu builder change MessageList,
 * Members and controls inside dispatcher callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using renrovia.MyUserControl;
namespace renrovia
{
    /// <summary>
    /// ChatPage.xaml 的交互逻辑
    /// </summary>
    public partial class ChatPage
    {
        /// <summary>
        /// Returns true in every case, even after an exception or when nothing changed. If account
        /// equals CurrentAccount, only the ItemsSource binding is applied and the loaded
        /// conversation stays as it is.
        /// </summary>
        public async Task<bool> ChangeServiceAccount(string account)
        {
            try
            {
                contentList.ItemsSource = MessageList;
                if (CurrentAccount != account)
                {
                    IsOwner = false;
                    if (isNeedAsyn)
                    {
                        // CurrentAccount still holds the conversation being left, so the report
                        // names that one. For example, "1234@host" with IsChatroom false becomes
                        // "chat#1234". The test is > 0, so an account that starts with "@" is sent
                        // uncut.
                        var jid = CurrentAccount;
                        if (jid.IndexOf("@") > 0)
                        {
                            jid = jid.Substring(0, jid.IndexOf("@"));
                        }
                        if (IsChatroom)
                        {
                            jid = "groupchat#" + jid;
                        }
                        else
                        {
                            jid = "chat#" + jid;
                        }
                        Global.HttpClient.ReuqestReportViewMessage(Global.CurrentUserName, jid);
                    }
                    isInited = false;
                    isNeedAsyn = false;
                    UpdateMessageCenterRecord(account);
                    // The flags must be set before LoadPersonalInfo runs, because it branches on
                    // them. CurrentAccount must be set before LoadHistoryMessage runs, because
                    // that method reads the field and not a parameter.
                    IsChatroom = false;
                    IsServiceAccount = true;
                    MessageList.Clear();
                    CurrentAccount = account;
                    // Neither call is awaited. Each runs until its first await, so the menu fetch
                    // below can overlap with them.
                    LoadPersonalInfo(CurrentAccount);
                    LoadHistoryMessage(5);
                    // An account missing from PublicAccountInfoList gets no menu; the menu of a
                    // listed one is asked from the server the first time.
                    {
                        var info = Global.PublicAccountInfoList.FirstOrDefault(d => d.AccountID == account);
                        if (info != null)
                        {
                            // A fetched menu is stored back on the shared info object, so later
                            // switches to the same account skip the request.
                            if (info.MenuInfo.Count == 0)
                                info.MenuInfo = await Global.HttpClient.GetPublicMenu(account, Global.CurrentUserName);
                            await LoadServiceAccountMenu(info.MenuInfo);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Global.log.Error("ChangeServiceAccount异常：" + exc.Message);
            }
            return true;
        }

        /// <summary>
        /// The "800" branch and the service-account branch return early. Only the chatroom and
        /// contact branches reach the tooltip update at the end.
        /// </summary>
        private async Task<bool> LoadPersonalInfo(string account)
        {
            try
            {
                group_grid.Visibility = Visibility.Collapsed;
                avater1.Visibility = Visibility.Visible;
                if (account == "800")
                {
                    avater.ImageSource = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/avater/assist.png"));
                    name.Text = Application.Current.Resources["YxTeam"].ToString();
                    return true;
                }
                else if (IsServiceAccount)
                {
                    callBtn.Visibility = System.Windows.Visibility.Collapsed;
                    remoteBtn.Visibility = System.Windows.Visibility.Collapsed;
                    // The service account is looked up by its Tel value. If it is not found, only
                    // the name comes from the server query, and the avatar stays the default.
                    var personInfo = Global.PublicAccountList.FirstOrDefault(d => d.Tel == account);
                    if (personInfo != null)
                    {
                        avater.ImageSource = Global.AvaterManager.GetBitmap(personInfo.AvaterPath);
                        name.Text = personInfo.Name;
                    }
                    else
                    {
                        var account_loc = Global.HttpClient.RequestQueryGZAccountAsyn(Global.CurrentUserName, account);
                        if (account_loc != null)
                        {
                            name.Text = account_loc.info.Name;
                        }
                        avater.ImageSource = Global.AvaterManager.GetDefaultAvater();
                    }
                    videoConfNotifyGrid.Height = 0;
                    return true;
                }
                else if (IsChatroom)
                {
                    var list = await Global.AvaterManager.GetChatroomImageList(account);
                    // The first four entries fill img1 to img4 and the grouped image grid is
                    // shown. A null or empty list keeps the single avatar and shows the chatroom
                    // picture.
                    if (list != null && list.Count != 0)
                    {
                        group_grid.Visibility = Visibility.Visible;
                        avater1.Visibility = Visibility.Collapsed;
                        img1.ImageSource = Global.AvaterManager.GetBitmap(list[0]);
                        img2.ImageSource = Global.AvaterManager.GetBitmap(list[1]);
                        img3.ImageSource = Global.AvaterManager.GetBitmap(list[2]);
                        img4.ImageSource = Global.AvaterManager.GetBitmap(list[3]);
                    }
                    else
                    {
                        avater.ImageSource = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/chatroom.png"));
                    }
                    callBtn.Visibility = System.Windows.Visibility.Collapsed;
                    remoteBtn.Visibility = System.Windows.Visibility.Collapsed;
                    name.Text = Global.SQLiteClient.GetChatroomName(account);
                    videoConfBnt.Visibility = System.Windows.Visibility.Visible;
                    btn_circleSpace.Visibility = System.Windows.Visibility.Visible;

                    var jid = CurrentAccount;

                    // This takes the part before the first "@", so "room@conf" becomes "room". An
                    // account without "@" is passed whole.
                    if (jid.IndexOf("@") >= 0)
                    {
                        jid = jid.Split('@')[0];
                    }
                    var info = await Global.HttpClient.QueryVideoConf(jid);
                    // Status 0 is the success case, and the member count comes from the returned
                    // conference. Any other status shows a count of 0 keyed by CurrentAccount.
                    if (info.status == 0)
                    {
                        UpdateConfMemberCount(info.Conf.confno, info.Conf.count);
                    }
                    else
                    {
                        UpdateConfMemberCount(CurrentAccount, 0);
                    }
                }
                else
                {
                    avater.ImageSource = Global.AvaterManager.GetAvaterImage(account);
                    callBtn.Visibility = System.Windows.Visibility.Visible;
                    remoteBtn.Visibility = System.Windows.Visibility.Visible;
                    name.Text = Global.SQLiteClient.QueryCompanyContactName(account);
                    videoConfBnt.Visibility = System.Windows.Visibility.Hidden;
                    btn_circleSpace.Visibility = Visibility.Hidden;
                    videoConfNotifyGrid.Height = 0;
                }
                System.Windows.Controls.ToolTipService.SetToolTip(name, name.Text);
            }
            catch (Exception exc)
            {
                Global.log.Error("LoadPersonalInfo异常:" + exc.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns false if anything throws, and isInited then stays false. When more records exist
        /// than count, the load-more state is set and the loading grid is shown. With fewer
        /// records, none of these flags are touched here.
        /// </summary>
        private async Task<bool> LoadHistoryMessage(int count)
        {
            try
            {
                TotalCount = await Global.SQLiteClient.GetMessageCount(CurrentAccount);
                if (TotalCount > count)
                {
                    CanLoadMore = true;
                    LoadMoreVisible = false;
                    loadingGrid.Visibility = Visibility.Visible;
                    unLoad = true;
                }
                List<MessageData> list = await Global.SQLiteClient.GetMessageRecord(CurrentAccount, -1, count);
                if (list != null)
                {
                    // The list is walked from its last entry to its first, so the record at index
                    // 0 is inserted last. Each record gets the page's IsChatroom value before
                    // InsertMessage sees it.
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        list[i].IsChatroom = this.IsChatroom;
                        InsertMessage(list[i], true);
                    }
                }
                isInited = true;
                return true;
            }
            catch (Exception exc)
            {
                Global.log.Error("LoadHistoryMessage异常：" + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// The result reports whether a new status was applied. It is false only when the message
        /// is already HasRead. A missing ID or an incoming message still returns true.
        /// </summary>
        public async Task<bool> UpdateSendStatus(string ID, MessageData.SendStatus Status, string desc, string sendTime)
        {
            bool ret = true;
            try
            {
                await Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    lock (_msgLocker)
                    {
                        MessageData data = null;
                        try
                        {
                            // An exception during the lookup is treated as "not found", so the
                            // update is skipped.
                            data = MessageList.FirstOrDefault(d1 => d1.ID.Equals(ID));
                        }
                        catch (System.Exception)
                        {
                            data = null;
                        }
                        if (data != null)
                        {
                            if (data.Direction == MessageData.SendDirection.Incoming)
                            {
                                return;
                            }
                            // A non-empty sendTime replaces SenderTime even when the status itself
                            // is kept.
                            if (!string.IsNullOrEmpty(sendTime))
                            {
                                data.SenderTime = sendTime;
                            }
                            // HasRead is never downgraded. A late Sent or Failed report for a
                            // message that was already read leaves its status and description
                            // alone.
                            if (data.Status != MessageData.SendStatus.HasRead)
                            {
                                data.Status = Status;
                                data.StatusDescribe = desc;
                            }
                            else
                            {
                                ret = false;
                            }
                        }
                    }
                }));
            }
            catch (System.Exception exc)
            {
                Global.log.Error("UpdateSendStatus异常：" + exc.Message);
            }
            return ret;
        }
        /// <summary>
        /// MessageList must be in ascending SenderTime order, with times held as strings that sort
        /// chronologically. For a read time T, each outgoing message with SenderTime at or before T
        /// becomes HasRead. The first later message ends the walk and makes the result false.
        /// Incoming messages before that point are skipped without ending the walk.
        /// </summary>
        private async Task<bool> UpdateMsgReadStatus(string time)
        {
            bool ret = true;
            await App.Current.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
            {
                foreach (MessageData data in MessageList)
                {
                    if (data != null)
                    {
                        // A null SenderTime here would throw. Nothing catches it in this method,
                        // so the exception reaches the awaiting caller.
                        if (data.SenderTime.CompareTo(time) <= 0)
                        {
                            if (data.Direction == MessageData.SendDirection.Incoming)
                            {
                                continue;
                            }
                            data.Status = MessageData.SendStatus.HasRead;
                            data.StatusDescribe = Application.Current.FindResource("Msg_HasRead").ToString();
                        }
                        else
                        {
                            ret = false;
                            break;
                        }
                    }
                }
            }));
            return ret;
        }

        /// <summary>
        /// Members must already hold at least two entries. New members are inserted just before the
        /// last two, which keeps those two at the end. Any failure for one member, including an
        /// Insert that cannot work, is swallowed and the loop moves to the next member.
        /// </summary>
        private async Task LoadChatroomMembers()
        {
            try
            {
                var arg = Global.HttpClient.RequestQueryChatroomMembers(CurrentAccount);
                if (arg.status == 0)
                {
                    await Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                    {
                        foreach (var m in arg.MemberList)
                        {
                            try
                            {
                                // If the user switched rooms while the request was running,
                                // RoomJid no longer matches and this stale result is dropped.
                                if (arg.RoomJid != CurrentAccount)
                                {
                                    break;
                                }
                                lock (this.Members)
                                {
                                    LoadMemberAvater(m);
                                    this.Members.Insert(this.Members.Count - 2, m);
                                }
                            }
                            catch
                            {
                            }
                        }

                        // The member picker is shown only if it was waiting for data, as signalled
                        // by the visible loading text.
                        if (tb_load.Visibility == Visibility.Visible)
                        {
                            ShowSelectMembers();
                            tb_load.Visibility = Visibility.Collapsed;
                        }
                        
                        var str =Global.CurrentUserName+"@"+Global.YXDomain;
                        // A member can match either the bare user name or user@YXDomain. Only an
                        // "owner" role sets IsOwner. Nothing here resets it to false;
                        // ChangeServiceAccount does that.
                        var m1 = Members.FirstOrDefault(d => d.UserJID == Global.CurrentUserName || d.UserJID == str);
                        if(m1!=null){
                            if(m1.UserRole=="owner"){
                                IsOwner = true;
                            }
                        }
                        // The details popup is built only if it is open when the members arrive.
                        // It then receives the freshly set IsOwner and the full Members list.
                        if (chatroomPopup.IsOpen)
                        {
                            var popup = new ChatroomDetail();
                            popup.Init(name.Text, IsOwner, Members, this);
                            chatRoomPopupGrid.Children.Add(popup);
                            tb_Chatroomload.Visibility = Visibility.Collapsed;
                        }
                    }), DispatcherPriority.Input);
                }
            }
            catch (Exception exc)
            {
                Global.log.Error("LoadChatroomMembers异常：" + exc.Message);
            }
        }

        /// <summary>
        /// BeginInvoke is not awaited, so the method returns before the buttons exist. An empty
        /// list returns at once and leaves the current menu as it was.
        /// </summary>
        public async Task LoadServiceAccountMenu(List<PublicMenuInfo> list)
        {
            try
            {
                if (list.Count > 0)
                {
                    Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                    {
                        shiftGrid.Width = 35;
                        menuGrid.Children.Clear();
                        menuGrid.ColumnDefinitions.Clear();
                        // Each menu item gets its own star-width column. With three items, each
                        // column takes a third of menuGrid's width, and each button is placed in
                        // the column matching its index.
                        for (int i = 0; i < list.Count; i++)
                        {
                            ColumnDefinition colDef = new ColumnDefinition();
                            colDef.Width = (GridLength)new GridLengthConverter().ConvertFromString("*");
                            menuGrid.ColumnDefinitions.Add(colDef);
                            PublicAccountMenuButton menu = new PublicAccountMenuButton();
                            menu.Height = 40;
                            menu.MenuInfo = list[i];
                            menu.MenuClicked += new PublicAccountMenuButton.MenuClickDelegate(MenuClicked);
                            Grid.SetColumn(menu, i);
                            ((System.Windows.Markup.IAddChild)menuGrid).AddChild(menu);
                        }
                        // NaN is WPF's Auto height, so the grid grows to fit the new menu row.
                        serviceAccountGrid.Height = double.NaN;
                    }));
                }
            }
            catch (Exception exc)
            {
                Global.log.Error("LoadServiceAccountMenu异常：" + exc.Message);
            }
        }
    }
}
