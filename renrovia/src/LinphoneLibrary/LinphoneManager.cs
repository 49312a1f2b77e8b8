/*
 * Wraps a native SIP and video library loaded from libsipua3.dll behind one manager object.
 * InitManager installs a log hook and a callback table and creates the core; after that the host
 * must keep calling Iterator so the native side can do its work and fire the callbacks. Register,
 * CallBody, AcceptCall, RejectCall and the video methods forward to native calls on one static
 * core handle, and most of them return early while IsInited is false. Native general-state and
 * invite callbacks are turned into the managed events declared first. The currentCall string
 * carries the call's address between dialing, incoming invites and hang-up.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading;
using renrovia;

#pragma warning disable 0067
namespace LinphoneLibrary{

    #region Delegate
    /// <summary>
    /// Holds the per-instance callback table, log delegate and call state, while the core handle
    /// itself is static and so shared by every instance.
    /// </summary>
    public class LinphoneManager
    {
       

        #region Event handler
        /// <summary>
        /// Every call event handler receives the previous state and the address string of the call
        /// held in currentCall at the moment the event is raised.
        /// </summary>
        public delegate void LinphoneCallConnectedHandler(object sender, gstate oldState, string callid);
        public event LinphoneCallConnectedHandler LinphoneCallConnected;

        /// <summary>
        /// Raises LinphoneCallConnected only when at least one handler is attached. The other On*
        /// raisers below follow the same null-check-then-invoke pattern.
        /// </summary>
        protected void OnCallConnected(gstate oldState, string callid)
        {
            if (LinphoneCallConnected != null)
            {
                LinphoneCallConnected(this, oldState, callid);
            }
        }

        public delegate void LinphoneCallClosedHandler(object sender, gstate oldState, string callid);
        public event LinphoneCallClosedHandler LinphoneCallClosedEvent;
        protected void OnCallClosed(gstate oldState, string callid)
        {
            if (LinphoneCallClosedEvent != null)
            {
                LinphoneCallClosedEvent(this, oldState, callid);
            }
        }

        public delegate void LinphoneCallRingHandler(object sender, gstate oldState, string callid);
        public event LinphoneCallRingHandler LinphoneCallRingEvent;
        protected void OnCallRing(gstate oldState, string callid)
        {
            if(LinphoneCallRingEvent != null)
            {
                LinphoneCallRingEvent(this, oldState, callid);
            }
        }

        public delegate void LinphoneCallErrorHandler(object sender, gstate oldState, string callid);
        public event LinphoneCallErrorHandler LinphoneCallErrorEvent;
        protected void OnCallError(gstate oldState,string callid)
        {
            if(LinphoneCallErrorEvent != null)
            {
                LinphoneCallErrorEvent(this, oldState, callid);
            }
        }

        public delegate void LinphoneCallStateChangedHandler(object sender,gstate oldState,gstate newState,string callid);
        public event LinphoneCallStateChangedHandler LinphoneCallStateChangedEvent;
        protected void OnCallStateChanged(gstate oldState,gstate newState,string callid)
        {
            if(LinphoneCallStateChangedEvent != null)
            {
                LinphoneCallStateChangedEvent(this, oldState, newState, callid);
            }
        }

        /// <summary>
        /// Static so the delegate in logFunc does not hold an instance. It is handed to the native
        /// side once, through SetLogHandler during InitManager.
        /// </summary>
        private static void LogHandler(OrtpLogLevel lev,IntPtr fmt,IntPtr args)
        {
            // Only error, fatal and warning levels read anything; all other levels return
            // immediately.
            // The argument list is not walked: its entries follow the format string and need not
            // be pointers.
            if(lev == OrtpLogLevel.ORTP_ERROR || lev == OrtpLogLevel.ORTP_FATAL || lev == OrtpLogLevel.ORTP_WARNING)
            {
                Marshal.PtrToStringAnsi(fmt);
            }
        }

     

        /// <summary>
        /// These V3_4 handlers fill slots of the callback table in InitManager so that each slot
        /// points at a managed function. Except for the general-state and invite handlers, they
        /// ignore their arguments.
        /// </summary>
        private void AuthInfoRequestedV3_4(IntPtr lc, IntPtr realm, IntPtr username)
        {
        }

        private void BuddyInfoUpdatedV3_4(IntPtr lc, IntPtr lf)
        {
        }

        private void ByeReceivedCbV3_4(IntPtr lc, IntPtr from)
        {
        }

        private void CallLogUpdatedV3_4(IntPtr lc, IntPtr newcl)
        {
        }

        private void DisplayMessageCbV3_4(IntPtr lc, IntPtr message)
        {
        }

        private void DisplayQuestionCbV3_4(IntPtr lc, IntPtr message)
        {
        }

        private void DisplayStatusCbV3_4(IntPtr lc, IntPtr message)
        {
        }

        private void DisplayUrlCbV3_4(IntPtr lc, IntPtr message, IntPtr url)
        {
        }

        private void DisplayWarningCbV3_4(IntPtr lc, IntPtr message)
        {
        }

        private void DtmfReceivedV3_4(IntPtr lc, int dtmf)
        {
        }

        /// <summary>
        /// Maps the native general state onto the managed events. Connected first raises
        /// LinphoneCallConnected and then falls through to the state-changed event. Call end raises
        /// LinphoneCallClosedEvent with the finished call's address and then clears currentCall, so
        /// the state-changed event that follows carries an empty string. An incoming invite returns
        /// without any event, because InviteReceivedCbV3_4 reports it instead.
        /// </summary>
        private void GeneralStateChangeV3_4(IntPtr lc, ref LinphoneGeneralState gstate)
        {
            switch (gstate.new_state)
            {
                case LinphoneLibrary.gstate.GSTATE_CALL_OUT_CONNECTED:
                    this.OnCallConnected(gstate.old_state, currentCall);
                    break;

                case LinphoneLibrary.gstate.GSTATE_CALL_END:
                    this.OnCallClosed(gstate.old_state, currentCall);   
                    // Cleared after OnCallClosed has already received the call address; swapping
                    // the two lines would hand the closed event an empty id.
                    currentCall = string.Empty;
                    break;
                case LinphoneLibrary.gstate.GSTATE_CALL_IN_INVITE:
                    return;
            }
            this.OnCallStateChanged(gstate.old_state, gstate.new_state , currentCall);
        }

        /// <summary>
        /// Records the caller's address, read as an ANSI string, as the current call. It raises
        /// only the state-changed event, with GSTATE_CALL_IN_INVITE as both the old and the new
        /// state.
        /// </summary>
        private void InviteReceivedCbV3_4(IntPtr lc, IntPtr from)
        {
            currentCall = Marshal.PtrToStringAnsi(from);
            this.OnCallStateChanged(gstate.GSTATE_CALL_IN_INVITE, gstate.GSTATE_CALL_IN_INVITE, currentCall);
        }

        private void MediaQualityMonitorV3_4(IntPtr lc, int jitter, float packet_lost)
        {
        }

        private void NetworkQualityMonitorV3_4(IntPtr lc, int ms)
        {
        }

        private void NewUnknownSubscriberCbV3_4(IntPtr lc, IntPtr lf, IntPtr url)
        {
        }

        private void NotifyPresenceReceivedCbV3_4(IntPtr lc, IntPtr fid)
        {
        }

        private void NotifyReceivedCbV3_4(IntPtr lc, IntPtr newcl)
        {
        }

        private void ReferReceivedV3_4(IntPtr lc, IntPtr refer_to)
        {
        }

        private void ShowInterfaceCbV3_4(IntPtr lc)
        {
        }

        private void TextMessageReceivedV3_4(IntPtr lc, IntPtr room, IntPtr from, IntPtr message)
        {
        }

        private void GlobalStateChanged(IntPtr lc, int gstate, IntPtr message)
        {
        }

        private void RegistrationStateChanged(IntPtr lc, IntPtr cfg, LinphoneRegistrationState cstate, IntPtr message)
        {
        }

        private void CallStateChanged(IntPtr lc, IntPtr call, LinphoneCallState stats, IntPtr message)
        {
        }

        private void NotifyPresenceReceived(IntPtr lc, IntPtr lf)
        {
        }

        private void NewSubscriptionRequested(IntPtr lc, IntPtr lf, IntPtr url)
        {
        }

        private void AuthInfoRequested(IntPtr lc, IntPtr realm, IntPtr username, IntPtr domain)
        {
        }

        private void CallLogUpdated(IntPtr lc, IntPtr newcl)
        {
        }

        private void IsComposingReceived(IntPtr lc, IntPtr room)
        {
        }

        private void DtmfReceived(IntPtr lc, IntPtr call, int dtmf)
        {
        }

        private void ReferReceived(IntPtr lc, IntPtr refer_to)
        {
        }

        private void CallEncryptionChanged(IntPtr lc, IntPtr call, bool on, IntPtr authentication_token)
        {
        }

        private void TransferStateChanged(IntPtr lc, IntPtr call, LinphoneCallState new_call_state)
        {
        }

        private void BuddyInfoUpdated(IntPtr lc, IntPtr lf)
        {
        }

        private void CallStatsUpdated(IntPtr lc, IntPtr call, IntPtr stats)
        {
        }

        private void InfoReceived(IntPtr lc, IntPtr call, IntPtr msg)
        {
        }

        private void SubscriptionStateChanged(IntPtr lc, IntPtr lev, LinphoneSubscriptionState state)
        {
        }

        private void NotifyReceived(IntPtr lc, IntPtr lev, IntPtr notified_event, IntPtr body)
        {
        }

        private void ConfiguringStatus(IntPtr lc, int status, IntPtr message)
        {
        }

        private void DisplayStatus(IntPtr lc, IntPtr message)
        {
        }

        private void DisplayMessage(IntPtr lc, IntPtr message)
        {
        }

        private void DisplayWarning(IntPtr lc, IntPtr message)
        {
        }

        private void DisplayUrl(IntPtr lc, IntPtr message, IntPtr url)
        {
        }

        private void ShowInterface(IntPtr lc)
        {
        }

        /// <summary>
        /// Filled with delegates in InitManager and passed by ref to linphone_core_new. Keeping the
        /// table and logFunc in instance fields keeps those delegates reachable for as long as this
        /// manager lives.
        /// </summary>
        private LinphoneCoreVTableV3_4 table = new LinphoneCoreVTableV3_4();
        private OrtpLogFunc logFunc = new OrtpLogFunc(LogHandler);
        #endregion

        /// <summary>
        /// Set by Register to the first IP address that DNS returns for the SIP host, in its dotted
        /// text form.
        /// </summary>
        public string Regaddr = string.Empty;



		#region DLL Interface
		/// <summary>
		/// Every import uses the cdecl convention. Managed strings are passed as UTF-8 byte arrays,
		/// and native strings are read back with Marshal.PtrToStringAnsi.
		/// </summary>
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_core_enable_logs_with_cb(OrtpLogFunc logfunc);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr linphone_core_new(ref LinphoneCoreVTableV3_4 vtable, byte[] config_path, byte[] factory_config_path, IntPtr userdata);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void linphone_core_iterate(IntPtr lc);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void linphone_core_destroy(IntPtr lc);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr linphone_proxy_config_new();
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_proxy_config_expires(IntPtr config, int val);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr linphone_address_new(byte[] addr);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr linphone_auth_info_new(byte[] username, byte[] userid , byte[] passwd, byte[] ha1, byte[] realm, byte[] domain);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr linphone_address_get_username(IntPtr u);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_core_add_auth_info(IntPtr lc, IntPtr info);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_proxy_config_set_identity(IntPtr obj, byte[] identity);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr linphone_address_get_domain(IntPtr u);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_proxy_config_set_server_addr(IntPtr obj, byte[] server_addr);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_proxy_config_enable_register(IntPtr obj, bool val);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_core_add_proxy_config(IntPtr lc, IntPtr cfg);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_core_set_default_proxy(IntPtr lc, IntPtr config);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_address_destroy(IntPtr u);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr linphone_core_get_video_device(IntPtr lc);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr linphone_core_get_video_devices(IntPtr lc);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int linphone_core_set_video_device(IntPtr lc, byte[] id);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void linphone_core_set_playback_gain_db(IntPtr lc, float gaindb);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_proxy_config_normalize_number(IntPtr proxy, byte[] username, byte[] result, int result_len);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_core_get_default_proxy(IntPtr lc, out IntPtr config);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr linphone_core_get_identity(IntPtr lc);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_address_set_display_name(IntPtr u, byte[] display_name);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_address_set_username(IntPtr uri, byte[] username);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr linphone_address_as_string(IntPtr u);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int linphone_core_invite(IntPtr lc, byte[] url);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int linphone_core_invite_address(IntPtr lc, IntPtr addr);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void linphone_core_enable_video(IntPtr lc, bool vcap_enabled, bool display_enabled);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern bool linphone_proxy_config_is_registered(IntPtr lc);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void linphone_core_send_dtmf(IntPtr lc, char c);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int linphone_core_get_local_video_image(IntPtr lc, out IntPtr data);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_core_get_video_flag(IntPtr lc);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern long linphone_core_get_native_video_window_id(IntPtr lc);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_core_set_native_video_window_id(IntPtr lc, long id);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern long linphone_core_get_native_preview_window_id(IntPtr lc);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void linphone_core_set_native_preview_window_id(IntPtr lc, long id);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern void linphone_core_clear_all_auth_info(IntPtr lc);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void linphone_core_clear_proxy_config(IntPtr lc);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_core_terminate_call(IntPtr lc, byte[] the_call);
        [DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_core_accept_call(IntPtr lc, byte[] the_call);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int linphone_core_update(IntPtr lc, bool enableDisplay, bool enableCapture);
		[DllImport("libsipua3.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int linphone_core_set_preferred_video_size_by_name(IntPtr lc, string name);
        #endregion

		/// <summary>
		/// Static, so one native core is shared by all LinphoneManager instances, and a second
		/// InitManager call overwrites the handle. It stays zero until linphone_core_new succeeds.
		/// </summary>
		private static IntPtr linphoneCore = IntPtr.Zero;
        private static string config_file = "libsipua2.ini";
        /// <summary>
        /// The user config and the factory config point at the same file name.
        /// </summary>
        private static string factoryConfig = "libsipua2.ini";

        /// <summary>
        /// Per-instance flag checked by most public methods. It becomes true once linphone_core_new
        /// returns without throwing, even if the handle is zero; the return value of InitManager is
        /// what reports a zero handle.
        /// </summary>
        public bool IsInited = false;
        /// <summary>
        /// Read on every pass of the polling loop in GetVideoImg, so clearing it from another
        /// thread ends that loop.
        /// </summary>
        public bool isVedio;
        /// <summary>
        /// Address string of the active call. CallBody and InviteReceivedCbV3_4 set it, and
        /// RejectCall and the call-end state clear it.
        /// </summary>
        private string currentCall;
        public LinphoneManager()
        {

        }
        /// <summary>
        /// Any exception from the native call is swallowed, so a library that fails to load here
        /// does not stop InitManager; the later linphone_core_new call would throw instead.
        /// </summary>
        public static void SetLogHandler(OrtpLogFunc func)
        {
            try
            {
                linphone_core_enable_logs_with_cb(func);
            }
            catch (Exception)
            {
             
            }
        }
        
        /// <summary>
        /// The order matters: the log hook goes in first, then every callback slot is filled, and
        /// only then is the core created from the table. Returns true only when a non-zero core
        /// handle came back. On any exception it shows a localized message box built from
        /// application resources, logs the reason and returns false.
        /// </summary>
        public bool InitManager()
        {
            try
            {
                SetLogHandler(logFunc);

                table.auth_info_requested = new AuthInfoRequested(AuthInfoRequestedV3_4);
                table.buddy_info_updated = new BuddyInfoUpdated(BuddyInfoUpdatedV3_4);
                table.bye_recv = new ByeReceivedCb(ByeReceivedCbV3_4);
                table.call_log_updated = new CallLogUpdated(CallLogUpdatedV3_4);
                table.display_message = new DisplayMessageCb(DisplayMessageCbV3_4);
                table.display_question = new DisplayQuestionCb(DisplayQuestionCbV3_4);
                table.display_status = new DisplayStatusCb(DisplayStatusCbV3_4);
                table.display_url = new DisplayUrlCb(DisplayUrlCbV3_4);
                table.display_warning = new DisplayMessageCb(DisplayWarningCbV3_4);
                table.dtmf_received = new DtmfReceived(DtmfReceivedV3_4);
                table.general_state = new GeneralStateChange(GeneralStateChangeV3_4);
                table.inv_recv = new InviteReceivedCb(InviteReceivedCbV3_4);
                table.media_quality_monitor = new MediaQualityMonitor(MediaQualityMonitorV3_4);
                table.network_quality_monitor = new NetworkQualityMonitor(NetworkQualityMonitorV3_4);
                table.new_unknown_subscriber = new NewUnknownSubscriberCb(NewUnknownSubscriberCbV3_4);
                table.notify_presence_recv = new NotifyPresenceReceivedCb(NotifyPresenceReceivedCbV3_4);
                table.notify_recv = new NotifyReceivedCb(NotifyReceivedCbV3_4);
                table.refer_received = new ReferReceived(ReferReceivedV3_4);
                table.show = new ShowInterfaceCb(ShowInterfaceCbV3_4);
                table.text_received = new TextMessageReceived(TextMessageReceivedV3_4);

                linphoneCore = linphone_core_new(ref table, System.Text.Encoding.UTF8.GetBytes(config_file), System.Text.Encoding.UTF8.GetBytes(factoryConfig), IntPtr.Zero);

                if(linphoneCore != IntPtr.Zero)
                {
                    // Playback gain is set to 1 dB only when a core exists.
                    linphone_core_set_playback_gain_db(linphoneCore, 1);
                }

                this.IsInited = true;
                return (linphoneCore == IntPtr.Zero) ? false : true;
            }
            catch(Exception ex)
            {
                this.IsInited = false;
                string Title = System.Windows.Application.Current.Resources["Tip_Title"].ToString();
                string Btn_Yes = System.Windows.Application.Current.Resources["Btn_Yes"].ToString();
                MyMessageBox.Show(System.Windows.Application.Current.FindResource("InitVideo").ToString(), Title, Btn_Yes);
                global::renrovia.Global.log.Error("init linphone failed,the reason is:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Advances the native core by one step. Callbacks such as GeneralStateChangeV3_4 run from
        /// inside this call, so events are raised on whichever thread drives Iterator.
        /// </summary>
        public void Iterator()
        {
            if (!this.IsInited)
            {
                return;
            }

            if(linphoneCore != IntPtr.Zero)
            {
                linphone_core_iterate(linphoneCore);
            }
        }
        /// <summary>
        /// Resolves the SIP host by DNS and stores the first address in Regaddr. It then clears
        /// every stored credential and proxy config on the core, builds a new proxy config for the
        /// account and makes it the default. A DNS failure or an empty address list throws, and the
        /// catch logs it, before anything is cleared.
        /// </summary>
        public void Register(string account, string password)
        {
            try
            {
                if (!this.IsInited)
                {
                    return;
                }

                System.Net.IPHostEntry host =System.Net.Dns.GetHostByName("sip.voicecloud.example");
                System.Net.IPAddress ip = host.AddressList[0];
                Regaddr = ip.ToString();

                // Clearing first means each call replaces the previous account rather than adding
                // a second proxy.
                linphone_core_clear_all_auth_info(linphoneCore);
                linphone_core_clear_proxy_config(linphoneCore);

                IntPtr cfg = linphone_proxy_config_new();
                string sipAccount = "sip:" + account + "@sip.voicecloud.example";
                IntPtr from = linphone_address_new(System.Text.Encoding.UTF8.GetBytes(sipAccount));

                // Auth info is added only for a non-empty password, using the username that the
                // native address parser extracted from the SIP URI.
                if (!string.IsNullOrEmpty(password))
                {
                    IntPtr authUsername = linphone_address_get_username(from);
                    string str = Marshal.PtrToStringAnsi(authUsername);
                    IntPtr auth_info = linphone_auth_info_new(System.Text.Encoding.UTF8.GetBytes(str), null, System.Text.Encoding.UTF8.GetBytes(password), null, null, null);
                    linphone_core_add_auth_info(linphoneCore, auth_info);
                }

                linphone_proxy_config_set_identity(cfg, System.Text.Encoding.UTF8.GetBytes(sipAccount));
                IntPtr addrdomain = linphone_address_get_domain(from);
                string serverAddr = Marshal.PtrToStringAnsi(addrdomain);
                // The registrar is the domain part parsed from the account URI. With an account of
                // 1001, the identity and the server come from the same host string.
                linphone_proxy_config_set_server_addr(cfg, System.Text.Encoding.UTF8.GetBytes(serverAddr));
                linphone_proxy_config_enable_register(cfg, true);
                // Sets the registration expiry to 240 seconds on the proxy config.
                linphone_proxy_config_expires(cfg, 240);

                // The parsed address is destroyed only after its username and domain have been
                // copied into managed strings. Destroying it earlier would leave those pointers
                // dangling.
                linphone_address_destroy(from);
                linphone_core_add_proxy_config(linphoneCore, cfg);
                linphone_core_set_default_proxy(linphoneCore, cfg);
            }
            catch(Exception ex)
            {
                global::renrovia.Global.log.Error("Register异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Walks a native array of string pointers, stepping 4 bytes per entry, until it reads a
        /// zero pointer, and copies each entry as an ANSI string. Returns an empty list before
        /// initialization.
        /// </summary>
        public List<string> GetVideoDevices()
        {
            List<string> data = new List<string>();
            if (!this.IsInited)
            {
                return data;
            }

            IntPtr ptr = linphone_core_get_video_devices(linphoneCore);
            int i = 0;
            while (true)
            {
                IntPtr p2 = Marshal.ReadIntPtr(ptr, 4 * i);
                if (p2 == IntPtr.Zero)
                {
                    break;
                }
                data.Add(Marshal.PtrToStringAnsi(p2));
                i++;
            }
            return data;
        }
        public string GetCurrentVideoDevice()
        {
            if (!this.IsInited)
            {
                return string.Empty;
            }

			// Returns the native device name as a managed string.
			return Marshal.PtrToStringAnsi(linphone_core_get_video_device(linphoneCore));
		}
        public int SetVideoDevice(string str)
        {
            if (!this.IsInited)
            {
                return 0;
            }
            // Returns 0 without calling native code when not initialized; otherwise returns the
            // native result unchanged.
            return linphone_core_set_video_device(linphoneCore, System.Text.Encoding.UTF8.GetBytes(str));
        }

        //拨号
        public string CallBody(string num, bool usingReceiveVideo, bool usingVideoCapture, string displayName = "")
        {
            if (!this.IsInited)
            {

                string Title = System.Windows.Application.Current.Resources["Tip_Title"].ToString();
                string Btn_No = System.Windows.Application.Current.Resources["Btn_No"].ToString();
                MyMessageBox.Show(System.Windows.Application.Current.FindResource("VideoFileTip").ToString(), Title, Btn_No);
                return string.Empty;
            }

            if (linphoneCore == IntPtr.Zero)
            {
                return null;
            }

            IntPtr defaultProxy = IntPtr.Zero;
            linphone_core_get_default_proxy(linphoneCore, out defaultProxy);
            if (defaultProxy == IntPtr.Zero)
            {
                return null;
            }

            //设置是否启用摄像头和视频捕获
            linphone_core_enable_video(linphoneCore, usingVideoCapture, usingReceiveVideo);

            // The zero-filled 256-byte buffer receives the normalized number. The same buffer is
            // then passed as the username and, when displayName is empty, as the display name too.
            byte[] result = new byte[256];
            linphone_proxy_config_normalize_number(defaultProxy, System.Text.Encoding.UTF8.GetBytes(num), result, 256);

            IntPtr identity = linphone_core_get_identity(linphoneCore); //获取当前账户
            string norm_url = Marshal.PtrToStringAnsi(identity);
            //linphone_address_new()解析一个C风格字符串，并使用它来构建一个linphone地址对象。
            IntPtr uri = linphone_address_new(System.Text.Encoding.UTF8.GetBytes(norm_url));
            linphone_address_set_username(uri, result);
            linphone_address_set_display_name(uri, displayName.Length > 0 ? System.Text.Encoding.UTF8.GetBytes(displayName) : result);

            linphone_core_invite_address(linphoneCore, uri); //向指定的地址发起一个SIP呼叫

            // The address is read back as a string before linphone_address_destroy, because the
            // handle must not be used after it is destroyed.
            IntPtr intPtr = linphone_address_as_string(uri);
            currentCall = Marshal.PtrToStringAnsi(intPtr);
            linphone_address_destroy(uri); //销毁一个SIP地址对象

            return currentCall;
        }

        //获取自己的视频
        public byte[] GetVideoImg(bool isFirst)
        {
            byte[] buffer = null;
            try
            {
                int num = 0;
                if (linphoneCore == IntPtr.Zero)
                {
                    return null;
                }
                IntPtr value = IntPtr.Zero;
                if (isFirst)
                {
                    while (num == 0 && isVedio)
                    {
                        num = linphone_core_get_local_video_image(linphoneCore, out value);
                        if (num == 0)
                        {
                            Thread.Sleep(2000);
                        }
                    }
                }
                else
                {
                    num = linphone_core_get_local_video_image(linphoneCore, out value);
                }
                if (num == 0)
                {
                    return null;
                }
                if (value == IntPtr.Zero)
                {
                    return null;
                }
                buffer = new byte[num];
                Marshal.Copy(value, buffer, 0, num);
            }
            catch(Exception ex)
            {
                // Exceptions are logged with their stack trace, and the method returns whatever
                // buffer holds at that point.
                global::renrovia.Global.log.Error("视频会议获取头像异常：" + ex.StackTrace);
            }

            return buffer;
        }

        //挂断
        public int RejectCall(byte[] url)
        {
            if (!this.IsInited)
            {
                return 0;
            }
            currentCall = string.Empty;
            return linphone_core_terminate_call(linphoneCore, url);
        }

        // 正常应答 
        public int AcceptCall(byte[] url)
        {
            if (!this.IsInited)
            {
                return 0;
            }
            // Accepts the call identified by the given bytes and returns the native result;
            // returns 0 without doing anything before initialization.
            return linphone_core_accept_call(linphoneCore, url);
        }

        //允许视频
		public void EnableViedo(bool usingCapture, bool usingReceive)
		{
            if (!this.IsInited)
            {
                return;
            }
			linphone_core_enable_video(linphoneCore, usingCapture, usingReceive);
		}

		/// <summary>
		/// Applies video settings to the running call. Note that linphone_core_update takes display
		/// first and capture second, so the two arguments are swapped relative to this method's
		/// parameters.
		/// </summary>
		public void UpdateVideoEnabled(bool usingCapture,bool usingReceive)
		{
            if (!this.IsInited)
            {
                return;
            }
			linphone_core_update(linphoneCore, usingReceive, usingCapture);
		}

		public void SetVideoNativeWindow(IntPtr hwnd)
		{
            if (!this.IsInited)
            {
                return;
            }
            // The window handle is widened to a 64-bit id, which is the type the native setter
            // takes.
            linphone_core_set_native_video_window_id(linphoneCore, (long)hwnd);
        }
        public bool IsRegister()
        {
            if (!this.IsInited)
            {
                return false;
            }
			// Returns the native result for the core handle; it is false before initialization.
			return linphone_proxy_config_is_registered(linphoneCore);
		}

        public void sendDtmf(char c)
        {
            if (!this.IsInited)
            {
                return;
            }
            // With no CharSet given on the import, the char is marshalled as a single ANSI byte.
            linphone_core_send_dtmf(linphoneCore, c);
        }

        //视频大小设置
        public void SetVideoSize(string name)
        {
            // Unlike most public methods, this one does not check IsInited and passes the static
            // handle as it is.
            linphone_core_set_preferred_video_size_by_name(linphoneCore, name); //设置视频大小
        }

        //判断视频使用是否成功
        public  bool GetVideostatus()
        {
            int result = 0;
            try
            {
               
                result = linphone_core_get_video_flag(linphoneCore);
                if (1 == result)
                    return true;
            }
            catch(Exception ex)
            {
                global::renrovia.Global.log.Error("get GetVideostatus ：" + ex.StackTrace);
            }        

            return false;
            
        }
    }
    #endregion
}
