/*
 * Builds JSON requests for chatroom, video-conference and app-catalogue operations on the shared
 * MyHttpClient, sends each one to a URL built from JKPTService, and turns the JSON reply into a
 * status code, a bool, a filled args object or the raw reply text. Every method follows the same
 * path: take a request number from the shared id counter under mutex, write an indented JSON
 * object with version, type and action plus the operation's own fields, format the URL with the
 * request type and Version, send the body, then read "status" and any list field. List entries are
 * reparsed one by one, each inside its own try, so a bad entry is skipped while the rest are kept.
 * Every method catches its exceptions and returns a fallback value (1, 8, false, "", "-101", null
 * or a partly filled args object) instead of throwing. Three methods are synchronous and block
 * their caller for the whole exchange; the rest are awaited.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.VisualBasic.ApplicationServices;
using System.Diagnostics;

namespace renrovia
{
    public partial class MyHttpClient
    {
        /// <summary>
        /// 请求退出群聊
        /// </summary>
        /// <param name="roomjid"></param>
        /// <param name="opAccount"></param>
        /// <param name="removeAccount"></param>
        public async Task<int> RequestQuitChatroom(string roomjid, string opAccount, string removeAccount)
        {
            // Asks the server to take removeAccount out of room roomjid on behalf of opAccount,
            // and returns the server's integer status unchanged. The value 1 comes back in three
            // separate cases: a thrown exception, an empty reply, or a reply without a status
            // field. A caller therefore cannot tell any of these from a server that itself
            // answered 1.
            try
            {
                String sid = "";
                // The shared counter id is read and incremented as one step under mutex, so two
                // requests built on different threads never get the same sid. Example: with id at
                // 41, sid becomes "41" and id moves to 42 for the next request of any kind in this
                // class.
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                // The body is read from sb only after this block, once the writer has been
                // disposed and the complete object has been written through sw.
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    // Indented formatting puts each property on its own line. It changes only
                    // whitespace in the body, not its content or key order.
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    // The type string appears twice per request: in the body here and as the first
                    // format argument of the URL below. This method keeps the two equal, so a
                    // change to one must be made to both.
                    jw.WriteValue("m1_chatroom_quit");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("roomjid");
                    jw.WriteValue(roomjid);
                    jw.WritePropertyName("op_account");
                    jw.WriteValue(opAccount);
                    jw.WritePropertyName("remove_account");
                    jw.WriteValue(removeAccount);
                    jw.WriteEndObject();
                }
                // sData is the complete JSON text handed to the send call as the request body.
                String sData = sb.ToString();
                sw.Close();
                // JKPTService is used as a composite format string, with argument 0 as the request
                // type and argument 1 as Version. Whatever placeholders it holds decide where
                // these two values land in the URL.
                String sURL = string.Format(this.JKPTService, "m1_chatroom_quit", MyHttpClient.Version);
                // The reply is awaited, so nothing below runs until the text arrives. An exception
                // raised by the send call falls into the catch, which returns 1.
                String sRet = await GetHttpResponseSyncAsync(sURL, sData);
                //解析
                if (!String.IsNullOrEmpty(sRet))
                {
                    // JObject.Parse throws on text that is not a JSON object, such as a JSON array
                    // or an HTML error page. The outer catch turns that into the return value 1.
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        // JValue.ToString yields the bare value, so both "status": 0 and "status":
                        // "0" parse to 0. A JSON null or a non-numeric string makes int.Parse
                        // throw and lands in the catch.
                        return int.Parse(o["status"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the room or the accounts involved.
                Global.log.Error("request quit chatroom failed,the reason is:" + e.Message);
                return 1;//服务器异常
            }
            return 1;
        }

        /// <summary>
        /// Fetches the member list of one room and resolves a display nick for each member. It
        /// blocks the caller for the whole exchange, including one extra nickname request for every
        /// member the local contact table cannot name. The returned args always carry RoomJid.
        /// status and MemberList hold whatever was parsed before any failure, because the outer
        /// catch only logs.
        /// </summary>
        public QueryChatroomMembersEventArgs RequestQueryChatroomMembers(string roomjid)
        {
            QueryChatroomMembersEventArgs arg = new QueryChatroomMembersEventArgs();
            arg.RoomJid = roomjid;
            try
            {
                String sid = "";
                lock (mutex)
                {
                    // Same id reservation as every other request in this class; the counter is
                    // shared, so sids across all request types form one increasing sequence.
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_chatroom_members_query");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    // The room key is spelled roomJID here, while the quit request sends roomjid
                    // and the dissolution request sends roomname. A field copied from one builder
                    // to another must keep the spelling used by its own request.
                    jw.WritePropertyName("roomJID");
                    jw.WriteValue(roomjid);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "m1_chatroom_members_query", MyHttpClient.Version);
                // GetHttpResponseSync is called without await, so this method returns only after
                // the reply has been received and every member resolved.
                String sRet = GetHttpResponseSync(sURL, sData);
                //解析
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        // status is set before the list is read. If the list parse below throws,
                        // the caller still gets the server status together with a partial or empty
                        // MemberList.
                        arg.status = int.Parse(o["status"].ToString());
                    }
                    if (o["memberlist"] != null)
                    {
                        JObject tmp;
                        // The memberlist token is turned back into text and parsed again as an
                        // array. If the server sends an object or a scalar here, JArray.Parse
                        // throws and the whole loop is skipped through the outer catch.
                        JArray memberlist = JArray.Parse(o["memberlist"].ToString());
                        for (int i = 0; i < memberlist.Count; i++)
                        {
                            // Each entry is parsed inside its own try. The empty catch drops a bad
                            // entry and moves on, so MemberList can be shorter than memberlist
                            // without any log line.
                            try
                            {
                                tmp = JObject.Parse(memberlist[i].ToString());
                                ChatroomMemberInfo member = new ChatroomMemberInfo();
                                if (tmp["userJID"] != null)
                                {
                                    member.UserJID = tmp["userJID"].ToString();
                                }
                                if (tmp["role"] != null)
                                {
                                    member.UserRole = tmp["role"].ToString();
                                }
                                //通过userJID获取昵称
                                String mobile = member.UserJID;
                                // The part before the first @ is taken as the mobile: "u1@srv"
                                // gives "u1" and also sets member.Mobile. A JID without @ is used
                                // whole for the lookups but leaves member.Mobile untouched. If
                                // UserJID is null because userJID was absent, IndexOf throws and
                                // the empty catch drops the entry.
                                if (mobile.IndexOf("@") >= 0)
                                {
                                    mobile = mobile.Substring(0, mobile.IndexOf("@"));
                                    member.Mobile = mobile;
                                }
                                String noteId = String.Empty;
                                // The local SQLite contact table is consulted first and fills
                                // noteId through ref; noteId keeps String.Empty if the call leaves
                                // it unchanged. Only an empty name from this table triggers the
                                // remote lookup below.
                                String nick = Global.SQLiteClient.QueryCompanyContactName(mobile, ref noteId);
                                if (String.IsNullOrEmpty(nick))
                                {
                                    // This remote nickname request runs once per member missing
                                    // from the local table, one after another inside the loop. A
                                    // room with many unknown members therefore costs one round
                                    // trip each, and an empty nickname falls back to the mobile
                                    // string.
                                    RequestNicknameEventArgs args = Global.HttpClient.RequestQueryNicknameAsyn(mobile);
                                    if (String.IsNullOrEmpty(args.nickname))
                                    {
                                        nick = mobile;
                                    }
                                    else
                                    {
                                        nick = args.nickname;
                                    }
                                }

                                // The nick is resolved in this order: local contact name, then
                                // remote nickname, then the mobile itself. The check below puts
                                // mobile in Nick if it is still empty at this point.
                                member.Nick = nick;
                                member.NoteId = noteId;
                                if (String.IsNullOrEmpty(member.Nick))
                                {
                                    member.Nick = mobile;
                                }
                                // Only entries that reach this line are listed. Their order
                                // follows the server's array, minus any entries that were dropped.
                                arg.MemberList.Add(member);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logging here does not reset arg, so status and members parsed before the fault
                // are still returned.
                Global.log.Error("query chatroom members failed,the reason is:" + e.Message);
            }
            return arg;
        }

        /// <summary>
        /// Asks the server to dissolve the room and reduces the reply to a bool that is true only
        /// for a parsed status of 0. Every other status, an empty reply, a missing status and any
        /// exception all give false. The call blocks until the reply is in.
        /// </summary>
        public bool RequestQueryChatroomdissolution(string roomjid, string owner)
        {
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_chatroom_dissolution");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    // The roomjid argument is sent under the key roomname.
                    jw.WritePropertyName("roomname");
                    jw.WriteValue(roomjid);
                    jw.WritePropertyName("owner");
                    jw.WriteValue(owner);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "m1_chatroom_dissolution", MyHttpClient.Version);
                // Like the member query, this send is not awaited; the method returns only once
                // the reply has been read.
                String sRet = GetHttpResponseSync(sURL, sData);
                //解析
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        // Example: a reply {"status": 0} returns true and {"status": 3} returns
                        // false. With {"status": "x"}, int.Parse throws, and the catch logs and
                        // returns false.
                        int itmp = int.Parse(o["status"].ToString());
                        if (itmp == 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query chatroom dissolution failed,the reason is:" + e.Message);
                return false;
            }
            return false;
        }

        //--------------  多媒体 ------------------            

        /// <summary>
        /// 请求视频邀请
        /// </summary>
        /// <param name="confid">会议ID</param>
        /// <param name="from">邀请者</param>
        /// <param name="to">被邀请者</param>
        /// <param name="flag">操作方式
        /// add 邀请
        /// accept 同意 
        /// reject 拒绝
        /// cancel 取消邀请
        /// timeout 超时取消
        /// modify 服务器修改会议描述
        /// update 更新电话号码 默认同意
        /// </param>
        /// <returns>
        /// 1 成功
        /// 2 会议没有找到
        /// 4 超过最大会议数
        /// 5 会议成员数超过限制
        /// 8 失败
        /// </returns>
        public async Task<int> RequestChangeVideo(String confid, String from, String to, ChangeVideoFlag flag)
        {
            // Sends one step of the video invitation exchange between from and to for conference
            // confid. It returns the server's status as is, or 8 for any local failure or a reply
            // without a status.
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_change");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    // The conference id parameter goes out under the key confno.
                    jw.WritePropertyName("confno");
                    jw.WriteValue(confid);
                    jw.WritePropertyName("from");
                    jw.WriteValue(from);
                    jw.WritePropertyName("to");
                    jw.WriteValue(to);
                    jw.WritePropertyName("flag");
                    // Each enum member is written as its own lowercase name, so
                    // ChangeVideoFlag.accept becomes "flag": "accept". A member added to
                    // ChangeVideoFlag gets a string in the body only if a case is added for it
                    // here.
                    switch (flag)
                    {
                        case ChangeVideoFlag.accept:
                            jw.WriteValue("accept");
                            break;
                        case ChangeVideoFlag.add:
                            jw.WriteValue("add");
                            break;
                        case ChangeVideoFlag.cancel:
                            jw.WriteValue("cancel");
                            break;
                        case ChangeVideoFlag.modify:
                            jw.WriteValue("modify");
                            break;
                        case ChangeVideoFlag.reject:
                            jw.WriteValue("reject");
                            break;
                        case ChangeVideoFlag.timeout:
                            jw.WriteValue("timeout");
                            break;
                        case ChangeVideoFlag.update:
                            jw.WriteValue("update");
                            break;
                    }
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                // The body type and the URL format argument are both m1_video_change.
                string URL = string.Format(JKPTService, "m1_video_change", Version);
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                //解析

                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        // Any integer the server sends is passed through, including codes not
                        // listed in the summary above.
                        return int.Parse(o["status"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("request chatroom nick failed,the reason is:" + e.Message);
                // A thrown exception and a missing status both map to 8. A server that itself
                // answers 8 looks the same to the caller, so 8 does not say which of these cases
                // happened.
                return 8;
            }
            return 8;
        }

        /// <summary>
        /// 请求查询会议室列表
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns>
        ///  0 会议列表
        ///  1 会议已存在
        ///  2 服务器没有响应
        ///  3 普通错误
        /// </returns>
        public async Task<QueryVideoConfListArgs> RequestQueryVideoConf(string mobile)
        {
            // The args object is created before the try, so it is returned on every path. After a
            // failure it keeps whatever status and VideoList entries were set before the fault.
            QueryVideoConfListArgs arg = new QueryVideoConfListArgs();
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_list");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    // The conference list is requested by the user's mobile, not by a conference
                    // id.
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                string URL = string.Format(JKPTService, "m1_video_list", Version);
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                //解析
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        // The integer written here is the server's own code; the catch below does
                        // not change it, so after a fault status keeps its default or the value
                        // already read.
                        arg.status = int.Parse(o["status"].ToString());
                    }
                    if (o["confs"] != null)
                    {
                        JObject tmp;
                        // A missing confs key leaves VideoList empty with only status set. A
                        // non-array value makes JArray.Parse throw into the outer catch.
                        JArray confs = JArray.Parse(o["confs"].ToString());
                        VideoConfInfo info;
                        for (int i = 0; i < confs.Count; i++)
                        {
                            try
                            {
                                // A fresh VideoConfInfo is built for each entry and added only
                                // after all three keys have been read, so a failed parse never
                                // leaves a half-filled object in the list.
                                info = new VideoConfInfo();
                                tmp = JObject.Parse(confs[i].ToString());
                                // confid, name and user_no map to ConfId, ConfName and ConfNo, and
                                // a missing key leaves that property at its default.
                                if (tmp["confid"] != null)
                                {
                                    info.ConfId = tmp["confid"].ToString();
                                }
                                if (tmp["name"] != null)
                                {
                                    info.ConfName = tmp["name"].ToString();
                                }
                                if (tmp["user_no"] != null)
                                {
                                    info.ConfNo = tmp["user_no"].ToString();
                                }
                                arg.VideoList.Add(info);
                            }
                            catch (Exception e)
                            {

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("request chatroom nick failed,the reason is:" + e.Message);
            }
            return arg;
        }

        /// <summary>
        /// Reads the current mode of one conference. status and mode are set independently, so a
        /// reply carrying only one of them leaves the other at the args default.
        /// </summary>
        public async Task<QueryVideoConfModeArgs> RequestQueryVideoConfMode(string confno)
        {
            QueryVideoConfModeArgs arg = new QueryVideoConfModeArgs();
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_query");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("confno");
                    jw.WriteValue(confno);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                string URL = string.Format(JKPTService, "m1_video_query", Version);
                // The reply is awaited; an empty reply returns arg with both fields at their
                // defaults.
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                //解析
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        arg.status = int.Parse(o["status"].ToString());
                    }
                    if (o["mode"] != null)
                    {
                        // Casting an int to VideoConfMode does not check that the value is a
                        // defined member. An unknown code such as 7 is stored as (VideoConfMode)7
                        // instead of being rejected, so callers that switch on mode see values
                        // outside the named ones. A non-numeric mode makes int.Parse throw, and
                        // arg then keeps the status already read.
                        arg.mode = (VideoConfMode)int.Parse(o["mode"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query video conf mode failed,the reason is:" + e.Message);
            }
            return arg;
        }

        /// <summary>
        /// Asks for conference details and fills confInfo from the conf array. The body reuses the
        /// type m1_video_query from the mode query, while the URL is formatted with
        /// m1_video_query_member, so the path and the body name different request types.
        /// </summary>
        public async Task<QueryVideoConfArgs> ReuqeustQueryVideoConf(string confno)
        {
            QueryVideoConfArgs arg = new QueryVideoConfArgs();
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_query");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("confno");
                    jw.WriteValue(confno);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                string URL = string.Format(JKPTService, "m1_video_query_member", Version);
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                //解析
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        arg.status = int.Parse(o["status"].ToString());
                    }
                    // The array key here is the singular conf, not confs as in the list query.
                    // Only confid and name are copied, so ConfNo stays at its default for these
                    // entries.
                    if (o["conf"] != null)
                    {
                        JObject tmp;
                        JArray confs = JArray.Parse(o["conf"].ToString());
                        VideoConfInfo info;
                        for (int i = 0; i < confs.Count; i++)
                        {
                            try
                            {
                                // Each entry gets its own VideoConfInfo, and a parse failure in
                                // one entry leaves the others in confInfo.
                                info = new VideoConfInfo();
                                tmp = JObject.Parse(confs[i].ToString());
                                if (tmp["confid"] != null)
                                {
                                    info.ConfId = tmp["confid"].ToString();
                                }
                                if (tmp["name"] != null)
                                {
                                    info.ConfName = tmp["name"].ToString();
                                }
                                arg.confInfo.Add(info);
                            }
                            catch (Exception e)
                            {

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query video conf mode failed,the reason is:" + e.Message);
            }
            return arg;
        }

        /// <summary>
        /// Sets a conference mode and returns the server status. The mode goes out as its
        /// underlying integer, so the numeric values of VideoConfMode members form part of the
        /// request, and renumbering them changes what the server receives.
        /// </summary>
        public async Task<int> ReuqestSetVideoConf(string confno, VideoConfMode mode)
        {
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_mode");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("confno");
                    jw.WriteValue(confno);
                    jw.WritePropertyName("mode");
                    // Example: a mode member whose value is 2 is sent as "mode": 2, a JSON number,
                    // not the member name.
                    jw.WriteValue((int)mode);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                string URL = string.Format(JKPTService, "m1_video_mode", Version);
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        return int.Parse(o["status"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("request set video conf mode failed,the reason is:" + e.Message);
            }
            // Reached both after a caught exception and when the reply is empty or has no status,
            // so every failure path of this method returns 8.
            return 8;
        }

        /// <summary>
        /// 会议成员踢人
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="mode"></param>
        /// <param name="kickedUser"></param>
        /// <returns></returns>
        public async Task<int> RequetKickVideoConfUser(String confno, VideoMemberMode mode, String kickedUser)
        {
            // Removes kickedUser from conference confno. Kick, mute, unmute and share all send to
            // the one URL built from m1_video_member_manager, and the type field in the body is
            // what differs between them.
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_kicked_member");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("confno");
                    jw.WriteValue(confno);
                    jw.WritePropertyName("mode");
                    // mode is sent as the integer behind VideoMemberMode, so the member values of
                    // that enum are part of the request.
                    jw.WriteValue((int)mode);
                    jw.WritePropertyName("kicked_user");
                    jw.WriteValue(kickedUser);
                    // The kick body carries muted_user as an empty string, and the mute and unmute
                    // bodies carry kicked_user empty, so both keys appear in each of these three
                    // requests.
                    jw.WritePropertyName("muted_user");
                    jw.WriteValue("");
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                // The URL uses the shared member-manager name, not the m1_video_kicked_member type
                // written in the body.
                string URL = string.Format(JKPTService, "m1_video_member_manager", Version);
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        // The server status is returned unchanged; 8 below covers an empty reply,
                        // a missing status and any exception alike.
                        return int.Parse(o["status"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("request kick vidoConf user failed,the reason is:" + e.Message);
            }
            return 8;
        }

        /// <summary>
        /// 会议成员禁言
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="mode"></param>
        /// <param name="mutedUser"></param>
        /// <returns></returns>
        public async Task<int> RequestMuteVideoConfUser(String confno, VideoMemberMode mode, String mutedUser)
        {
            // Mutes mutedUser in conference confno through the shared member-manager URL. The
            // target goes under muted_user while kicked_user is sent empty.
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_mute_member");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("confno");
                    jw.WriteValue(confno);
                    jw.WritePropertyName("mode");
                    jw.WriteValue((int)mode);
                    jw.WritePropertyName("kicked_user");
                    jw.WriteValue("");
                    jw.WritePropertyName("muted_user");
                    jw.WriteValue(mutedUser);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                string URL = string.Format(JKPTService, "m1_video_member_manager", Version);
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        return int.Parse(o["status"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("request mute vidoConf user failed,the reason is:" + e.Message);
            }
            return 8;
        }

        /// <summary>
        /// 会议成员取消禁言
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="mode"></param>
        /// <param name="unMutedUser"></param>
        /// <returns></returns>
        public async Task<int> RequestUnMuteVideoConfUser(String confno, VideoMemberMode mode, String unMutedUser)
        {
            // The unmute request reuses the muted_user key for the user being unmuted. Only the
            // type value m1_video_unmute_member separates it from a mute request with the same
            // fields.
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_unmute_member");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("confno");
                    jw.WriteValue(confno);
                    jw.WritePropertyName("mode");
                    jw.WriteValue((int)mode);
                    jw.WritePropertyName("kicked_user");
                    jw.WriteValue("");
                    jw.WritePropertyName("muted_user");
                    // unMutedUser fills muted_user because this request has no separate key for
                    // the user being unmuted.
                    jw.WriteValue(unMutedUser);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                string URL = string.Format(JKPTService, "m1_video_member_manager", Version);
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        return int.Parse(o["status"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("request mute vidoConf user failed,the reason is:" + e.Message);
            }
            return 8;
        }

        /// <summary>
        /// 共享屏幕
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="mode"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public async Task<int> RquestShareVideoConf(String confno, VideoMemberMode mode, String user)
        {
            // Posts a screen-share request for user to the member-manager URL. Unlike kick, mute
            // and unmute, the target goes under the plain key user, and neither kicked_user nor
            // muted_user is sent.
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_video_shared");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("confno");
                    jw.WriteValue(confno);
                    jw.WritePropertyName("mode");
                    jw.WriteValue((int)mode);
                    jw.WritePropertyName("user");
                    jw.WriteValue(user);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                string URL = string.Format(JKPTService, "m1_video_member_manager", Version);
                string sRet = await GetHttpResponseSyncAsync(URL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        // As with the other member-manager calls, the server status is returned as
                        // is and every failure gives 8.
                        return int.Parse(o["status"].ToString());
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("request share vidoConf user failed,the reason is:" + e.Message);
            }
            return 8;
        }

        /// <summary>
        /// 请求当前应用列表
        /// </summary>
        /// <param name="enterCode"></param>
        /// <param name="empid"></param>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public QueryPersonalAppListArgs ReqeustQueryPersonalAppList(string enterCode, string empid, string mobile)
        {
            // Fetches the current user's app list for one enterprise code and maps each applist
            // entry into an AppInfo. The call blocks until the reply arrives. On any exception
            // status is forced to 1 after logging, while any apps already added stay in AppList.
            QueryPersonalAppListArgs args = new QueryPersonalAppListArgs();
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    jw.WriteValue("get_personal_applist");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);
                    jw.WritePropertyName("emp_id");
                    jw.WriteValue(empid);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);
                    jw.WritePropertyName("platform");
                    String platform = "pc@";
                    ApplicationBase AB = new ApplicationBase();
                    platform += AB.Info.Version.ToString();
                    jw.WriteValue(platform);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "get_personal_applist", MyHttpClient.Version);
                // Synchronous send, like the chatroom member query; the caller waits for the reply
                // and the full list mapping.
                String sRet = GetHttpResponseSync(sURL, sData);
                //解析
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        args.status = int.Parse(o["status"].ToString());
                    }
                    // The top-level enter_code, enter_name and emp_id describe the answer as a
                    // whole and are kept on args, separately from the per-app enter_code and
                    // enter_name copied below.
                    if (o["enter_code"] != null)
                    {
                        args.enter_code = o["enter_code"].ToString();
                    }
                    if (o["enter_name"] != null)
                    {
                        args.enter_name = o["enter_name"].ToString();
                    }
                    if (o["emp_id"] != null)
                    {
                        args.emp_id = o["emp_id"].ToString();
                    }
                    if (o["applist"] != null)
                    {
                        JObject tmp;
                        // If applist is missing, AppList stays empty while status is still set. If
                        // it is not an array, JArray.Parse throws and the outer catch sets status
                        // to 1.
                        JArray applist = JArray.Parse(o["applist"].ToString());
                        for (int i = 0; i < applist.Count; i++)
                        {
                            try
                            {
                                // Every key is optional: each is copied only when present, and an
                                // absent key leaves that AppInfo property at its default. All
                                // values are kept as strings, including priorities and times, so
                                // no numeric parse can fail inside an entry of this list.
                                tmp = JObject.Parse(applist[i].ToString());
                                AppInfo app = new AppInfo();
                                if (tmp["app_id"] != null)
                                {
                                    app.AppID = tmp["app_id"].ToString();
                                }
                                if (tmp["app_name"] != null)
                                {
                                    app.AppName = tmp["app_name"].ToString();
                                }
                                if (tmp["app_type"] != null)
                                {
                                    app.AppType = tmp["app_type"].ToString();
                                }
                                if (tmp["app_version"] != null)
                                {
                                    app.AppVersion = tmp["app_version"].ToString();
                                }
                                if (tmp["app_logo"] != null)
                                {
                                    app.AppLogo = tmp["app_logo"].ToString();
                                }
                                if (tmp["attr_code"] != null)
                                {
                                    app.AttrCode = tmp["attr_code"].ToString();
                                }
                                if (tmp["attr_name"] != null)
                                {
                                    app.AttrName = tmp["attr_name"].ToString();
                                }
                                // Several server keys differ from the property names: app_rel_time
                                // fills AppPublishTime, app_des_url fills AppDescUrl, install_url
                                // fills AppInstallURL, load_url fills AppLoadURL and packagename
                                // fills AppPackge.
                                if (tmp["app_rel_time"] != null)
                                {
                                    app.AppPublishTime = tmp["app_rel_time"].ToString();
                                }
                                if (tmp["app_author"] != null)
                                {
                                    app.AppAuthor = tmp["app_author"].ToString();
                                }
                                if (tmp["app_remarks"] != null)
                                {
                                    app.AppRemarks = tmp["app_remarks"].ToString();
                                }
                                if (tmp["app_des_url"] != null)
                                {
                                    app.AppDescUrl = tmp["app_des_url"].ToString();
                                }
                                if (tmp["install_url"] != null)
                                {
                                    app.AppInstallURL = tmp["install_url"].ToString();
                                }
                                if (tmp["load_url"] != null)
                                {
                                    app.AppLoadURL = tmp["load_url"].ToString();
                                }
                                if (tmp["packagename"] != null)
                                {
                                    app.AppPackge = tmp["packagename"].ToString();
                                }
                                if (tmp["transact_key"] != null)
                                {
                                    app.Transact_Key = tmp["transact_key"].ToString();
                                }
                                if (tmp["enter_code"] != null)
                                {
                                    app.Enter_Code = tmp["enter_code"].ToString();
                                }
                                if (tmp["enter_name"] != null)
                                {
                                    app.Enter_Name = tmp["enter_name"].ToString();
                                }
                                if (tmp["param"] != null)
                                {
                                    app.Param = tmp["param"].ToString();
                                }
                                if (tmp["comm_param"] != null)
                                {
                                    app.CommParam = tmp["comm_param"].ToString();
                                }
                                if (tmp["app_class1_name"] != null)
                                {
                                    app.AppClass1Name = tmp["app_class1_name"].ToString();
                                }
                                if (tmp["app_class1_priority"] != null)
                                {
                                    app.AppClass1Priority = tmp["app_class1_priority"].ToString();
                                }
                                if (tmp["app_class1_code"] != null)
                                {
                                    app.AppClass1Code = tmp["app_class1_code"].ToString();
                                }
                                if (tmp["app_class2_name"] != null)
                                {
                                    app.AppClass2Name = tmp["app_class2_name"].ToString();
                                }
                                if (tmp["app_class2_priority"] != null)
                                {
                                    app.AppClass2Priority = tmp["app_class2_priority"].ToString();
                                }
                                if (tmp["app_class2_code"] != null)
                                {
                                    app.AppClass2Code = tmp["app_class2_code"].ToString();
                                }
                                if (tmp["priority"] != null)
                                {
                                    // priority is stored as text, so any ordering by it is left to
                                    // whoever reads AppList.
                                    app.Priority = tmp["priority"].ToString();
                                }
                                if (tmp["browser"] != null)
                                {
                                    app.Browser = tmp["browser"].ToString();
                                }
                                args.AppList.Add(app);
                            }
                            catch (Exception e)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // status is overwritten with 1 here even if the server's own status was already
                // read. A fault while reading the list therefore reports 1, not the server value.
                args.status = 1;
                Global.log.Error("query personal applist failed,the reason is:" + e.Message);
            }
            return args;
        }

        /// <summary>
        /// Requests one page of the enterprise app catalogue, filtered by class name and level.
        /// Unlike the list methods above, it returns null when anything throws, so a caller must
        /// check for null before reading status or AppList. startPage and count default to 0 and 10
        /// and are sent as JSON numbers.
        /// </summary>
        public async Task<QueryAllAppListArgs> RequestQueryAllAppList(string enterCode, string empid, string mobile, string classname, string classLevel, int startPage = 0, int count = 10)
        {
            try
            {
                // res lives inside the try, so the catch has no partial result to return and
                // returns null instead.
                QueryAllAppListArgs res = new QueryAllAppListArgs();
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("type");
                    jw.WriteValue("get_applist");
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);
                    jw.WritePropertyName("emp_id");
                    jw.WriteValue(empid);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);
                    jw.WritePropertyName("class_name");
                    jw.WriteValue(classname);
                    jw.WritePropertyName("class_level");
                    jw.WriteValue(classLevel);
                    // Paging is left to the server: start_page and count go out as given, and the
                    // reply's msg_range and msg_total describe the page that came back.
                    jw.WritePropertyName("start_page");
                    jw.WriteValue(startPage);
                    jw.WritePropertyName("count");
                    jw.WriteValue(count);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "get_applist", MyHttpClient.Version);
                String sRet = await GetHttpResponseSyncAsync(sURL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        res.status = int.Parse(o["status"].ToString());
                    }
                    // msg_range and msg_total are stored as their text without parsing, so numeric
                    // and string values in the reply both come through as strings.
                    if (o["msg_range"] != null)
                    {
                        res.msg_range = o["msg_range"].ToString();
                    }
                    if (o["msg_total"] != null)
                    {
                        res.msg_total = o["msg_total"].ToString();
                    }
                    if (o["applists"] != null)
                    {
                        JObject tmp;
                        // The reply key is applists, plural, unlike applist in the personal list
                        // query.
                        JArray applist = JArray.Parse(o["applists"].ToString());
                        for (int i = 0; i < applist.Count; i++)
                        {
                            try
                            {
                                tmp = JObject.Parse(applist[i].ToString());
                                AppInfo info = new AppInfo();
                                if (tmp["app_id"] != null)
                                {
                                    info.AppID = tmp["app_id"].ToString();
                                }
                                if (tmp["transact_key"] != null)
                                {
                                    info.Transact_Key = tmp["transact_key"].ToString();
                                }
                                if (tmp["enter_code"] != null)
                                {
                                    info.Enter_Code = tmp["enter_code"].ToString();
                                }
                                if (tmp["enter_name"] != null)
                                {
                                    info.Enter_Name = tmp["enter_name"].ToString();
                                }
                                if (tmp["app_name"] != null)
                                {
                                    info.AppName = tmp["app_name"].ToString();
                                }
                                if (tmp["app_type"] != null)
                                {
                                    info.AppType = tmp["app_type"].ToString();
                                }
                                if (tmp["app_version"] != null)
                                {
                                    info.AppVersion = tmp["app_version"].ToString();
                                }
                                if (tmp["app_logo"] != null)
                                {
                                    info.AppLogo = tmp["app_logo"].ToString();
                                }
                                if (tmp["app_rel_time"] != null)
                                {
                                    info.AppPublishTime = tmp["app_rel_time"].ToString();
                                }
                                if (tmp["app_author"] != null)
                                {
                                    info.AppAuthor = tmp["app_author"].ToString();
                                }
                                if (tmp["param"] != null)
                                {
                                    info.Param = tmp["param"].ToString();
                                }
                                if (tmp["comm_param"] != null)
                                {
                                    info.CommParam = tmp["comm_param"].ToString();
                                }
                                if (tmp["app_remarks"] != null)
                                {
                                    info.AppRemarks = tmp["app_remarks"].ToString();
                                }
                                if (tmp["attr_code"] != null)
                                {
                                    info.AttrCode = tmp["attr_code"].ToString();
                                }
                                if (tmp["app_class1_name"] != null)
                                {
                                    info.AppClass1Name = tmp["app_class1_name"].ToString();
                                }
                                if (tmp["app_class1_priority"] != null)
                                {
                                    info.AppClass1Priority = tmp["app_class1_priority"].ToString();

                                }
                                if (tmp["app_class1_code"] != null)
                                {
                                    info.AppClass1Code = tmp["app_class1_code"].ToString();
                                }
                                if (tmp["app_class2_name"] != null)
                                {
                                    info.AppClass2Name = tmp["app_class2_name"].ToString();

                                }
                                if (tmp["app_class2_priority"] != null)
                                {
                                    info.AppClass2Priority = tmp["app_class2_priority"].ToString();
                                }
                                if (tmp["app_class2_code"] != null)
                                {
                                    info.AppClass2Code = tmp["app_class2_code"].ToString();
                                }
                                if (tmp["priority"] != null)
                                {
                                    info.Priority = tmp["priority"].ToString();
                                }
                                if (tmp["browser"] != null)
                                {
                                    info.Browser = tmp["browser"].ToString();
                                }
                                // order_state is the only per-entry field parsed as a number. A
                                // non-numeric value throws here, and the empty catch drops the
                                // whole app even though its earlier fields were already read.
                                // Example: "order_state": "1" sets InstallStatus to 1, while
                                // "order_state": "" drops the entry.
                                if (tmp["order_state"] != null)
                                {
                                    info.InstallStatus = int.Parse(tmp["order_state"].ToString());
                                }
                                res.AppList.Add(info);
                            }
                            catch (Exception e)
                            {
                            }
                        }
                    }
                }
                // A reply that was empty returns a non-null res with every field at its default,
                // which is different from the null returned on an exception.
                return res;
            }
            catch (Exception ex)
            {
                Global.log.Error("query all applist failed,the reason is:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Same paging request and parsing as the catalogue query above, but for one developer's
        /// apps through get_developer_applist, with count defaulting to 20. It also maps
        /// app_des_url into AppDescUrl, which the catalogue query does not, and returns null on any
        /// exception.
        /// </summary>
        public async Task<QueryAllAppListArgs> RequestQueryOwnAppList(string enterCode, string empid, string developer, string mobile, string classname, string classLevel, int startPage = 0, int count = 20)
        {
            try
            {
                QueryAllAppListArgs res = new QueryAllAppListArgs();
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("type");
                    jw.WriteValue("get_developer_applist");
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);
                    jw.WritePropertyName("emp_id");
                    jw.WriteValue(empid);
                    jw.WritePropertyName("developer");
                    // developer is the extra filter that separates this request from the catalogue
                    // query.
                    jw.WriteValue(developer);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);
                    jw.WritePropertyName("class_level");
                    jw.WriteValue(classLevel);
                    jw.WritePropertyName("start_page");
                    jw.WriteValue(startPage);
                    jw.WritePropertyName("count");
                    jw.WriteValue(count);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "get_developer_applist", MyHttpClient.Version);
                String sRet = await GetHttpResponseSyncAsync(sURL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        res.status = int.Parse(o["status"].ToString());
                    }
                    if (o["msg_range"] != null)
                    {
                        res.msg_range = o["msg_range"].ToString();
                    }
                    if (o["msg_total"] != null)
                    {
                        res.msg_total = o["msg_total"].ToString();
                    }
                    // Own-list replies are read with the same applists key and the same per-entry
                    // rules as the catalogue query.
                    if (o["applists"] != null)
                    {
                        JObject tmp;
                        JArray applist = JArray.Parse(o["applists"].ToString());
                        for (int i = 0; i < applist.Count; i++)
                        {
                            try
                            {
                                tmp = JObject.Parse(applist[i].ToString());
                                AppInfo info = new AppInfo();
                                if (tmp["app_id"] != null)
                                {
                                    info.AppID = tmp["app_id"].ToString();
                                }
                                if (tmp["transact_key"] != null)
                                {
                                    info.Transact_Key = tmp["transact_key"].ToString();
                                }
                                if (tmp["enter_code"] != null)
                                {
                                    info.Enter_Code = tmp["enter_code"].ToString();
                                }
                                if (tmp["enter_name"] != null)
                                {
                                    info.Enter_Name = tmp["enter_name"].ToString();
                                }
                                if (tmp["app_name"] != null)
                                {
                                    info.AppName = tmp["app_name"].ToString();
                                }
                                if (tmp["app_type"] != null)
                                {
                                    info.AppType = tmp["app_type"].ToString();
                                }
                                if (tmp["app_version"] != null)
                                {
                                    info.AppVersion = tmp["app_version"].ToString();
                                }
                                if (tmp["app_logo"] != null)
                                {
                                    info.AppLogo = tmp["app_logo"].ToString();
                                }
                                if (tmp["app_rel_time"] != null)
                                {
                                    info.AppPublishTime = tmp["app_rel_time"].ToString();
                                }
                                if (tmp["app_author"] != null)
                                {
                                    info.AppAuthor = tmp["app_author"].ToString();
                                }
                                if (tmp["app_des_url"] != null)
                                {
                                    info.AppDescUrl = tmp["app_des_url"].ToString();
                                }
                                if (tmp["param"] != null)
                                {
                                    info.Param = tmp["param"].ToString();
                                }
                                if (tmp["comm_param"] != null)
                                {
                                    info.CommParam = tmp["comm_param"].ToString();
                                }
                                if (tmp["app_remarks"] != null)
                                {
                                    info.AppRemarks = tmp["app_remarks"].ToString();
                                }
                                if (tmp["attr_code"] != null)
                                {
                                    info.AttrCode = tmp["attr_code"].ToString();
                                }
                                if (tmp["app_class1_name"] != null)
                                {
                                    info.AppClass1Name = tmp["app_class1_name"].ToString();
                                }
                                if (tmp["app_class1_priority"] != null)
                                {
                                    info.AppClass1Priority = tmp["app_class1_priority"].ToString();

                                }
                                if (tmp["app_class1_code"] != null)
                                {
                                    info.AppClass1Code = tmp["app_class1_code"].ToString();
                                }
                                if (tmp["app_class2_name"] != null)
                                {
                                    info.AppClass2Name = tmp["app_class2_name"].ToString();

                                }
                                if (tmp["app_class2_priority"] != null)
                                {
                                    info.AppClass2Priority = tmp["app_class2_priority"].ToString();
                                }
                                if (tmp["app_class2_code"] != null)
                                {
                                    info.AppClass2Code = tmp["app_class2_code"].ToString();
                                }
                                if (tmp["priority"] != null)
                                {
                                    info.Priority = tmp["priority"].ToString();
                                }
                                if (tmp["browser"] != null)
                                {
                                    info.Browser = tmp["browser"].ToString();
                                }
                                if (tmp["order_state"] != null)
                                {
                                    // As in the catalogue query, a non-numeric order_state drops
                                    // the whole entry, not just InstallStatus.
                                    info.InstallStatus = int.Parse(tmp["order_state"].ToString());
                                }

                                res.AppList.Add(info);
                            }
                            catch (Exception e)
                            {
                            }
                        }
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                Global.log.Error("query own applist failed,the reason is:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Places an order for appid at order_level for the given mobiles and returns the raw reply
        /// text unparsed, leaving its meaning to the caller. An exception yields an empty string
        /// with no log entry, so an empty result can come either from the catch or from an empty
        /// reply.
        /// </summary>
        public async Task<string> OrderApp(string order_level, string enter_code, string mobiles, string appid, string app_type)
        {
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("type");
                    jw.WriteValue("client_do_order");
                    jw.WritePropertyName("order_level");
                    jw.WriteValue(order_level);
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enter_code);
                    jw.WritePropertyName("mobiles");
                    // mobiles is written as one string value, exactly as the caller passes it.
                    jw.WriteValue(mobiles);
                    jw.WritePropertyName("appid");
                    jw.WriteValue(appid);
                    jw.WritePropertyName("app_type");
                    jw.WriteValue(app_type);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "client_do_order", MyHttpClient.Version);
                // The awaited reply text is returned unchanged; nothing checks its status here.
                return await GetHttpResponseSyncAsync(sURL, sData);
            }
            catch (Exception e)
            {
                return "";

            }
        }

        /// <summary>
        /// Looks up ordering roles for a mobile within an enterprise and fills roleOpList from the
        /// roleList array. The same object is returned from both exits, so after an exception the
        /// caller still receives status and the roles parsed up to the fault.
        /// </summary>
        public async Task<PersonRolelist> GetPersonRoleList(string enterNum, string mphone, string roleName, long roleId)
        {
            PersonRolelist roleList = new PersonRolelist();
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("type");
                    jw.WriteValue("get_order_role");
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterNum);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mphone);
                    jw.WritePropertyName("role_name");
                    jw.WriteValue(roleName);
                    jw.WritePropertyName("role_id");
                    // roleId is a long and goes out as a JSON number, while every role field read
                    // back, role_id included, is kept as a string.
                    jw.WriteValue(roleId);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "get_order_role", MyHttpClient.Version);
                String sRet = await GetHttpResponseSyncAsync(sURL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        roleList.status = int.Parse(o["status"].ToString());
                    }
                    // The array key is camel-case roleList, unlike the snake-case keys elsewhere
                    // in these replies. A reply that used a different spelling would leave
                    // roleOpList empty.
                    if (o["roleList"] != null)
                    {
                        JObject tmp;
                        JArray applist = JArray.Parse(o["roleList"].ToString());
                        for (int i = 0; i < applist.Count; i++)
                        {
                            try
                            {
                                // Each role entry is copied field by field, with missing keys left
                                // at their default, and a bad entry is dropped by the empty catch.
                                tmp = JObject.Parse(applist[i].ToString());
                                RoleOp roleOp = new RoleOp();
                                if (tmp["role_id"] != null)
                                    roleOp.role_id = tmp["role_id"].ToString();
                                if (tmp["role_name"] != null)
                                    roleOp.role_name = tmp["role_name"].ToString();
                                if (tmp["role_desc"] != null)
                                    roleOp.role_desc = tmp["role_desc"].ToString();
                                if (tmp["emp_type"] != null)
                                    roleOp.emp_type = tmp["emp_type"].ToString();
                                if (tmp["enter_code"] != null)
                                    roleOp.enter_code = tmp["enter_code"].ToString();
                                roleList.roleOpList.Add(roleOp);
                            }
                            catch (Exception e)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("GetPersonRoleList failed,the reason is:" + e.Message);
                return roleList;
            }
            return roleList;
        }

        /// <summary>
        /// Asks for the order state of appid for a mobile and session and returns the reply text
        /// unparsed. A thrown exception returns the fixed string "-101" instead, with no log entry,
        /// so the caller sees that value for a local failure.
        /// </summary>
        public async Task<string> GetAppOrderRight(string appid, string mobile, string entercode, string sessionid)
        {
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("type");
                    jw.WriteValue("get_order_appstate");
                    jw.WritePropertyName("appid");
                    jw.WriteValue(appid);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(entercode);
                    // The session id is passed through in the body as given; nothing here checks
                    // it.
                    jw.WritePropertyName("sessionid");
                    jw.WriteValue(sessionid);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "get_order_appstate", MyHttpClient.Version);
                return await GetHttpResponseSyncAsync(sURL, sData);
            }
            catch (Exception e)
            {
                return "-101";
            }
        }

        /// <summary>
        /// Places an order through the do_order type, which takes a single mobile and no order
        /// level or app type, unlike OrderApp's client_do_order. It returns the raw reply text, or
        /// "-101" on an exception, the same failure value as GetAppOrderRight.
        /// </summary>
        public async Task<string> AdminOrderApps(string enter_code, string mobile, string appid)
        {
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("type");
                    jw.WriteValue("do_order");
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enter_code);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);
                    jw.WritePropertyName("appid");
                    jw.WriteValue(appid);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "do_order", MyHttpClient.Version);
                // The reply is returned as text for the caller to interpret; no status is
                // extracted here.
                return await GetHttpResponseSyncAsync(sURL, sData);
            }
            catch (Exception e)
            {
                return "-101";
            }
        }

        /// <summary>
        /// opt is sent as a JSON number. Outside the catch, the returned args carry the server
        /// status when the reply has one, and otherwise keep their default status.
        /// </summary>
        public async Task<OperatorAppArgs> RequestOperatorApp(string enterCode, string empid, string mobile, string appid, string appType, int opt)
        {
            try
            {
                OperatorAppArgs arg = new OperatorAppArgs();
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("type");
                    jw.WriteValue("app_operation");
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);
                    jw.WritePropertyName("app_id");
                    jw.WriteValue(appid);
                    jw.WritePropertyName("opt");
                    jw.WriteValue(opt);
                    jw.WritePropertyName("app_type");
                    jw.WriteValue(appType);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                String sURL = string.Format(this.JKPTService, "app_operation", MyHttpClient.Version);
                // Only status is read from this reply; any other field is ignored.
                String sRet = await GetHttpResponseSyncAsync(sURL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        arg.status = int.Parse(o["status"].ToString());
                    }
                }
                return arg;
            }
            catch (Exception ex)
            {
                // arg from the try is out of scope here, so the catch builds a new one with status
                // 1, and a status read from the reply before a later fault is not kept.
                OperatorAppArgs arg = new OperatorAppArgs();
                arg.status = 1;
                Global.log.Error("request operator application failed,the reason is:" + ex.Message);
                return arg;
            }
        }

        /// <summary>
        /// Removes appid for the user and returns the server status, or 1 when the reply is empty,
        /// has no status, or anything throws. Failures are written to Trace, not Global.log, so
        /// they do not appear in the log the other methods use.
        /// </summary>
        public async Task<int> RequestRemoveApp(string enterCode, string empid, string mobile, string appid)
        {
            try
            {
                String sid = "";
                lock (mutex)
                {
                    sid = (id++).ToString();
                }
                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter jw = new JsonTextWriter(sw))
                {
                    jw.Formatting = Formatting.Indented;
                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(sid);
                    jw.WritePropertyName("type");
                    // The type app_remove is written both here and as the URL format argument
                    // below.
                    jw.WriteValue("app_remove");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");
                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);
                    jw.WritePropertyName("emp_id");
                    jw.WriteValue(empid);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);
                    jw.WritePropertyName("appid");
                    jw.WriteValue(appid);
                    jw.WriteEndObject();
                }
                String sData = sb.ToString();
                sw.Close();
                string sURL = string.Format(JKPTService, "app_remove", MyHttpClient.Version);
                string sRet = await GetHttpResponseSyncAsync(sURL, sData);
                if (!String.IsNullOrEmpty(sRet))
                {
                    JObject o = JObject.Parse(sRet);
                    if (o["status"] != null)
                    {
                        return int.Parse(o["status"].ToString());
                    }
                }
                // 1 is returned for an empty reply or a missing status, and the catch returns the
                // same value, so 1 alone does not show which path ran.
                return 1;
            }
            catch (Exception e)
            {
                // Only the message text goes to Trace; the request details are not recorded.
                Trace.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
