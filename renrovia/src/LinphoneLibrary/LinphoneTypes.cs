/*
 * Mirrors native enums, callback signatures and structs so managed code can pass them across
 * P/Invoke. The enums' integer values, the structs' field order and each delegate's Cdecl
 * convention must match the native side exactly. LinphoneCoreVTableV3_4 gathers one delegate per
 * native callback slot, and LinphoneGeneralState is the block the general_state callback receives.
 */
using System;
using System.Runtime.InteropServices;

// Interop types of the native SIP engine libsipua3.dll (a linphone core) that LinphoneManager uses.
namespace LinphoneLibrary
{
    /// <summary>
    /// Values start at 20 and count up by one: OUT_CONNECTED is 23, CALL_END 26 and CALL_ERROR 27.
    /// A native int outside 20 to 27 casts to an unnamed value.
    /// </summary>
    public enum gstate
    {
        GSTATE_CALL_IDLE = 20,
        GSTATE_CALL_OUT_INVITE,
        GSTATE_CALL_OUT_RINGING,
        GSTATE_CALL_OUT_CONNECTED,
        GSTATE_CALL_IN_INVITE,
        GSTATE_CALL_IN_CONNECTED,
        GSTATE_CALL_END,
        GSTATE_CALL_ERROR
    }

    /// <summary>
    /// Sequential layout keeps these four fields in this order; message stays a raw native pointer
    /// that the receiver must read itself.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LinphoneGeneralState
    {
        public gstate old_state;
        public gstate new_state;
        public int group;
        public IntPtr message;
    }

    /// <summary>
    /// Powers of two (1, 2, 4, 8, 16), so levels combine as a mask: ORTP_WARNING | ORTP_ERROR is
    /// 12. Without [Flags], ToString of such a mask shows only the number.
    /// </summary>
    public enum OrtpLogLevel
    {
        ORTP_DEBUG = 1,
        ORTP_MESSAGE = 1 << 1,
        ORTP_WARNING = 1 << 2,
        ORTP_ERROR = 1 << 3,
        ORTP_FATAL = 1 << 4
    }

    /// <summary>
    /// Implicit values 0 to 4 in native order; reordering them would shift every later code, and
    /// LinphoneRegistrationOk must stay 2.
    /// </summary>
    public enum LinphoneRegistrationState
    {
        LinphoneRegistrationNone,
        LinphoneRegistrationProgress,
        LinphoneRegistrationOk,
        LinphoneRegistrationCleared,
        LinphoneRegistrationFailed
    }

    /// <summary>
    /// Values run from 0 (Idle) to 18 (Released), with Connected 6, StreamsRunning 7, Error 12 and
    /// End 13; the native side matches positions, not names.
    /// </summary>
    public enum LinphoneCallState
    {
        LinphoneCallIdle,
        LinphoneCallIncomingReceived,
        LinphoneCallOutgoingInit,
        LinphoneCallOutgoingProgress,
        LinphoneCallOutgoingRinging,
        LinphoneCallOutgoingEarlyMedia,
        LinphoneCallConnected,
        LinphoneCallStreamsRunning,
        LinphoneCallPausing,
        LinphoneCallPaused,
        LinphoneCallResuming,
        LinphoneCallRefered,
        LinphoneCallError,
        LinphoneCallEnd,
        LinphoneCallPausedByRemote,
        LinphoneCallUpdatedByRemote,
        LinphoneCallIncomingEarlyMedia,
        LinphoneCallUpdating,
        LinphoneCallReleased
    }

    /// <summary>
    /// Values run from 0 (None) to 6 (Error), with Active at 4.
    /// </summary>
    public enum LinphoneSubscriptionState
    {
        LinphoneSubscriptionNone,
        LinphoneSubscriptionOutoingInit,
        LinphoneSubscriptionIncomingReceived,
        LinphoneSubscriptionPending,
        LinphoneSubscriptionActive,
        LinphoneSubscriptionTerminated,
        LinphoneSubscriptionError
    }

    /// <summary>
    /// fmt and args arrive as raw pointers, so a handler gets no ready-made text.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void OrtpLogFunc(OrtpLogLevel lev, IntPtr fmt, IntPtr args);

    /// <summary>
    /// Every callback takes the core handle lc first; text arguments come as IntPtr, so handlers
    /// must read them themselves.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ShowInterfaceCb(IntPtr lc);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InviteReceivedCb(IntPtr lc, IntPtr from);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ByeReceivedCb(IntPtr lc, IntPtr from);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NotifyReceivedCb(IntPtr lc, IntPtr newcl);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NotifyPresenceReceivedCb(IntPtr lc, IntPtr fid);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NewUnknownSubscriberCb(IntPtr lc, IntPtr lf, IntPtr url);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AuthInfoRequested(IntPtr lc, IntPtr realm, IntPtr username);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DisplayStatusCb(IntPtr lc, IntPtr message);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DisplayMessageCb(IntPtr lc, IntPtr message);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DisplayUrlCb(IntPtr lc, IntPtr message, IntPtr url);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DisplayQuestionCb(IntPtr lc, IntPtr message);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CallLogUpdated(IntPtr lc, IntPtr newcl);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TextMessageReceived(IntPtr lc, IntPtr room, IntPtr from, IntPtr message);
    /// <summary>
    /// The state block arrives by reference, laid out as LinphoneGeneralState.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void GeneralStateChange(IntPtr lc, ref LinphoneGeneralState gstate);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DtmfReceived(IntPtr lc, int dtmf);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ReferReceived(IntPtr lc, IntPtr refer_to);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void BuddyInfoUpdated(IntPtr lc, IntPtr lf);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MediaQualityMonitor(IntPtr lc, int jitter, float packet_lost);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NetworkQualityMonitor(IntPtr lc, int ms);

    /// <summary>
    /// The callback table handed to linphone_core_new, in the native field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LinphoneCoreVTableV3_4
    {
        /// <summary>
        /// Each delegate is marshaled as a function pointer in this field order, and a null
        /// delegate leaves its slot null. Delegates placed here must stay referenced from managed
        /// code for as long as the core may call them, or the garbage collector can free them.
        /// </summary>
        public ShowInterfaceCb show;
        public InviteReceivedCb inv_recv;
        public ByeReceivedCb bye_recv;
        public NotifyReceivedCb notify_recv;
        public NotifyPresenceReceivedCb notify_presence_recv;
        public NewUnknownSubscriberCb new_unknown_subscriber;
        public AuthInfoRequested auth_info_requested;
        public DisplayStatusCb display_status;
        public DisplayMessageCb display_message;
        public DisplayMessageCb display_warning;
        public DisplayUrlCb display_url;
        public DisplayQuestionCb display_question;
        public CallLogUpdated call_log_updated;
        public TextMessageReceived text_received;
        public GeneralStateChange general_state;
        public DtmfReceived dtmf_received;
        public ReferReceived refer_received;
        public BuddyInfoUpdated buddy_info_updated;
        public MediaQualityMonitor media_quality_monitor;
        public NetworkQualityMonitor network_quality_monitor;
    }
}
