/*
 * Drives the main page of a chat client. On its first Loaded after a login it subscribes to XMPP
 * and HTTP client events, starts a five-second timer and shows the message center. It also starts
 * loading contacts, chat rooms, service accounts and video devices; UnInit tears all this down so
 * the next Loaded starts over. Tab handlers swap pages in ContentFrame, and the dial page moves
 * between that frame and the anchorable2 side panel, detached from one before it is placed in the
 * other. Public wrappers let other windows open chats, conferences and the browser. The remaining
 * handlers keep the network tip, conference bar, one-to-one video area and remote assistance bar
 * in step with the Global managers, moving callback work onto the UI thread with
 * Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using renrovia.BaseClass;
using renrovia.MyUserControl;

namespace renrovia
{
    /// <summary>
    /// MainPage 的字段、页签切换，以及其它窗体和页面调用的方法
    /// </summary>
    public partial class MainPage
    {
        #region 字段
        /// <summary>
        /// 当前视频会议的 SIP 呼叫号（CallBody 的返回值），空表示不在会议中
        /// </summary>
        public string CurretnConfno = string.Empty;
        /// <summary>
        /// Conference number that IniImage compares against, so a snapshot that arrives after the
        /// user has left or switched conference is dropped; quitMyselfBtn_Clicked_1 clears it
        /// together with CurretnConfno and strfloor.
        /// </summary>
        public string CurrentConfnumber = string.Empty;
        public string strfloor = string.Empty;
        public string IQtime = string.Empty;
        /// <summary>
        /// Account and display name of the remote assistance peer. Every RemoteManager call and tip
        /// text in the remote assistance region uses them, so they must be set before ShowRemoteUI
        /// or AcceptRemote runs.
        /// </summary>
        public string VncAccount = string.Empty;
        public string VncName = string.Empty;
        private PageType pageType = PageType.MessageCenter;
        private bool _isVideo = false;
        /// <summary>
        /// Cleared by IniImage once a snapshot request returns.
        /// </summary>
        private bool _isFirst = false;
        private bool VideoDeviceValid = true;
        /// <summary>
        /// True while a reconnect attempt is pending. TimerOut starts logintimer when it sees this,
        /// and either XMPPConnectStatus or LoginTimeOut clears it.
        /// </summary>
        private bool isConnecting = false;
        /// <summary>
        /// Set once inviteNotifyTimer fires, 30 seconds after it is started.
        /// </summary>
        private bool isInviteTimeOut = false;
        private int tryCount = 0;
        private bool isInited = false;
        /// <summary>
        /// Bound as ItemsSource of confMemberList in the constructor, so adding, removing or
        /// clearing members updates that list directly; members raise PropertyChanged for in-place
        /// edits such as a new ImageSource.
        /// </summary>
        public ObservableCollection<MyHttpClient.VideoConfMember> VideoConfMemberList = new ObservableCollection<MyHttpClient.VideoConfMember>();
        private DispatcherTimer logintimer = new DispatcherTimer();
        private DispatcherTimer timer = new DispatcherTimer();
        private DispatcherTimer inviteNotifyTimer = new DispatcherTimer();
        private Window inviteNotifyWindow = null;
        private MyMessageBox box = null;
        private FormsWebBrowser fwb = null;
        private System.Windows.Forms.WebBrowser browser = null;
        /// <summary>
        /// Room subject updates waiting to be pushed to the XMPP client; TimerOut empties it on the
        /// UI thread every five seconds, in arrival order.
        /// </summary>
        public Queue<XMPPClinet.ChatroomSubject> ChatroomSubjectQueue = new Queue<XMPPClinet.ChatroomSubject>();
        #endregion

        public MainPage()
        {
            InitializeComponent();
            confMemberList.ItemsSource = VideoConfMemberList;
            // timer drains the room-subject queue and watches the connection; logintimer bounds
            // one reconnect attempt.
            timer.Interval = TimeSpan.FromSeconds(5);
            logintimer.Interval = TimeSpan.FromSeconds(30);
            // Single-shot: the Tick handler stops the timer before flagging the timeout, so a
            // started invite times out once after 30 seconds.
            inviteNotifyTimer.Interval = TimeSpan.FromSeconds(30);
            inviteNotifyTimer.Tick += (s, e) => { inviteNotifyTimer.Stop(); isInviteTimeOut = true; };
        }

        /// <summary>
        /// Loaded fires each time the page is shown again after a login; the session is set up
        /// once per login and UnInit undoes it.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (isInited)
            {
                return;
            }
            isInited = true;
            try
            {
                UpdateAvater();
                // Subscribed only on the first Loaded of a login; UnInit detaches the
                // contact-update and room-subject handlers.
                Global.XMPPClient.XMPPLoginEvent += new XMPPClinet.XMPPLoginEventHandler(this.XMPPConnectStatus);
                Global.XMPPClient.ChatroomSubjectChangedEvent += XMPPClient_ChatroomSubjectChangedEvent;
                this.logintimer.Tick += new EventHandler(this.LoginTimeOut);
                this.timer.Tick += new EventHandler(this.TimerOut);
                // Starts the five-second TimerOut cycle.
                this.timer.Start();

                ContentFrame.Navigate(Global.MessageCenterPage);
                Tab0.IsChecked = true;
                pageType = PageType.MessageCenter;

                // First contact sync of this login; CompanyContactUpdate then shows the contacts.
                Global.HttpClient.CompanyContactUpdateEvent += CompanyContactUpdate;
                // The password goes out as the 32-character lowercase hex digest produced by
                // MD5Encode.
                Global.HttpClient.RequestUpdateCompanyContact(Global.CurrentUserName, MD5Encode(Global.CurrentPassword), Global.LastCompanyContactUpdateTime);
                // Fetched on a pool thread so the blocking HTTP call does not hold up loading; the
                // result replaces Global.hideContactslist when done and is an empty list on
                // failure.
                Task.Run(() => { Global.hideContactslist = GetHideList(); });

                Direction.DirectionData.Load();
                LoadChatroomAndPublicServiceAsync();
                LoadHomeVideoDeviceAsync();
                // An emptied list has no selection, and sizeList_SelectionChanged skips the
                // resulting -1 index.
                sizeList.Items.Clear();
                LoadVideoSize();
            }
            catch (Exception ex)
            {
                // A failure stops the remaining setup steps, but isInited stays true, so Loaded
                // does not retry until UnInit runs.
                Global.log.Error("MainPage load failed,the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// Ends this page's login session. It first leaves any conference and remote assistance
        /// while their UI still exists, then detaches handlers, awaits close() and clears chat
        /// pages and overlays so the next Page_Loaded rebuilds them. Errors are logged, and a
        /// failure skips the steps after it.
        /// </summary>
        public async Task UnInit()
        {
            try
            {
                // Reset first, so even if a later step throws, the next Loaded runs the full setup
                // again.
                isInited = false;
                if (!string.IsNullOrEmpty(CurretnConfno))
                {
                    // Null is passed as the sender because the handler does not read it.
                    quitMyselfBtn_Clicked_1(null);
                }
                if (Global.RemoteManager.IsRemoting)
                {
                    DisConncet();
                }
                Global.HttpClient.CompanyContactUpdateEvent -= CompanyContactUpdate;
                Global.XMPPClient.ChatroomSubjectChangedEvent -= XMPPClient_ChatroomSubjectChangedEvent;
                await close();
                isConnecting = false;
                dataFrame.Children.Clear();
                // The chat pages were children of dataFrame, so the dictionary and the current
                // page pointer are cleared along with them.
                Global.ChatPageDic.Clear();
                Global.CurChatPage = null;
                webGrid.Children.Clear();
                webGrid.Visibility = Visibility.Collapsed;
                browerGrid.Visibility = Visibility.Collapsed;
                waitGrid.Visibility = Visibility.Collapsed;
                anchorable2.Hide();
                btn_showanchorable.Visibility = Visibility.Collapsed;
                conf_btn.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Global.log.Error("MainPage UnInit failed,the reason is:" + ex.Message);
            }
        }

        #region 页签
        /// <summary>
        /// Each tab navigates ContentFrame to a shared page held in Global and records the page
        /// type in pageType.
        /// </summary>
        private void Tab0_Click(object sender, RoutedEventArgs e)
        {
            ContentFrame.Navigate(Global.MessageCenterPage);
            pageType = PageType.MessageCenter;
        }

        private void Tab1_Click(object sender, RoutedEventArgs e)
        {
            ContentFrame.Navigate(Global.ContactPage);
            pageType = PageType.Contact;
        }

        private void Tab2_Click(object sender, RoutedEventArgs e)
        {
            ContentFrame.Navigate(Global.AppStorePage);
            pageType = PageType.APP;
        }

        private void Tab3_Click(object sender, RoutedEventArgs e)
        {
            ShowDialPage();
        }

        /// <summary>
        /// The dial page is in one place at a time: taken back from the side panel if it is there.
        /// </summary>
        private void ShowDialPage()
        {
            // A WPF element can have only one parent, so the dial page is detached from the panel,
            // and the panel and its restore button are hidden, before the frame navigates to it.
            if (anchorable2.Content == Global.DialPage)
            {
                anchorable2.Content = null;
                anchorable2.Hide();
                btn_showanchorable.Visibility = Visibility.Collapsed;
            }
            ContentFrame.Navigate(Global.DialPage);
            // Checked here as well because ReceiveCall reaches this method without a tab click.
            Tab3.IsChecked = true;
            pageType = PageType.DialPanel;
        }

        private void configBtn_Click(object sender, RoutedEventArgs e)
        {
            // One ConfigWindow is kept in Global and reused; Activate brings it to the front if it
            // is already open.
            if (Global.configWindow == null)
            {
                Global.configWindow = new ConfigWindow();
            }
            Global.configWindow.Show();
            Global.configWindow.Activate();
        }
        #endregion

        #region 其它页面调用的方法
        /// <summary>
        /// Thin public entry points for other windows and pages; each forwards to a MainPage method
        /// and returns its task for the caller to await.
        /// </summary>
        public Task<bool> ChatWithBody(string account, bool isChatroom, string entercode, bool isAdmin, bool updateUnread = false)
        {
            return ChangeChatAccount(account, isChatroom, entercode, isAdmin, updateUnread);
        }

        public Task<bool> ChatWithVideoConf(string account, bool isAdmin, bool iscall)
        {
            return OpenVideoConf(account, isAdmin, iscall);
        }

        public Task ShareVideoCommucation(string confno, MyHttpClient.ChangeVideoFlag flag, string from, string message, string time)
        {
            return ChangeVideoNotify(confno, flag, from, message, time);
        }

        public Task ShowWebBrower(string uri)
        {
            return openBrower(uri);
        }

        public Task UpdateConf(MyHttpClient.VideoConf conf)
        {
            return VideoConfUpdate(conf);
        }

        /// <summary>
        /// 网页链接中的会议：打开该群并加入会议
        /// </summary>
        public async Task AutoAcceptVideoConf(string room)
        {
            // The group chat is opened first, with unread counts updated, and only then is the
            // conference joined as a non-admin without calling out.
            await ChangeChatAccount(room, true, string.Empty, false, true);
            await OpenVideoConf(room, false, false);
        }

        /// <summary>
        /// Returns the MD5 digest of the UTF-8 bytes as 32 lowercase hex characters; null is hashed
        /// as the empty string. Example: a byte 0x0A becomes "0a" through the x2 format.
        /// </summary>
        public string MD5Encode(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public void UpdateAvater()
        {
            avater.ImageSource = Global.AvaterManager.GetAvaterImage(Global.CurrentUserName);
        }

        /// <summary>
        /// 通讯录屏蔽节点
        /// </summary>
        public List<HideList> GetHideList()
        {
            try
            {
                // Blocking call, which Page_Loaded runs on a pool thread. Any failure or an empty
                // response gives an empty list rather than null.
                string info = Global.HttpClient.HideContactInfo();
                if (!string.IsNullOrEmpty(info))
                {
                    return JsonHelp.ParseJson<HideContacts>(info).Data;
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("get hide list failed,the reason is:" + ex.Message);
            }
            return new List<HideList>();
        }

        /// <summary>
        /// 自己被移出群或群被解散：删除本地记录并关闭该群的会话
        /// </summary>
        public async Task BeRemoved(string roomjid)
        {
            // Awaiting the dispatcher operation makes the caller wait until the removal has run on
            // the UI thread.
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                ClearChatroomRecord(roomjid);
                if (Global.ChatPageDic.ContainsKey(roomjid))
                {
                    ChatPage page = Global.ChatPageDic[roomjid];
                    Global.ChatPageDic.Remove(roomjid);
                    dataFrame.Children.Remove(page);
                    // If the removed room was the open chat, the current page and the message
                    // handler's current account are both cleared.
                    if (Global.CurChatPage == page)
                    {
                        Global.CurChatPage = null;
                        Global.MessageHandler.CurrentAccount = string.Empty;
                    }
                }
            }));
        }

        /// <summary>
        /// 把拨号页放到右侧面板（会议呼叫、建会）
        /// </summary>
        public void SetDialPage(int type)
        {
            // Mirror of ShowDialPage: if the frame holds the dial page, it falls back to the
            // message center before the side panel is shown.
            if (ContentFrame.Content == Global.DialPage)
            {
                ContentFrame.Navigate(Global.MessageCenterPage);
                Tab0.IsChecked = true;
                pageType = PageType.MessageCenter;
            }
            anchorable2.Show();
            btn_showanchorable.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 发起或接听通话后显示拨号页上的通话界面
        /// </summary>
        public void ReceiveCall()
        {
            ShowDialPage();
        }

        private void btn_showanchorable_Click(object sender, RoutedEventArgs e)
        {
            btn_showanchorable.Visibility = Visibility.Collapsed;
            anchorable2.Show();
        }

        private void browerClose_Click(object sender, RoutedEventArgs e)
        {
            if (fwb != null)
            {
                fwb.SetVisible(false);
            }
            browerGrid.Visibility = Visibility.Collapsed;
        }

        private void XMPPClient_ChatroomSubjectChangedEvent(object sender, XMPPClinet.ChatroomSubjectChangedEventArgs e)
        {
            // Runs on the UI thread. An open chat page for the room gets the new name, and the
            // message center record is renamed whether or not such a page exists.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Global.ChatPageDic.ContainsKey(e.roomjid))
                {
                    Global.ChatPageDic[e.roomjid].UpdateChatroomSubject(e.roomname);
                }
                Global.MessageCenterPage.UpdateMessageRecordName(e.roomjid, e.roomname);
            }));
        }
        #endregion

        #region 内存、网络状态与重连
        /// <summary>
        /// Forces a full collection and blocks until pending finalizers have run.
        /// </summary>
        private void ClearMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void ChangeNetWorkStatusToNormal()
        {
            netTip.Visibility = Visibility.Collapsed;
        }

        private void ChangeNetWorkStatusToUnavailable()
        {
            netTip.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 重连结果：status 0 成功，成功后重新进入群
        /// </summary>
        private void XMPPConnectStatus(object sender, int status, bool error)
        {
            // Work is marshalled to the UI thread. The attempt is over either way, so isConnecting
            // and logintimer are reset before the status is checked.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                isConnecting = false;
                logintimer.Stop();
                if (status == 0)
                {
                    ChangeNetWorkStatusToNormal();
                    // After a successful reconnect the saved rooms are joined again; the returned
                    // task is not awaited, and LoadChatroom logs its own errors.
                    LoadChatroom();
                }
                else
                {
                    ChangeNetWorkStatusToUnavailable();
                }
            }));
        }

        /// <summary>
        /// Fires 30 seconds after TimerOut started it; clearing isConnecting lets the next tick
        /// treat the attempt as finished.
        /// </summary>
        private void LoginTimeOut(object sender, EventArgs e)
        {
            logintimer.Stop();
            isConnecting = false;
        }

        /// <summary>
        /// Each tick pushes the queued room subjects and starts the 30-second guard for a pending
        /// reconnect. It then calls ConnectAsyn and, while CurretnConfno is set, refreshes the
        /// conference info.
        /// </summary>
        private void TimerOut(object sender, EventArgs e)
        {
            while (ChatroomSubjectQueue.Count > 0)
            {
                XMPPClinet.ChatroomSubject subject = ChatroomSubjectQueue.Dequeue();
                Global.XMPPClient.UpdateChatroomSubject(subject.account, subject.roomname, subject.sendtime);
            }
            // The IsEnabled check leaves an already running guard alone.
            if (isConnecting && !logintimer.IsEnabled)
            {
                logintimer.Start();
            }
            ConnectAsyn();
            if (!string.IsNullOrEmpty(CurretnConfno))
            {
                LoadConfInfo(CurretnConfno);
            }
        }

        /// <summary>
        /// 进入本地保存的群
        /// </summary>
        private async Task LoadChatroom()
        {
            try
            {
                List<ChatroomInfo> list = await Global.SQLiteClient.GetChatroomList();
                if (list == null)
                {
                    return;
                }
                foreach (ChatroomInfo room in list)
                {
                    // Each room is joined with the full account form user@IM_Server as the joining
                    // identity.
                    Global.XMPPClient.RequestJoinChatroom(room.RoomJID, Global.CurrentUserName + "@" + Global.XMPPClient.IM_Server);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("load chatroom failed,the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// 服务号列表
        /// </summary>
        private async Task LoadPublicServiceAccounts()
        {
            try
            {
                var args = await Global.HttpClient.GetPublicAccountList(Global.CurrentUserName);
                // A non-zero status leaves the previous public account lists untouched.
                if (args.status != 0)
                {
                    return;
                }
                // On success the raw list is kept and PublicAccountList is rebuilt as contact
                // entries, with the account id stored as both mobile and telephone number.
                Global.PublicAccountInfoList = args.InfoList;
                Global.PublicAccountList.Clear();
                foreach (PulicAccountInfo info in args.InfoList)
                {
                    ContactData contact = new ContactData();
                    contact.Type = ContactData.ContactType.ServiceAccountInfo;
                    contact.Name = info.Name;
                    contact.Mobile = info.AccountID;
                    contact.Tel = info.AccountID;
                    Global.PublicAccountList.Add(contact);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("load public accounts failed,the reason is:" + ex.Message);
            }
        }
        #endregion

        #region 视频会议
        /// <summary>
        /// Leaves the conference: rejects the call and restores the microphone through MuteEnd. It
        /// then clears the conference identifiers and members and collapses the conference column
        /// so col2 takes all the width.
        /// </summary>
        public void quitMyselfBtn_Clicked_1(object sender)
        {
            try
            {
                Global.LinphoneManager.RejectCall(null);
                MuteEnd();
                CurretnConfno = string.Empty;
                CurrentConfnumber = string.Empty;
                strfloor = string.Empty;
                _isVideo = false;
                Global.LinphoneManager.isVedio = false;
                showVideoGrid.Children.Clear();
                VideoConfMemberList.Clear();
                videoConfGrid.Visibility = Visibility.Collapsed;
                col1.Width = new GridLength(0);
                col2.MinWidth = 0;
                col2.Width = new GridLength(1, GridUnitType.Star);
            }
            catch (Exception ex)
            {
                Global.log.Error("quit video conf failed,the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// 取得自己的视频画面作为自己在成员列表中的头像
        /// </summary>
        private async Task IniImage(string confno, bool isFirst)
        {
            try
            {
                // The snapshot is taken on a pool thread; _isFirst is cleared once it returns,
                // whether or not the image is used.
                byte[] img = await Task.Run(() => Global.LinphoneManager.GetVideoImg(isFirst));
                _isFirst = false;
                // A null image, or one whose conference is no longer current after the wait, is
                // dropped.
                if (img == null || confno != CurrentConfnumber)
                {
                    return;
                }
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image does not depend on
                // the MemoryStream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(img);
                image.EndInit();
                // The user's own entry is matched by mobile against the current user name; with no
                // match the image is discarded.
                MyHttpClient.VideoConfMember me = VideoConfMemberList.FirstOrDefault(m => m.mobile == Global.CurrentUserName);
                if (me != null)
                {
                    me.ImageSource = image;
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("get video image failed,the reason is:" + ex.Message);
            }
        }

        private void muteMyselfBtn_Click(object sender, RoutedEventArgs e)
        {
            // MuteEnd sends this same message, so muting and restoring are the same call; the
            // tooltip follows the new checked state.
            Global.SendMessage((new WindowInteropHelper(Global.MainWindow)).Handle, 793u, 2100912u, 524288u);
            muteMyselfBtn.ToolTip = muteMyselfBtn.IsChecked == true ? "取消静音" : Application.Current.FindResource("MuteTitle").ToString();
        }

        /// <summary>
        /// 会议或通话结束时恢复被自己静音的麦克风
        /// </summary>
        public void MuteEnd()
        {
            // Acts only if the user muted; sending the message and unchecking the button together
            // keep the button and microphone in step.
            if (muteMyselfBtn.IsChecked == true)
            {
                Global.SendMessage((new WindowInteropHelper(Global.MainWindow)).Handle, 793u, 2100912u, 524288u);
                muteMyselfBtn.IsChecked = false;
                muteMyselfBtn.ToolTip = Application.Current.FindResource("MuteTitle").ToString();
            }
        }

        private void videoCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Checked means the video is closed, so capture is true when the button is unchecked.
            bool capture = videoCloseBtn.IsChecked != true;
            Global.LinphoneManager.UpdateVideoEnabled(capture, true);
            videoCloseBtn.ToolTip = capture ? Application.Current.FindResource("CloseVideo").ToString() : "打开视频";
        }

        private void allScreen_Click(object sender, RoutedEventArgs e)
        {
            if (allScreen.IsChecked == true)
            {
                // MinWidth is cleared before Width so the 350 minimum cannot hold the column open,
                // and the conference grid then spans both columns. Leaving full screen restores
                // both the star width and the minimum.
                col2.MinWidth = 0;
                col2.Width = new GridLength(0);
                Grid.SetColumnSpan(videoConfGrid, 2);
                allScreen.ToolTip = "退出全屏";
            }
            else
            {
                col2.Width = new GridLength(1, GridUnitType.Star);
                col2.MinWidth = 350;
                Grid.SetColumnSpan(videoConfGrid, 1);
                allScreen.ToolTip = Application.Current.FindResource("FullScreen").ToString();
            }
        }

        private void sizeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Smooth, standard and high definition, in the order LoadVideoSize adds them.
            string[] sizes = { "qvga", "vga", "720p" };
            // Example: index 1 selects "vga". An index of -1 (no selection) and any index past the
            // third item are ignored.
            if (sizeList.SelectedIndex >= 0 && sizeList.SelectedIndex < sizes.Length)
            {
                Global.LinphoneManager.SetVideoSize(sizes[sizeList.SelectedIndex]);
            }
        }

        private void VideodeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A non-string item or an empty name leaves the device unchanged.
            string device = VideodeviceList.SelectedItem as string;
            if (!string.IsNullOrEmpty(device))
            {
                Global.LinphoneManager.SetVideoDevice(device);
            }
        }

        private void freeModeBtn_Click(object sender, RoutedEventArgs e)
        {
            SetMode(MyHttpClient.VideoConfMode.FreeMode);
        }

        private void adminModeBtn_Click(object sender, RoutedEventArgs e)
        {
            SetMode(MyHttpClient.VideoConfMode.AdminMode);
        }

        private void videoStateClose_Click(object sender, RoutedEventArgs e)
        {
            videoStatePopup.IsOpen = false;
        }

        private async void shareMember_Click(object sender, RoutedEventArgs e)
        {
            // The button Tag carries the member's identifier, and the share notice shows only
            // after the share request completes. The mute, unmute and kick buttons below read Tag
            // the same way but do not wait for their calls.
            await ShareMemberVideoAsync((sender as FrameworkElement).Tag as string);
            ShowShareNotify();
        }

        private void muteMember_Click(object sender, RoutedEventArgs e)
        {
            MuteBodyAsync((sender as FrameworkElement).Tag as string);
        }

        private void unMuteMember_Click(object sender, RoutedEventArgs e)
        {
            UnMuteBodyAsync((sender as FrameworkElement).Tag as string);
        }

        private void kickMember_Click(object sender, RoutedEventArgs e)
        {
            KickUserAsync((sender as FrameworkElement).Tag as string);
        }

        /// <summary>
        /// 当前群正在开会：点击加入
        /// </summary>
        private void conf_btn_Click(object sender, RoutedEventArgs e)
        {
            // With no open chat nothing happens and the button stays. Otherwise the button hides
            // and the open chat's conference is joined as a non-admin without calling.
            if (Global.CurChatPage != null)
            {
                conf_btn.Visibility = Visibility.Hidden;
                OpenVideoConf(Global.CurChatPage.CurrentAccount, false, false);
            }
        }

        /// <summary>
        /// 来电为会议邀请：准备会议区域
        /// </summary>
        public void InitvideoConfWindow()
        {
            // Starts with an empty member list and marks the call as video before the conference
            // view fills.
            VideoConfMemberList.Clear();
            Global.LinphoneManager.isVedio = true;
        }
        #endregion

        #region 一对一视频
        /// <summary>
        /// The black area shows only while it holds the picture SetSingleVideo put in it, so audio
        /// and conference calls leave the chat and the conference bar uncovered.
        /// </summary>
        public void SingleVideoVisibility(Visibility visibility)
        {
            // Example: Visible with no children gives Collapsed; Visible with the picture present
            // gives Visible.
            singleVideoGrid.Visibility = singleVideoGrid.Children.Count > 0 ? visibility : Visibility.Collapsed;
        }

        /// <summary>
        /// 一对一视频通话的画面窗口
        /// </summary>
        public void SetSingleVideo()
        {
            // Each call replaces any previous picture control and hands the new control's native
            // handle to LinphoneManager as the render target.
            singleVideoGrid.Children.Clear();
            VideoConf video = new VideoConf();
            singleVideoGrid.Children.Add(video);
            Global.LinphoneManager.SetVideoNativeWindow(video.Handle);
        }

        public void CloseSingleVideo()
        {
            singleVideoGrid.Children.Clear();
            // With no children left, later SingleVideoVisibility calls keep the area collapsed.
            singleVideoGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 通话界面最小化：收起右侧面板，留一个按钮（视频通话为红色）再打开
        /// </summary>
        public void MinVideoFrame(bool isVideo)
        {
            // If the dial page already sits in the panel, the panel is only hidden. Otherwise the
            // frame navigates away first, which frees the page to become the panel's content
            // without the panel being shown.
            if (anchorable2.Content == Global.DialPage)
            {
                anchorable2.Hide();
            }
            else
            {
                ContentFrame.Navigate(Global.MessageCenterPage);
                Tab0.IsChecked = true;
                pageType = PageType.MessageCenter;
                anchorable2.Content = Global.DialPage;
            }
            btn_showanchorable.Background = isVideo ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.LightGray;
            btn_showanchorable.Visibility = Visibility.Visible;
        }
        #endregion

        #region 远程协助
        private void ShowRemoteBar()
        {
            // The window grows by 225 only when the bar goes from hidden to visible and the window
            // is not maximized, and HideRemoteBar shrinks it under the same rule. Example: a width
            // of 900 becomes 1125 and returns to 900 on hide; repeated calls do not grow it again.
            if (!Global.MainWindow.IsMaxWin && vnc_border.Visibility != Visibility.Visible)
            {
                Global.MainWindow.Width = Global.MainWindow.Width + 225;
            }
            vnc_border.Visibility = Visibility.Visible;
        }

        private void HideRemoteBar()
        {
            if (!Global.MainWindow.IsMaxWin && vnc_border.Visibility == Visibility.Visible)
            {
                Global.MainWindow.Width = Global.MainWindow.Width - 225;
            }
            vnc_border.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 收到远程协助请求：control 为 1 时对方请求我控制他的电脑，为 0 时对方请求控制我的电脑
        /// </summary>
        public void ShowRemoteUI(string control)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A request that arrives during a session gets code 2, the same reply
                // btnRefuse_Clicked sends, and the running session is left as it is.
                if (Global.RemoteManager.IsRemoting)
                {
                    Global.RemoteManager.AcceptControl(2, VncAccount);
                    return;
                }
                Global.RemoteManager.IsRemoting = true;
                // A control value of "1" makes this side the controller; any other value, not only
                // "0", makes it the controlled side.
                Global.RemoteManager.IsControl = control == "1";
                ShowRemoteBar();
                rdTip.Text = control == "1" ? VncName + "请求您远程控制他的电脑" : VncName + "请求远程控制您的电脑";
                btnRequest.Visibility = Visibility.Collapsed;
                btnRecept.Visibility = Visibility.Visible;
                btnRefuse.Visibility = Visibility.Visible;
                Global.FlashMyWindow(true);
            }));
        }

        /// <summary>
        /// 对方回应我的请求：1 同意，其它为拒绝
        /// </summary>
        public void AcceptRemote(string accept)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only the reply to a request this side sent is handled; anything else is ignored.
                if (!Global.RemoteManager.ImSend)
                {
                    return;
                }
                if (accept == "1")
                {
                    rdTip.Text = "正在与" + VncName + "进行远程协助";
                    btnRequest.MyContent = "断开";
                    // This side made the request, so the current user is passed first;
                    // btnRecept_Clicked passes the peer first.
                    Global.RemoteManager.Start(Global.CurrentUserName, VncAccount);
                }
                else
                {
                    Global.RemoteManager.ImSend = false;
                    Global.RemoteManager.IsRemoting = false;
                    HideRemoteBar();
                    MyMessageBox.Show(VncName + "拒绝了您的远程协助请求", "", "");
                }
            }));
        }

        /// <summary>
        /// 对方取消或挂断
        /// </summary>
        public void CancelRemote()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Global.RemoteManager.Close();
                Global.RemoteManager.ImSend = false;
                Global.RemoteManager.IsRemoting = false;
                HideRemoteBar();
            }));
        }

        /// <summary>
        /// 自己取消或断开
        /// </summary>
        public void DisConncet()
        {
            // Tells the peer the session is cancelled, closes it and hides the bar.
            Global.RemoteManager.CancelControl(VncAccount);
            Global.RemoteManager.Close();
            HideRemoteBar();
        }

        private void btnRequest_Clicked(object sender)
        {
            DisConncet();
        }

        private void btnRecept_Clicked(object sender)
        {
            // Code 1 accepts; the bar switches to its in-session form, with the request button
            // relabelled to disconnect.
            Global.RemoteManager.AcceptControl(1, VncAccount);
            rdTip.Text = "正在与" + VncName + "进行远程协助";
            btnRecept.Visibility = Visibility.Collapsed;
            btnRefuse.Visibility = Visibility.Collapsed;
            btnRequest.MyContent = "断开";
            btnRequest.Visibility = Visibility.Visible;
            Global.RemoteManager.Start(VncAccount, Global.CurrentUserName);
        }

        private void btnRefuse_Clicked(object sender)
        {
            // Refusing replies with code 2, clears the remoting flag and hides the bar, shrinking
            // the window if it had been widened.
            Global.RemoteManager.AcceptControl(2, VncAccount);
            Global.RemoteManager.IsRemoting = false;
            HideRemoteBar();
        }

        /// <summary>
        /// 控制端连接状态：success 连上，其它为断开
        /// </summary>
        public void UpdateClientConnetState(string type)
        {
            // Both sides report through the same handler.
            UpdateConnetState(type);
        }

        public void UpdateServerConnetState(string type)
        {
            UpdateConnetState(type);
        }

        private void UpdateConnetState(string type)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Any other state ends an active session and shows a notice; with no active
                // session it is ignored.
                if (type == "success")
                {
                    rdTip.Text = "已与" + VncName + "建立远程协助连接";
                }
                else if (Global.RemoteManager.IsRemoting)
                {
                    DisConncet();
                    MyMessageBox.Show("远程协助连接已断开", "", "");
                }
            }));
        }
        #endregion
    }
}
