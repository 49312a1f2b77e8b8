/*
 * Receives XMPP messages from Global.XMPPClient, queues them, and handles them one at a time on a
 * background loop that sorts each one by the protocol prefix that begins its body. Ordinary text
 * and file messages are stored through Global.SQLiteClient, shown on any open ChatPage and
 * summarised in a message-center record. Prefixed messages instead update delivery status, room
 * membership, video conferences, contacts, the app center or remote assistance. Most paths send
 * back a feedback message carrying the same id. init attaches the receive handler and starts the
 * loop, and CurrentAccount, the conversation that is open, decides what counts as unread.
 */
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using static renrovia.XMPPClinet;

namespace renrovia
{
    /// <summary>
    /// Signature for listeners of the notifications that UpdateTeamChat builds from type=21
    /// messages. The record carries the notification itself, and feed is the post parsed from the
    /// payload; for subtype 1 it is an empty FeedFollower.
    /// </summary>
    public delegate void UpdateTeamChatEventHandler(DynamicRecord record, FeedFollower feed);

    /// <summary>
    /// Each instance runs at most one processing loop, guarded by IsRun. Every step for a message
    /// runs on that loop in arrival order, including its database writes, HTTP lookups and
    /// acknowledgement.
    /// </summary>
    public class MyMessageHandler
    {
        /// <summary>
        /// OnReceiveMessage sets this after each enqueue, and Start blocks on it only when the
        /// queue is empty. An auto-reset event releases one wait and then resets, so several Set
        /// calls made while a message is being handled collapse into one wake-up. The loop then
        /// drains the whole queue before it waits again.
        /// </summary>
        private AutoResetEvent AutoRest = new AutoResetEvent(false);
        /// <summary>
        /// Backing field for CurrentAccount; an empty string means no conversation is open.
        /// </summary>
        private string _currentAccount = string.Empty;
        /// <summary>
        /// Static, so it is shared by every instance. Each Enqueue, Dequeue and Clear takes a lock
        /// on the queue object itself.
        /// </summary>
        static Queue<XMPPClinet.MessageEventArgs> MessageQueue = new Queue<XMPPClinet.MessageEventArgs>();
        /// <summary>
        /// Raised from inside HandlerMessage on the message loop rather than on the UI thread, so
        /// subscribers that touch controls must marshal their own calls.
        /// </summary>
        public event UpdateTeamChatEventHandler UpdateTeamChatEvent;
        /// <summary>
        /// With no subscriber the notification is dropped. UpdateTeamChat still stores the record
        /// afterwards for subtypes other than 1.
        /// </summary>
        public void OnUpdateTeamChat(DynamicRecord record, FeedFollower feed = null)
        {
            if (this.UpdateTeamChatEvent != null)
            {
                this.UpdateTeamChatEvent(record, feed);
            }
        }
        /// <summary>
        /// Start sets this to block a second loop, and Stop clears it. The loop tests it only after
        /// a message has been handled and after a wait has returned.
        /// </summary>
        bool IsRun = false;

        /// <summary>
        /// A body starting with this is a delivery or read receipt for a message this client sent;
        /// UpdateSendStatus_FeedBackProtocol1 reads "subtype=1" in it as "read". HandlerMessage
        /// checks this prefix before the duplicate-id test.
        /// </summary>
        private const string FeedBackProtocol1 = "server_feedback_client_msg@@@cymera-quadatec@@@v1.0";

        /// <summary>
        /// A body starting with this confirms that a message sent by this client was accepted, and
        /// it is handled by UpdateSendStatus_FeedBackProtocol2.
        /// </summary>
        private const string FeedBackProtocol2 = "server_feedback_msg@@@cymera-quadatec@@@v1.0";

        /// <summary>
        /// Prefix of one-to-one file messages; the filetype= marker in the body selects picture,
        /// voice call or video.
        /// </summary>
        private const string FileReceiveProtocol = "m1_file_msg@@@cymera-quadatec@@@v1.0";

        /// <summary>
        /// Prefix of room system notices (invite, kick). The fields follow as roomJID=, userJID=,
        /// memberJID=, opt= and timestamp=, separated by "|||".
        /// </summary>
        private const string ChatroomProtocol = "m1_chatroom_msg@@@cymera-quadatec@@@v1.0";

        /// <summary>
        /// Prefix of extended messages. The second "|||" field is "type=N" and picks one of the
        /// branches in HandlerMessage.
        /// </summary>
        private const string ExtendProtocol = "m1_extend_msg@@@cymera-quadatec@@@v1.0";

        /// <summary>
        /// Body of the acknowledgement this client sends from SendQuadatecCallback. When an inbound
        /// message carries it, the message is ignored, so acknowledgements echoed in a room never
        /// trigger another acknowledgement.
        /// </summary>
        private const string ClientFeedBackMessage = "m1_feedback_msg@@@cymera-quadatec@@@v1.0";
        /// <summary>
        /// Hooks the receive event and starts the loop on a thread-pool thread. If
        /// Global.XMPPClient is still null at this point, nothing is subscribed and the loop waits
        /// with no source of messages. Each call adds one more subscription, while IsRun makes
        /// later Start calls return at once.
        /// </summary>
        public async Task<bool> init()
        {
            Action task = null;
            try
            {
                if (Global.XMPPClient != null)
                {
                    // Subscribes before the loop starts, so messages that arrive early are queued
                    // and not lost.
                    Global.XMPPClient.OnReceiveMessageEvent += new XMPPClinet.OnReceiveMessageEventHandler(OnReceiveMessage);
                }

                // The lambda discards the Task that Start returns. The loop keeps its pool thread
                // blocked in WaitOne whenever it is idle.
                task = () =>
                {
                    Start();
                };

                Task.Run(task);
            }
            catch (Exception ex)
            {
                return false;
            }
            // true only means the loop was scheduled; any failure inside Start is swallowed there.
            return true;
        }

