/*
 * Wraps one agsXMPP client connection for the PC client. Init hooks the connection's events to
 * private handlers, and Connect configures and opens the stream. The handlers turn login, close
 * and error callbacks into XMPPLoginEvent status codes and keep IsConnected and isOperating in
 * step. Chat and groupchat stanzas become MessageEventArgs, which are checked against the SQLite
 * message store and raised through OnReceiveMessageEvent, while groupchat subject changes go onto
 * the main page's queue. IQ stanzas from user addresses go to the open chat page as chatroom leave
 * results. Init must run before Connect, or the login outcome reaches no handler.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using LogLib;

namespace renrovia
{
    /// <summary>
    /// 消息发送端的设备类型（jabber:x:quadatec_devicetype 的 value）。本PC客户端发送的是 2。
    /// </summary>
    public enum ClientDeviceType
    {
        /// <summary>
        /// xmpp_OnMessage casts the parsed integer straight to this enum, so a number outside these
        /// members is kept as its raw value without an error.
        /// </summary>
        UNKNOWN = 0,
        Android = 1,
        PC = 2,
        IPAD = 3,
        IPhone = 4,
        ITOUCH = 5,
        MAC = 6
    }

    public class XMPPClinet
    {
        /// <summary>
        /// 与服务端通过IM通讯的协议
        /// </summary>
        private const string FeedBackProtocol1 = "server_feedback_client_msg@@@cymera-quadatec@@@v1.0";
        /// <summary>
        /// A body containing either marker skips the duplicate-message check in OnReciveMessage and
        /// syncOnReciveMessage, so such a message reaches subscribers even if its id is already
        /// stored.
        /// </summary>
        private const string FeedBackProtocol2 = "server_feedback_msg@@@cymera-quadatec@@@v1.0";

        /// <summary>
        /// Set to true by Connect and Close while a request is pending. The login, close and error
        /// handlers clear it. While it is true, Connect returns early and Close does nothing.
        /// </summary>
        private bool isOperating;
       
        /// <summary>
        /// Socket errors share xmpp_OnError, and stream errors share xmpp_OnAuthError, so a stream
        /// error is reported with error = true just like a failed authentication.
        /// </summary>
        public void Init()
        {
            conn.OnLogin += xmpp_OnLogined;
            conn.OnMessage += xmpp_OnMessage;
            conn.OnIq += xmpp_OnIq;
            conn.OnPresence += xmpp_OnPresence;
            conn.OnClose += xmpp_OnClose;
            conn.OnAuthError += xmpp_OnAuthError;
            conn.OnError += xmpp_OnError;
            conn.OnSocketError += xmpp_OnError;
            conn.OnStreamError += xmpp_OnAuthError;
            conn.OnXmppConnectionStateChanged += xmpp_statusChnaged;
        }

        /// <summary>
        /// IM连接服务端的域名或者IP
        /// </summary>
        private string _im_server = Global.YXDomain;
        /// <summary>
        /// Connect copies this value into conn.Server, so a change only takes effect on the next
        /// Connect.
        /// </summary>
        public string IM_Server
        {
            get { return _im_server; }
            set { _im_server = value; }
        }

        /// <summary>
        /// 顾问是否连接到服务端
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Becomes true only in xmpp_OnLogined. SendMessage and Send do nothing while it is false,
        /// and Close clears it before the connection finishes closing.
        /// </summary>
        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }


        /// <summary>
        /// IM连接事件
        /// </summary>
        public delegate void XMPPLoginEventHandler(object sender, int status, bool error);
        /// <summary>
        /// The status argument is 0 after a successful login and 1 after any close or failure. The
        /// error flag is true only when the failure came through xmpp_OnAuthError.
        /// </summary>
        public event XMPPLoginEventHandler XMPPLoginEvent;
        protected void OnLoginEvent(int status, bool error)
        {
            if (XMPPLoginEvent != null)
            {
                XMPPLoginEvent(this, status, error);
            }
        }

     
        /// <summary>
        /// 接受消息事件
        /// </summary>
        public class MessageEventArgs
        {
			public MessageEventArgs()
			{
				deviceType = ClientDeviceType.UNKNOWN;
				hasDeal = false;
			}
            public string message { get; set; }
            public string account { get; set; }
            public string sendtime { get; set; }
            public string to { get; set; }
            public string id { get; set; }
            public bool isChatroom { get; set; }
            public bool hasRead { get; set; }
			public bool hasDeal { get; set; }
            public string AtValues { get; set; }
            public ClientDeviceType deviceType { get; set; }
        }
        public delegate void OnReceiveMessageEventHandler(object sender, MessageEventArgs e);
        public event OnReceiveMessageEventHandler OnReceiveMessageEvent;
        /// <summary>
        /// Works the same way as syncOnReciveMessage but uses the awaitable store lookup. Example:
        /// groupchat account "room@conf/alice_K" gives account "room@conf", then to "alice_K", then
        /// to "alice". For a chat message, to stays equal to the account.
        /// </summary>
        public async Task<bool> OnReciveMessage(MessageEventArgs e)
        {
            try
            {
                string account = e.account;
                string to = account;
                if (e.isChatroom)
                {
                    if (account.IndexOf("/") >= 0)
                    {
                        string[] accounts = account.Split('/');
                        account = accounts[0];
                        to = accounts[1];
                    }

                    // The nickname sent by RequestJoinChatroom is CurrentUserName + "_" +
                    // ResourceKey, so the part before the first '_' is compared with the current
                    // user name.
                    string[] toAccouts = to.Split('_');
                    to = toAccouts[0];

                }

                if (e.message.IndexOf(FeedBackProtocol1) < 0 &&
                    e.message.IndexOf(FeedBackProtocol2) < 0)
                {
                    // A message whose account and id are already stored is dropped with false. The
                    // one exception is a groupchat message whose nickname prefix equals the
                    // current user, which is the room echoing this user's own message; it still
                    // goes to subscribers.
                    if (Global.SQLiteClient.IsExsitMessage(account, e.id))
                    {
                        // 只有自己发送的消息，才会成功
                        if (to != Global.CurrentUserName || !e.isChatroom)
                        {
                            return false;
                        }
                    }
                }

                if (OnReceiveMessageEvent != null)
                {
                    OnReceiveMessageEvent(this, e);
                }
            }
            catch (Exception)
            {
            }
            // True is also returned after a swallowed exception, so the result only means the
            // message was not rejected as a duplicate.
            return true;
        }

        /// <summary>
        /// 接受消息
        /// </summary>
        /// <param name="e"></param>
        public bool syncOnReciveMessage(MessageEventArgs e)
        {
            // Called by xmpp_OnMessage on the connection's callback thread. It applies the same
            // account split and duplicate rule as OnReciveMessage, but uses the blocking store
            // lookup.
            try
            {
                string account = e.account;
                string to = account;
                if (e.isChatroom)
                {
                    if (account.IndexOf("/") >= 0)
                    {
                        string[] accounts = account.Split('/');
                        account = accounts[0];
                        to = accounts[1];
                    }

                    string[] toAccouts = to.Split('_');
                    to = toAccouts[0];

                }

                if (e.message.IndexOf(FeedBackProtocol1) < 0 &&
                    e.message.IndexOf(FeedBackProtocol2) < 0)
                {
                    if (Global.SQLiteClient.syncIsExsitMessage(account, e.id))
                    {
                        // 只有自己发送的消息，才会成功
                        if (to != Global.CurrentUserName || !e.isChatroom)
                        {
                            return false;
                        }
                    }
                }

                if (OnReceiveMessageEvent != null)
                {
                    OnReceiveMessageEvent(this, e);
                }
            }
            catch (Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// 群主题修改事件
        /// </summary>
        public class ChatroomSubjectChangedEventArgs
        {
            public ChatroomSubjectChangedEventArgs(string jid, string name)
            {
                roomjid = jid;
                roomname = name;
            }

            public string roomjid { get; set; }
            public string roomname { get; set; }
        }
        public delegate void ChatroomSubjectChangedEventHandler(object sender, ChatroomSubjectChangedEventArgs e);
        public event ChatroomSubjectChangedEventHandler ChatroomSubjectChangedEvent;
        protected void OnChatroomSubjectChangedEvent(string roomjid, string roomname)
        {
            if (ChatroomSubjectChangedEvent != null)
            {
                ChatroomSubjectChangedEvent(this, new ChatroomSubjectChangedEventArgs(roomjid, roomname));
            }
        }
        /// <summary>
        /// The chatroom record and then the message-center name are updated before subscribers are
        /// told. If either update throws, the event is skipped, yet the method still returns true.
        /// </summary>
        public async Task<bool> UpdateChatroomSubject(string jid, string name, string time)
        {
            try
            {
                await Global.SQLiteClient.UpdateChatroom(jid, name, time);
                await Global.SQLiteClient.UpdateMessageCenterRecordName(jid, name);
                OnChatroomSubjectChangedEvent(jid, name);
            }
            catch (Exception)
            {
            }
            return true;
        }


        /// <summary>
        /// 群消息状态：解散、踢出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="roomjid"></param>
        public delegate void ChatroomDestroyEventHandler(object sender, string roomjid, int status);
        public event ChatroomDestroyEventHandler ChatroomDestoryEvent;
        /// <summary>
        /// Status 0 means an IQ result, 1 an IQ error and -1 any other type. When no chat page is
        /// open, the notice is dropped.
        /// </summary>
        private async Task OnChatroomDestory(string roomjid, int status)
        {
            if (Global.CurChatPage != null)
            {
                Global.CurChatPage.OnChatroomDestoryed(roomjid, status);
            }
        }


        /// <summary>
        /// Handles both general and socket errors. It clears both flags so a later Connect can
        /// start again, and reports status 1 without the error flag.
        /// </summary>
        private void xmpp_OnError(object sender, Exception e)
        {
            Global.log.Info("connect to server errored, OnError the reason is:" + e.Message.ToString());
            isOperating = false;
            IsConnected = false;
            OnLoginEvent(1, false);
        }
		private void xmpp_statusChnaged(object sender, XmppConnectionState state)
		{
		}

        /// <summary>
        /// Handles both authentication and stream errors. The reason is logged only when the
        /// element has a value, and the failure is reported with error = true.
        /// </summary>
        private void xmpp_OnAuthError(object sender, Element element)
        {
            if (element.Value != null)
            {
                Global.log.Info("connect to server autherrored,OnAuthError the reason is:" + element.Value.ToString());
            }
            isOperating = false;
            IsConnected = false;
            OnLoginEvent(1, true);
        }

       
        /// <summary>
        /// Also runs after Close(), and it is what clears the isOperating flag that Close set.
        /// </summary>
        private void xmpp_OnClose(object sender)
        {
            Global.log.Info("IMClose");
            isOperating = false;
            IsConnected = false;
            OnLoginEvent(1, false);
        }

        private void xmpp_OnPresence(object sender, Presence status)
        {
        }
        private void xmpp_OnMessage(object sender, Message message)
        {
            try
            {
                MessageEventArgs e = new MessageEventArgs();
                e.account = message.From.User;
                // Only chat and groupchat stanzas go on. The sender's user part is read before
                // this check, so a stanza without a From fails into the catch below.
                if (message.Type != MessageType.chat && message.Type != MessageType.groupchat)
                {
                    return;
                }

                e.to = message.To.User;
                e.id = message.Id;
                e.hasRead = false;

                // A delayed-delivery stamp marks messages delivered later, such as offline or room
                // history. The stamp is reformatted, and DateTime.Parse turns a stamp ending in Z
                // into local time. Without a stamp, the time of receipt is used.
                Element delay = message.SelectSingleElement("delay", "urn:xmpp:delay");
                if (delay != null)
                {
                    e.sendtime = DateTime.Parse(delay.Attribute("stamp")).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    e.sendtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                Element deviceElement = message.SelectSingleElement("x", "jabber:x:quadatec_devicetype");
                if (deviceElement != null)
                {
                    // A value attribute that is missing or not a number throws here, and the whole
                    // message is lost in the catch below.
                    e.deviceType = (ClientDeviceType)int.Parse(deviceElement.Attribute("value"));
                }
                Element xarrived = message.SelectSingleElement("x", "jabber:x:quadatec_arrived");
                if (xarrived != null)
                {
                    // Any positive value marks the message as read; zero or a negative value
                    // leaves it unread.
                    int arrived = int.Parse(xarrived.Attribute("value"));
                    if (arrived > 0)
                    {
                        e.hasRead = true;
                    }
                }

                e.message = message.Body;
                if (message.Type == MessageType.chat)
                {
                    e.isChatroom = false;
                }
                else if (message.Type == MessageType.groupchat)
                {
                    // For groupchat the full "room/nickname" address is kept so that
                    // OnReciveMessage can split out the sender's nickname.
                    e.account = message.From.ToString();
                    e.isChatroom = true;

                    Element atElement = message.SelectSingleElement("x", "jabber:x:quadatec_at");
                    if (atElement != null)
                    {
                        e.AtValues = atElement.Attribute("value");
                    }

                    // A groupchat stanza with a subject element is treated only as a room rename.
                    // It is queued for the main page together with the bare room address and then
                    // returns, so any body it carries is not delivered as a message.
                    Element subject = message.SelectSingleElement("subject");
                    if (subject != null)
                    {
                        string jidaccount = e.account;
                        string name = subject.Value;
                        if (e.account.IndexOf("/") >= 0)
                        {
                            string[] jidaccounts = e.account.Split('/');
                            jidaccount = jidaccounts[0];
                        }

                        ChatroomSubject en = new ChatroomSubject();
                        en.account = jidaccount;
                        en.roomname = name;
                        en.sendtime = e.sendtime;

                        if (Global.MainPage != null)
                        {
                            //修改群名字加入消息队列
                            Global.MainPage.ChatroomSubjectQueue.Enqueue(en);
                        }
                        return;
                    }
                }
                // Stanzas with an empty body are not passed on.
                if (!string.IsNullOrEmpty(e.message))
                {
                    syncOnReciveMessage(e);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("parse message failed,the reason is:" + ex.Message);
            }
        }
        /// <summary>
        /// Queue item for room renames, with empty strings as defaults. It carries the bare room
        /// address, the new name and the send time.
        /// </summary>
        public class ChatroomSubject
        {
            public ChatroomSubject()
            {
                account = "";
                roomname = "";
                sendtime = "";
            }
            public string account { get; set; }
            public string roomname { get; set; }
            public string sendtime { get; set; }
        }
        private void xmpp_OnIq(object sender, IQ iq)
        {
            try
            {
                if (iq.From == null)
                {
                    return;
                }

                // 推送之前设置推送时间 IM
                if (Global.MainPage!=null)
                {
                    // The time of the last IQ is recorded for every IQ that has a sender, before
                    // the address filter below.
                    Global.MainPage.IQtime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }

                string from = iq.From.ToString();
                // Rejects senders without a user part, including one that starts with '@', so
                // server-level IQs are not treated as chatroom notices.
                if (from.IndexOf("@") <= 0)
                {
                    return;
                }

                int status = -1;
                if (iq.Type == IqType.result)
                {
                    // 离开聊天室(包括解散和踢出)
                    status = 0;
                }
                else if (iq.Type == IqType.error)
                {
                    status = 1;
                }

                // Every IQ that passes the filter is reported as leaving a room, with its status.
                OnChatroomDestory(from, status);
            }
            catch (Exception)
            {
            }
        }

        private void xmpp_OnLogined(object sender)
        {
            Global.log.Info("IM连接成功");
            isOperating = false;
            IsConnected = true;
            // Reports status 0, no error, to XMPPLoginEvent subscribers.
            OnLoginEvent(0, false);
        }

        /// <summary>
        /// A single connection object is reused by every Connect and Close. connLocker serialises
        /// their changes to it.
        /// </summary>
        private XmppClientConnection conn = new XmppClientConnection();
        private object connLocker = new object();
        /// <summary>
        /// xmpp客户端登陆
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void Connect(string username, string password, string resource)
        {
            try
            {
                // Returns at once if the client is already logged in, or if a Connect or Close is
                // still waiting for its callback.
                if (IsConnected || isOperating)
                {
                    return;
                }

                bool lockTaken = false;
                try
                {
                    Monitor.Enter(connLocker, ref lockTaken);
                    isOperating = true;
                    conn.Username = username;
                    if (!string.IsNullOrEmpty(resource))
                    {
                        // An empty resource leaves the connection's current resource unchanged.
                        conn.Resource = resource;
                    }
                    conn.Password = password;
                    conn.Server = IM_Server;
                    // Connects in plain text on the standard client port and upgrades with
                    // STARTTLS. Keep-alive runs every 10 seconds. With AutoResolveConnectServer
                    // off, the client goes straight to IM_Server without a DNS service lookup.
                    conn.Port = 5222;
                    conn.UseSSL = false;
                    conn.UseStartTLS = true;
                    conn.Priority = 0;
                    conn.AutoPresence = true;
                    conn.AutoRoster = true;
                    conn.KeepAlive = true;
                    conn.KeepAliveInterval = 10;
                    conn.AutoAgents = false;
                    conn.AutoResolveConnectServer = false;
                    
					// The outcome of the login is reported through the handlers wired in Init, not
					// by this call. Any exception from setup or Open is swallowed, which leaves
					// isOperating true.
					conn.Open();
					Global.log.Info("IM开始连接");
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(connLocker);
                }
            }
            catch (Exception)
            {
            }
        }
        public void Close()
        {
            try
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(connLocker, ref lockTaken);
                    // Acts only when logged in and nothing is pending. IsConnected is cleared at
                    // once so sends stop, and isOperating stays set until xmpp_OnClose runs.
                    if (IsConnected && !isOperating)
                    {
                        isOperating = true;
                        IsConnected = false;
                        conn.Close();
						Global.log.Info("IMClose开始");
					}
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(connLocker);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("close xmpp client failed,the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(Element message)
        {
            try
            {
                if (IsConnected)
                {
                    // While not connected, the stanza is dropped without logging. Send errors are
                    // logged rather than thrown.
                    conn.Send(message);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("send message errored,the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// 发送原始XML
        /// </summary>
        /// <param name="xml"></param>
        public void Send(string xml)
        {
            try
            {
                if (IsConnected)
                {
                    // Sends the raw text unchecked, under the same connected-only rule as
                    // SendMessage.
                    conn.Send(xml);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("send xml errored,the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// 请求加入聊天室
        /// </summary>
        /// <param name="roomjid"></param>
        public void RequestJoinChatroom(string roomjid, string userjid)
        {
            Presence presence = new Presence();
            presence.From = new Jid(userjid);
            // Joins with the nickname CurrentUserName_ResourceKey. OnReciveMessage splits this
            // nickname back on '_' to spot the room echoing this user's own messages.
            presence.To = new Jid(roomjid + "/" + Global.CurrentUserName + "_" + Global.ResourceKey);
            // The empty muc-namespace x child marks this presence as a multi-user chat join
            // request.
            Element x = new Element("x", "", @"http://jabber.org/protocol/muc");
            presence.AddChild(x);

            SendMessage(presence);
        }

        public void Test()
        {
            // Sends a fixed muc#user presence with a hard-coded id and addresses through
            // SendMessage, so it does nothing unless the client is connected.
            Presence presence = new Presence();
            presence.Id = "110011";
            presence.From = new Jid(@"10000000001@203.0.113.10");
            presence.To = new Jid(@"1111@100000.203.0.113.10/10000000002");
            Element x = new Element("x", "", @"http://jabber.org/protocol/muc#user");
            presence.AddChild(x);

            SendMessage(presence);
        }
    }
}
