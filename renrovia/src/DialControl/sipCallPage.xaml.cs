/*
 * Drives the in-call page for one SIP call: it shows who is on the line, plays ring tones and
 * reacts to call-state changes from the Linphone wrapper. CallBody or InitViedoUI record the
 * current call and load the peer's name and avatar, and AcceptConfig picks a voice, single-video
 * or video-conference layout before the user answers. onCallStateChanged updates the status text
 * and, once a call ends or fails, tears the page down after a two-second pause, passing the number
 * of an outgoing call to Global.DialPage.CallbyMobile. The flags isended and isCallOut are shared
 * by the button handlers and the state handler so that teardown runs only once per call.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using LinphoneLibrary;
using System.IO;
using Microsoft.Win32;
using CoreAudioApi;
using renrovia.MyUserControl;
using System.Threading.Tasks;

namespace renrovia.DialControl
{
    /// <summary>
    /// sipCall.xaml 的交互逻辑
    /// </summary>
    public partial class sipCallPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Raw SIP call id of the active call; it is set by CallBody and cleared to empty whenever
        /// the call is cancelled, accepted as a conference, or ends or fails.
        /// </summary>
        public string currentCall = string.Empty;
        /// <summary>
        /// One shared player for both the incoming ring and the ringback tone, so any state that
        /// stops ringing only has to stop this instance.
        /// </summary>
        System.Media.SoundPlayer sp = new System.Media.SoundPlayer();
        /// <summary>
        /// Set when the outgoing INVITE is sent; at end or failure it selects the branch that calls
        /// CallbyMobile instead of only closing the page.
        /// </summary>
        bool isCallOut;
        /// <summary>
        /// True when AcceptConfig recognised the incoming call id as a video conference; acceptBtn
        /// then joins the conference chat instead of taking a normal call.
        /// </summary>
        private bool _isVideoConf;
        /// <summary>
        /// Guards teardown so the panel reset and the delayed CancelSip run only once per call,
        /// even if the cancel button and a later END or ERROR event both arrive.
        /// </summary>
        private bool isended;
        private MMDevice defaultDevice;
        /// <summary>
        /// Tracks whether the DTMF dial panel or the notification panel is showing; the two panels
        /// are always toggled as opposites.
        /// </summary>
        private bool isDialPanelOpen;
        bool _isvideo;
        /// <summary>
        /// Conference chat id taken from the call id by AcceptConfig.
        /// </summary>
        private string chatId = string.Empty;
        /// <summary>
        /// False means video is currently on; changeBtn_Click passes this value to
        /// UpdateVideoEnabled and then flips it.
        /// </summary>
        bool isVideoDisabled;
        public sipCallPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Local hang-up: it marks the call ended first, so the END event that follows skips the
        /// panel reset and the redial, and then it rejects the call through Linphone and closes the
        /// SIP page.
        /// </summary>
        private void cancelCllBtn_Clicked_1(object sender, RoutedEventArgs e)
        {
            isended = true;
            isCallOut = false;
            isDialPanelOpen = false;
            currentCall = string.Empty;
            dialPanel.Visibility = System.Windows.Visibility.Hidden;
            notifyPanel.Visibility = System.Windows.Visibility.Visible;

            Global.LinphoneManager.RejectCall(null);

            Global.DialPage.CancelSip();

            Global.log.OperationInfo(1, "254006", 0, "/DialPanel", "/DialPanel/SipCall", null);
        }


        /// <summary>
        /// 所有呼叫状态变化的统一处理函数
        /// </summary>
        /// <param name="newState"></param>
        /// <param name="oldState"></param>
        public async Task onCallStateChanged(gstate newState, gstate oldState, string callid)
        {
            // Each case only touches the UI and the flags; ringing tones are started with Task.Run
            // so the handler returns at once.
            switch (newState)
            {
                case gstate.GSTATE_CALL_IDLE:
                    {
                    }
                    break;
                case gstate.GSTATE_CALL_OUT_INVITE:
                    {
                        isended = false;
                        statusDescText.Text = (string)Application.Current.FindResource("IsCalling");
                        acceptBtn.Visibility = System.Windows.Visibility.Hidden;

                        isCallOut = true;
                    }
                    break;
                case gstate.GSTATE_CALL_OUT_CONNECTED:
                    {
                        // Stops the ringback tone that OUT_RINGING started.
                        sp.Stop();
                        if (_isvideo)
                        {
                            statusDescText.Text = (string)Application.Current.FindResource("IsVideo");
                        }
                        else
                        {
                            statusDescText.Text = (string)Application.Current.FindResource("IsPhone");
                        }
                        Global.MainPage.SingleVideoVisibility(System.Windows.Visibility.Visible);
                        Global.FlashMyWindow(false);
                    }
                    break;
                case gstate.GSTATE_CALL_IN_INVITE:
                    {
                        isended = false;
                        if (_isvideo)
                        {
                            statusDescText.Text = (string)Application.Current.FindResource("VideoInvited");
                        }
                        else
                        {
                            statusDescText.Text = (string)Application.Current.FindResource("VoiceInvited");
                        }
                        acceptBtn.Visibility = System.Windows.Visibility.Visible;
                        // Ringing runs on a worker task and keeps going until a CONNECTED, END or
                        // ERROR state calls sp.Stop.
                        Task.Run(() => PlayIncomingRingTone());
                    }
                    break;
                case gstate.GSTATE_CALL_IN_CONNECTED:
                    {
                        sp.Stop();
                        if (_isvideo)
                        {
                            statusDescText.Text = (string)Application.Current.FindResource("IsVideo");
                        }
                        else
                        {
                            statusDescText.Text = (string)Application.Current.FindResource("IsPhone");
                        }
                        Global.MainPage.SingleVideoVisibility(System.Windows.Visibility.Visible);
                        Global.FlashMyWindow(false);
                    }
                    break;
                case gstate.GSTATE_CALL_ERROR:
                    {
                        sp.Stop();
                        if (sp.IsLoadCompleted)
                        {
                            sp.Stop();
                        }

                        // Takes the bare number out of the call id. For example,
                        // "sip:1002*8001@host" becomes "sip:1002*8001" after the '@' cut and
                        // "8001" after the last-'*' cut. With no '*', as in "sip:8001@host", the
                        // "sip:" cut yields "8001". An '@' at index 0 is not cut.
                        string confno = currentCall;
                        if (confno.IndexOf("@") > 0)
                        {
                            confno = confno.Substring(0, confno.IndexOf("@"));
                        }
                        if (confno.LastIndexOf("*") >= 0)
                        {
                            confno = confno.Substring(confno.LastIndexOf("*") + 1);
                        }
                        if (confno.IndexOf("sip:") >= 0)
                        {
                            confno = confno.Substring(confno.IndexOf("sip:") + 4);
                        }

                        currentCall = string.Empty;
                        statusDescText.Text = (string)Application.Current.FindResource("CallFailed");
                        // Runs only if the user did not already cancel; cancelCllBtn_Clicked_1
                        // sets isended, so this block is skipped after a local hang-up.
                        if (!isended)
                        {
                            isDialPanelOpen = false;
                            dialPanel.Visibility = System.Windows.Visibility.Hidden;
                            notifyPanel.Visibility = System.Windows.Visibility.Visible;
                            isended = true;

                            // Outgoing failure: after two seconds it closes the SIP page and hands
                            // the number to CallbyMobile with true (the END case passes false).
                            // The await keeps this handler pending for those two seconds.
                            if (isCallOut)
                            {
                                isCallOut = false;
                                await Task.Delay(2000);
                                Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                                {
                                    Global.DialPage.CancelSip();

                                    Global.DialPage.CallbyMobile(confno, true);
                                }));
                            }
                            else
                            {
                                // Incoming failure: the delay runs on a background task, so the
                                // handler returns immediately, and the page closes two seconds
                                // later on the UI thread.
                                Task.Run(async () =>
                                {
                                    await Task.Delay(2000);
                                    Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                                    {
                                        Global.DialPage.CancelSip();
                                        Global.FlashMyWindow(false);
                                    }));
                                });
                            }
                        }
                        // Runs even when isended was already set, so the video window is closed on
                        // every failure or end of a video call.
                        if (Global.LinphoneManager.isVedio)
                        {
                            Global.MainPage.quitMyselfBtn_Clicked_1(null);
                        }
                    }
                    break;
                case gstate.GSTATE_CALL_OUT_RINGING:
                    {
                        // Ringback uses the same sound file and player as the incoming ring.
                        Task.Run(() => PlayRingbackTone());
                    }
                    break;
                case gstate.GSTATE_CALL_END:
                    {
                        sp.Stop();
                        if (sp.IsLoadCompleted)
                        {
                            sp.Stop();
                        }

                        // Same number extraction as the ERROR case, for example "sip:8001@host"
                        // gives "8001".
                        string confno = currentCall;
                        if (confno.IndexOf("@") > 0)
                        {
                            confno = confno.Substring(0, confno.IndexOf("@"));
                        }
                        if (confno.LastIndexOf("*") >= 0)
                        {
                            confno = confno.Substring(confno.LastIndexOf("*") + 1);
                        }
                        if (confno.IndexOf("sip:") >= 0)
                        {
                            confno = confno.Substring(confno.IndexOf("sip:") + 4);
                        }

                        currentCall = string.Empty;
                        statusDescText.Text = (string)Application.Current.FindResource("HangUp");
                        if (!isended)
                        {
                            isDialPanelOpen = false;
                            dialPanel.Visibility = System.Windows.Visibility.Hidden;
                            notifyPanel.Visibility = System.Windows.Visibility.Visible;
                            isended = true;

                            // Outgoing call ended by the peer: after two seconds the page closes
                            // and CallbyMobile is called with false.
                            if (isCallOut)
                            {
                                isCallOut = false;
                                await Task.Delay(2000);
                                Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                                {
                                    isCallOut = false;
                                    Global.DialPage.CancelSip();

                                    Global.DialPage.CallbyMobile(confno, false);
                                }));
                            }
                            else
                            {
                                Task.Run(async () =>
                                {
                                    await Task.Delay(2000);
                                    Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                                    {
                                        Global.DialPage.CancelSip();
                                        Global.FlashMyWindow(false);
                                    }));
                                });
                            }
                        }
                        if (Global.LinphoneManager.isVedio)
                        {
                            Global.MainPage.quitMyselfBtn_Clicked_1(null);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fetches the account's avatar over HTTP, shows it and stores it under
        /// ResourceDir\avaterImage\ named by account and photo type, then records the path in
        /// SQLite. It returns false when the request status is not 0 or the file write throws.
        /// </summary>
        async Task<bool> DownloadAvater(string account)
        {
            bool ret = true;
            try
            {
                MyHttpClient.DownloadPhotoEventArgs e = await Global.HttpClient.RequestDownloadAvaterAsyn(account,1);
                if ((e != null) && (e.Status == 0))
                {
                    string target = Global.ResourceDir + @"avaterImage\" + account + "." + e.PhotoType;//得到头像存放的位置
                    ImageSource tmp = null;

                    // If an older copy exists, it is shown first. The loop tries up to four loads
                    // (count 0 to 3), waiting two seconds after each null result. A load that
                    // throws shows the default avatar instead.
                    if (File.Exists(target))
                    {
                        for (int count = 0; count <= 3; count++)
                        {
                            try
                            {
                                tmp = Global.GetImageSource(target, -1, -1);
                                if (tmp != null)
                                {
                                    break;
                                }
                                await Task.Delay(2000);
                            }
                            catch (Exception)
                            {
                                tmp = Global.AvaterManager.GetDefaultAvater();
                                break;
                            }
                        }
                    }

                    if (tmp != null)
                    {
                        pic.Source = tmp;
                    }

                    try
                    {
                        // FileMode.Create truncates any existing file, so the downloaded Base64
                        // content fully replaces the old image before it is reloaded into pic.
                        FileStream fs = new FileStream(target, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                        if (fs != null)
                        {
                            var bytes = Convert.FromBase64String(e.PhotoContent);
                            await fs.WriteAsync(bytes, 0, bytes.Count());
                            await fs.FlushAsync();
                            fs.Close();
                            fs.Dispose();
                            tmp = Global.GetImageSource(target, -1, -1);
                            if (tmp != null)
                            {
                                pic.Source = tmp;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.log.Error("download the myself image failed,the reason is:" + ex.Message);
                        ret = false;
                        return ret;
                    }
                    // Reached only after a successful write, so SQLite only stores paths whose
                    // file was just rewritten.
                    Global.SQLiteClient.InsertAvater(account, target, null);
                }
                else
                {
                    ret = false;
                    return ret;
                }
            }
            catch (Exception e)
            {
                Global.log.Error("download myself avater failed,the reason is:" + e.Message);
            }
            return ret;
        }
        /// <summary>
        /// 加载人员信息
        /// </summary>
        private async Task LoadPersonalInfo(string account)
        {
            try
            {
                // A leading '9' is dropped before lookup, for example "98001" becomes "8001".
                if (account.StartsWith("9"))
                {
                    account = account.Substring(1, account.Length - 1);
                }
                // Name fallback order: company contact name from SQLite, then the HTTP nickname
                // when the status is 0, then the account string itself, so name.Text is never left
                // empty unless an exception interrupts.
                pic.Source = Global.AvaterManager.GetAvaterImage(account);
                name.Text = Global.SQLiteClient.QueryCompanyContactName(account);
                if (string.IsNullOrEmpty(name.Text))
                {
                    MyHttpClient.RequestNicknameEventArgs e = Global.HttpClient.RequestQueryNicknameAsyn(account);
                    if (e.status == 0)
                    {
                        name.Text = e.nickname;
                    }
                }

                if (string.IsNullOrEmpty(name.Text))
                {
                    name.Text = account;
                }
            }
            catch (Exception e)
            {
                Global.log.Error("sipCallPage LoadPersonalInfo error:" + e.StackTrace);
            }
        }


        /// <summary>
        /// Prepares the page for a new call: it stores the id, resets the mute, video and dial
        /// toggles, unmutes the default multimedia output device, clears the old peer display and
        /// loads the peer's info from the number taken out of the id.
        /// </summary>
        public void CallBody(string Callid)
        {
            currentCall = Callid;
            muteBtn.IsChecked = false;
            changeBtn.IsChecked = false;
            dialBtn.IsChecked = false;

            MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
            defaultDevice = devEnum.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
            // The mute button changes the system output mute, so it is turned off here to match
            // muteBtn being unchecked.
            defaultDevice.AudioEndpointVolume.Mute = false;

            pic.Source = null;
            name.Text = string.Empty;
            string callin = Callid;
            // Same extraction as in onCallStateChanged, for example "sip:1002*8001@host" gives
            // "8001".
            if (callin.IndexOf("@") > 0)
            {
                callin = callin.Substring(0, callin.IndexOf("@"));
            }
            if (callin.LastIndexOf("*") >= 0)
            {
                callin = callin.Substring(callin.LastIndexOf("*") + 1);
            }
            if (callin.IndexOf("sip:") >= 0)
            {
                callin = callin.Substring(callin.IndexOf("sip:") + 4);
            }

            LoadPersonalInfo(callin);
        }

        /// <summary>
        /// Toggles mute on the current default playback device rather than the microphone. The
        /// device is looked up again on each click in case the default changed. If that fails, the
        /// toggle is flipped back so the button matches the real state.
        /// </summary>
        private void muteBtn_Clicked_1(object sender, RoutedEventArgs e)
        {
            try
            {
                MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
                defaultDevice = devEnum.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
                defaultDevice.AudioEndpointVolume.Mute = !defaultDevice.AudioEndpointVolume.Mute;
            }
            catch
            {
                muteBtn.IsChecked = !muteBtn.IsChecked.Value;
            }
        }

        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Video conference path: it resets the call state like a cancel, closes the SIP page,
        /// switches to the conference chat or opens it if ChangeChat returns false, adds the
        /// conference to that chat and only then accepts the SIP call.
        /// </summary>
        private void acceptBtn_Clicked_1(object sender, RoutedEventArgs e)
        {
            if (_isVideoConf)
            {
                isended = true;
                isCallOut = false;
                isDialPanelOpen = false;
                currentCall = string.Empty;
                dialPanel.Visibility = System.Windows.Visibility.Hidden;
                Global.DialPage.CancelSip();
                bool isChated = Global.MessageCenterPage.ChangeChat(chatId);
                if (!isChated)
                {
                    Global.MainPage.webGrid.Children.Clear();
                    Global.MainPage.ChatWithBody(chatId + "@conference.im.chat.example", true, "",false, true);
                }
                
                Global.CurChatPage.AddConf(true);

                Global.LinphoneManager.AcceptCall(null);
                Global.log.OperationInfo(1, "254005", 0, "/DialPanel", "/DialPanel/SipCall", null);
                return;
            }
            // Normal call: the video area is shown before AcceptCall, and the logged code depends
            // on whether the call is video.
            Global.MainPage.SingleVideoVisibility(Visibility.Visible);

            Global.LinphoneManager.AcceptCall(null);
            acceptBtn.Visibility = System.Windows.Visibility.Hidden;

            if (_isvideo)
            {
                Global.log.OperationInfo(1, "254004", 0, "/DialPanel", "/DialPanel/SipCall", null);
            }
            else
            {
                Global.log.OperationInfo(1, "254003", 0, "/DialPanel", "/DialPanel/SipCall", null);
            }
        }

        /// <summary>
        /// SoundPlayer.Play plays once on its own thread; it is called through Task.Run from the
        /// IN_INVITE state.
        /// </summary>
        private void PlayIncomingRingTone()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;

            sp.SoundLocation = path + @"sound\toy-mono.wav";
            sp.Play();
        }

        /// <summary>
        /// Uses the same file as the incoming ring; it is started from the OUT_RINGING state.
        /// </summary>
        private void PlayRingbackTone()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;

            sp.SoundLocation = path + @"sound\toy-mono.wav";
            sp.Play();
        }

        #region 拨号盘代码
        /// <summary>
        /// Keypad handlers send DTMF in the usual phone layout: buttons 1 to 9 send their digit, 10
        /// sends '*', 11 sends '0' and 12 sends '#'.
        /// </summary>
        private void num1_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('1');
        }
        private void num2_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('2');
        }
        private void num3_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('3');
        }
        private void num4_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('4');
        }
        private void num5_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('5');
        }
        private void num6_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('6');
        }
        private void num7_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('7');
        }
        private void num8_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('8');
        }
        private void num9_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('9');
        }
        private void num10_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('*');
        }
        private void num11_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('0');
        }
        private void num12_Clicked_1(object sender)
        {
            Global.LinphoneManager.sendDtmf('#');
        }

        /// <summary>
        /// Switches between the DTMF pad and the notification panel, which are never visible
        /// together.
        /// </summary>
        private void dialBtn_Clicked_1(object sender, RoutedEventArgs e)
        {
            isDialPanelOpen = !isDialPanelOpen;
            if (isDialPanelOpen)
            {
                dialPanel.Visibility = System.Windows.Visibility.Visible;
                notifyPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                dialPanel.Visibility = System.Windows.Visibility.Hidden;
                notifyPanel.Visibility = System.Windows.Visibility.Visible;
            }

        }
        #endregion

        /// <summary>
        /// Voice-only layout: the DTMF pad button is shown and the camera toggle is hidden.
        /// </summary>
        public  void InitMuteUI()
        {
            dialBtn.Visibility = System.Windows.Visibility.Visible;
            changeBtn.Visibility = System.Windows.Visibility.Hidden;
            _isvideo = false;
        }

        /// <summary>
        /// Places an outgoing video call: it sets up the single video window, starts the call
        /// through LinphoneManager.CallBody and passes the returned call id to CallBody. _isvideo
        /// is set after CallBody because CallBody does not read it.
        /// </summary>
        public void InitViedoUI(string account)
        {
            isVideoDisabled = false;
            dialBtn.Visibility = System.Windows.Visibility.Hidden;
            changeBtn.Visibility = System.Windows.Visibility.Visible;

            Global.MainPage.SetSingleVideo();
            string ret = Global.LinphoneManager.CallBody(account, true, true, "");

            CallBody(ret);
            _isvideo = true;
        }

        /// <summary>
        /// Hides the call's video area and asks MainPage to show the minimised frame, telling it
        /// whether this is a video call.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Global.MainPage.SingleVideoVisibility(Visibility.Collapsed);
            Global.MainPage.MinVideoFrame(_isvideo);
        }

        /// <summary>
        /// Chooses the layout for an incoming call and returns whether it is video. A conference is
        /// detected when characters 1 and 2 of the id are "3*". For example,
        /// "\"3*room42\"&lt;sip:x@host&gt;" splits on '"' into "3*room42", whose part after the
        /// first '*' gives chatId "room42".
        /// </summary>
        public bool AcceptConfig(string callid)
        {
            minBtn.Visibility = Visibility.Visible;
            _isVideoConf = false;
            if (!string.IsNullOrEmpty(callid) && callid.Length > 3 && callid.Substring(1, 2) == "3*")
            {
                string[] callidParts = callid.Split('"');
                chatId = callidParts[1].Split('*')[1];
                _isVideoConf = true;
            }
            isVideoDisabled = false;
            // Conferences hide the minimise button and open the conference window. Otherwise,
            // GetVideostatus decides between single video and voice.
            if (_isVideoConf)
            {
                minBtn.Visibility = Visibility.Collapsed;
                dialBtn.Visibility = System.Windows.Visibility.Hidden;
                changeBtn.Visibility = System.Windows.Visibility.Visible;
                _isvideo = true;
                Global.MainPage.InitvideoConfWindow();
            }
            else if (Global.LinphoneManager.GetVideostatus())
            {
                Global.MainPage.SetSingleVideo();

                dialBtn.Visibility = System.Windows.Visibility.Hidden;
                changeBtn.Visibility = System.Windows.Visibility.Visible;
                _isvideo = true;
            }
            else
            {
                dialBtn.Visibility = System.Windows.Visibility.Visible;
                changeBtn.Visibility = System.Windows.Visibility.Hidden;
                _isvideo = false;
            }
            return _isvideo;
        }

        /// <summary>
        /// Passes the current isVideoDisabled value to UpdateVideoEnabled: the first click sends
        /// false and hides the video, the next sends true and shows it again. The flag is flipped
        /// only after the call succeeds, and on an exception the toggle button is reverted instead.
        /// </summary>
        private void changeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Global.LinphoneManager.UpdateVideoEnabled(isVideoDisabled, isVideoDisabled);

                if (isVideoDisabled)
                {
                    Global.MainPage.SingleVideoVisibility(Visibility.Visible);
                }
                else
                {
                    Global.MainPage.SingleVideoVisibility(Visibility.Collapsed);
                }

                isVideoDisabled = !isVideoDisabled;
            }
            catch (Exception)
            {
                changeBtn.IsChecked = !changeBtn.IsChecked.Value;
            }
        }
    }
}
