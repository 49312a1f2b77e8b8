/*
 * Handles several main-page flows: finishing the first company-contact sync after log-in,
 * switching the chat area between one cached ChatPage per account, opening a video conference and
 * loading its members, filling the video size list, and retrying the IM connection.
 * Global.ChatPageDic holds the cached pages and Global.CurChatPage the visible one. Switching
 * hides the current page, then shows the cached page for the target account or creates one, inside
 * dataFrame. A non-empty CurretnConfno marks a conference in progress: OpenVideoConf refuses to
 * start another, and ConnectAsyn can quit it while the network stays down.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using renrovia.MyUserControl;

namespace renrovia
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// Handles the contact-update event. The body is only queued on the dispatcher through
        /// BeginInvoke, so this try/catch covers creating and queuing the delegate, not the work
        /// the delegate does later.
        /// </summary>
        private void CompanyContactUpdate(object sender, MyHttpClient.CompanyContactUpdatingEventArgs e)
        {
            try
            {
                ThreadDelegate doCompanyContactUpdate = new ThreadDelegate(async () =>
                {
                    // The wait overlay stays up through the sync and the enterprise query, and is
                    // hidden only after navigation.
                    waitGrid.Visibility = System.Windows.Visibility.Visible;
                    wait.Active();
                    tipText.Text = Application.Current.FindResource("FirstLoadContactsTip").ToString();

                    // With any status other than 0 the sync and the unsubscribe are skipped, but
                    // the enterprise query and the move to the contacts page still run.
                    if (e.status == 0)
                    {
                        Global.log.Info("开始同步通信录!");
                        bool updated = false;
                        // The sync runs on the thread pool so the UI stays responsive; the await
                        // resumes on the dispatcher, so the UI updates below stay on the UI
                        // thread.
                        await Task.Run(async () =>
                        {
                            updated = await Global.HttpClient.UpdateCompanyContact(e.downloadList, e.totalSize);
                        });
                        Global.log.Info("结束同步通信录!");
                        // A failed update or an empty nowtime keeps the previous update time, so the
                        // next request asks for the changes again.
                        if (updated && !string.IsNullOrEmpty(e.nowtime))
                        {
                            Global.LastCompanyContactUpdateTime = e.nowtime;
                        }

                        // Unsubscribing only after a status-0 run means a later event with another
                        // status still reaches this handler.
                        Global.HttpClient.CompanyContactUpdateEvent -= CompanyContactUpdate;
                    }

                    // This query is not awaited and runs on the UI thread; only status 0 stores
                    // the enterprise code and name.
                    var args = Global.HttpClient.QueryMainEnterprise(Global.CurrentUserName);
                    if (args.status == 0)
                    {
                        Global.CurrentEnterCode = args.enter_code;
                        Global.CurrentEnterName = args.enter_name;
                        // The logs now carry the logged-in user and enterprise (the first call ran before log-in).
                        Task.Run(() =>
                        {
                            try
                            {
                                Global.log.InitBaseInfo();
                            }
                            catch (Exception ex)
                            {
                                Global.log.Info("初始化日志错误" + ex.StackTrace);
                            }
                        });
                    }

                    // The contacts page is shown whatever the sync or the enterprise query
                    // returned.
                    ContentFrame.Navigate(Global.ContactPage);
                    Tab1.IsChecked = true;
                    pageType = PageType.Contact;

                    wait.Stop();
                    waitGrid.Visibility = System.Windows.Visibility.Collapsed;
                    Global.log.OperationInfo(1, "210000", 0, "/login", "/Contacts");

                    // The request for later messages is fire-and-forget and starts only after the
                    // contacts page is shown.
                    Task.Run(async () =>
                    {
                        Global.HttpClient.RequestQueryLaterMessage(Global.CurrentUserName);
                    });
                });
                Dispatcher.BeginInvoke(doCompanyContactUpdate);
            }
            catch(Exception ex)
            {
                Global.log.Error("CompanyContactUpdate Error:" + ex.StackTrace);
            }
        }

        #region 打开会话窗口 && ChangeChatAccount
        /// <summary>
        /// Shows the chat page for a service account and returns true on every path that completes.
        /// When the account is already showing, nothing changes. A cached page has its
        /// message-centre record refreshed and is added back to dataFrame if it has no place there.
        /// </summary>
        public async Task<bool> ChatWithBody(string account)
        {
            if (Global.CurChatPage != null)
            {
                if (Global.CurChatPage.CurrentAccount == account)
                {
                    return await Task.FromResult(true);
                }
                else
                {
                    Global.CurChatPage.Visibility = Visibility.Collapsed;
                }
            }
            // Called before the switch, once the old page is hidden or found to be absent.
            ClearMemory();

            ChatPage page = null;
            if (Global.ChatPageDic.ContainsKey(account))
            {
                page = Global.ChatPageDic[account];
                await page.UpdateMessageCenterRecord(account);

                if(!dataFrame.Children.Contains(page))
                {
                    dataFrame.Children.Add(page);
                }
            }
            else
            {
                page = new ChatPage();
                Global.ChatPageDic.Add(account, page);

                // The flag is set before ChangeServiceAccount so the new page loads as a service
                // account.
                page.IsServiceAccount = true;
                await page.ChangeServiceAccount(account);
                dataFrame.Children.Add(page);
            }
            // The message handler's current account is set only once the page is ready, just
            // before it becomes visible.
            Global.MessageHandler.CurrentAccount = account;
            page.Visibility = Visibility.Visible;
            Global.CurChatPage = page;
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Uses the same switching as ChatWithBody for ordinary and chatroom accounts, but logs any
        /// exception instead of throwing it, and always returns true. A null or empty account
        /// returns at once and leaves the current page as it is.
        /// </summary>
        public async Task<bool> ChangeChatAccount(string account, bool isChatroom, string entercode, bool isAdmin, bool updateUnread = false)
        {
            try
            {
                if (string.IsNullOrEmpty(account))
                {
                    return await Task.FromResult(true);
                }
                if (Global.CurChatPage != null)
                {
                    if (Global.CurChatPage.CurrentAccount == account)
                    {
                        // Re-selecting the shown account after the handler's account has been
                        // cleared restores it and refreshes that page's record.
                        if(string.IsNullOrEmpty(Global.MessageHandler.CurrentAccount))
                        {
                            Global.MessageHandler.CurrentAccount = account;
                            Global.CurChatPage.UpdateMessageCenterRecord(account);
                        }
                        return await Task.FromResult(true);
                    }
                    else
                    {
                        Global.CurChatPage.Visibility = Visibility.Collapsed;
                    }
                }
                ClearMemory();

                ChatPage page = null;
                if (Global.ChatPageDic.ContainsKey(account))
                {
                    page = Global.ChatPageDic[account];

                    // A cached page reloads its record only when the caller asks for unread counts
                    // to be updated.
                    if (updateUnread)
                    {
                        await page.UpdateMessageCenterRecord(account);
                    }
                    // The feedback page is taken into the settings window and left without a parent.
                    if (!dataFrame.Children.Contains(page))
                    {
                        dataFrame.Children.Add(page);
                    }
                }
                else
                {
                    page = new ChatPage();
                    Global.ChatPageDic.Add(account, page);

                    page.ChangeChatAccount(account, isChatroom, entercode, isAdmin);
                    dataFrame.Children.Add(page);
                }
                Global.MessageHandler.CurrentAccount = account;
                page.Visibility = Visibility.Visible;
                Global.CurChatPage = page;
            }
            catch(Exception ex)
            {
                Global.log.Error("ChatWithBody异常:" + ex.Message);
            }
            return await Task.FromResult(true);
        }
        #endregion

        #region 多方会议的相关操作
        /// <summary>
        /// Returns false only when a conference number is already held; otherwise it returns true,
        /// even after a logged exception. The columns split 3:1 and the side column has a minimum
        /// width of 350.
        /// </summary>
        private async Task<bool> OpenVideoConf(string account, bool isAdmin, bool iscall)
        {
            try
            {
                if (!String.IsNullOrEmpty(CurretnConfno))
                {
                    return false;
                }
                _isVideo = true;
                Global.LinphoneManager.isVedio = true;
                _isFirst = true;
                col1.Width = new GridLength(3, GridUnitType.Star);
                col2.Width = new GridLength(1, GridUnitType.Star);
                col2.MinWidth = 350;
                Grid.SetColumnSpan(videoConfGrid, 1);
                videoConfGrid.Visibility = Visibility.Visible;
                allScreen.ToolTip = Application.Current.FindResource("FullScreen").ToString();
                allScreen.IsChecked = false;

                // State 0 shows the description popup, and the state then becomes 1, so the popup
                // opens only while the state is 0.
                if (Global.VideoConfDescState == 0)
                {
                    videoStatePopup.IsOpen = true;
                    Global.VideoConfDescState = 1;
                }
                videoStateGrid.Width = Global.MainWindow.Width;
                videoStateGrid.Height = Global.MainWindow.Height;

                // Drops the domain part, for example "1234@host" becomes "1234", which becomes
                // CurrentConfnumber.
                string name = account;
                Global.LinphoneManager.IsRegister();
                if (name.IndexOf("@") >= 0)
                {
                    name = name.Substring(0, name.IndexOf("@"));
                }
                CurrentConfnumber = name;

                VideoConf conf = new VideoConf();
                showVideoGrid.Children.Add(conf);
                // When not answering a call, the video output goes to the new VideoConf's handle
                // and the member list is rebuilt from the server.
                if (!iscall)
                {
                    Global.LinphoneManager.SetVideoNativeWindow(conf.Handle);
                    VideoConfMemberList.Clear();
                    var args = await Global.HttpClient.QueryVideoConf(CurrentConfnumber);
                    if (args.status == 0)
                    {
                        UpdateConf(args.Conf);
                    }
                }
                var tempname = name;
                // Prefixes the dialled number by role, for example "1234" becomes "2*1234" for an
                // admin and "3*1234" otherwise; the call result is kept as the active conference
                // number.
                if (isAdmin)
                {
                    name = "2*" + name;
                }
                else
                {
                    name = "3*" + name;
                }
                CurretnConfno = Global.LinphoneManager.CallBody(name, true, true);

                // A checked mute button triggers a message to the main window before the button is
                // reset to unchecked below.
                if (muteMyselfBtn.IsChecked == true)
                {
                    Global.SendMessage((new WindowInteropHelper(Global.MainWindow)).Handle, 793u, 2100912u, 524288u);
                }
                muteMyselfBtn.ToolTip = Application.Current.FindResource("MuteTitle").ToString();
                muteMyselfBtn.IsChecked = false;
                videoCloseBtn.IsChecked = false;
                videoCloseBtn.ToolTip = Application.Current.FindResource("CloseVideo").ToString();
                videoTipText.Text = Application.Current.FindResource("CameToPowerTip").ToString();
                // Receives the name without the role prefix.
                IniImage(tempname, true);
            }
            catch (Exception e)
            {
                Global.log.Error("open video conf failed,the reason is:" + e.Message);
            }
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Reduces the account to the bare conference number before querying it, for example
        /// "3*1234@host" becomes "3*1234" and then "1234". An "@" at index 0 is not stripped.
        /// </summary>
        private async Task LoadConfInfo(string account)
        {
            try
            {
                var name = account;
                if (name.IndexOf("@") > 0)
                {
                    name = name.Substring(0, name.IndexOf("@"));
                }
                if (name.LastIndexOf("*") >= 0)
                {
                    name = name.Substring(name.LastIndexOf("*") + 1);
                }
                var args = await Global.HttpClient.QueryVideoConf(name);
                if (args.status == 0)
                {
                    // Merges members by mobile: a member whose mobile is already in the list is
                    // skipped, so existing entries keep their data.
                    foreach (MyHttpClient.VideoConfMember member in args.Conf.MemberList)
                    {
                        MyHttpClient.VideoConfMember it = null;
                        try
                        {
                            it = VideoConfMemberList.FirstOrDefault(d => d.mobile == member.mobile);
                        }
                        catch (Exception)
                        {
                            it = null;
                        }
                        if (it == null)
                        {
                            if (member.ImageSource == null)
                            {
                                member.ImageSource = Global.gbitmap;
                            }
                            // Tiles are half the list width, and the height is 30 more than the
                            // width; a list 400 wide gives tiles 200 by 230.
                            member.UIWidth = confMemberList.ActualWidth / 2;
                            member.UIHeight = member.UIWidth + 30;
                            VideoConfMemberList.Add(member);
                        }
                    }
                    // Mode "0" is free mode; any other value, including null, shows admin mode.
                    if (args.Conf.mode == "0")
                        videoModeText.Text = Application.Current.FindResource("FreeModel").ToString();
                    else
                        videoModeText.Text = Application.Current.FindResource("AdminModel").ToString();
                }                
            }
            catch (Exception e)
            {
                Global.log.Info("LoadConfInfo failed：" + e.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Each call appends the three size entries in this order, and selects the first entry only
        /// when the video device is valid.
        /// </summary>
        public async Task LoadVideoSize()
        {
            sizeList.Items.Add(Application.Current.FindResource("Smooth").ToString());
            sizeList.Items.Add(Application.Current.FindResource("StandardDefinition").ToString());
            sizeList.Items.Add(Application.Current.FindResource("HD").ToString());
            if (VideoDeviceValid)
            {
                sizeList.SelectedIndex = 0;
            }
            Global.log.Info("LoadVideoSize leave !");
        }

        #region 主界面程序重连逻辑

        /// <summary>
        /// Waits one second, then checks the network and the IM connection. It returns early if a
        /// connect is already in progress. A live network with a connected client sets the normal
        /// status. Otherwise the unavailable status is set first, and the client reconnects only
        /// when the network is available.
        /// </summary>
        private async Task ConnectAsyn()
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(1));

                if (isConnecting)
                {
                    return;
                }

                if (NetworkInterface.GetIsNetworkAvailable() && Global.XMPPClient.IsConnected)
                {
                    // The normal status is set synchronously; the unavailable status below is
                    // queued and awaited.
                    Dispatcher.Invoke(ChangeNetWorkStatusToNormal);
                    return;
                }

                await Dispatcher.BeginInvoke(new ThreadDelegate(ChangeNetWorkStatusToUnavailable));

                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    // Keeps tryCount at 1 or 2. Starting from 0 it goes 1, then 2, and at 2 with a
                    // conference active the conference is quit and the count reset to 0. Without a
                    // conference, 2 wraps back to 1 on the next call.
                    tryCount = tryCount % 2;
                    tryCount++;
                    if (tryCount >= 2 && !string.IsNullOrEmpty(CurretnConfno))
                    {
                        tryCount = 0;
                        quitMyselfBtn_Clicked_1(null);
                        MyMessageBox.Show(Application.Current.FindResource("VideoNetworkTip").ToString(), "", "");
                    }
                    return;
                }

                // Set before Connect so that calls in the meantime return at the isConnecting
                // check.
                isConnecting = true;
                Global.XMPPClient.Connect(Global.IMAccount, Global.IMPassword, Global.ResourceKey);
            }
            catch (Exception e)
            {
                Global.log.Info("IM ConnectAsyn Error：" + e.StackTrace);
            }
        }
        #endregion
    }
}
