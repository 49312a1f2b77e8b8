/*
 * Partial MainPage members for the page's video camera setup, request counter badge, teardown, and
 * conference member actions. Mute, unmute, kick and share-video look a member up in
 * VideoConfMemberList by mobile. They strip the domain from the current chat account to get the
 * conference number and call the HTTP client. Only a zero result changes the local member entry.
 * Most methods catch their own exceptions, either logging them or ignoring them, so callers do not
 * see those failures. close unhooks the XMPP login handler and both timers' Tick handlers before
 * stopping the timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using renrovia.MyUserControl;

namespace renrovia
{
    /// <summary>
    /// MainPage.xaml 的交互逻辑
    /// </summary>
    public partial class MainPage : Page
    {
        //获取视频设备列表
        private async Task LoadHomeVideoDeviceAsync()
        {
            List<string> deviceList = new List<string>();
            // The list from LinphoneManager replaces the empty one and is bound to the combo box
            // before it is checked, so an empty result still clears the displayed choices.
            deviceList = Global.LinphoneManager.GetVideoDevices();
            VideodeviceList.ItemsSource = deviceList;

            if (deviceList.Count <= 0 || deviceList == null)
            {
                // With no devices, video is marked unusable and no device is set or selected.
                VideoDeviceValid = false;
                Global.log.Info("deviceList.Count == 0:");
                return;
            }

            // preferredIndex ends at the first name containing "Integrated Camera", or at Count if
            // none matches. For example, ["USB Cam", "Integrated Camera HD"] gives 1, while ["A",
            // "B"] gives 2.
            int preferredIndex = 0;
            foreach (string deviceName in deviceList)
            {
                Global.log.Info("LoadVideoDevice :" + deviceName);
                if (deviceName.IndexOf("Integrated Camera") >= 0)
                {
                    break;
                }
                preferredIndex++;
            }

            // The index only counts up from zero, so only the upper bound can fail. That happens
            // when no integrated camera was found, and the else branch then falls back to the
            // first device.
            if ((preferredIndex >= 0) && (preferredIndex < deviceList.Count))
            {
                var device = deviceList[preferredIndex];
                Global.LinphoneManager.SetVideoDevice(device);
                VideodeviceList.SelectedIndex = preferredIndex;
                Global.log.Info("LoadVideoDevice yes :" + device);
            }
            else
            {
                Global.LinphoneManager.SetVideoDevice(deviceList[0]);
                VideodeviceList.SelectedIndex = 0;
                Global.log.Info("LoadVideoDevice no:" + deviceList[0]);
            }
        }

        private async Task LoadChatroomAndPublicServiceAsync()
        {
            // Chatrooms finish loading before public service accounts are requested.
            await LoadChatroom();
            await LoadPublicServiceAccounts();
        }

        //显示申请数量
        private async Task ShowRequestNumAsync(int num)
        {
            try
            {
                // BeginInvoke queues the update on the UI thread at Background priority and
                // returns at once, so this try only covers queueing, not the update itself.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    // Zero or a negative count hides the badge and leaves the previous number in
                    // numText.
                    if (num <= 0)
                    {
                        this.numGird.Visibility = Visibility.Hidden;
                        return;
                    }
                    this.numText.Text = num.ToString();
                    this.numGird.Visibility = Visibility.Visible;
                }), DispatcherPriority.Background, new object[0]);
            }
            catch (Exception)
            {
            }
        }

        private async Task close()
        {
            try
            {
                this.avater.ImageSource = null;
                // Removing a newly built delegate works because delegate removal matches by target
                // and method, not by instance.
                Global.XMPPClient.XMPPLoginEvent -= new XMPPClinet.XMPPLoginEventHandler(this.XMPPConnectStatus);
                this.logintimer.Tick -= new EventHandler(this.LoginTimeOut);
                this.timer.Tick -= new EventHandler(this.TimerOut);
                // Handlers are detached first, so a Tick already queued cannot run LoginTimeOut or
                // TimerOut after teardown.
                this.logintimer.Stop();
                this.timer.Stop();
                this.ChatroomSubjectQueue.Clear();
            }
            catch (Exception)
            {
            }
        }

        #region 通用操作处理
        public async Task MuteBodyAsync(string mobile)
        {
            try
            {
                // The match ignores case. If two members share a mobile, SingleOrDefault throws,
                // and the catch below logs it.
                var member = VideoConfMemberList.SingleOrDefault(m => m.mobile.ToLower() == mobile.ToLower());
                if (member != null)
                {
                    // The conference number is the account text before "@", so "8001@host" becomes
                    // "8001". The check is > 0, so an account starting with "@" is used unchanged.
                    string username = Global.CurChatPage.CurrentAccount;
                    if (username.IndexOf("@") > 0)
                    {
                        username = username.Substring(0, username.IndexOf("@"));
                    }

                    // Members are addressed by their id (MemberID mode). The local speak flag
                    // changes only when the server returns 0.
                    var result = await Global.HttpClient.RequestMuteVideoConfUser(username, MyHttpClient.VideoMemberMode.MemberID, member.id);

                    if (result == 0)
                    {
                        // The member is looked up again by id after the await, in case the list
                        // changed during the request.
                        var m = VideoConfMemberList.FirstOrDefault(v => v.id == member.id);

                        if (m != null)
                        {
                            m.speak = false;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Global.log.Error("mute body failed,the reason is:" + err.Message);
            }
        }

        public async Task UnMuteBodyAsync(string mobile)
        {
            try
            {
                var member = VideoConfMemberList.SingleOrDefault(m => m.mobile.ToLower() == mobile.ToLower());
                if (member != null)
                {
                    string username = Global.CurChatPage.CurrentAccount;
                    if (username.IndexOf("@") > 0)
                    {
                        username = username.Substring(0, username.IndexOf("@"));
                    }

                    // Same flow as muting, but success sets speak back to true.
                    var result = await Global.HttpClient.RequestUnMuteVideoConfUser(username, MyHttpClient.VideoMemberMode.MemberID, member.id);

                    if (result == 0)
                    {
                        var m = VideoConfMemberList.FirstOrDefault(v => v.id == member.id);

                        if (m != null)
                        {
                            m.speak = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Global.log.Error("unMute body failed,the reason is:" + err.Message);
            }
        }

        public async Task KickUserAsync(string mobile)
        {
            try
            {
                // The lookup is case-insensitive, as in mute and unmute.
                var member = VideoConfMemberList.SingleOrDefault(m => m.mobile.ToLower() == mobile.ToLower());

                string username = Global.CurChatPage.CurrentAccount;
                if (username.IndexOf("@") > 0)
                {
                    username = username.Substring(0, username.IndexOf("@"));
                }

                var result = await Global.HttpClient.RequetKickVideoConfUser(username, MyHttpClient.VideoMemberMode.MemberID, member.id);

                if (result == 0)
                {
                    // Kicking the signed-in user runs the quit handler instead of removing the
                    // entry, so leaving follows the normal quit path.
                    if (member.mobile == Global.CurrentUserName)
                    {
                        quitMyselfBtn_Clicked_1(null);
                    }
                    else
                    {
                        // Other members are removed locally only after the server confirms with 0.
                        VideoConfMemberList.Remove(member);
                    }
                }
            }
            catch (Exception err)
            {
                Global.log.Error("kick member off failed,the reason is:" + err.Message);
            }
        }
        #endregion
        #region 视频会议操作
        /// <summary>
        /// 邀请人员发言
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public async Task ShareMemberVideoAsync(string mobile)
        {
            try
            {
                var member = VideoConfMemberList.SingleOrDefault(m => m.mobile.ToLower() == mobile.ToLower());

                // If the member already has the floor, a tip is shown and no request is sent.
                if (member.floor)
                {
                    MyMessageBox.Show(System.Windows.Application.Current.FindResource("CurrentUserVideoTip").ToString(), "", "");
                    return;
                }

                string confno = Global.CurChatPage.CurrentAccount;
                if (confno.IndexOf("@") > 0)
                {
                    confno = confno.Substring(0, confno.IndexOf("@"));
                }

                // The conference number is passed along so ShareMemberVideo can confirm the chat
                // still shows the same conference.
                await ShareMemberVideo(confno, member.mobile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Can be called directly with a conference number and a mobile. It does nothing unless
        /// confno1 equals the current chat account without its domain.
        /// </summary>
        public async Task ShareMemberVideo(string confno1, string mobile)
        {
            try
            {
                string current = Global.CurChatPage.CurrentAccount;
                if (current.IndexOf("@") > 0)
                {
                    current = current.Substring(0, current.IndexOf("@"));
                }

                if (current != confno1)
                {
                    return;
                }

                // This request names the member by account (UserAccount mode) with the mobile,
                // unlike the member-id mode used for mute and kick.
                var result = await Global.HttpClient.RquestShareVideoConf(current, MyHttpClient.VideoMemberMode.UserAccount, mobile);
                if (result == 0)
                {
                    // The floor is exclusive: it is cleared on everyone, then set on the matching
                    // member. If the mobile is not in the list, no one holds it locally.
                    foreach (var m in VideoConfMemberList)
                    {
                        m.floor = false;
                    }

                    // This match is exact and case-sensitive, unlike the lowercase lookups above.
                    var member1 = VideoConfMemberList.FirstOrDefault(m => m.mobile == mobile);
                    if (member1 != null)
                    {
                        member1.floor = true;
                    }
                }
            }
            catch (Exception err)
            {
                Global.log.Error("share video failed,the reason is:" + err.Message);
            }
        }
        #endregion

        private async Task openBrower(string uri)
        {
            try
            {
                this.browerGrid.Visibility = Visibility.Visible;
                // The FormsWebBrowser host is created on first use and reused afterwards. Its
                // WebBrowser is cached in browser for later navigations.
                if (fwb == null)
                {
                    fwb = new FormsWebBrowser(this.formbrowser);
                    this.browser = fwb.WebBrowser;
                }
                // The browser grid is shown first, then the page is navigated and the hosted
                // control made visible.
                this.browser.Navigate(uri);
                fwb.SetVisible(true);
            }
            catch (Exception)
            {
            }
        }
    }
}
