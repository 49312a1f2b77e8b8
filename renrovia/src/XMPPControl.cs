/*
 * Sends XMPP multi-user-chat stanzas through Global.XMPPClient and queries a room's members over
 * HTTP. Bare room names and bare accounts get the server's domain appended; room names also get
 * the conference subdomain. OK means only that the stanza was handed to the client, not that the
 * server accepted it, and Failed means the client was not connected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace renrovia
{
    /// <summary>
    /// 异步操作结果
    /// </summary>
    public enum YXAsyncOutcome
    {
        OK = 0,
        TimeOut,
        Failed
    }

    /// <summary>
    /// 群（MUC）操作：加人、删人、取成员、发视频会议邀请
    /// </summary>
    public static class XMPPControl
    {
        /// <summary>
        /// Text that already contains @ is taken as a full JID. For example, "r1" becomes
        /// "r1@conference." followed by the server name.
        /// </summary>
        private static string RoomJid(string roomjid)
        {
            if (roomjid.IndexOf("@") < 0)
            {
                roomjid = roomjid + "@conference." + Global.XMPPClient.IM_Server;
            }
            return roomjid;
        }

        /// <summary>
        /// Same rule as RoomJid, without the conference subdomain.
        /// </summary>
        private static string UserJid(string account)
        {
            if (account.IndexOf("@") < 0)
            {
                account = account + "@" + Global.XMPPClient.IM_Server;
            }
            return account;
        }

        /// <summary>
        /// 设置群里各账号的从属关系（muc#admin）
        /// </summary>
        private static YXAsyncOutcome SetAffiliation(string roomjid, List<string> list, string affiliation)
        {
            if (!Global.XMPPClient.IsConnected)
            {
                return YXAsyncOutcome.Failed;
            }
            // Every account goes into one admin query with the same affiliation; an empty list
            // sends a query with no items.
            string items = string.Empty;
            foreach (string account in list)
            {
                items += "<item affiliation=\"" + affiliation + "\" jid=\"" + UserJid(account) + "\"/>";
            }
            // A new Guid gives each request a distinct id. No reply is awaited, so the result
            // reflects only the connection check.
            Global.XMPPClient.Send("<iq type=\"set\" id=\"" + Guid.NewGuid().ToString() + "\" to=\"" + RoomJid(roomjid) + "\">" +
                "<query xmlns=\"http://jabber.org/protocol/muc#admin\">" + items + "</query></iq>");
            return YXAsyncOutcome.OK;
        }

        /// <summary>
        /// These async methods do their work synchronously and return a finished task. The
        /// affiliation "member" admits the accounts, and "none" removes them.
        /// </summary>
        public static async Task<YXAsyncOutcome> XMPP_ChatroomAddMember(string roomjid, List<string> list)
        {
            return SetAffiliation(roomjid, list, "member");
        }

        public static async Task<YXAsyncOutcome> XMPP_ChatroomDeleteMember(string roomjid, List<string> list)
        {
            return SetAffiliation(roomjid, list, "none");
        }

        /// <summary>
        /// 群成员，最后两项为添加、删除
        /// </summary>
        public static async Task<ObservableCollection<ChatroomMemberInfo>> XMPP_ChatroomGetMembers(string roomjid)
        {
            ObservableCollection<ChatroomMemberInfo> members = new ObservableCollection<ChatroomMemberInfo>();
            // The HTTP query runs on the thread pool; any nonzero status leaves the list empty.
            MyHttpClient.QueryChatroomMembersEventArgs args = await Task.Run(() => Global.HttpClient.RequestQueryChatroomMembers(RoomJid(roomjid)));
            if (args.status == 0)
            {
                foreach (ChatroomMemberInfo member in args.MemberList)
                {
                    members.Add(member);
                }
            }
            // The two marker entries, told apart by @Add and @Remove, always end the list, even
            // when the query fails. For example, a room with 3 members gives 5 items.
            members.Add(new ChatroomMemberInfo() { UserJID = "@Add", Mobile = "@Add", Nick = "" });
            members.Add(new ChatroomMemberInfo() { UserJID = "@Remove", Mobile = "@Remove", Nick = "" });
            return members;
        }

        /// <summary>
        /// 向群发送视频会议邀请
        /// </summary>
        public static async Task<YXAsyncOutcome> XMPP_SendVideoConfereInviteMessageAsync(string roomjid, string account, string text, string url)
        {
            if (!Global.XMPPClient.IsConnected)
            {
                return YXAsyncOutcome.Failed;
            }
            agsXMPP.protocol.client.Message msg = new agsXMPP.protocol.client.Message();
            msg.Id = Guid.NewGuid().ToString();
            // The sender is the account turned into a room JID, with a resource made of the user
            // name, an underscore and the resource key. Because RoomJid is used here, a bare
            // account gets the conference domain.
            msg.From = new agsXMPP.Jid(RoomJid(account) + "/" + Global.CurrentUserName + "_" + Global.ResourceKey);
            msg.To = new agsXMPP.Jid(RoomJid(roomjid));
            msg.Type = agsXMPP.protocol.client.MessageType.groupchat;
            // The text and the link are joined with nothing between them.
            msg.Body = text + url;
            // This extension element marks the sending device type with the value 2.
            agsXMPP.Xml.Dom.Element devicetype = new agsXMPP.Xml.Dom.Element("x", "", "jabber:x:quadatec_devicetype");
            devicetype.SetAttribute("value", "2");
            msg.AddChild(devicetype);
            Global.XMPPClient.SendMessage(msg);
            return YXAsyncOutcome.OK;
        }
    }
}
