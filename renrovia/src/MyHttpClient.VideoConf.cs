/*
 * Wraps video-conference operations as async calls. Each call builds a request, sends it through
 * GetHttpResponse, and turns the JSON reply into a status code or a result object. Mode get/set,
 * kick, mute and unmute send a command string: the conference number and a space-separated verb
 * are appended to VideoServer. The floor-switch and conference-list calls instead serialize a JSON
 * body and post it to a URL built from JKPTService, with a request id taken from the shared
 * counter this.id under mutex. Most calls start from a failure value of 1 and overwrite it only
 * with the number the reply carries.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Threading.Tasks;
using log4net;

namespace renrovia
{
    public partial class MyHttpClient
    {
        /// <summary>
        /// 获取视频会议模式
        /// </summary>
        /// <param name="confno">会议号</param>
        /// <returns>QueryVideoConfModeArgs:模式</returns>
        public async Task<QueryVideoConfModeArgs> QueryVideoConfMode(String confno)
        {
            // status is preset to 1, so an empty reply, which skips all parsing, still reports
            // failure.
            QueryVideoConfModeArgs args = new QueryVideoConfModeArgs();
            args.status = 1;

            try
            {
                // confno is appended directly to VideoServer with no separator, so for conference
                // "1001" the command ends in "1001 get mode".
                string request = VideoServer + confno + " get mode";
                string resultArgs = "";

                resultArgs = await GetHttpResponse(request, true);
                // A null or empty reply leaves every field as initialised, with status still 1.
                if (!string.IsNullOrEmpty(resultArgs))
                {
                    JObject json = JObject.Parse(resultArgs);
                    if (json["ret"] != null)
                    {
                        // int.Parse throws on a non-integer "ret"; the catch below then turns the
                        // result into a failure.
                        args.status = int.Parse(json["ret"].ToString());
                    }

                    if (json["errcode"] != null)
                    {
                        args.errorCode = json["errcode"].ToString();
                    }

                    if (json["errmsg"] != null)
                    {
                        args.errmsg = json["errmsg"].ToString();
                    }

                    if (json["data"] != null)
                    {
                        // "data" must hold an integer. If parsing it throws, status and errmsg are
                        // reset in the catch, but an errorCode already copied from this reply
                        // stays set.
                        args.data = int.Parse(json["data"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // errmsg is overwritten with the exception text, replacing any errmsg read from
                // the reply before the failure.
                Global.log.Error("query video conf mode failed,the reason is:" + ex.Message);
                
                args.errmsg = ex.Message;
                args.status = 1;
            }

            return args;
        }

        /// <summary>
        /// 设置视频会议模式
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public async Task<int> SetVideoConfMode(String confno, VideoConfMode mode)
        {
            // Starts at 1 so that an empty reply or a reply without "ret" returns failure.
            int result = 1;

            try
            {
                // The enum is sent as its underlying integer, so a mode whose value is 2 produces
                // "... set mode 2".
                string request = VideoServer + confno + " set mode " + (int)mode;
                string resultArgs = "";

                resultArgs = await GetHttpResponse(request, true);
                if (!string.IsNullOrEmpty(resultArgs))
                {
                    JObject json = JObject.Parse(resultArgs);
                    if (json["ret"] != null)
                    {
                        // Only "ret" is read here; any errcode or errmsg in the reply is not
                        // returned to the caller.
                        result = int.Parse(json["ret"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("request set video conf mode failed,the reason is:" + ex.Message);
                result = 1;         
            }

            return result;
        }

        /// <summary>
        /// 踢会议成员
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="kickedUser"></param>
        /// <returns></returns>
        public async Task<int> KickVideoConfUser(String confno, VideoMemberMode mode, String kickedUser)
        {
            // Same failure-by-default convention as the other command calls: 1 unless the reply
            // supplies "ret".
            int result = 1;

            try
            {
                // VideoMemberMode.all selects "kick_user" and every other mode sends "kick". For
                // conference "1001", mode all and user "u", the command ends in "1001 kick_user
                // u".
                string requestMod = "kick";
                if (mode == VideoMemberMode.all)
                {
                    requestMod = "kick_user";
                }
                string request = VideoServer + confno + " " + requestMod + " " + kickedUser;
                string resultArgs = "";
                        
                resultArgs = await GetHttpResponse(request, true);
                if (!string.IsNullOrEmpty(resultArgs))
                {
                    JObject json = JObject.Parse(resultArgs);
                    if (json["ret"] != null)
                    {
                        // The caller receives the raw "ret" value, so any code other than 1 passes
                        // through unchanged.
                        result = int.Parse(json["ret"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("kick video conf  member failed,the reason is:" + ex.Message);               
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// 静音会场成员
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="mutedUser"></param>
        /// <returns></returns>
        public async Task<int> MuteVideoConfUser(String confno, VideoMemberMode mode, String mutedUser)
        {
            // Defaults to 1, so an empty reply is treated as failure.
            int result = 1;

            try
            {
                // Mirrors the kick call: mode all sends "mute_user", any other mode sends "mute",
                // followed by the user string as given.
                string requestMod = "mute";
                if (mode == VideoMemberMode.all)
                {
                    requestMod = "mute_user";
                }
                string request = VideoServer + confno + " " + requestMod + " " + mutedUser;
                string resultArgs = "";

                resultArgs = await GetHttpResponse(request, true);
                if (!string.IsNullOrEmpty(resultArgs))
                {
                    JObject json = JObject.Parse(resultArgs);
                    if (json["ret"] != null)
                    {
                        // Only "ret" is returned; the rest of the reply is discarded.
                        result = int.Parse(json["ret"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("kick video conf  member failed,the reason is:" + ex.Message);
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// 取消会场成员静音
        /// </summary>
        /// <param name="confno"></param>
        /// <param name="unMutedUser"></param>
        /// <returns></returns>
        public async Task<int> UnMuteVideoConfUser(String confno, VideoMemberMode mode, String unMutedUser)
        {
            // Defaults to 1, so an empty reply is treated as failure.
            int result = 1;

            try
            {
                // Mode all sends "unmute_user", any other mode sends "unmute". This is the same
                // pattern as mute and kick.
                string requestMod = "unmute";
                if (mode == VideoMemberMode.all)
                {
                    requestMod = "unmute_user";
                }
                string request = VideoServer + confno + " " + requestMod + " " + unMutedUser;
                string resultArgs = "";

                resultArgs = await GetHttpResponse(request, true);
                if (!string.IsNullOrEmpty(resultArgs))
                {
                    JObject json = JObject.Parse(resultArgs);
                    if (json["ret"] != null)
                    {
                        // Only "ret" is returned; the rest of the reply is discarded.
                        result = int.Parse(json["ret"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("kick video conf  member failed,the reason is:" + ex.Message);
                result = 1;
            }

            return result;
        }

        /// <summary>
        ///变换视频会议权限（获取令牌/释放令牌）
        /// </summary>
        /// <returns></returns>
        public async Task<int> RequestChangeVideoFlag(string confid, string from, string to, ChangeVideoFlag flag)
        {
            // The builder and writer are declared outside the try but only assigned inside it.
            StringBuilder msgStruct;
            StringWriter strWriter ;
            string id = "";

            // The counter is read and then incremented inside the lock, so concurrent callers
            // never share an id. A counter at 5 gives this request "5" and leaves 6 for the next
            // one.
            lock (mutex)
            {
                id = this.id++.ToString();
            }

            // Stays 1 unless the reply carries a "status" field.
            int result = 1;
            try
            {
                msgStruct = new StringBuilder();

                strWriter = new StringWriter(msgStruct);
                // Disposing the JsonTextWriter flushes it before the builder is read. The builder
                // keeps its text even after the StringWriter is closed.
                using (JsonWriter jsonWriter = new JsonTextWriter(strWriter))
                {
                    jsonWriter.Formatting = Formatting.Indented;
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("version");
                    jsonWriter.WriteValue(MyHttpClient.Version);
                    jsonWriter.WritePropertyName("id");
                    jsonWriter.WriteValue(id);
                    jsonWriter.WritePropertyName("type");
                    jsonWriter.WriteValue("m1_video_conf_live_switch");
                    jsonWriter.WritePropertyName("action");
                    jsonWriter.WriteValue("request");
                    jsonWriter.WritePropertyName("confno");
                    jsonWriter.WriteValue(confid);
                    jsonWriter.WritePropertyName("from");
                    jsonWriter.WriteValue(from);
                    jsonWriter.WritePropertyName("to");
                    jsonWriter.WriteValue(to);
                    jsonWriter.WritePropertyName("opflag");
                    // The flag's integer value is zero-padded to two digits: a value of 1 is sent
                    // as "01", and 12 stays "12".
                    jsonWriter.WriteValue(((int)flag).ToString().PadLeft(2, '0'));
       
                    jsonWriter.WriteEndObject();
                }
                // Read after the using block so the closing brace written by WriteEndObject has
                // been flushed into the builder.
                string value = msgStruct.ToString();

                strWriter.Close();
                // The message type and Version fill JKPTService's format placeholders. This is the
                // same type string that goes in the body's "type" field.
                string url = string.Format(JKPTService, "m1_video_conf_live_switch", Version);

                // This overload sends the JSON text as the request body, unlike the command calls,
                // which pass a flag.
                string requestResult = await GetHttpResponse(url, value);

                if (!string.IsNullOrEmpty(requestResult))
                {
                    JObject objResult = JObject.Parse(requestResult);
                    if (objResult["status"] != null)
                    {
                        // This service reports its outcome in "status" rather than the "ret" field
                        // used by the VideoServer commands.
                        result = int.Parse(objResult["status"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("request change video failed,the reason is:" + ex.Message);               
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// 获取视频会议列表
        /// </summary>
        /// <param name="confno"></param>
        /// <returns>返回MyHttpClient.QueryVideoConfArgs结构会议列表</returns>
        public async Task<QueryVideoConfArgs> QueryVideoConf(String confno)
        {
            // status is preset to 1, so an empty reply yields failure with an empty conference.
            QueryVideoConfArgs args = new QueryVideoConfArgs();
            args.status = 1;

            try
            {
                // "json_list" asks for a single conference's details, including its member list,
                // in JSON.
                string request = VideoServer + confno + " json_list";

                string resultArgs = "";

                resultArgs = await GetHttpResponse(request, true);
                if (!string.IsNullOrEmpty(resultArgs))
                {
                    // A reply containing "not found" is kept as plain text in errmsg and is not
                    // parsed as JSON.
                    if (resultArgs.Contains("not found"))
                    {
                        args.errmsg = resultArgs;
                        args.status = 1;
                    }
                    else
                    {
                        JObject json = JObject.Parse(resultArgs);
                        if (json["ret"] != null)
                        {
                            args.status = int.Parse(json["ret"].ToString());
                        }

                        if (json["errcode"] != null)
                        {
                            args.errorcode = json["errcode"].ToString();
                        }

                        if (json["errmsg"] != null)
                        {
                            args.errmsg = json["errmsg"].ToString();
                        }

                        if (json["data"] != null)
                        {
                            // "data" is re-parsed from its string form, so it must be a JSON
                            // object. Any other shape throws and ends in the catch with status 1.
                            JObject dataJson = JObject.Parse(json["data"].ToString());
                            if (dataJson["confno"] != null)
                            {
                                args.Conf.confno = dataJson["confno"].ToString();
                            }

                            if (dataJson["mode"] != null)
                            {
                                args.Conf.mode = dataJson["mode"].ToString();
                            }

                            if (dataJson["count"] != null)
                            {
                                // A non-integer "count" throws here, after confno and mode have
                                // already been filled in.
                                args.Conf.count = int.Parse(dataJson["count"].ToString());
                            }

                            if (dataJson["memlist"] != null)
                            {
                                // Each memlist entry becomes one VideoConfMember. Fields missing
                                // from an entry keep their defaults.
                                JArray memArray = JArray.Parse(dataJson["memlist"].ToString());
                                for (int i = 0; i < memArray.Count; i++)
                                {
                                    JObject memObj = JObject.Parse(memArray[i].ToString());
                                    MyHttpClient.VideoConfMember member = new MyHttpClient.VideoConfMember();

                                    if (memObj["mobile"] != null)
                                    {
                                        member.mobile = memObj["mobile"].ToString();
                                    }

                                    if (memObj["memberid"] != null)
                                    {
                                        member.id = memObj["memberid"].ToString();
                                    }

                                    if (memObj["speak"] != null)
                                    {
                                        // Only the exact number 1 marks a member as speaking; 0, 2
                                        // or -1 all give false. A non-numeric value throws and
                                        // aborts the whole query.
                                        if (int.Parse(memObj["speak"].ToString()) == 1)
                                        {
                                            member.speak = true;
                                        }
                                        else
                                        {
                                            member.speak = false;
                                        }
                                    }

                                    if (memObj["floor"] != null)
                                    {
                                        // The floor flag follows the same rule: exactly 1 is true,
                                        // any other integer is false.
                                        if (int.Parse(memObj["floor"].ToString()) == 1)
                                        {
                                            member.floor = true;
                                        }
                                        else
                                        {
                                            member.floor = false;
                                        }
                                    }

                                    // The display name comes from the local company contacts by
                                    // mobile number and falls back to the mobile number when the
                                    // lookup returns nothing.
                                    member.name = Global.SQLiteClient.QueryCompanyContactName(member.mobile);
                                    if (string.IsNullOrEmpty(member.name))
                                    {
                                        member.name = member.mobile;
                                    }

                                    // Members are added one by one, so if a later entry throws,
                                    // the ones already added stay in MemberList alongside status
                                    // 1.
                                    args.Conf.MemberList.Add(member);
                                }
                            }
                        }        
                    }
                }
            }
            catch (Exception ex)
            {
                // Parsing failures anywhere in the reply, including inside a member entry, are
                // reported here with the exception text as errmsg.
                Global.log.Error("query video conf failed,the reason is:" + ex.Message);
                
                args.errmsg = ex.Message;
                args.status = 1;
            }

            return args;
        }

        /// <summary>
        /// 获取视信会议列表
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns>返回QueryVideoConfListArgs结构会议列表</returns>
        public async Task<QueryVideoConfListArgs> QueryVideoConfList(String mobile)
        {
            // Unlike the other query, status is not preset to 1 here. An empty reply leaves
            // whatever default QueryVideoConfListArgs gives it.
            QueryVideoConfListArgs args = new QueryVideoConfListArgs();
            string id = "";

            lock (mutex)
            {
                // Takes the next request id under the same lock and counter as
                // RequestChangeVideoFlag, so the ids of the two message types never collide.
                id = this.id++.ToString();
            }

            try
            {
                StringBuilder msgStruct = new StringBuilder();
                StringWriter strWriter = new StringWriter(msgStruct);

                using (JsonWriter jsonWriter = new JsonTextWriter(strWriter))
                {
                    jsonWriter.Formatting = Formatting.Indented;
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("version");
                    jsonWriter.WriteValue(MyHttpClient.Version);
                    jsonWriter.WritePropertyName("id");
                    jsonWriter.WriteValue(id);
                    jsonWriter.WritePropertyName("type");
                    jsonWriter.WriteValue("m1_video_conf_query");
                    jsonWriter.WritePropertyName("action");
                    jsonWriter.WriteValue("request");
                    jsonWriter.WritePropertyName("mobile");
                    jsonWriter.WriteValue(mobile);

                    jsonWriter.WriteEndObject();
                }

                string value = msgStruct.ToString();
                strWriter.Close();

                // Posts to the "m1_video_conf_query" entry point, formatted the same way as the
                // floor-switch request.
                string url = string.Format(JKPTService, "m1_video_conf_query", Version);

                string resultArgs = await GetHttpResponse(url, value);
                if (!string.IsNullOrEmpty(resultArgs))
                {
                    JObject json = JObject.Parse(resultArgs);

                    if (json["status"] != null)
                    {
                        // The outcome comes from "status"; a non-integer value throws and sets
                        // status to 1 in the catch.
                        args.status = int.Parse(json["status"].ToString());
                    }

                    if (json["conflist"] != null)
                    {
                        // Every element of conflist becomes one VideoConf and is parsed with the
                        // same field rules as the single-conference query.
                        JArray confArray = JArray.Parse(json["conflist"].ToString());
                        for (int j = 0; j < confArray.Count; j++)
                        {
                            MyHttpClient.VideoConf conf = new MyHttpClient.VideoConf();
                            JObject dataJson = JObject.Parse(confArray[j].ToString());

                            if (dataJson["confno"] != null)
                            {
                                conf.confno = dataJson["confno"].ToString();
                            }

                            if (dataJson["mode"] != null)
                            {
                                conf.mode = dataJson["mode"].ToString();
                            }

                            if (dataJson["count"] != null)
                            {
                                // A non-integer "count" throws and stops the loop, leaving earlier
                                // conferences in ConfList.
                                conf.count = int.Parse(dataJson["count"].ToString());
                            }

                            if (dataJson["memlist"] != null)
                            {
                                JArray memArray = JArray.Parse(dataJson["memlist"].ToString());
                                for (int i = 0; i < memArray.Count; i++)
                                {
                                    JObject memObj = JObject.Parse(memArray[i].ToString());
                                    MyHttpClient.VideoConfMember member = new MyHttpClient.VideoConfMember();

                                    if (memObj["mobile"] != null)
                                    {
                                        member.mobile = memObj["mobile"].ToString();
                                    }

                                    if (memObj["memberid"] != null)
                                    {
                                        member.id = memObj["memberid"].ToString();
                                    }

                                    if (memObj["speak"] != null)
                                    {
                                        // As in the single-conference query, only exactly 1 counts
                                        // as speaking, and a non-numeric value throws.
                                        if (int.Parse(memObj["speak"].ToString()) == 1)
                                        {
                                            member.speak = true;
                                        }
                                        else
                                        {
                                            member.speak = false;
                                        }
                                    }

                                    if (memObj["floor"] != null)
                                    {
                                        if (int.Parse(memObj["floor"].ToString()) == 1)
                                        {
                                            member.floor = true;
                                        }
                                        else
                                        {
                                            member.floor = false;
                                        }
                                    }

                                    // No contact-name lookup is done here, so member names are
                                    // left as the member type initialises them.
                                    conf.MemberList.Add(member);
                                }
                            }

                            // Each conference is added only after all its members are parsed, so a
                            // failing member entry drops that whole conference.
                            args.ConfList.Add(conf);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query video conf list failed,the reason is:" + ex.Message);
               
                // Only status is reset; there is no errmsg in this path, and conferences parsed
                // before the failure stay in ConfList.
                args.status = 1;
            }

            return args;
        }
    }
}