        /// <summary>
        /// Resets the open conversation and discards messages that were queued but not yet handled.
        /// It does not stop the loop or detach the receive handler.
        /// </summary>
        public async Task<bool> Uninit()
        {
            try
            {
                // Goes through the property, so the setter also calls the unread-count update with
                // an empty account.
                CurrentAccount = string.Empty;
                // Same lock object as Enqueue and Dequeue, so the clear cannot interleave with a
                // message being taken.
                lock (MessageQueue)
                {
                    MessageQueue.Clear();
                }
                return true;
            }
            catch (Exception ex)
            {
                Global.log.Error("uninit message handle failed,the reason is:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Account of the conversation the user is viewing. HandlerMessage compares it with sender
        /// and recipient to decide whether a message is unread, and SendQuadatecCallback uses it to
        /// choose the acknowledgement body.
        /// </summary>
        public string CurrentAccount
        {
            get
            {
                return _currentAccount;
            }
            set
            {
                _currentAccount = value;
                // Runs on every assignment, including the same value or an empty one, and hits
                // SQLite each time.
                Global.SQLiteClient.UpdateMessageCenterRecordUnReadCount(_currentAccount);
            }
        }

        /// <summary>
        /// Builds and sends the acknowledgement for an inbound message, reusing its id so the other
        /// side can match the two. Every exception is swallowed and the result is always true; no
        /// caller awaits it, so failures are never seen.
        /// </summary>
        private async Task<bool> SendQuadatecCallback(string account, string id, bool isChatroom)
        {
            try
            {
                Message callbackMessage = new Message();
                // A bare account such as "1001" gets the chat server domain appended. A value that
                // already holds '@', such as a room JID, is used as it is.
                if (account.IndexOf("@") >= 0)
                {
                    callbackMessage.To = new agsXMPP.Jid(account);
                }
                else
                {
                    callbackMessage.To = new agsXMPP.Jid(account + "@im.chat.example");
                }
                callbackMessage.From = new agsXMPP.Jid(Global.CurrentUserName + "@im.chat.example");
                // isChatroom only picks the XMPP message type; the address is built the same way
                // in both cases.
                if (isChatroom)
                    callbackMessage.Type = agsXMPP.protocol.client.MessageType.groupchat;
                else
                    callbackMessage.Type = agsXMPP.protocol.client.MessageType.chat;
                callbackMessage.Id = id;
                // Outside the open conversation the plain acknowledgement is sent. Inside it the
                // body gets "|||subtype=1" appended, which is the same marker
                // UpdateSendStatus_FeedBackProtocol1 looks for to mark a message as read.
                if (CurrentAccount != account)
                    callbackMessage.Body = ClientFeedBackMessage;
                else
                    callbackMessage.Body = "m1_feedback_msg@@@cymera-quadatec@@@v1.0|||subtype=" + 1;//给消息中心的会话未读变0

                // Adds an extension element with a fixed value attribute to every acknowledgement.
                Element ele = new Element("x", "", "jabber:x:quadatec_devicetype");
                ele.SetAttribute("value", "2");
                callbackMessage.AddChild(ele);
                Global.XMPPClient.SendMessage(callbackMessage);
            }
            catch (Exception ex)
            {
            }
            return true;
        }
        /// <summary>
        /// Maps the sender's device enum to a localized label from the application resources.
        /// Unknown values give an empty string. FindResource throws if a key is missing, and
        /// HandlerMessage's catch would then drop the message.
        /// </summary>
        private string ConvertDeviceType(ClientDeviceType type)
        {
            string result = string.Empty;
            switch (type)
            {

                case ClientDeviceType.Android:
                    result = (string)Application.Current.FindResource("AndroidDevice");
                    break;
                case ClientDeviceType.IPAD:
                    result = (string)Application.Current.FindResource("IPadDevice");
                    break;
                case ClientDeviceType.IPhone:
                    result = (string)Application.Current.FindResource("IPhoneDevice");
                    break;
                case ClientDeviceType.ITOUCH:
                    result = (string)Application.Current.FindResource("ITouchDevice");
                    break;
                case ClientDeviceType.MAC:
                    result = (string)Application.Current.FindResource("MacDevice");
                    break;
                case ClientDeviceType.PC:
                    result = (string)Application.Current.FindResource("PCDevice");
                    break;
                default:
                    result = string.Empty;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Runs on the XMPP client's event thread and only enqueues and signals. Parsing and
        /// storage therefore never hold up receiving, and messages are handled in the order they
        /// arrived.
        /// </summary>
        private void OnReceiveMessage(object sender, XMPPClinet.MessageEventArgs e)
        {
            lock (MessageQueue)
            {
                MessageQueue.Enqueue(e);
            }
            // Signalled after the lock is released, so the woken loop can dequeue at once.
            AutoRest.Set();
        }

        /// <summary>
        /// Only clears the flag and does not signal AutoRest, so an idle loop keeps waiting until
        /// the next message arrives and exits after handling it.
        /// </summary>
        public void Stop()
        {
            IsRun = false;
        }

        /// <summary>
        /// Consumer loop: take one message under the lock, handle it outside the lock so the
        /// receiver is not blocked during database or HTTP work, then wait only if nothing is
        /// pending.
        /// </summary>
        public async Task Start()
        {
            try
            {
                // A second call while the loop runs returns at once instead of starting a
                // competing consumer.
                if (!IsRun)
                {
                    IsRun = true;
                    while (IsRun)
                    {
                        MessageEventArgs e = null;
                        // The lock is held only for the dequeue; e stays null when the queue is
                        // empty, for instance on the first pass.
                        lock (MessageQueue)
                        {
                            if (MessageQueue.Count > 0)
                            {
                                e = MessageQueue.Dequeue();
                            }
                        }
                        if (e != null)
                        {
                            // HandlerMessage catches its own exceptions and returns false, so one
                            // bad message does not end the loop.
                            await HandlerMessage(e);
                        }
                        // A burst of messages is handled back to back. A Set made during handling
                        // leaves the event signalled, so the next WaitOne returns at once.
                        if (MessageQueue.Count <= 0)
                        {
                            AutoRest.WaitOne();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Resolves the display name of a public account (a sender starting with "gz_"). The local
        /// cache is tried first, then the HTTP query, and a name found remotely is stored so the
        /// next lookup stays local. If both come up empty, sendername keeps the value passed in.
        /// </summary>
        private void PublicAccount(ref string sendername, string roomAccount)
        {
            var pulicAccountInfo = Global.SQLiteClient.QueryGZAccount(roomAccount);
            // Requires QueryGZAccount to return an object even on a miss; a miss shows as an empty
            // Name.
            if (!string.IsNullOrEmpty(pulicAccountInfo.Name))
            {
                sendername = pulicAccountInfo.Name;
            }
            else
            {
                // Runs synchronously on the loop, so a slow reply delays every queued message.
                var publicAccountInfoEvent = Global.HttpClient.RequestQueryGZAccountAsyn(Global.CurrentUserName, roomAccount);
                if (!string.IsNullOrEmpty(publicAccountInfoEvent.info.Name))
                {
                    sendername = publicAccountInfoEvent.info.Name;
                    Global.SQLiteClient.InsertGZAccount(publicAccountInfoEvent.info);
                }
            }
        }
        /// <summary>
        /// Replaces sendername with the company contact name, or else with the server nickname when
        /// the query status is 0 and the nickname is non-empty. Otherwise the raw member account
        /// stays. Unlike PublicAccount, nothing is cached.
        /// </summary>
        private void SenderName(ref string sendername, string RoomAccount)
        {
            string queryname = Global.SQLiteClient.QueryCompanyContactName(RoomAccount);
            if (!string.IsNullOrEmpty(queryname))
            {

                sendername = queryname;
            }
            else
            {
                // Blocking HTTP call on the message loop, made for every sender not found in the
                // local contacts.
                var nicknameInfo = Global.HttpClient.RequestQueryNicknameAsyn(RoomAccount);
                if ((nicknameInfo.status == 0) && (!string.IsNullOrEmpty(nicknameInfo.nickname)))
                {
                    sendername = nicknameInfo.nickname;
                }
            }
        }

        /// <summary>
        /// Used for this user's own one-to-one messages echoed from another device: the record is
        /// keyed and titled by the recipient (e.to). The title is the contact name, else the server
        /// nickname, else the account itself.
        /// </summary>
        private void SetMessageCenterRecord(ref MessageCenterRecord Record,string name)
        {
            Record.Account = name;
            Record.Name = name;
            string queryname = Global.SQLiteClient.QueryCompanyContactName(Record.Account);
            if (string.IsNullOrEmpty(queryname))
            {
                var nicknameInfo = Global.HttpClient.RequestQueryNicknameAsyn(Record.Account);
                if ((nicknameInfo.status == 0) && (!string.IsNullOrEmpty(nicknameInfo.nickname)))
                {
                    queryname = nicknameInfo.nickname;
                    Record.Name = queryname;
                }
            }
            else
            {
                Record.Name = queryname;
            }
        }

        /// <summary>
        /// Handles an extended type=0 message. The third field must contain "mobile" and split on
        /// '#' into exactly two parts; for example "mobile=1001#p.jpg" gives id "1001" and portrait
        /// "p.jpg". A field with more or fewer '#' separators is ignored, and no acknowledgement is
        /// sent.
        /// </summary>
        private void UpdateAvate(string[] list)
        {
            if (list.Length > 2 && list[2].Contains("mobile"))
            {
                var content = list[2].Split('#');
                if (content.Length == 2)
                {
                    // Takes the text after the first '='; a first part without '=' throws, and
                    // HandlerMessage's catch absorbs it.
                    var id = content[0].Split('=')[1];
                    var portrait = content[1];
                    Global.AvaterManager.ImUpdateAvater(id, portrait);
                }
            }
        }
        /// <summary>
        /// Builds a DynamicRecord from a type=21 message by position: field 2 is the subtype, and
        /// fields 3, 4 and 5 have fixed-length key prefixes of 8, 13 and 9 characters removed.
        /// Subtype 1 is only raised to listeners. Every other subtype is parsed, raised, marked on
        /// the team unread badge and stored.
        /// </summary>
        private void UpdateTeamChat(string[] list)
        {
            // Post or comment id; the same value is used to find the matching comment in the
            // decoded feed.
            var postId = list[3].Substring(8);
            var feed = new FeedFollower();
            var records = new DynamicRecord();
            // Subtype 1 returns early, carrying only id, type and mobile, and is neither stored
            // nor counted as unread.
            if (list[2] == "subtype=1")
            {
                string curMobile = list[5].Substring(9);
                records.Id = postId;
                records.Type = 1;
                records.Mobile = curMobile;
                OnUpdateTeamChat(records, feed);
                return;
            }
            else
            {
                // The payload is base64 of UTF-8 JSON; for example the decoded "{...}" becomes
                // "{\"object\":{...}}" so that GetFeedFollowerByComment receives it under an
                // "object" key.
                var xmlVal = list[4].Substring(13);
                var content = Convert.FromBase64String(xmlVal);
                var contentStr = Encoding.UTF8.GetString(content);
                contentStr = "{\"object\":" + contentStr + "}";
                feed = Global.HttpClient.GetFeedFollowerByComment(contentStr);
                // Finds the comment whose Id equals the postId from field 3; its content, time and
                // mobile fill the record.
                var item = feed.CommentList.FirstOrDefault(delegate (CommentEntity d) { return d.Id == postId; });
                records.Content = item.Content;
                records.CreateTime = item.CreateTime;
                records.FeedId = feed.Id;
                records.HasRead = 0;
                records.Id = postId;
                records.Mobile = item.Mobile;
                // Subtypes 2 to 5 become Type 2 to 5. Any other subtype leaves Type at its
                // default, yet the record is still raised and stored.
                if (list[2] == "subtype=2")
                {
                    records.Type = 2;
                }
                else if (list[2] == "subtype=3")
                {
                    records.Type = 3;
                }
                else if (list[2] == "subtype=4")
                {
                    //点赞通知
                    records.Type = 4;
                }
                else if (list[2] == "subtype=5")
                {
                    //评论通知

                    records.Type = 5;
                }
                // Listeners are told before the record is written, so a listener that reads the
                // database at once may not find it yet.
                OnUpdateTeamChat(records, feed);
                Global.MessageCenterPage.SetTeamUnread();
                Global.SQLiteClient.AddDynamicRecord(records);
            }
        }
        /// <summary>
        /// Handles type=22 video-conference messages. Fields are read as key=value by substring
        /// search, and the first key in the chain that matches wins. opt "4" relays one user's
        /// invitation or reply to the main page. Any other opt updates the room's member count and
        /// member list, and opt "0" also posts a "conference started" status line.
        /// </summary>
        private void VideoConference(string[] list, MessageEventArgs e)
        {
            string operation = string.Empty;
            string confno = string.Empty;
            string from = string.Empty;
            string action = string.Empty;
            string mode = string.Empty;
            int count = -1;
            string mblist = string.Empty;
            // Acknowledged first, before any parsing that could throw.
            SendQuadatecCallback(e.account, e.id, false);
            foreach (var item in list)
            {
                if (item.IndexOf("opt=") >= 0)
                {
                    operation = item.Substring("opt=".Length, item.Length - "opt=".Length);
                }
                else if (item.IndexOf("confno=") >= 0)
                {
                    confno = item.Substring("confno=".Length, item.Length - "confno=".Length);
                }
                else if (item.IndexOf("from=") >= 0)
                {
                    from = item.Substring("from=".Length, item.Length - "from=".Length);
                }
                else if (item.IndexOf("action=") >= 0)
                {
                    action = item.Substring("action=".Length, item.Length - "action=".Length);
                }
                else if (item.IndexOf("mode=") >= 0)
                {
                    mode = item.Substring("mode=".Length, item.Length - "mode=".Length);
                }
                else if (item.IndexOf("count=") >= 0)
                {
                    // count stays -1 when the field is absent. A non-numeric value throws
                    // FormatException, which HandlerMessage logs before dropping the message.
                    count = Int32.Parse(item.Substring("count=".Length, item.Length - "count=".Length));
                }
                else if (item.IndexOf("ml=") >= 0)
                {
                    mblist = item.Substring("ml=".Length, item.Length - "ml=".Length);
                }
            }
            // The sender name falls back to the raw account when it is not a company contact.
            if (operation == "4")
            {
                MyHttpClient.ChangeVideoFlag flag = MyHttpClient.ChangeVideoFlag.NoAnswer;
                string fromMobileName = Global.SQLiteClient.QueryCompanyContactName(from);
                if (string.IsNullOrEmpty(fromMobileName))
                {
                    fromMobileName = from;
                }
                string desc = string.Empty;
                // The action codes 01, 02, 11, 12, 13 and 14 each pick a flag and a localized
                // suffix. Any other code leaves flag NoAnswer and desc empty, yet the call below
                // still happens.
                if (action == "01")
                {
                    desc = fromMobileName + (string)Application.Current.FindResource("Video_Invite");
                    flag = MyHttpClient.ChangeVideoFlag.Invite;
                }
                else if (action == "02")
                {
                    desc = fromMobileName + (string)Application.Current.FindResource("Video_CancelInvite");
                    flag = MyHttpClient.ChangeVideoFlag.CancelInvite;
                }
                else if (action == "11")
                {
                    desc = fromMobileName + (string)Application.Current.FindResource("Video_Accept");
                    flag = MyHttpClient.ChangeVideoFlag.Accept;
                }

                else if (action == "12")
                {
                    desc = fromMobileName + (string)Application.Current.FindResource("Video_Reject");
                    flag = MyHttpClient.ChangeVideoFlag.Reject;
                }
                else if (action == "13")
                {
                    desc = fromMobileName + (string)Application.Current.FindResource("Video_NotSurport");
                    flag = MyHttpClient.ChangeVideoFlag.NotSurport;
                }
                else if (action == "14")
                {
                    desc = fromMobileName + (string)Application.Current.FindResource("Video_NoAnswer");
                    flag = MyHttpClient.ChangeVideoFlag.NoAnswer;
                }
                // Passes the original send time, so the UI can show when the action happened
                // rather than when it was handled.
                Global.MainPage.ShareVideoCommucation(confno, flag, from, desc, e.sendtime);
            }
            else
            {
                // Conference numbers map to room JIDs under the conference domain, the same key
                // ChatPageDic and the message center use for rooms.
                string account = confno + "@conference.im.chat.example";
                if (Global.ChatPageDic.ContainsKey(account))
                {
                    // The handler runs on a worker thread; the button and the banner are set on the page's.
                    ChatPage page = Global.ChatPageDic[account];
                    page.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        page.UpdateConfMemberCount(confno, count);
                        page.UpdateVideoConfNotifyGrid(account, count);
                    }));
                }
                if (Global.MessageCenterPage != null)
                {
                    Global.MessageCenterPage.UpdateConf(confno, count);
                }
                // Snapshot of the conference passed to MainPage.UpdateConf once the member list is
                // parsed.
                MyHttpClient.VideoConf conf = new MyHttpClient.VideoConf();
                conf.confno = confno;
                conf.mode = mode;
                conf.count = count;
                // Members are '#'-separated, each a ','-separated list of "m|", "id|", "s|" and
                // "f|" fields. For example "m|1001,id|7,s|1,f|0#m|1002,id|8,s|0,f|0" gives two
                // members, the first with speak=true. Empty entries, such as one after a trailing
                // '#', are skipped.
                var meblist = mblist.Split('#');
                foreach (var mebItem in meblist)
                {
                    if (!string.IsNullOrEmpty(mebItem))
                    {
                        MyHttpClient.VideoConfMember confMember = new MyHttpClient.VideoConfMember();
                        var meb = mebItem.Split(',');
                        foreach (var item in meb)
                        {
                            if (item.IndexOf("m|") >= 0)
                            {
                                confMember.mobile = item.Substring("m|".Length, item.Length - ("m|".Length));
                            }
                            else if (item.IndexOf("id|") >= 0)
                            {
                                confMember.id = item.Substring("id|".Length, item.Length - "id|".Length);
                            }
                            else if (item.IndexOf("s|") >= 0)
                            {
                                // Only the value 1 counts as true; any other number is false, and
                                // a non-number throws.
                                var speak = Int32.Parse(item.Substring("s|".Length, item.Length - "s|".Length));
                                if (speak == 1)
                                {
                                    confMember.speak = true;
                                }
                                else
                                {
                                    confMember.speak = false;
                                }
                            }
                            else if (item.IndexOf("f|") >= 0)
                            {
                                var floor = Int32.Parse(item.Substring("f|".Length, item.Length - "f|".Length));
                                if (floor == 1)
                                {
                                    confMember.floor = true;
                                }
                                else
                                {
                                    confMember.floor = false;
                                }
                            }
                        }
                        // A member's display name is the company contact name, else the mobile.
                        confMember.name = Global.SQLiteClient.QueryCompanyContactName(confMember.mobile);
                        if (string.IsNullOrEmpty(confMember.name))
                        {
                            confMember.name = confMember.mobile;
                        }
                        conf.MemberList.Add(confMember);
                    }
                }
                // opt "0" treats the first listed member as the one who started the conference. If
                // that is the current user, the line reads with the "you" resource and is stored
                // as outgoing.
                if (operation == "0")
                {
                    string confSponsor = conf.MemberList[0].name;
                    var direction = MessageData.SendDirection.Incoming;
                    if (conf.MemberList[0].mobile == Global.CurrentUserName)
                    {
                        confSponsor = (string)Application.Current.FindResource("Group_You");
                        direction = MessageData.SendDirection.Outing;
                    }
                    string statusString = confSponsor + (string)Application.Current.FindResource("Video_Start");
                    // Chat pages and history are keyed by the room JID, not the bare conference number.
                    if (Global.ChatPageDic.ContainsKey(account))
                    {
                        ChatPage page = Global.ChatPageDic[account];
                        page.Dispatcher.BeginInvoke(new Action(() => page.ShowSystemStatus(account, statusString, e.sendtime, direction)));
                    }
                    else
                    {
                        ChatPage.SaveSystemStatus(account, statusString, e.sendtime, direction);
                    }
                }
                // Runs for every opt except "4", whether or not a chat page is open.
                Global.MainPage.UpdateConf(conf);
            }
        }

        /// <summary>
        /// Handles type=23: another device of this account cleared the unread state of a
        /// conversation up to optime. relation_id is "&lt;kind&gt;#&lt;account&gt;";
        /// "groupchat#123" becomes 123 plus the conference domain, while a one-to-one account stays
        /// bare. The ref parameter hands the resolved account back to the caller.
        /// </summary>
        private void ChangeUnreadNum(ref string account, string[] list, string name, string id)
        {
            string operate = string.Empty;
            string relation_id = string.Empty;
            string optime = string.Empty;
            foreach (string str in list)
            {
                if (str.IndexOf("operator=") >= 0)
                {
                    operate = str.Substring("operator=".Length, str.Length - "operator=".Length);
                }
                else if (str.IndexOf("relation_id=") >= 0)
                {
                    relation_id = str.Substring("relation_id=".Length, str.Length - "relation_id=".Length);
                }
                else if (str.IndexOf("optime=") >= 0)
                {
                    // optime is milliseconds since the Unix epoch. DateTime.ToLocalTime treats the
                    // Unspecified 1970-01-01 as UTC, so 0 becomes midnight UTC shown in local
                    // time, formatted like the other stored timestamps.
                    long timestamp = long.Parse(str.Substring("optime=".Length));
                    DateTime dateTime = new DateTime(1970, 1, 1).AddMilliseconds(timestamp).ToLocalTime();
                    optime = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            // A relation_id without '#' throws on subArray[1]; the exception reaches
            // HandlerMessage's catch, which drops the message.
            string[] subArray = relation_id.Split('#');
            account = subArray[1];
            if (subArray[0] == "groupchat" && account.IndexOf("@") < 0)
            {
                account = account + "@conference.im.chat.example";
            }
            // Recounts only when some messages of this conversation are still unread relative to
            // optime, then pushes the new count to the message-center page.
            int unreadCount = Global.SQLiteClient.GetUnReadMessageCountByTime(account, optime);
            if (unreadCount > 0)
            {
                //重新计算未读消息
                Global.SQLiteClient.UpdateMessageCenterRecordUnReadCount(account);
                Global.MessageCenterPage.UpdateMessageRecordUnRead(account, unreadCount);
            }
            // Acknowledges to the sender account even when no count changed.
            SendQuadatecCallback(name, id, false);
        }

        /// <summary>
        /// Handles type=25: operator= names the peer who read this user's messages and optime= the
        /// moment of reading. Both the stored records and the open chat page switch to the
        /// localized "read" status.
        /// </summary>
        private void HasReadSysMsg(string[] list, string account, string id)
        {
            string userId = string.Empty;
            string optime = string.Empty;
            foreach (string str in list)
            {
                if (str.IndexOf("operator=") >= 0)
                {
                    // Takes everything after the key, so "operator=1001" gives "1001".
                    userId = str.Substring("operator=".Length);
                }
                else if (str.IndexOf("optime=") >= 0)
                {
                    long timestamp = long.Parse(str.Substring("optime=".Length));
                    DateTime dateTime = new DateTime(1970, 1, 1).AddMilliseconds(timestamp).ToLocalTime();
                    optime = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
            }
            string statusDes = (string)Application.Current.FindResource("Msg_HasRead");
            // Uses the same formatted local time as ChangeUnreadNum, so it can be compared with
            // stored times.
            Global.SQLiteClient.updateMessageRecordStatus(userId, MessageData.SendStatus.HasRead, statusDes, optime);
            if (Global.ChatPageDic.ContainsKey(userId))
            {
                Global.ChatPageDic[userId].UpdateHasReadStatus(optime);
            }
            // Acknowledged last, so a parse failure above leaves the message unacknowledged.
            SendQuadatecCallback(account, id, false);
        }

        /// <summary>
        /// Handles type=31: marks the urge sent for msgid= in the conversation with operator= as
        /// delivered, on the open page and in SQLite. No acknowledgement is sent, and the caller
        /// swallows any exception.
        /// </summary>
        private void UrgeArrive(string[] list)
        {
            string account = string.Empty;
            string messageId = string.Empty;
            foreach (string str in list)
            {
                if (str.IndexOf("msgid=") >= 0)
                {
                    messageId = str.Substring("msgid=".Length);
                }
                else if (str.IndexOf("operator=") >= 0)
                {
                    account = str.Substring("operator=".Length);
                }

            }
            if (Global.ChatPageDic.ContainsKey(account))
            {
                Global.ChatPageDic[account].UpdateUrgeSendedStatus(messageId, MessageData.UrgeReadStatus.UrgedSended);
            }
            Global.SQLiteClient.updateMessageRecordUrgeStatus(account, MessageData.UrgeReadStatus.UrgedSended, messageId);
        }

        /// <summary>
        /// Only subtype=2 starts an incremental company-contact download based on
        /// Global.LastCompanyContactUpdateTime. Any other subtype, or a field without "subtype=",
        /// does nothing.
        /// </summary>
        private void UpdateContact(string subtypeInfo)
        {
            if (subtypeInfo.IndexOf("subtype=") >= 0)
            {
                var subtype = subtypeInfo.Substring("subtype=".Length);
                if (subtype == "2")
                {
                    //更新人员数据
                    Global.HttpClient.CompanyContactUpdateEvent += CompanyContactUpdate;
                    // The handler is attached before the request, so the reply cannot arrive
                    // unobserved. CompanyContactUpdate detaches it again once a successful reply
                    // comes in.
                    Global.HttpClient.RequestUpdateCompanyContact(Global.CurrentUserName, Global.MainPage.MD5Encode(Global.CurrentPassword), Global.LastCompanyContactUpdateTime);
                }
            }
        }

        /// <summary>
        /// Applies a successful contact download in the background and then detaches itself. A
        /// non-zero status leaves it attached, so a later reply is handled as well.
        /// </summary>
        private void CompanyContactUpdate(object sender, MyHttpClient.CompanyContactUpdatingEventArgs e)
        {
            Func<Task> task = null;
            try
            {
                if (e.status == 0)
                {
                    task = async () =>
                    {
                        // Only a successful update moves the base for the next incremental request forward.
                        if (await Global.HttpClient.UpdateCompanyContact(e.downloadList, e.totalSize) && !string.IsNullOrEmpty(e.nowtime))
                        {
                            Global.LastCompanyContactUpdateTime = e.nowtime;
                        }
                    };
                    // Not awaited: the handler detaches while the download is still being applied.
                    Task.Run(task);
                    // Removes the subscription added in UpdateContact even though this is a new
                    // delegate instance, because delegate removal matches on target and method.
                    Global.HttpClient.CompanyContactUpdateEvent -= new MyHttpClient.CompanyContactUpdateEventHandler(CompanyContactUpdate);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("CompanyContactUpdate Error:" + ex.StackTrace);
            }
        }

        /// <summary>
        /// subtype=1 reloads the hidden-contact list from MainPage into Global.hideContactslist;
        /// any other subtype does nothing.
        /// </summary>
        private async Task HideContact(string subtypeInfo)
        {
            if (subtypeInfo.IndexOf("subtype=") >= 0)
            {
                string subtype = subtypeInfo.Substring("subtype=".Length);
                if (subtype == "1")
                {
                    Global.hideContactslist = Global.MainPage.GetHideList();
                }
            }
        }

        //通知应用中心
        public event EventHandler UpdateAppCenterEvent;
        /// <summary>
        /// With a subscriber, refreshing the app center is left to that subscriber. Without one,
        /// the local app table is cleared and reloaded directly from the server.
        /// </summary>
        protected void OnUpdateAppCenterEvent()
        {
            if (UpdateAppCenterEvent != null)
            {
                UpdateAppCenterEvent(this, null);
            }
            else
            {
                // UpdateAppCenter contains no await, so it runs to completion before this method
                // returns, even though its Task is ignored.
                Global.SQLiteClient.DeleteAllApp();
                UpdateAppCenter();
            }
        }

        /// <summary>
        /// Reloads the personal app list. It does nothing unless status is 0, and it does not clear
        /// the table itself; OnUpdateAppCenterEvent clears it first.
        /// </summary>
        private async Task UpdateAppCenter()
        {
            var result = Global.HttpClient.ReqeustQueryPersonalAppList(Global.CurrentEnterCode, String.Empty, Global.CurrentUserName);
            if (result.status == 0)
            {
                foreach (var item in result.AppList)
                {
                    // A locally stored image for the AppID wins over the server logo URL.
                    string imageExit = Global.SQLiteClient.GetAvater(item.AppID);
                    if (!string.IsNullOrEmpty(imageExit))
                    {
                        item.Image = imageExit;
                    }
                    else
                    {
                        item.Image = item.AppLogo;
                    }
                    // AttrCode "100" is stored with AddApp's default category and "101" with
                    // category 1. Apps with any other code are skipped.
                    if (item.AttrCode == "100") //系统应用
                    {
                        Global.SQLiteClient.AddApp(item);
                    }
                    else if (item.AttrCode == "101")//个人应用
                    {
                        Global.SQLiteClient.AddApp(item, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Handles type=37 remote-assistance requests. The message is acknowledged, messages this
        /// account sent itself are ignored, and only requests at most one minute old are acted on.
        /// Field 2 is subtype=0, 1 or 2, which shows the remote UI with control=, accepts with
        /// accept=, or cancels.
        /// </summary>
        private async Task RemoteAssistacnce(string[] list, string account,MessageEventArgs e)
        {
            try
            {
                // Acknowledged even when the request is then ignored as stale or as the user's
                // own.
                SendQuadatecCallback(account, e.id, e.isChatroom);
                if (e.account != Global.CurrentUserName)
                {
                    //判断消息是否超时
                    DateTime currentTime = DateTime.Now;
                    // The server clock is preferred, so a local clock that is off does not make
                    // fresh requests look stale; if the server time is empty, the local time is
                    // used.
                    string imTime = Global.HttpClient.CurIMServerTime();
                    if (!string.IsNullOrEmpty(imTime))
                    {
                        currentTime = DateTime.Parse(imTime);
                    }
                    DateTime sendTime = DateTime.Parse(e.sendtime);
                    double diff = (currentTime - sendTime).TotalMinutes;
                    // For example, server time 10:00:50 with send time 10:00:10 gives 0.67 minutes
                    // and is handled, while 09:58:30 gives 2.33 and is ignored. A send time ahead
                    // of the reference gives a negative difference and also passes.
                    if (diff <= 1)
                    {
                        Global.MainPage.VncAccount = account;
                        Global.MainPage.VncName = Global.SQLiteClient.QueryCompanyContactName(account);
                        string subType = string.Empty;
                        // Fields are read by fixed position; a body shorter than four fields
                        // throws here, and the catch below logs it.
                        string opt = list[2];
                        if (opt.IndexOf("subtype=") >= 0)
                        {
                            subType = opt.Substring("subtype=".Length);
                            if (subType == "0")
                            {
                                opt = list[3];
                                if (opt.IndexOf("control=") >= 0)
                                {
                                    string control = opt.Substring("control=".Length);
                                    Global.MainPage.ShowRemoteUI(control);
                                }
                            }
                            else if (subType == "1")
                            {
                                opt = list[3];
                                if (opt.IndexOf("accept=") >= 0)
                                {
                                    string accept = opt.Substring("accept=".Length);
                                    Global.MainPage.AcceptRemote(accept);
                                }
                            }
                            else if (subType == "2")
                            {
                                Global.MainPage.CancelRemote();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("远程协助IM交互异常：" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies a FeedBackProtocol1 receipt to the message with id e.id in the conversation
        /// e.account. The status is "read" when the body contains "subtype=1" after its start and
        /// "received" otherwise. It writes SQLite first, then updates an open chat page.
        /// </summary>
        private async Task UpdateSendStatus_FeedBackProtocol1(string msg, MessageData data, MessageEventArgs e)
        {
            string statusHasRead = (string)Application.Current.FindResource("Msg_HasRead");
            string statusHasReceived = (string)Application.Current.FindResource("Msg_HasReceived");
            bool hasRead = false;
            // The required prefix occupies position 0, so a match can only be found at a position
            // above 0. Any body containing "subtype=1" as text counts as read.
            if (msg.IndexOf("subtype=1") > 0)
            {
                hasRead = true;
            }
            if (hasRead)
            {
                data.Status = MessageData.SendStatus.HasRead;
                data.StatusDescribe = statusHasRead;
            }
            else
            {
                data.Status = MessageData.SendStatus.HasReceived;
                data.StatusDescribe = statusHasReceived;
            }
            // The database is updated even when no chat page is open, so the status is right when
            // the conversation is opened later.
            await Global.SQLiteClient.updateMessageRecord(e.account, data, false, false);
            if (Global.ChatPageDic.ContainsKey(e.account))
            {
                if (hasRead)
                {
                    await Global.ChatPageDic[e.account].UpdateSendStatus(e.id, MessageData.SendStatus.HasRead, statusHasRead, string.Empty);
                }
                else
                {
                    await Global.ChatPageDic[e.account].UpdateSendStatus(e.id, MessageData.SendStatus.HasReceived, statusHasReceived, string.Empty);
                }
            }
        }

        /// <summary>
        /// Marks the message with id e.id as sent, and passes the original send time to the open
        /// page so the shown time matches what is stored.
        /// </summary>
        private async Task UpdateSendStatus_FeedBackProtocol2(MessageData data, MessageEventArgs e)
        {
            string statusDescribe = (string)Application.Current.FindResource("Msg_HasSend");
            data.Status = MessageData.SendStatus.HasSended;
            data.StatusDescribe = statusDescribe;
            await Global.SQLiteClient.updateMessageRecord(e.account, data, true, false);
            if (Global.ChatPageDic.ContainsKey(e.account))
            {
                await Global.ChatPageDic[e.account].UpdateSendStatus(e.id, MessageData.SendStatus.HasSended, statusDescribe, data.SenderTime);
            }

        }

        /// <summary>
        /// Central dispatcher for one queued message. It derives conversation key, member and
        /// display names, fills a MessageData and a MessageCenterRecord, and branches on the body
        /// prefix. Receipts and control messages return early. Ordinary and some extended messages
        /// fall through to the common tail, which acknowledges them, inserts them into an open
        /// page, updates the message center and stores them. true means handled, false means
        /// dropped or failed.
        /// </summary>
        private async Task<bool> HandlerMessage(MessageEventArgs e)
        {
            try
            {
                // Messages without an id are dropped unacknowledged; the acknowledgement and the
                // duplicate check both key on the id.
                if (string.IsNullOrEmpty(e.id))
                {
                    return false;
                }
                string account = e.account;
                string memberacount = account;
                // A room sender looks like "room@conference-domain/member_suffix". For example
                // "r1@conf/1001_pc" gives account "r1@conf" and member "1001". Without a '/', the
                // member is the account cut at its first '_'.
                if (e.isChatroom)
                {
                    if (account.IndexOf("/") >= 0)
                    {
                        var subArray = account.Split('/');
                        account = subArray[0];
                        memberacount = subArray[1];
                    }
                    var memberarray = memberacount.Split('_');
                    memberacount = memberarray[0];

                }
                //发送方
                string sendername = memberacount;
                //账号
                string accountname = account;
                // Bare account name, for example "1001" from "1001@domain"; for rooms it is
                // replaced by the stored room name below.
                if (accountname.IndexOf("@") >= 0)
                {
                    accountname = accountname.Substring(0, accountname.IndexOf("@"));
                }
                // Sender "800" takes the YxTeam resource as its name, "gz_" senders use the
                // public-account lookup, and the raw senders "900" and "901" keep their account
                // and skip all lookups.
                if (memberacount == "800")
                {
                    sendername = Application.Current.Resources["YxTeam"].ToString();
                }
                else if (memberacount.StartsWith("gz_"))
                {
                    PublicAccount(ref sendername, memberacount);
                }
                else if (e.account != "900" && e.account != "901")
                {
                    // Room titles come only from the local chatroom table; there is no remote
                    // fallback.
                    SenderName(ref sendername, memberacount);
                    if (e.isChatroom)
                    {
                        accountname = Global.SQLiteClient.GetChatroomName(account);
                    }
                }
                string msg = e.message;

                //更新消息记录
                MessageData data = new MessageData();
                data.SendAccount = account;
                data.SenderName = sendername;
                data.MemberAccount = memberacount;
                // The device label is cleared below for the user's own echoed messages.
                data.DeviceType = ConvertDeviceType(e.deviceType);
                data.SenderTime = e.sendtime;
                data.MessageContent = msg;
                data.IsChatroom = e.isChatroom;
                data.QuadatecAt = e.AtValues;
                // An incoming message from the open conversation starts with HasRead 0. The tail
                // sets HasRead to 1 when it decides the message is unread.
                if (CurrentAccount == memberacount)
                {
                    data.HasRead = 0;
                }
                data.ID = e.id;
                data.Direction = MessageData.SendDirection.Incoming;
                // A one-to-one message whose sender is this account came from another device of
                // the same user, so it is stored as outgoing and already sent.
                if (e.account == Global.CurrentUserName && !e.isChatroom)
                {
                    data.Direction = MessageData.SendDirection.Outing;
                    data.Status = MessageData.SendStatus.HasSended;
                    data.StatusDescribe = (string)Application.Current.FindResource("Msg_HasSend");
                    data.DeviceType = string.Empty;
                }
                // The user's own room message echoed back by the room: the stored record moves to
                // "received" with the "some unread" text. There is no return here, so processing
                // continues with the message.
                if (memberacount == Global.CurrentUserName && e.isChatroom)//群聊的回执
                {
                    data.Direction = MessageData.SendDirection.Outing;
                    data.DeviceType = string.Empty;
                    data.Status = MessageData.SendStatus.HasReceived;
                    data.StatusDescribe = (string)Application.Current.FindResource("Msg_SomeUnread");
                    await Global.SQLiteClient.updateMessageRecord(account, data, true, false);
                    if (Global.ChatPageDic.ContainsKey(account))
                    {
                        Global.ChatPageDic[account].UpdateSendStatus(e.id, MessageData.SendStatus.HasSended, data.StatusDescribe, e.sendtime);
                    }
                }
                // Default summary for the message-center list. Branches below overwrite account,
                // name, last message and type as the body requires.
                MessageCenterRecord Record = new MessageCenterRecord();
                Record.Account = account;
                Record.lastMessage = Global.GetContent(msg);
                Record.SenderName = sendername;
                Record.lastTime = e.sendtime;
                Record.Name = data.SenderName;
                // Substring match: the flag is set when the current user name appears anywhere in
                // the @ values.
                if (!string.IsNullOrEmpty(e.AtValues) && e.AtValues.Contains(Global.CurrentUserName))
                {
                    Record.IsVisibileAt = true;
                }
                // For own one-to-one echoes the summary belongs to the recipient's conversation,
                // not to this account.
                if (e.account == Global.CurrentUserName && !e.isChatroom)
                {
                    SetMessageCenterRecord(ref Record, e.to);
                }
                Record.Type = (int)MessageCenterRecord.LastMessageType.Normal;
                // Rooms are titled with the stored room name taken from accountname.
                if (e.isChatroom)
                {
                    Record.Name = accountname;
                    Record.Type = (int)MessageCenterRecord.LastMessageType.Chatroom;
                }
                // Start value; the tail sets 1 only when the message is judged unread.
                Record.UnReadCount = 0;
                // Receipts are checked before the duplicate test because SendQuadatecCallback
                // gives a receipt the same id as the message it answers, which is already stored.
                if (msg.StartsWith(FeedBackProtocol1))
                {
                    await UpdateSendStatus_FeedBackProtocol1(msg, data, e);
                    return true;
                }
                else if (msg.StartsWith(FeedBackProtocol2))
                {
                    await UpdateSendStatus_FeedBackProtocol2(data, e);
                    return true;
                }
                else if (msg.StartsWith(ClientFeedBackMessage))//回执（群里会回显给所有人）不再回执
                {
                    // Acknowledgements from other clients, echoed in rooms to everyone, are
                    // ignored here so they produce no further acknowledgement.
                    return true;
                }
                else
                {
                    // A repeated id in this conversation is acknowledged again and then dropped,
                    // so the same message is never stored twice.
                    if (Global.SQLiteClient.IsExsitMessage(account, e.id))//判断message id是否重复
                    {
                        SendQuadatecCallback(account, e.id, e.isChatroom);
                        return false;
                    }
                    // Room system notice: it is acknowledged at once, forced to room type and
                    // parsed into its key=value fields. The checks below are independent ifs, so
                    // each field is tested against every key.
                    if (msg.StartsWith(ChatroomProtocol))
                    {
                        SendQuadatecCallback(e.account, e.id, e.isChatroom);
                        // Marks the event as a room message, so the tail sends the room
                        // acknowledgement and applies the room read rules.
                        e.isChatroom = true;
                        data.MessageType = MessageData.ClientMessageType.SystemNotify;
                        Record.Type = (int)MessageCenterRecord.LastMessageType.Chatroom;
                        string[] delimeterList = { "|||" };
                        // For example
                        // "...|||roomJID=r1@conf|||userJID=1001|||memberJID=1002&&1003|||opt=invite"
                        // gives room r1@conf, actor 1001 and members 1002 and 1003.
                        string[] recv_list = msg.Split(delimeterList, StringSplitOptions.None);
                        string[] mamberAccount = new string[] { };
                        string opeate = string.Empty;
                        foreach (string str in recv_list)
                        {
                            if (str.IndexOf("roomJID=") >= 0)
                            {
                                account = str.Substring("roomJID=".Length, str.Length - "roomJID=".Length);
                                Record.Account = account;
                                Record.Name = Global.SQLiteClient.GetChatroomName(account);
                                if (string.IsNullOrEmpty(Record.Name))
                                {
                                    Record.Name = (string)Application.Current.FindResource("NewGroup");
                                }
                            }
                            if (str.IndexOf("userJID=") >= 0)
                            {
                                memberacount = str.Substring("userJID=".Length, str.Length - "userJID=".Length);
                                data.MemberAccount = memberacount;
                                sendername = Global.SQLiteClient.QueryCompanyContactName(memberacount);
                                if (string.IsNullOrEmpty(sendername))
                                {
                                    sendername = memberacount;
                                }
                            }
                            if (str.IndexOf("memberJID=") >= 0)
                            {
                                string member = str.Substring("memberJID=".Length, str.Length - "memberJID=".Length);
                                string[] delimeterValue = { "&&" };
                                mamberAccount = member.Split(delimeterValue, StringSplitOptions.None);
                            }
                            if (str.IndexOf("opt=") >= 0)
                            {
                                opeate = str.Substring("opt=".Length, str.Length - "opt=".Length);
                            }
                            if (str.IndexOf("timestamp=") >= 0)
                            {
                                data.SenderTime = str.Substring("timestamp=".Length, str.Length - "timestamp=".Length);
                                Record.lastTime = data.SenderTime;
                            }
                        }
                        // The actor appears as the localized "you" when it is the current user.
                        string displaySenderName = sendername;
                        if (memberacount == Global.CurrentUserName)
                        {
                            displaySenderName = (string)Application.Current.FindResource("Group_You");
                        }
                        if (opeate == "invite")
                        {
                            // The text becomes actor + invite text + member names joined by commas
                            // + the "added" text; each name falls back to the raw account.
                            List<string> members = new List<string>();
                            data.MessageContent = displaySenderName + (string)Application.Current.FindResource("Group_Invite");
                            bool mySelf = false;
                            for (int i = 0; i < mamberAccount.Count(); i++)
                            {
                                string acc = mamberAccount[i];
                                if (acc == Global.CurrentUserName)
                                {
                                    mySelf = true;
                                }
                                members.Add(acc);
                                string name = Global.SQLiteClient.QueryCompanyContactName(acc);
                                if (string.IsNullOrEmpty(name))
                                {
                                    name = acc;
                                }

                                data.MessageContent += name + ",";
                            }
                            // Removes the trailing comma left by the loop.
                            data.MessageContent = data.MessageContent.Substring(0, data.MessageContent.Length - 1);
                            data.MessageContent += (string)Application.Current.FindResource("Group_Add");
                            // The current user was invited by someone else. The room is created
                            // locally, the notice stored, the message center updated and the room
                            // joined, and the method returns before the common tail.
                            if (mySelf && memberacount != Global.CurrentUserName)//被邀请加入群聊
                            {
                                ChatroomInfo chatroomInfo = new ChatroomInfo();
                                chatroomInfo.RoomJID = account;
                                // The room name starts as the JID itself and ModifyTime as "0".
                                // The circle branch below treats a name equal to the JID as not
                                // yet known.
                                chatroomInfo.RoomName = account;
                                chatroomInfo.ModifyTime = "0";
                                await Global.SQLiteClient.AddChatroom(chatroomInfo);
                                await Global.SQLiteClient.AddMessageRecord(account, data);
                                Record.lastMessage = data.MessageContent;
                                Record.Type = (int)MessageCenterRecord.LastMessageType.Chatroom;
                                if (Global.MessageCenterPage != null)
                                    await Global.MessageCenterPage.AddNewMessageRecord(Record);
                                // Joining the room comes last, after the local room, message and
                                // summary exist.
                                Global.XMPPClient.RequestJoinChatroom(account, Global.CurrentUserName + "@im.chat.example");
                                return true;
                            }
                            else//本来就在群聊里邀请了新成员
                            {
                                // Members added to a room the user already belongs to are pushed
                                // to an open chat page, unless the current user made the
                                // invitation.
                                if (memberacount != Global.CurrentUserName)
                                {
                                    if (Global.ChatPageDic.ContainsKey(account))
                                    {
                                        Global.ChatPageDic[account].AddNewMember(members);
                                    }
                                }
                            }
                        }
                        else if (opeate == "kick")
                        {
                            // The notice is built from the removed names, each followed by a
                            // space, and then the formatted removal text with the actor inserted.
                            data.MessageContent = "";
                            List<string> members = new List<string>();
                            for (int i = 0; i < mamberAccount.Count(); i++)
                            {
                                string macount = mamberAccount[i];
                                members.Add(macount);
                                if (macount == Global.CurrentUserName)
                                {
                                    // The current user being among the removed ends handling here:
                                    // BeRemoved runs and nothing is stored or summarised.
                                    await Global.MainPage.BeRemoved(account);
                                    return false;
                                }
                                else
                                {
                                    string name = Global.SQLiteClient.QueryCompanyContactName(macount);
                                    if (string.IsNullOrEmpty(name))
                                    {
                                        name = macount;
                                    }
                                    data.MessageContent += name + " ";
                                }
                            }
                            if (Global.ChatPageDic.ContainsKey(account))
                            {
                                Global.ChatPageDic[account].RemoveMember(members);
                            }
                            // The Group_Remove resource is a format string with the actor as its
                            // {0} argument.
                            string removeStatus = string.Format((string)Application.Current.FindResource("Group_Remove"), displaySenderName);
                            data.MessageContent += removeStatus;
                            // A single removed member equal to the actor means that member left on
                            // their own, so the whole text becomes the "left the group" line.
                            if (mamberAccount.Count() == 1 && mamberAccount[0] == memberacount)
                            {
                                data.MessageContent = displaySenderName + (string)Application.Current.FindResource("Group_Exit");
                            }
                        }
                        // After an invite or a kick, the notice text becomes the room's last
                        // message, and the message continues to the common tail to be acknowledged
                        // and stored.
                        Record.lastMessage = data.MessageContent;
                        Record.Type = (int)MessageCenterRecord.LastMessageType.Chatroom;
                    }
                    else if (msg.StartsWith(ExtendProtocol))
                    {
                        string[] delimeterList = { "|||" };
                        string[] recv_list = msg.Split(delimeterList, StringSplitOptions.None);
                        // Extended messages with no "|||" separator are dropped unacknowledged.
                        if (recv_list.Count() > 1)
                        {
                            // The second field names the subtype; for example
                            // "m1_extend...|||type=8|||..." selects the file branch.
                            string op = recv_list[1];
                            if (op == "type=0")
                            {
                                // Avatar updates change no conversation, so they return before
                                // storage and without an acknowledgement.
                                UpdateAvate(recv_list);
                                return true;
                            }
                            else if (op == "type=1")
                            {
                                data.MessageType = MessageData.ClientMessageType.CompanyInfo;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_CompanyInfo");
                            }
                            else if (op == "type=2")
                            {
                                data.MessageType = MessageData.ClientMessageType.Location;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_Location");
                            }
                            else if (op == "type=3")
                            {
                                data.MessageType = MessageData.ClientMessageType.DynamicPicture;
                                // The preview is the text after "|||desc="; a body with zero or
                                // several such markers keeps the default preview.
                                var recv = msg.Split(new string[] { "|||desc=" }, StringSplitOptions.None);
                                if (recv.Length == 2)
                                {
                                    var title = recv[1];
                                    Record.lastMessage = title;
                                }
                            }
                            else if (op == "type=4")
                            {
                                data.MessageType = MessageData.ClientMessageType.VoicePicture;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_VoicePicture");
                            }
                            else if (op == "type=5")
                            {
                                data.MessageType = MessageData.ClientMessageType.FlashPicture;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_FlashPicture");
                            }
                            else if (op == "type=6")
                            {
                                // Two-party or room voice intercom, parsed from opt=, confno=,
                                // meblist= and count=. Only opt 0 with count 1 creates a
                                // conversation entry. Any other non-zero opt is acknowledged and
                                // ends here.
                                data.MessageType = MessageData.ClientMessageType.P2PVoice;
                                int opt = 0;
                                string confno = null;
                                string anotherMobile = null;
                                string meblist = null;
                                bool isConfObserver = false;
                                int count = 0;
                                try
                                {
                                    // A parse failure in any field resets meblist, which sends the
                                    // message to the early return below.
                                    foreach (var item in recv_list)
                                    {
                                        if (item.IndexOf("opt=") >= 0)
                                        {
                                            opt = Int32.Parse(item.Substring("opt=".Length, item.Length - "opt=".Length));
                                        }
                                        else if (item.IndexOf("confno=") >= 0)
                                        {
                                            // "1001&1002" names both parties of a two-party call.
                                            // A value without '&' is a room number: the conference
                                            // domain is appended and the user counts as an
                                            // observer.
                                            var temp = item.Substring("confno=".Length, item.Length - "confno=".Length);
                                            var array = temp.Split('&');
                                            confno = array[0];
                                            if (array.Count() > 1)
                                            {
                                                anotherMobile = array[1];
                                            }
                                            else
                                            {
                                                isConfObserver = true;
                                                confno = confno + "@conference.im.chat.example";
                                            }
                                        }
                                        else if (item.IndexOf("meblist=") >= 0)
                                        {
                                            meblist = item.Substring("meblist=".Length, item.Length - "meblist=".Length);
                                        }
                                        else if (item.IndexOf("count=") >= 0)
                                        {
                                            count = Int32.Parse(item.Substring("count=".Length, item.Length - "count=".Length));
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    meblist = null;
                                }
                                if (string.IsNullOrEmpty(meblist))
                                {
                                    return false;
                                }
                                // opt 0 with a count other than 1 continues to the common tail
                                // with the fields set so far and without an acknowledgement from
                                // this branch.
                                if (opt == 0)
                                {
                                    if (count == 1)
                                    {
                                        //临时会议
                                        if (!isConfObserver)
                                        {
                                            // The conversation key is whichever party is not the
                                            // current user. For example confno "1001&1002" with
                                            // current user 1001 keys the entry under 1002.
                                            string obsMobile = confno;
                                            if (obsMobile == Global.CurrentUserName)//确保会议发送方是observer
                                            {
                                                obsMobile = anotherMobile;
                                            }
                                            account = obsMobile;
                                            // meblist holds the member who spoke, stored as sender
                                            // and member. The summary names the other party and
                                            // reads as sent by the user when meblist is the user.
                                            data.SendAccount = meblist;
                                            data.MemberAccount = meblist;
                                            Record.Account = obsMobile;
                                            data.SenderName = Global.SQLiteClient.QueryCompanyContactName(meblist);
                                            if (string.IsNullOrEmpty(data.SenderName))
                                            {
                                                data.SenderName = meblist;
                                            }
                                            Record.Name = Global.SQLiteClient.QueryCompanyContactName(obsMobile);
                                            if (string.IsNullOrEmpty(Record.Name))
                                            {
                                                Record.Name = obsMobile;
                                            }
                                            if (meblist == Global.CurrentUserName)
                                            {
                                                Record.lastMessage = (string)Application.Current.Resources["VoiceIntercomTip1"];
                                                data.Direction = MessageData.SendDirection.Outing;
                                            }
                                            else
                                            {
                                                Record.lastMessage = Record.Name + (string)Application.Current.Resources["VoiceIntercomTip2"];
                                            }
                                        }//临时群里对方接通
                                        else
                                        {
                                            // Room intercom: the entry goes to the room with the
                                            // speaking member as sender and uses the room type in
                                            // the message center.
                                            account = confno;
                                            data.SendAccount = confno;
                                            data.MemberAccount = meblist;
                                            data.SenderName = Global.SQLiteClient.QueryCompanyContactName(meblist);
                                            Record.Account = confno;
                                            Record.Name = Global.SQLiteClient.GetChatroomName(confno);
                                            Record.lastMessage = data.SenderName + (string)Application.Current.Resources["VoiceIntercomTip2"];
                                            Record.Type = (int)MessageCenterRecord.LastMessageType.Chatroom;
                                        }
                                        // Acknowledged as a one-to-one message even for a room
                                        // intercom.
                                        SendQuadatecCallback(e.account, e.id, false);
                                    }
                                }
                                else//对方同意发起会议接通
                                {
                                    // Any opt other than 0 only needs the acknowledgement; nothing
                                    // is stored.
                                    SendQuadatecCallback(e.account, e.id, false);
                                    return true;
                                }
                            }
                            else if (op == "type=7")
                            {
                                //处理应用推送
                                return true;
                            }
                            else if (op == "type=8")
                            {
                                data.MessageType = MessageData.ClientMessageType.SendFile;
                                // The preview differs by direction because a file sent from
                                // another device of the same user reads as sent, not received.
                                if (data.Direction == MessageData.SendDirection.Incoming)
                                {
                                    Record.lastMessage = (string)Application.Current.FindResource("Type_SendFile");
                                }
                                else
                                {
                                    Record.lastMessage = (string)Application.Current.FindResource("Msg_SendFile");
                                }
                            }
                            else if (op == "type=9")
                            {
                                // Forces room type in the message center. The third field is read,
                                // and a body with fewer fields throws before storage.
                                data.MessageType = MessageData.ClientMessageType.ChatroomNotify;
                                string userJID = recv_list[2];
                                Record.Type = (int)MessageCenterRecord.LastMessageType.Chatroom;
                            }
                            else if (op == "type=10")//关注
                            {
                                data.MessageType = MessageData.ClientMessageType.FocuseNotify;
                            }
                            else if (op == "type=11")
                            {
                                data.MessageType = MessageData.ClientMessageType.Music;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_Music");
                            }
                            else if (op == "type=12")
                            {
                                data.MessageType = MessageData.ClientMessageType.PublicAccountNotify;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_SendFile");
                            }
                            else if (op == "type=13")
                            {
                                data.MessageType = MessageData.ClientMessageType.AppNotify;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_SendFile");
                            }
                            else if (op == "type=14")//动嘴不动手
                            {
                                data.MessageType = MessageData.ClientMessageType.NormalText;
                                // The third field is expected to hold "html=" followed by base64
                                // UTF-8 text. The decoded text replaces both the stored content
                                // and the preview.
                                string recvMsg = recv_list[2];
                                if (string.IsNullOrEmpty(recvMsg))
                                {
                                    return false;
                                }
                                recvMsg = recvMsg.Substring(recvMsg.IndexOf("html=") + 5);
                                var content = Convert.FromBase64String(recvMsg);
                                var contentStr = Encoding.UTF8.GetString(content);
                                data.MessageContent = contentStr;
                                Record.lastMessage = contentStr;
                            }
                            else if (op == "type=15")
                            {
                                // Circle notifications are acknowledged first. Subtypes 1, 2 and 3
                                // return after their own handling, and any other subtype falls
                                // through to the common tail with the raw body.
                                SendQuadatecCallback(e.account, e.id, false);
                                //圈子 
                                var subtype = string.Empty;
                                var gourpId = string.Empty;
                                var thdAppId = string.Empty;
                                var thrRoomId = string.Empty;
                                var role = string.Empty;
                                var optmobile = string.Empty;
                                // Same key search as elsewhere: the first key in the chain that a
                                // field contains sets that value.
                                foreach (var item in recv_list)
                                {
                                    if (item.IndexOf("subtype=") >= 0)
                                    {
                                        subtype = item.Substring("subtype=".Length, item.Length - "subtype=".Length);
                                    }
                                    else if (item.IndexOf("groupId=") >= 0)
                                    {
                                        gourpId = item.Substring("groupId=".Length, item.Length - "groupId=".Length);
                                    }
                                    else if (item.IndexOf("thdappid=") >= 0)
                                    {
                                        thdAppId = item.Substring("thdappid=".Length, item.Length - "thdappid=".Length);

                                    }
                                    else if (item.IndexOf("thdroomid=") >= 0)
                                    {
                                        thrRoomId = item.Substring("thdroomid=".Length, item.Length - "thdroomid=".Length);
                                    }
                                    else if (item.IndexOf("role=") >= 0)
                                    {
                                        role = item.Substring("role=".Length, item.Length - "role=".Length);
                                    }
                                    else if (item.IndexOf("optjid=") >= 0)
                                    {
                                        optmobile = item.Substring("optjid=".Length, item.Length - "optjid=".Length);
                                    }
                                }
                                // The user was put into a circle room. The room is created or
                                // updated locally, a system notice is stored, the summary is added
                                // and the room joined, and the method returns.
                                if (subtype == "1")
                                {
                                    data.MessageContent = (string)Application.Current.FindResource("Msg_YCCircle");
                                    Record.lastMessage = data.MessageContent;
                                    Record.Type = (int)MessageCenterRecord.LastMessageType.Chatroom;
                                    ChatroomInfo chatroomInfo = new ChatroomInfo();
                                    chatroomInfo.RoomJID = gourpId + "@conference.im.chat.example";
                                    var roomName = Global.SQLiteClient.GetChatroomName(chatroomInfo.RoomJID);
                                    // A stored name equal to the JID is the placeholder written by
                                    // the invite path, so it is replaced by the localized "new
                                    // circle" name just as a missing name is.
                                    if (!string.IsNullOrEmpty(roomName) && roomName != chatroomInfo.RoomJID)//用户群名字
                                    {
                                        chatroomInfo.RoomName = roomName;
                                    }
                                    else//sys 群名字
                                    {
                                        chatroomInfo.RoomName = (string)Application.Current.FindResource("Msg_NewCircle");
                                    }
                                    chatroomInfo.ModifyTime = "0";
                                    Record.Account = chatroomInfo.RoomJID;
                                    Record.Name = chatroomInfo.RoomName;
                                    data.SendAccount = chatroomInfo.RoomJID;
                                    data.SenderName = Global.CurrentNickName;
                                    data.MessageType = MessageData.ClientMessageType.SystemNotify;
                                    // Room row and notice are written before the summary and the
                                    // join, so the room exists locally by the time its first
                                    // messages arrive.
                                    await Global.SQLiteClient.AddChatroom(chatroomInfo);
                                    await Global.SQLiteClient.AddMessageRecord(chatroomInfo.RoomJID, data);
                                    if (Global.MessageCenterPage != null)
                                        await Global.MessageCenterPage.AddNewMessageRecord(Record);
                                    Global.XMPPClient.RequestJoinChatroom(chatroomInfo.RoomJID, Global.CurrentUserName + "@im.chat.example");
                                    return true;
                                }
                                else if (subtype == "2")//人数超限
                                {
                                    // BeRemoved is not awaited here; the method returns while the
                                    // removal may still be running.
                                    Global.MainPage.BeRemoved(gourpId + "@conference.im.chat.example");
                                    return true;
                                }
                                else if (subtype == "3")
                                {
                                    //设置群管理员  
                                    var isAdmin = false;
                                    // The member name comes only from company contacts and may be
                                    // empty, which leaves the notice starting directly with the
                                    // resource text.
                                    var member = Global.SQLiteClient.QueryCompanyContactName(optmobile);
                                    // Role "owner" gives the "set as admin" text and enables the
                                    // admin UI; "member" gives the cancel text. Any other role
                                    // keeps the raw body as content.
                                    if (role.Equals("owner"))
                                    {
                                        data.MessageContent = member + (string)Application.Current.FindResource("Msg_SetAdmin");
                                        isAdmin = true;
                                    }
                                    else if (role.Equals("member"))
                                    {
                                        data.MessageContent = member + (string)Application.Current.FindResource("Msg_CancelAdmin");
                                    }
                                    Record.lastMessage = data.MessageContent;
                                    Record.Type = (int)MessageCenterRecord.LastMessageType.Chatroom;
                                    ChatroomInfo chatroomInfo = new ChatroomInfo();
                                    chatroomInfo.RoomJID = gourpId + "@conference.im.chat.example";
                                    data.SendAccount = chatroomInfo.RoomJID;
                                    data.MemberAccount = optmobile;
                                    data.SenderName = member;
                                    data.MessageType = MessageData.ClientMessageType.SystemNotify;
                                    Record.Account = chatroomInfo.RoomJID;
                                    Record.Name = Global.SQLiteClient.GetChatroomName(chatroomInfo.RoomJID);
                                    chatroomInfo.RoomName = Record.Name;
                                    await Global.SQLiteClient.AddChatroom(chatroomInfo);
                                    await Global.SQLiteClient.AddMessageRecord(chatroomInfo.RoomJID, data);
                                    if (Global.MessageCenterPage != null)
                                        await Global.MessageCenterPage.AddNewMessageRecord(Record);
                                    // An open room page gets the notice and its admin controls
                                    // refreshed. When admin rights were removed, the set-admin
                                    // window is closed and the member list reloaded.
                                    if (Global.ChatPageDic.ContainsKey(chatroomInfo.RoomJID))
                                    {
                                        Global.ChatPageDic[chatroomInfo.RoomJID].InsertMessage(data);
                                        Global.ChatPageDic[chatroomInfo.RoomJID].SetChatroomUI(isAdmin);
                                        if (!isAdmin)
                                        {
                                            Global.HttpClient.OnCloseSetAdminWindow();
                                            Global.ChatPageDic[chatroomInfo.RoomJID].ModifyMembers();
                                        }
                                    }
                                    Global.FlashMyWindow(true);
                                    Global.MainWindow.StartNotify();
                                    // This branch writes the summary itself because it returns
                                    // before the common tail.
                                    await Global.SQLiteClient.UpdateMessageCenterRecord(Record);
                                    return true;
                                }
                            }
                            else if (op == "type=16")//界面显示所带的内容
                            {
                                // Link text: webhtml= holds base64 UTF-8 HTML and entercode= an
                                // enterprise code stored with the message. The full HTML is
                                // stored, and a plain-text preview is built for the message
                                // center.
                                data.MessageType = MessageData.ClientMessageType.LinkText;
                                string recvHtmlMsg = string.Empty;
                                string recvEnterCode = string.Empty;
                                foreach (var item in recv_list)
                                {
                                    if (item.IndexOf("webhtml=") >= 0)
                                    {
                                        recvHtmlMsg = item.Substring(item.IndexOf("webhtml=") + 8);
                                    }
                                    else if (item.IndexOf("entercode=") >= 0)
                                    {
                                        recvEnterCode = item.Substring(item.IndexOf("entercode=") + 10);
                                    }
                                }

                                if (string.IsNullOrEmpty(recvHtmlMsg))
                                {
                                    return false;
                                }
                                // Empty when no entercode= field is present.
                                data.EnterCode = recvEnterCode;
                                var content = Convert.FromBase64String(recvHtmlMsg);
                                var contentStr = Encoding.UTF8.GetString(content, 0, content.Length);
                                string showContent = "";
                                try
                                {
                                    var tagContent = contentStr;
                                    // Text before the first '<' is kept as plain preview and the
                                    // rest is parsed as XML with its text appended; for example
                                    // "Hi <b>there</b>" previews as "Hi there".
                                    var index = contentStr.IndexOf('<');
                                    if (index != 0)
                                    {
                                        showContent = contentStr.Substring(0, index);
                                        tagContent = contentStr.Substring(index);
                                    }
                                    // Bare ampersands are escaped first because XElement.Parse
                                    // rejects them. A parse failure is logged and leaves only the
                                    // text found before the first '<' as preview.
                                    var innerXml = XElement.Parse(Global.EscapeBareAmpersands(tagContent));
                                    showContent += innerXml.Value.ToString();
                                }
                                catch (Exception ex)
                                {
                                    Global.log.Error(ex.Message);
                                }
                                // The stored content is the full decoded HTML, not the preview.
                                data.MessageContent = contentStr;
                                Record.lastMessage = showContent;
                            }
                            else if (op == "type=20")//文本图片
                            {
                                data.MessageType = MessageData.ClientMessageType.PubPicAndText;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_PubPicAndText");
                            }
                            else if (op == "type=21")//团队，好友动态的评论或者点赞提醒
                            {
                                SendQuadatecCallback(e.account, e.id, false);
                                UpdateTeamChat(recv_list);
                                return true;
                            }
                            else if (op == "type=22")//视频会议处理
                            {//opt 消息处理状态;1--收到远程邀请;2--收到邀请失败;3--发起人离开会议室;4--透传发起会议的信息(提醒)

                                VideoConference(recv_list, e);
                                return true;
                            }
                            else if (op == "type=23")//当登录同一账号，在一台设备清除了未读信息状态，处理外发送会话的未读状态
                            {
                                ChangeUnreadNum(ref account, recv_list,e.account,e.id);
                                return true;
                            }
                            else if (op == "type=24")
                            {
                                // Resource strings are read here on the loop thread and captured
                                // by the lambda.
                                var sentence = (string)Application.Current.Resources["Tip_Title"];
                                var yesText = (string)Application.Current.Resources["Btn_Yes"];
                                // The box and the log-out touch windows: they run on the UI thread.
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                MyMessageBox.Show((string)Application.Current.FindResource("PhoneNumChange"),
                                    sentence,
                                    yesText);
                                Global.MainWindow.ChangeAccount();
                                }));
                                // The acknowledgement is sent right after queuing the dialog,
                                // without waiting for the user to close it.
                                SendQuadatecCallback(e.account, e.id, false);
                                return true;
                            }
                            else if (op == "type=25")
                            {
                                // HasReadSysMsg sends its own acknowledgement.
                                HasReadSysMsg(recv_list, account, e.id);
                                return true;
                            }
                            else if (op == "type=26")//图文混排
                            {
                                data.MessageType = MessageData.ClientMessageType.LinkText;
                                string recvHtmlMsg = string.Empty;
                                string recvEnterCode = string.Empty;
                                string image = string.Empty;
                                // Same scheme as type=16 with the keys whtml=, key= and img=.
                                foreach (var item in recv_list)
                                {
                                    if (item.IndexOf("whtml=") >= 0)
                                    {
                                        recvHtmlMsg = item.Substring(item.IndexOf("whtml=") + 6);
                                    }
                                    else if (item.IndexOf("key=") >= 0)
                                    {
                                        recvEnterCode = item.Substring(item.IndexOf("key=") + 4);
                                    }
                                    else if (item.IndexOf("img=") >= 0)
                                    {
                                        image = item.Substring(item.IndexOf("img=") + 4);
                                    }
                                }
                                if (string.IsNullOrEmpty(recvHtmlMsg))
                                {
                                    return false;
                                }
                                var content = Convert.FromBase64String(recvHtmlMsg);
                                var contentStr = Encoding.UTF8.GetString(content);
                                string showContent = "";
                                try
                                {
                                    var tagContent = contentStr;
                                    var index = contentStr.IndexOf('<');
                                    if (index != 0)
                                    {
                                        showContent = contentStr.Substring(0, index);
                                        tagContent = contentStr.Substring(index);
                                    }
                                    var innerXml = XElement.Parse(Global.EscapeBareAmpersands(tagContent));
                                    showContent += innerXml.Value.ToString();
                                }
                                catch (Exception ex)
                                {
                                    Global.log.Error(ex.Message);
                                }
                                // The image reference is appended after "|||" to the stored
                                // content; for example "<p>x</p>" with img=a.jpg is stored as
                                // "<p>x</p>|||a.jpg".
                                if (!string.IsNullOrEmpty(image))
                                {
                                    contentStr += "|||" + image;
                                }
                                data.MessageContent = contentStr;
                                Record.lastMessage = showContent;
                            }
                            else if (op == "type=31")//催办到达处理
                            {
                                try
                                {
                                    // Errors from UrgeArrive are swallowed here and the message
                                    // counts as handled.
                                    UrgeArrive(recv_list);
                                }
                                catch (Exception ex)
                                {
                                }
                                return true;
                            }
                            else if (op == "type=32")//通知更新人员
                            {
                                // Acknowledged first; then contacts are refreshed for subtype=2
                                // and the app center is reloaded whatever the subtype.
                                SendQuadatecCallback(e.account, e.id, e.isChatroom);
                                UpdateContact(recv_list[2]);
                                OnUpdateAppCenterEvent();
                                return true;
                            }
                            else if (op == "type=34")//应用绑定推送
                            {
                                SendQuadatecCallback(e.account, e.id, e.isChatroom);
                                // App binding changes only need the app center reloaded.
                                OnUpdateAppCenterEvent();
                                return true;
                            }
                            else if (op == "type=35")//隐藏的联系人推送
                            {
                                SendQuadatecCallback(e.account, e.id, e.isChatroom);
                                // HideContact has no await inside, so it completes before the
                                // return even though its Task is ignored.
                                HideContact(recv_list[2]);
                                return true;
                            }
                            else if (op == "type=37")//远程协助
                            {

                                // The window flashes for every type=37 message, before
                                // RemoteAssistacnce decides whether the request is stale.
                                Global.FlashMyWindow(true);
                                RemoteAssistacnce(recv_list, account, e);
                                return true;
                            }
                        }
                        else
                        {
                            // A type value with no branch falls out of this chain to the common
                            // tail with the raw body; only a body without a second field ends
                            // here.
                            return false;
                        }
                    }
                    else
                    {
                        // One-to-one file messages. filetype=pic, call and video set the type and
                        // preview; any other filetype is dropped. This branch sends no
                        // acknowledgement; room file messages are acknowledged in the tail.
                        if (msg.StartsWith(FileReceiveProtocol))//tcp单聊发送文件
                        {
                            // A picture sent from another device of the same user gets the "you
                            // sent a picture" preview instead of the received one.
                            if (msg.IndexOf("filetype=pic") >= 0)
                            {
                                data.MessageType = MessageData.ClientMessageType.Picture;
                                if (data.Direction == MessageData.SendDirection.Incoming)
                                {
                                    Record.lastMessage = (string)Application.Current.FindResource("Type_Picture");
                                }
                                else
                                {
                                    Record.lastMessage = (string)Application.Current.FindResource("SendPicNotify");
                                }
                            }
                            else if (msg.IndexOf("filetype=call") >= 0)
                            {
                                data.MessageType = MessageData.ClientMessageType.Voice;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_Voice");
                                string[] delimeterList = { "|||" };
                                string[] recv_list = msg.Split(delimeterList, StringSplitOptions.None);
                                // A voice message needs more than four "|||" fields, otherwise it
                                // is dropped.
                                if (recv_list.Count() <= 4)
                                {
                                    return false;
                                }
                            }
                            else if (msg.IndexOf("filetype=video") >= 0)
                            {
                                data.MessageType = MessageData.ClientMessageType.Video;
                                Record.lastMessage = (string)Application.Current.FindResource("Type_Video");
                                string[] delimeterList = { "|||" };
                                string[] recv_list = msg.Split(delimeterList, StringSplitOptions.None);
                                // A video message needs more than five fields.
                                if (recv_list.Count() <= 5)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Plain text containing the fixed conference-invitation marker is
                            // typed as an invitation; everything else is normal text.
                            if (data.MessageContent.IndexOf("1b5764c3687efbdf") >= 0)
                            {
                                data.MessageType = MessageData.ClientMessageType.ConfInvite;
                                // Auto-accept setting (SetConfigPage): join the room the invitation names, read as MessageDataUI reads it.
                                if (Global.GetIsAutoAccept(Global.CurrentUserName) && data.Direction == MessageData.SendDirection.Incoming)
                                {
                                    // The room is everything after the first '=' in the text; for
                                    // example "...=r123" gives "r123". The join is queued to the
                                    // UI thread.
                                    string room = data.MessageContent.Substring(data.MessageContent.IndexOf("=") + 1);
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() => Global.MainPage.AutoAcceptVideoConf(room)));
                                }
                            }
                            else
                            {
                                data.MessageType = MessageData.ClientMessageType.NormalText;
                            }
                            // Only one-to-one text from others is acknowledged here; the user's
                            // own echoed text is not.
                            if (!e.isChatroom && e.account != Global.CurrentUserName)
                            {
                                SendQuadatecCallback(account, e.id, e.isChatroom);
                            }
                        }
                    }
                    // Every room message that reaches the tail is acknowledged to the room
                    // account.
                    if (e.isChatroom)
                    {
                        SendQuadatecCallback(account, e.id, e.isChatroom);
                    }
                    //更新消息中心
                    if (data.MemberAccount == "900" || data.MemberAccount == "901")//会议的 指令不显示
                    {
                        // Messages from member "900" or "901" are dropped after acknowledgement
                        // and leave no trace in storage or the message center.
                        return false;
                    }
                    // Storage key for the message: the conversation account, or the recipient for
                    // this user's own one-to-one echoes.
                    string sendAccount = account;
                    if (e.account == Global.CurrentUserName && !e.isChatroom)
                    {
                        sendAccount = e.to;
                    }
                    bool unRead = true;
                    // An own echo is shown on the recipient's open page; any other message goes to
                    // the page of its conversation account.
                    if (account == Global.CurrentUserName)//从另一端回话
                    {
                        if (Global.ChatPageDic.ContainsKey(e.to))
                        {
                            Global.ChatPageDic[e.to].InsertMessage(data);
                        }
                    }
                    else
                    {
                        if (Global.ChatPageDic.ContainsKey(account))
                        {
                            Global.ChatPageDic[account].InsertMessage(data);
                        }
                    }
                    // A message is read when its conversation is open, addressed either by account
                    // or by recipient, or when this user sent it.
                    if (account == CurrentAccount || e.to == CurrentAccount || memberacount == Global.CurrentUserName)
                    {
                        unRead = false;
                    }
                    // Room messages flagged hasRead and anything from this account also count as
                    // read.
                    if ((e.isChatroom && e.hasRead) || account == Global.CurrentUserName)//群消息与本人自己主动发送消息
                    {
                        unRead = false;
                    }
                    // An unread message adds one to the summary and is stored with HasRead 1.
                    if (unRead)
                    {
                        Record.UnReadCount = 1;
                        data.HasRead = 1;
                    }
                    else if(Record.IsVisibileAt)
                    {
                        // A read message clears the @ flag, since the user has already seen the
                        // mention.
                        Record.IsVisibileAt = false;
                    }
                    bool canInsert = true;
                    // For an e.hasDeal message, insertion is skipped when this id is already
                    // stored under sendAccount; a new one is stored with an empty status text.
                    if (e.hasDeal)
                    {
                        bool isExist = Global.SQLiteClient.IsExsitMessage(sendAccount, data.ID);
                        if (isExist)
                        {
                            canInsert = false;
                        }
                        else
                        {
                            data.StatusDescribe = string.Empty;
                        }
                    }

                    // A null conversation key, for example an own echo without e.to, drops the
                    // message before any write.
                    if (Record.Account == null)
                    {
                        return false;
                    }
                    // The summary is updated before the message is stored. Flashing and notifying
                    // happen only when the message is actually inserted.
                    await Global.SQLiteClient.UpdateMessageCenter(Record, unRead);
                    if (Global.MessageCenterPage != null)
                        Global.MessageCenterPage.AddNewMessageRecord(Record);
                    if (canInsert)
                    {
                        Global.FlashMyWindow(true);
                        Global.MainWindow.StartNotify();
                        Global.SQLiteClient.AddMessageRecord(sendAccount, data);
                    }
                    return true;

                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the message dropped; Start then continues with the
                // next message.
                Global.log.Error("messageHandler异常：" + ex.Message);
                return false;
            }
        }
    }
}
