/*
 * Hosts a frame that switches between a dial panel and a SIP call page, and routes Linphone
 * call-state events into that frame. Every state change reaches the SIP page; an incoming invite
 * is first passed to AcceptConfig, reported to the main page and flashes the window before the
 * frame moves to the call page. The isInited flag makes sure the first Loaded event shows the dial
 * panel only if no call has already put the call page in the frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using renrovia.MyUserControl;
using renrovia.DialControl;
using LinphoneLibrary;

namespace renrovia
{
    /// <summary>
    /// DialPage.xaml 的交互逻辑
    /// </summary>
    public partial class DialPage :Page
    {
        /// <summary>
        /// Both child pages are created once and reused, so their state carries from one call to
        /// the next.
        /// </summary>
        private DialPanelPage dialPage = new DialPanelPage();
        private sipCallPage sipPage = new sipCallPage();
        /// <summary>
        /// Set by first load or by any call start, so a later Loaded event does not replace an
        /// active call page with the dial panel.
        /// </summary>
        bool isInited = false;
        public DialPage()
        {
            InitializeComponent();
            // From here every call-state change goes through the handler below.
            Global.LinphoneManager.LinphoneCallStateChangedEvent += LinphoneManager_LinphoneCallStateChangedEvent;
        }

        /// <summary>
        /// SIP call states arrive here (on the UI thread, from LinphoneManager.Iterator); an incoming
        /// call is classified and shown before the SIP page sees its state.
        /// </summary>
        private void LinphoneManager_LinphoneCallStateChangedEvent(object sender, gstate oldState, gstate newState, string callid)
        {
            if (newState == gstate.GSTATE_CALL_IN_INVITE)
            {
                AcceptConfig(callid);
                Global.MainPage.ReceiveCall();
                Global.FlashMyWindow(true);
            }
            // Runs for every state, the invite included, after the incoming-call steps above.
            OnCallStateChanged(oldState, newState, callid);
        }

        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (!isInited)
            {
                isInited = true;
                pageFrame.Navigate(dialPage);
            }
        }

        public void OnCallStateChanged(gstate oldstate, gstate newState, string callid)
        {
            if (newState == gstate.GSTATE_CALL_IN_INVITE)
            {
                if (!isInited)
                {
                    isInited = true;
                }
                // The call id is handed over before navigation and before the state update, so the
                // SIP page knows which call the update belongs to.
                sipPage.CallBody(callid);
                pageFrame.Navigate(sipPage);
            }
            sipPage.onCallStateChanged(newState, oldstate,callid);
        }
        public void StartSip(string currentCall)
        {
            if (!isInited)
            {
                isInited = true;
            }
            sipPage.InitMuteUI();
            sipPage.CallBody(currentCall);
            pageFrame.Navigate(sipPage);
        }
        public bool AcceptConfig(String callid)
        {
            return sipPage.AcceptConfig(callid);
        }

        public void StartVideo(string account)
        {
            isInited = true;
            sipPage.InitViedoUI(account);
            pageFrame.Navigate(sipPage);
        }
        /// <summary>
        /// Tears down the call UI in order: video first, then the dial panel is shown, then mute is
        /// ended.
        /// </summary>
        public void CancelSip()
        {
            Global.MainPage.CloseSingleVideo();
            pageFrame.Navigate(dialPage);
            Global.MainPage.MuteEnd();
        }

        public void CallbyMobile(String number,bool isAlert)
        {
            dialPage.NotifyCallMobile(number,isAlert);
        }
    }
}
