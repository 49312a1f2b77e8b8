/*
 * These methods send chat-room, public-account and video-meeting requests to a remote service.
 * Each builds a JSON body, either by joining strings with values escaped through
 * JsonConvert.ToString or through a JsonTextWriter. It posts the body with GetHttpResponse to an
 * interface path made by formatting JKPTService with an interface name and a version, then reads
 * "status" and sometimes "desc", "groupId" or "data" from the JSON reply. Every request takes its
 * id from the shared counter id, guarded by mutex. Exceptions are caught and logged through
 * Global.log, and the method returns its default or partly filled result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq;
using YXRemoteAssistServer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading.Tasks;
using System.Runtime.ConstrainedExecution;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace renrovia
{
    public partial class MyHttpClient
    {
        /// <summary>
        /// 获取公共号码列表
        /// </summary>
        /// <param name="account">用户登录帐号</param>
        /// <returns></returns>
        public async Task<PublicAccountListEventArg> GetPublicAccountList(string account)
        {
            // Created before the try so the method still returns this object when the request or
            // parsing throws; fields not set below keep whatever values the type starts with.
            PublicAccountListEventArg args = new PublicAccountListEventArg(); ;
            try
            {
                string qeury_id = "";
                // The post-increment hands out the counter's current value under mutex, so
                // concurrent calls never share an id. For example, if id is 5, this request gets
                // "5" and the next call gets "6".
                lock (mutex) { qeury_id = (id++).ToString(); }
                string qeury_json = "{";
                qeury_json += "\"version\":\"1.0\",";
                qeury_json += "\"id\":\"" + qeury_id + "\",";
                qeury_json += "\"type\":\"public_account_industryquery\",";
                qeury_json += "\"action\":\"request\",";
                qeury_json += "\"sessionid\":\"\",";
                // JsonConvert.ToString adds the surrounding quotes and escapes quotes and
                // backslashes, so an account containing a quote cannot break this hand-built JSON;
                // the other fields are fixed literals.
                qeury_json += "\"username\":" + JsonConvert.ToString(account) + ",";
                qeury_json += "\"industry_code\":\"\",";
                qeury_json += "\"page_no\":\"\",";
                // An empty page_no with a page size of 10000 asks for the whole list in one reply;
                // no further pages are requested, so only what this single reply holds is read.
                qeury_json += "\"page_size\":\"10000\"";
                qeury_json += "}";
                // JKPTService is a format string taking the interface name and a version; here the
                // version is the Version member.
                string interface_type = string.Format(JKPTService, "public_account_industryquery", Version);
                string resp_msg = await GetHttpResponse(interface_type, qeury_json);
                // A null or empty reply sets status to 1 (below) and leaves InfoList untouched.
                if (!string.IsNullOrEmpty(resp_msg))
                {
                    // A malformed reply makes JObject.Parse throw; the outer catch logs it, and
                    // status and desc keep whatever they held before.
                    JObject resp = JObject.Parse(resp_msg);
                    if (resp["status"] != null)
                        args.status = int.Parse(resp["status"].ToString());
                    if (resp["desc"] != null)
                        args.desc = resp["desc"].ToString();

                    if (resp["data"] != null)
                    {
                        // The "data" value is re-parsed as an array; if it is not an array,
                        // JArray.Parse throws and the outer catch abandons the whole list.
                        JArray list = JArray.Parse(resp["data"].ToString());
                        for (int i = 0; i < list.Count; i++)
                        {
                            // A per-entry try: an entry whose is_auth or is_attend is not an
                            // integer is silently dropped and the loop moves on, so InfoList can
                            // hold fewer items than "data".
                            try
                            {
                                JObject tmp = JObject.Parse(list[i].ToString());
                                PulicAccountInfo pi = new PulicAccountInfo();
                                if (tmp["pubaccount_id"] != null)
                                    pi.AccountID = tmp["pubaccount_id"].ToString();
                                if (tmp["pubaccount_name"] != null)
                                    pi.Name = tmp["pubaccount_name"].ToString();
                                if (tmp["pubaccount_desc"] != null)
                                    pi.Desc = tmp["pubaccount_desc"].ToString();
                                if (tmp["is_auth"] != null)
                                {
                                    pi.IsAuth = int.Parse(tmp["is_auth"].ToString());
                                }
                                if (tmp["is_attend"] != null)
                                {
                                    pi.IsAttend = int.Parse(tmp["is_attend"].ToString());
                                }

                                // The entry is added only after every field has been read, so an
                                // entry that fails partway never reaches the list.
                                args.InfoList.Add(pi);
                            }
                            catch { }
                        }
                    }

                }
                else
                {
                    args.status = 1;
                }
            }
            catch (Exception ex)
            {
                // Unlike the empty-reply case, status is not set here, so it keeps whatever value
                // it had when the exception occurred.
                Global.log.Error("query public account list failed,the reason is:" + ex.Message);
            }

            return args;
        }

        /// <summary>
        /// 群聊
        /// </summary>
        /// <param name="account"></param>
        /// <param name="subject"></param>
        /// <param name="size"></param>
        /// <param name="type"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public async Task<RequestCreateChatroomEventArgs> CreateChatroom(string account, string subject, string size, string type, string location)
        {
            RequestCreateChatroomEventArgs args = new RequestCreateChatroomEventArgs();
            try
            {
                // Both category keys are read from application resources on every call, so this
                // needs a running WPF Application; type is compared with them below to pick
                // sys_target.
                string CircleClntSrvc_Key = System.Windows.Application.Current.Resources["Circle_ClntSrvc"].ToString();
                string CircleCumm_Key = System.Windows.Application.Current.Resources["Circle_Cumm"].ToString();

                string id = "";
                // this.id names the shared counter field, because the local variable id hides it
                // inside this method.
                lock (mutex) { id = (this.id++).ToString(); }
                string json = "{";
                json += "\"version\":\"2.0\",";
                json += "\"id\":\"" + id + "\",";
                json += "\"type\":\"m1_group_add\",";   //增加群组
                json += "\"action\":\"request\",";
                json += "\"subject\":" + JsonConvert.ToString(subject) + ",";  //群名称
                json += "\"size\":" + JsonConvert.ToString(size) + ",";    //设定的最大人数
                json += "\"category\":" + JsonConvert.ToString(type) + ",";    //群分类
                json += "\"place\":" + JsonConvert.ToString(location) + ",";    //群地点
                json += "\"geo\":\"\",";    //群地形坐标
                json += "\"introduct\":\"\",";    //群功能备注
                json += "\"creator\":" + JsonConvert.ToString(account) + ",";             //群创者
                json += "\"appid\":" + JsonConvert.ToString(Global.APPID) + ",";
                // Ordinary string equality against the two resource values; a type matching
                // neither sends an empty sys_target.
                if (type == CircleCumm_Key)
                {
                    json += "\"sys_target\":\"yx_e8d9b0a1a9379d68\",";
                }
                else if (type == CircleClntSrvc_Key)
                {
                    json += "\"sys_target\":\"yx_27177aee5da0081c\",";
                }
                else
                {
                    json += "\"sys_target\":\"\",";
                }
                // The only property without a trailing comma, because every earlier line ends with
                // one; a new property must go above it, or this line must gain a comma.
                json += "\"sys_flag\":\"true\"";   //终端自定义
                json += "}";

                // The version "2.0" is passed directly here, matching the "version" field in the
                // body, rather than using Version.
                string interface_type = string.Format(JKPTService, "m1_group_add", "2.0");
                string resp_msg = await GetHttpResponse(interface_type, json);
                if (!string.IsNullOrEmpty(resp_msg))
                {
                    JObject resp = JObject.Parse(resp_msg);
                    if (resp["status"] != null)
                        args.Status = int.Parse(resp["status"].ToString());

                    if (resp["desc"] != null)
                        args.Desc = resp["desc"].ToString();
                    // The new group's id is stored as RoomJid; when "groupId" is absent, RoomJid
                    // keeps its initial value.
                    if (resp["groupId"] != null)
                        args.RoomJid = resp["groupId"].ToString();
                }
            }
            catch (Exception ex)
            {
                // Desc carries the exception message, so callers can show a reason; Status is not
                // changed.
                args.Desc = ex.Message;
                Global.log.Error("create chatroom failed,the reason is:" + ex.Message);
            }

            return args;
        }


        #region 修改群聊名称
        /// <summary>
        /// 修改群聊名称
        /// </summary>
        /// <param name="roomJID"></param>
        /// <param name="subject"></param>
        /// <returns></returns>
        public async Task<bool> UpdateChatroomName(string roomJID,string subject)
        {
            // Stays false unless the reply's status text is exactly "0"; an empty reply, a missing
            // status or an exception all return false.
            bool flag = false;
            try
            {
                string id = "";
                lock (mutex) { id = (this.id++).ToString(); }
                string json = "{";
                json += "\"version\":\"1.0\",";
                json += "\"id\":\"" + id + "\",";
                json += "\"type\":\"m1_group_update\",";
                json += "\"action\":\"request\",";
                // The acting user comes from Global.CurrentUserName, not from a parameter, so a
                // user must be set before this call.
                json += "\"user\":" + JsonConvert.ToString(Global.CurrentUserName) + ",";
                json += "\"roomJID\":" + JsonConvert.ToString(roomJID) + ",";
                json += "\"subject\":" + JsonConvert.ToString(subject) + ",";  //群名称
                json += "\"sys_flag\":\"true\"";   //终端自定义
                json += "}";

                string interface_type = string.Format(JKPTService, "m1_group_update", Version);
                string resp_msg = await GetHttpResponse(interface_type, json);
                if (!string.IsNullOrEmpty(resp_msg))
                {
                    JObject resp = JObject.Parse(resp_msg);
                    if (resp["status"] != null)
                    {
                        if (resp["status"].ToString() == "0")
                        {
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("update chatroom name failed,the reason is:" + ex.Message);
            }

            return flag;

        }
        #endregion

        #region 新增群聊成员
        /// <summary>
        /// 新增群人员
        /// </summary>
        /// <param name="roomjid"></param>
        /// <param name="account"></param>
        /// <param name="members"></param>
        /// <returns></returns>
        public async Task<int> AddMemberToChatroom(string roomjid, string account, List<string> members)
        {

            // Starting at 1 means a missing status field or a caught exception both return 1, the
            // same value as an empty reply.
            int status = 1;
            try
            {
                string id = "";
                lock (mutex) { id = (this.id++).ToString(); }

                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                // The JSON is read from sb only after this block ends, so all closing tokens have
                // been written by then; the writer escapes each value itself.
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    // Indented formatting adds only whitespace; the values sent are the same as
                    // with compact output.
                    writer.Formatting = Newtonsoft.Json.Formatting.Indented;

                    writer.WriteStartObject();
                    writer.WritePropertyName("version");
                    writer.WriteValue(Version);
                    writer.WritePropertyName("id");
                    writer.WriteValue(id);
                    writer.WritePropertyName("type");
                    writer.WriteValue("m1_chatroom_member_add");
                    writer.WritePropertyName("action");
                    writer.WriteValue("request");
                    writer.WritePropertyName("roomJID");
                    writer.WriteValue(roomjid);
                    writer.WritePropertyName("userJID");
                    // The account gets a fixed domain suffix appended to form its JID; each member
                    // below gets the same suffix.
                    writer.WriteValue(account + "@im.chat.example");
                    writer.WritePropertyName("sysflag");
                    writer.WriteValue("true");
                    writer.WritePropertyName("memberlist");
                    writer.WriteStartArray();
                    // Each member becomes an object with role "member"; an empty list sends an
                    // empty array, and a null list throws into the catch, which returns 1.
                    foreach (var item in members)
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName("memberJID");
                        writer.WriteValue(item + "@im.chat.example");
                        writer.WritePropertyName("role");
                        writer.WriteValue("member");
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }
                string json = sb.ToString();
                sw.Close();

                string interface_type = string.Format(JKPTService, "m1_chatroom_member_add", Version);
                string resp_msg = await GetHttpResponse(interface_type, json);

                if (string.IsNullOrEmpty(resp_msg))
                    return 1;

                JObject resp = JObject.Parse(resp_msg);
                if (resp["status"] != null)
                    status = int.Parse(resp["status"].ToString());

            }
            catch (Exception ex)
            {
                Global.log.Error("request to add chatroom member failed,the reason is:" + ex.Message);
            }

            return status;
        }
        #endregion

        #region 群缴人员
        /// <summary>
        /// 群缴人员
        /// </summary>
        /// <param name="roomjid"></param>
        /// <param name="opAccount"></param>
        /// <param name="removeAccount"></param>
        /// <returns></returns>
        public async Task<int> KickChatroomMemberOff(string roomjid, string opAccount, string removeAccount)
        {
            // As in AddMemberToChatroom, 1 is returned on an empty reply, a missing status or an
            // exception.
            int status = 1;           
            try
            {
                string id = "";
                lock (mutex) { id = (this.id++).ToString(); }

                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Newtonsoft.Json.Formatting.Indented;

                    writer.WriteStartObject();
                    writer.WritePropertyName("version");
                    writer.WriteValue(Version);
                    writer.WritePropertyName("id");
                    writer.WriteValue(id);
                    writer.WritePropertyName("type");
                    // The same name, m1_chatroom_leave, is used for the body type and for the
                    // interface path below.
                    writer.WriteValue("m1_chatroom_leave");
                    writer.WritePropertyName("action");
                    writer.WriteValue("request");
                    writer.WritePropertyName("roomJID");
                    writer.WriteValue(roomjid);
                    writer.WritePropertyName("userJID");
                    writer.WriteValue(opAccount + "@im.chat.example");
                    writer.WritePropertyName("memberJID");
                    // removeAccount is written as passed, without the domain suffix that opAccount
                    // gets above.
                    writer.WriteValue(removeAccount);
                    writer.WriteEndObject();
                }
                string json = sb.ToString();
                sw.Close();
                string interface_type = string.Format(JKPTService, "m1_chatroom_leave", Version);
                string resp_msg =await GetHttpResponse(interface_type, json);

                if (string.IsNullOrEmpty(resp_msg))
                    return 1;

                JObject resp = JObject.Parse(resp_msg);
                if (resp["status"] != null)
                    status = int.Parse(resp["status"].ToString());
            }
            catch (Exception ex)
            {
                // The log line names the removed account, so failures for different members can be
                // told apart.
                Global.log.Error("request to kick chatroom member " + removeAccount + " off failed,the reason is:" + ex.Message);
            }
            
            return status;
        }
        #endregion


        /// <summary>
        /// 视频会议邀请
        /// </summary>
        /// <param name="calledmobile"></param>
        /// <param name="conferencename"></param>
        /// <returns></returns>
        public async Task<bool> VideoMeetingInvite(string calledmobile, string conferencename)
        {
            // True only when the reply's status text is exactly "0"; every other outcome returns
            // false.
            bool flag = false;
            try
            {
                string id = "";
                lock (mutex) { id = (this.id++).ToString(); }

                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Newtonsoft.Json.Formatting.Indented;

                    writer.WriteStartObject();
                    writer.WritePropertyName("version");
                    writer.WriteValue(Version);
                    writer.WritePropertyName("id");
                    writer.WriteValue(id);
                    writer.WritePropertyName("type");
                    // The body type differs from the interface name used in the path below
                    // ("video_conference"); the two are set separately.
                    writer.WriteValue("put_vediomeeting_mng");
                    writer.WritePropertyName("action");
                    writer.WriteValue("request");
                    writer.WritePropertyName("callermobile");
                    // The caller is always the current user; appid and entercode also come from
                    // Global, not from parameters.
                    writer.WriteValue(Global.CurrentUserName);
                    writer.WritePropertyName("calledmobile");
                    writer.WriteValue(calledmobile);
                    writer.WritePropertyName("conferencename");
                    writer.WriteValue(conferencename);
                    writer.WritePropertyName("appid");
                    writer.WriteValue(Global.APPID);
                    writer.WritePropertyName("entercode");
                    writer.WriteValue(Global.CurrentEnterCode);
                    writer.WriteEndObject();
                }
                string json = sb.ToString();
                sw.Close();

                string interface_type = string.Format(JKPTService, "video_conference", Version);
                string resp_msg =await GetHttpResponse(interface_type, json);
                if (!string.IsNullOrEmpty(resp_msg))
                {
                    JObject resp = JObject.Parse(resp_msg);
                    if (resp["status"] != null)
                    {
                        if (resp["status"].ToString() == "0")
                        {
                            flag = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The stack trace is logged instead of the message, unlike the other methods here.
                Global.log.Error("VideoMeetingInvite failed,the reason is:" + ex.StackTrace);
            }

            return flag;
        }

        /// <summary>
        /// 改变视频会议状态 - 包括静音解除、静音设置、取消、离开以及主动叫人
        /// </summary>
        /// <param name="confid"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="flag"></param>
        /// <returns></returns>
        public async Task<int> ChangeVideoMeetingState(string confid, string from, string to, ChangeVideoFlag flag)
        {
            // Starting at -1 means -1 is returned for an empty reply, a missing status field or a
            // caught exception.
            int status = -1;
            try
            {
                string id = "";
                lock (mutex) { id = (this.id++).ToString(); }

                StringBuilder sb = new StringBuilder();
                StringWriter sw = new StringWriter(sb);
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Newtonsoft.Json.Formatting.Indented;

                    writer.WriteStartObject();
                    writer.WritePropertyName("version");
                    writer.WriteValue(Version);
                    writer.WritePropertyName("id");
                    writer.WriteValue(id);
                    writer.WritePropertyName("type");
                    writer.WriteValue("post_vediomeeting_mng");
                    writer.WritePropertyName("action");
                    writer.WriteValue("request");
                    writer.WritePropertyName("confid");
                    writer.WriteValue(confid);
                    writer.WritePropertyName("from");
                    writer.WriteValue(from);
                    writer.WritePropertyName("to");
                    writer.WriteValue(to);
                    writer.WritePropertyName("flag");
                    // The enum is cast to its integer value, so renumbering ChangeVideoFlag
                    // members changes what is sent for each action.
                    writer.WriteValue((int)flag);
                    writer.WritePropertyName("appid");
                    writer.WriteValue(Global.APPID);
                    writer.WritePropertyName("entercode");
                    writer.WriteValue(Global.CurrentEnterCode);
                    writer.WriteEndObject();
                }
                string json = sb.ToString();
                sw.Close();
                // The interface path uses "video_conferencetxt", while the body type is
                // "post_vediomeeting_mng"; the two are set separately.
                string interface_type = string.Format(JKPTService, "video_conferencetxt", Version);
                string resp_msg =await GetHttpResponse(interface_type, json);
                if (!string.IsNullOrEmpty(resp_msg))
                {
                    JObject resp = JObject.Parse(resp_msg);
                    if (resp["status"] != null)
                        status = int.Parse(resp["status"].ToString());

                }
            }
            catch (Exception ex)
            {
                Global.log.Error("ChangeVideoMeetingState failed,the reason is:" + ex.Message);
            }

            return status;
        }
    }

}
