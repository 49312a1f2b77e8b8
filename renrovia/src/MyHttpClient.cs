/*
 * Wraps a JSON-over-HTTP service for a chat client. Most methods build a request body with a
 * version, an id, a type and an action, then format JKPTService with that type and a version to
 * get the address. They send the body through GetHttpResponseAsync or GetHttpResponseSync and copy
 * status, desc and other reply fields into a result object. Most ids come from incrementing
 * this.id inside a lock on mutex, so concurrent callers get distinct values. The update check and
 * the two upload methods build their own addresses: one upload posts multipart form data through
 * HttpClient, the other posts raw bytes through GetHttpResponses. Six events are declared
 * alongside, each with a protected method that raises it only when a handler is attached.
 */
namespace renrovia
{
    using System;
    using System.Net;
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Threading;
    using System.Net.Security;
    using System.Net.NetworkInformation;
    using System.Threading.Tasks;
    using System.Net.Http;

    public partial class MyHttpClient
    {
        #region EventHandler
        public event RequestLoginEventHandler RequestLoginEvent;
        protected void OnRequestLoginEvent(RequestLoginEventArgs e)
        {
            // With no handler subscribed, the event's delegate is null and invoking it would throw
            // NullReferenceException, so raising with nobody listening is skipped; the raisers
            // below follow the same pattern.
            if (RequestLoginEvent != null)
            {
                RequestLoginEvent(this, e);
            }
        }

        public event CompanyContactUpdateEventHandler CompanyContactUpdateEvent;
        protected void OnCompanyContactUpdateEvent(CompanyContactUpdatingEventArgs e)
        {
            if (CompanyContactUpdateEvent != null)
            {
                CompanyContactUpdateEvent(this, e);
            }
        }

        public event CompanyContactUpdateFinishedEventHandler CompanyContactUpdateFinishedEvent;
        /// <summary>
        /// Unlike the other raisers, this one passes only the sender, so its handlers receive no
        /// event data.
        /// </summary>
        protected void OnCompanyContactUpdateFinishedEvent()
        {
            if (CompanyContactUpdateFinishedEvent != null)
            {
                CompanyContactUpdateFinishedEvent(this);
            }
        }

        public event RequestNicknameEventHandler RequestNicknameEvent;
        /// <summary>
        /// Builds the RequestNicknameEventArgs itself from the nickname and status, where the other
        /// raisers take a ready-made args object from the caller.
        /// </summary>
        protected void OnRequestNicknameEvent(string nick, int status)
        {
            if (RequestNicknameEvent != null)
            {
                RequestNicknameEvent(this, new RequestNicknameEventArgs(nick, status));
            }
        }

        public event GetAllChatroomEventHandler GetAllChatroomEvent;
        protected void OnGetAllChatroomEventHandler(GetAllChatroomEventArgs arg)
        {
            if (GetAllChatroomEvent != null)
            {
                GetAllChatroomEvent(this, arg);
            }
        }

        public event DownloadPhotoEventHandler DownloadPhotoEvent;
        protected void OnDownloadPhotoEvent(DownloadPhotoEventArgs e)
        {
            if (DownloadPhotoEvent != null)
            {
                DownloadPhotoEvent(this, e);
            }
        }
        #endregion

        /// <summary>
        /// Read from appSettings when the object is constructed; AppSettings returns null for a key
        /// that is absent from the configuration, and this field is then null.
        /// </summary>
        private string VideoServer = System.Configuration.ConfigurationManager.AppSettings["VideoServer"];
        /// <summary>
        /// Passed as the second argument when formatting JKPTService into a service address. The
        /// login request passes "2.0" instead, and each request body writes its own version text.
        /// </summary>
        private const string Version = "1.0";

        /// <summary>
        /// 回报服务端已经查阅过离线消息
        /// </summary>
        /// <param name="account"></param>
        /// <param name="opAccount">群聊时传$开头的群账号，其它情况传好友账号</param>
        /// <returns></returns>
        public async Task<int> ReuqestReportViewMessage(string account, string opAccount)
        {
            // Stays 0 when the reply is empty, so the caller cannot tell an empty reply from a
            // status of 0.
            int result = 0;

            string id;//请求的操作id
            // The lock makes the increment and the read one step, so two requests built at once on
            // different threads never get the same value. With this.id at 41, this request carries
            // id "42".
            lock (mutex)
            {
                id = (++this.id).ToString();
            }
            // The body is built by string concatenation in a fixed field order. The type text
            // written here must match the type passed to JKPTService below, so change the two
            // together.
            string requestStr = "{";
            requestStr += "\"version\":\"1.0\",";
            requestStr += "\"id\":\"" + id + "\",";
            requestStr += "\"type\":\"m1_offlinemessage_read\",";
            requestStr += "\"action\":\"request\",";
            requestStr += "\"account\":\"" + account + "\",";
            requestStr += "\"opaccount\":\"" + opAccount + "\"";
            requestStr += "}";

            // 发送请求
            string serviceStr = string.Format(JKPTService, "m1_offlinemessage_read", Version);
            // An empty or null reply skips parsing and leaves result at 0.
            string content = await GetHttpResponseAsync(serviceStr, requestStr);

            if (!string.IsNullOrEmpty(content))
            {
                JObject jobj = JObject.Parse(content);
                // A reply without a status key makes the indexer return null, and ToString then
                // throws NullReferenceException out of the task. A status that is not an integer
                // makes TryParse set result to 0.
                int.TryParse(jobj["status"].ToString(), out result);
            }

            return result;
        }

        /// <summary>
        /// 请求获取公众平台账号获取广告
        /// </summary>
        /// <returns></returns>
        public async Task<QueryAdverArgs> RequestGetAppAdver(string appid, string entercode)
        {
            // Fields of the result keep their defaults when the reply is empty or lacks the
            // matching key.
            QueryAdverArgs arg = new QueryAdverArgs();
            string id;//请求的操作id
            lock (mutex)
            {
                id = (++this.id).ToString();
            }
            string requestStr = "{";
            requestStr += "\"version\":\"1.0\",";
            requestStr += "\"id\":\"" + id + "\",";
            requestStr += "\"type\":\"get_app_advertisement\",";
            requestStr += "\"action\":\"request\",";
            requestStr += "\"appid\":\"" + appid + "\",";
            requestStr += "\"entercode\":\"" + entercode + "\"";
            requestStr += "}";

            // 发送请求
            string serviceStr = string.Format(JKPTService, "get_app_advertisement", Version);
            string content = await GetHttpResponseAsync(serviceStr, requestStr);

            if (!string.IsNullOrEmpty(content))
            {
                JObject jobj = JObject.Parse(content);
                if (jobj["status"] != null)
                {
                    // int.Parse throws FormatException on a non-integer status. Nothing here
                    // catches it, so the exception surfaces when the task is awaited.
                    arg.status = int.Parse(jobj["status"].ToString());
                }

                if (jobj["desc"] != null)
                {
                    arg.desc = jobj["desc"].ToString();
                }

                if (jobj["advertisement"] != null)
                {
                    // The advertisement token is kept as raw JSON text and also deserialized into
                    // AdverList. Deserializing only succeeds when that text is a JSON array of
                    // objects matching AdverInfo; otherwise it throws out of the task.
                    arg.advertisement = jobj["advertisement"].ToString();
                    arg.AdverList = JsonConvert.DeserializeObject<List<AdverInfo>>(arg.advertisement);
                }
            }

            return arg;

        }

        /// <summary>
        /// 获取企业信息
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public MainEnterEventArgs QueryMainEnterprise(string mobile)
        {
            // Blocks the caller for the whole round trip. The try around the body turns any
            // failure, from building the request to parsing the reply, into status 1 with the
            // exception message as desc.
            MainEnterEventArgs arg = new MainEnterEventArgs();
            try
            {
                string id = "";
                lock (mutex)
                {
                    id = (++this.id).ToString();
                }
                string innerJson = "{";
                innerJson += "\"version\":\"1.0\",";//protocol version
                innerJson += "\"id\":\"" + id + "\",";//id
                innerJson += "\"type\":\"get_primaryenterinfo\",";//type
                innerJson += "\"action\":\"request\",";//action
                innerJson += "\"accountcode\":\"" + mobile + "\",";
                // The mobile number is sent as the account code, and the account type is always
                // "1".
                innerJson += "\"accounttype\":\"1\"";
                innerJson += "}";
                string Service = string.Format(JKPTService, "get_primaryenterinfo", Version);

                string content = GetHttpResponseSync(Service, innerJson);

                if (!string.IsNullOrEmpty(content))
                {
                    JObject jobj = JObject.Parse(content);

                    if (jobj["status"] != null)
                    {
                        arg.status = int.Parse(jobj["status"].ToString());
                    }

                    if (jobj["desc"] != null)
                    {
                        arg.desc = jobj["desc"].ToString();
                    }

                    if (jobj["enter_code"] != null)
                    {
                        arg.enter_code = jobj["enter_code"].ToString();
                    }

                    if (jobj["enter_name"] != null)
                    {
                        arg.enter_name = jobj["enter_name"].ToString();
                    }

                    if (jobj["isadmin"] != null)
                    {
                        // isAdmin is set only when the token's text is exactly "true". Any other
                        // text, or an absent key, leaves it at its default.
                        if (jobj["isadmin"].ToString() == "true")
                        {
                            arg.isAdmin = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields copied before the failure stay set: desc is overwritten, but enter_code
                // or enter_name may already hold reply values.
                arg.status = 1;
                arg.desc = ex.Message;
            }
            return arg;
        }

        #region 签到系统
        /// <summary>
        /// 获取服务账号信息
        /// </summary>
        /// <param name="account"></param>
        /// <param name="aid"></param>
        /// <returns></returns>
        public PublicAccountInfoEventArg RequestQueryGZAccountAsyn(string account, string aid)
        {
            // Blocks the calling thread through GetHttpResponseSync. The reply is read with a
            // forward-only token reader instead of being loaded into a JObject.
            string id = "";//请求的操作id
            lock (mutex)
            {
                id = (++this.id).ToString();
            }
            string innerJson = "{";
            innerJson += "\"version\":\"1.0\",";//protocol version
            innerJson += "\"id\":\"" + id + "\",";//id
            innerJson += "\"type\":\"public_account_getdetail\",";//type
            innerJson += "\"action\":\"request\",";//action
            innerJson += "\"username\":\"" + account + "\",";
            innerJson += "\"pubaccount_id\":\"" + aid + "\",";
            innerJson += "\"sessionId\":\"\"";
            innerJson += "}";
            string Service = string.Format(JKPTService, "public_account_getdetail", Version);

            string content = GetHttpResponseSync(Service, innerJson);
            PublicAccountInfoEventArg arg = new PublicAccountInfoEventArg();
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    // Walks every token of the reply in order. When a property name matches a
                    // listed key, the extra Read moves onto its value. Names are matched at any
                    // nesting depth, so a key that appears twice keeps its later value, and
                    // unknown keys are passed over.
                    JsonReader reader = new JsonTextReader(new StringReader(content));

                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "desc")
                        {
                            reader.Read();
                            arg.desc = reader.Value.ToString();
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "pubaccount_id")
                        {
                            reader.Read();
                            arg.info.AccountID = reader.Value.ToString();
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "pubaccount_name")
                        {
                            reader.Read();
                            arg.info.Name = reader.Value.ToString();
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "pubaccount_desc")
                        {
                            reader.Read();
                            arg.info.Desc = reader.Value.ToString();
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "is_auth")
                        {
                            reader.Read();
                            // is_auth, is_receive, status and is_attend go through int.Parse. A
                            // non-integer value throws, as does a null value through reader.Value,
                            // and control jumps to the catch below.
                            arg.info.IsAuth = int.Parse(reader.Value.ToString());
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "is_receive")
                        {
                            reader.Read();
                            arg.info.IsReceive = int.Parse(reader.Value.ToString());
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "status")
                        {
                            reader.Read();
                            arg.status = int.Parse(reader.Value.ToString());
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "is_attend")
                        {
                            reader.Read();
                            arg.info.IsAttend = int.Parse(reader.Value.ToString());
                        }
                    }
                }
                catch
                {
                    // Only status is forced to 1; fields read before the failure keep their
                    // values. An empty reply never gets here and returns arg with its defaults.
                    arg.status = 1;
                }
            }
            return arg;
        }

        #endregion

        #region 申请登录

        /// <summary>
        /// 请求登录操作
        /// </summary>
        /// <param name="account"></param>
        /// <param name="password"></param>
        /// <param name="timeSpan"></param>
        public void RequestLogin(string account, string password, string timeSpan)
        {
            // Returns nothing: the body is handed to SendRequest, and no reply is read in this
            // method.
            string id = "";//请求的操作id
            lock (mutex)
            {
                id = (++this.id).ToString();
            }
            string innerJson = "{";
            // Login uses protocol version "2.0" both in the body and in the service address, while
            // the other requests here use "1.0".
            innerJson += "\"version\":\"2.0\",";//protocol version
            innerJson += "\"id\":\"" + id + "\",";//id
            innerJson += "\"type\":\"m1_contact_login\",";//type
            innerJson += "\"action\":\"request\",";//action
            innerJson += "\"username\":\"" + account + "\",";//企业账号
            innerJson += "\"password\":\"" + password + "\",";//企业邮箱密码
            // The appid comes from Global.APPID. The timestamp is the caller's string, written
            // unchanged.
            innerJson += "\"appid\":\"" + Global.APPID + "\",";
            innerJson += "\"timestamp\":\"" + timeSpan + "\"";
            innerJson += "}";
            string Service = string.Format(JKPTService, "m1_contact_login", "2.0");


            SendRequest(Service, innerJson);
        }

        #endregion

        #region 群操作
        public async Task<GetAllChatroomEventArgs> RequestGetChatoomListAsyn(string account)
        {
            string id = "";
            string innerJson = "{";
            innerJson += "\"version\":\"1.0\",";//protocol version
            innerJson += "\"id\":\"" + id + "\",";//id
            innerJson += "\"type\":\"m1_chatroom_owner_getlist\",";//type
            innerJson += "\"action\":\"request\",";//action
            innerJson += "\"chatroomowner\":\"" + account + "\"";//群主账号
            innerJson += "}";
            string Service = string.Format(JKPTService, "m1_chatroom_owner_getlist", Version);
            GetAllChatroomEventArgs arg = new GetAllChatroomEventArgs();
            var content = await GetHttpResponseAsync(Service, innerJson);
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    // First pass: a forward-only reader picks out desc, status and stage wherever
                    // they appear. stage stays 0 when the reply has no stage key.
                    JsonReader reader = new JsonTextReader(new StringReader(content));
                    int stage = 0;
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "desc")
                        {
                            reader.Read();
                            arg.desc = reader.Value.ToString();
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "status")
                        {
                            reader.Read();
                            arg.status = int.Parse(reader.Value.ToString());
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "stage")
                        {
                            reader.Read();
                            stage = int.Parse(reader.Value.ToString());
                        }
                    }
                    // The room list is parsed only when stage is 0. A reply with stage 1, for
                    // example, returns its status and desc with an empty List.
                    if (stage == 0)
                    {
                        try
                        {
                            // Second pass: the same text is parsed again as a JObject. A missing
                            // info key makes obj["info"] null and its ToString throws. The inner
                            // catch logs this, leaving List empty while status and desc from the
                            // first pass remain.
                            JObject obj = JObject.Parse(content);
                            JArray array = JArray.Parse(obj["info"].ToString());

                            for (int i = 0; i < array.Count; i++)
                            {
                                // Each element is turned back into text and parsed as an object.
                                // An element that is not an object throws, and because the try
                                // encloses the whole loop, rooms added before it are kept and the
                                // rest are dropped.
                                JObject chatRoomInfo = JObject.Parse(array[i].ToString());

                                ChatRoomInfo info = new ChatRoomInfo();

                                // Each room field is copied only when present and non-empty, so
                                // missing fields keep ChatRoomInfo's defaults. JObject key lookup
                                // is case-sensitive, so MembersNumber must arrive with exactly
                                // that casing.
                                if (chatRoomInfo["chatroomjid"] != null && chatRoomInfo["chatroomjid"].ToString() != "")
                                {
                                    info.ChatroomID = chatRoomInfo["chatroomjid"].ToString();
                                }
                                if (chatRoomInfo["chatroomname"] != null && chatRoomInfo["chatroomname"].ToString() != "")
                                {
                                    info.ChatroomName = chatRoomInfo["chatroomname"].ToString();
                                }
                                if (chatRoomInfo["chatroomowner"] != null && chatRoomInfo["chatroomowner"].ToString() != "")
                                {
                                    info.Owner = chatRoomInfo["chatroomowner"].ToString();
                                }
                                // Size, type and member count go through int.Parse. A non-integer
                                // value throws into the inner catch and ends the loop.
                                if (chatRoomInfo["chatroomsize"] != null && chatRoomInfo["chatroomsize"].ToString() != "")
                                {
                                    info.ChatroomSize = int.Parse(chatRoomInfo["chatroomsize"].ToString());
                                }
                                if (chatRoomInfo["chatroomtype"] != null && chatRoomInfo["chatroomtype"].ToString() != "")
                                {
                                    info.ChatroomType = int.Parse(chatRoomInfo["chatroomtype"].ToString());
                                }
                                if (chatRoomInfo["MembersNumber"] != null && chatRoomInfo["MembersNumber"].ToString() != "")
                                {
                                    info.MembersNumber = int.Parse(chatRoomInfo["MembersNumber"].ToString());
                                }
                                arg.List.Add(info);
                            }
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("exception: " + ex.ToString());
                        }
                    }
                }
                catch
                {
                    // Reached only when the first pass fails, for example on malformed JSON or a
                    // non-integer status, because second-pass errors are caught by the inner
                    // handler.
                    arg.status = 1;
                }
            }
            else
            {
                // An empty reply is reported as status 1 here, while several other methods leave
                // the status at its default.
                arg.status = 1;
            }
            return arg;
        }
        #endregion

        #region 昵称
        /// <summary>
        /// Runs synchronously. The result starts with a null nickname and status 1, so an empty
        /// reply, or one without a status key, reads as failure.
        /// </summary>
        public RequestNicknameEventArgs RequestQueryNicknameAsyn(string account)
        {
            string id = "";//请求的操作id
            lock (mutex)
            {
                id = (++this.id).ToString();
            }

            string innerJson = "{";
            innerJson += "\"version\":\"1.0\",";//protocol version
            innerJson += "\"id\":\"" + id + "\",";//id
            innerJson += "\"type\":\"m1_contact_nickname_query\",";//type
            innerJson += "\"action\":\"request\",";//action
            innerJson += "\"username\":\"" + account + "\"";//用户账号
            innerJson += "}";
            string serivce = string.Format(JKPTService, "m1_contact_nickname_query", Version);

            string content = GetHttpResponseSync(serivce, innerJson);

            RequestNicknameEventArgs arg = new RequestNicknameEventArgs(null, 1);
            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    JsonReader reader = new JsonTextReader(new StringReader(content));

                    // Keys are matched at any depth, so a later nickname or status overwrites an
                    // earlier one.
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "nickname")
                        {
                            reader.Read();
                            arg.nickname = reader.Value.ToString();
                        }
                        else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "status")
                        {
                            reader.Read();
                            arg.status = int.Parse(reader.Value.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. arg is returned with whatever nickname and status
                // were read before the failure.
                Global.log.Error("获取昵称异常：" + ex.Message);
            }
            return arg;
        }
        #endregion

        #region 下载头像
        public async Task<DownloadPhotoEventArgs> RequestDownloadAvaterAsyn(string account, int flag)
        {
            string id = "";//请求的操作id
            lock (mutex)
            {
                id = (++this.id).ToString();
            }
            string innerJson = "{";
            innerJson += "\"version\":\"1.0\",";//protocol version
            innerJson += "\"id\":\"" + id + "\",";//id
            innerJson += "\"type\":\"m1_user_image_get\",";//type
            innerJson += "\"action\":\"request\",";//action
            innerJson += "\"username\":\"" + account + "\",";//用户账号
            // flag is written as a bare number, not a quoted string, so it arrives as a JSON
            // number.
            innerJson += "\"flag\":" + flag;  // 头像类型
            innerJson += "}";
            string serivce = string.Format(JKPTService, "m1_user_image_get", "1.0");

            string content = await GetHttpResponseAsync(serivce, innerJson);

            DownloadPhotoEventArgs arg = new DownloadPhotoEventArgs();
            if (!string.IsNullOrEmpty(content))
            {
                JObject jobj = JObject.Parse(content);
                // status and is_find are read without a null check. A reply missing either one, or
                // carrying a non-integer status, throws out of the task.
                arg.Status = int.Parse(jobj["status"].ToString());
                // IsFind is true only when the is_find text equals "true" exactly; any other text
                // gives false.
                if (string.Compare("true", jobj["is_find"].ToString()) == 0)
                {
                    arg.IsFind = true;
                }
                else
                {
                    arg.IsFind = false;
                }
                if (jobj["timestamp"] != null)
                {
                    arg.UpdateTimestamp = jobj["timestamp"].ToString();
                }
                if (jobj["desc"] != null)
                {
                    arg.Desc = jobj["desc"].ToString();
                }
                // A download is attempted only when the server reports status 0, says the image
                // was found and supplies a timestamp. Otherwise filePath and PhotoContent stay
                // unset.
                if (arg.Status == 0 && arg.IsFind == true && !string.IsNullOrEmpty(arg.UpdateTimestamp))
                {
                    // Global.userAvatarHost and Global.userAvatarUrl are joined, then formatted
                    // with the account and the timestamp as first and second arguments. The image
                    // is named after the timestamp with a .jpg extension. The local path is
                    // Global.downloadPhotoApp followed by what Download.GetUserImage returns.
                    arg.filePath = Global.downloadPhotoApp +
                        Download.GetUserImage(string.Format(Global.userAvatarHost + Global.userAvatarUrl,
                        account, arg.UpdateTimestamp), arg.UpdateTimestamp + ".jpg");
                    // If nothing exists at that path, filePath stays set but PhotoType and
                    // PhotoContent are left empty. If it exists, the whole file is read into
                    // memory and stored as a base64 string.
                    if (File.Exists(arg.filePath))
                    {
                        arg.PhotoType = "jpg";
                        arg.PhotoContent = Convert.ToBase64String(File.ReadAllBytes(arg.filePath));
                    }
                }
            }

            return arg;
        }
        public async Task<bool> CheckAvater(string account, string timestamp, int flag)
        {
            string id = (++this.id).ToString();
            // This body is built as a JObject and serialized, so Json.NET escapes the values. Its
            // type and version tokens also supply the service address.
            JObject jobj = new JObject
            {
                ["id"] = id,
                ["version"] = "1.0",
                ["type"] = "m1_user_image_get",
                ["action"] = "request",
                ["username"] = account,
                ["flag"] = flag
            };
            string content = await GetHttpResponseAsync(string.Format(JKPTService, jobj["type"], jobj["version"]),
                JsonConvert.SerializeObject(jobj));
            if (!string.IsNullOrEmpty(content))
            {
                JObject responseJobj = JObject.Parse(content);
                // True only when the server found an image and the caller's timestamp sorts before
                // the server's under string.Compare. The comparison is on text, not numbers: "100"
                // against "200" gives -1 and true, but "9" against "10" gives a positive result
                // and false. A reply missing is_find or timestamp throws.
                return string.Compare("true", responseJobj["is_find"].ToString()) == 0 && string.Compare(timestamp, responseJobj["timestamp"].ToString()) < 0;
            }
            else
            {
                // An empty reply is treated as "no newer avatar".
                return false;
            }
        }
        #endregion

        #region 验证码
        /// <summary>
        /// 请求验证码
        /// </summary>
        /// <param name="Mobile"></param>
        /// <returns>0成功 1失败</returns>
        public async Task<int> RequestPostMessageCodeAysn(string Mobile)
        {
            JObject jsonData = new JObject();

            lock (mutex)
            {
                // The id is added first under the lock, so it is the first property in the
                // serialized body.
                jsonData.Add("id", (++this.id).ToString());
            }

            jsonData.Add("version", "1.0");
            jsonData.Add("type", "m1_password_forget_sendmessage");
            jsonData.Add("action", "request");
            jsonData.Add("mobile", Mobile);

            string postMsg = "";

            if (jsonData != null)
            {
                postMsg = jsonData.ToString();
            }

            if (postMsg == "")
            {
                return 1;
            }

            // The address takes its type and version from the same object as the body, keeping the
            // two in step.
            string serviceUrl = string.Format(JKPTService, jsonData["type"].ToString(), jsonData["version"]);

            string content = await GetHttpResponseAsync(serviceUrl, postMsg);

            if (!string.IsNullOrEmpty(content))
            {
                JObject jobj = JObject.Parse(content);
                // Returns the server's status unchanged. A reply without a status, or with a
                // non-integer one, throws out of the task rather than returning 1.
                return int.Parse(jobj["status"].ToString());
            }

            // 1 reports failure when no reply text came back.
            return 1;
        }
        #endregion

        #region 升级
        // 检测升级
        public async Task<UpdateCheckedEventArgs> CheckUpdate()
        {
            // The host name is replaced by the replying IP address when a network is reported
            // available and the ping succeeds. Otherwise the name itself goes into the update
            // address.
            string jabberDomain = HostName;
            if ((NetworkInterface.GetIsNetworkAvailable()))
            {
                Ping ping = new Ping();
                // Ping.Send is synchronous, so it runs on the caller's thread before the first
                // await. It throws PingException when the ping cannot be sent, for example when
                // the name does not resolve, and nothing here catches that.
                PingReply pingResult = ping.Send(jabberDomain);
                if ((pingResult.Status == IPStatus.Success))
                {
                    jabberDomain = pingResult.Address.ToString();
                }
            }
            string innerJson = "{";
            innerJson += "\"version\":\"1.0\",";//protocol version
            // This request always carries id "0" and takes no value from this.id.
            innerJson += "\"id\":\"0\",";//id
            innerJson += "\"type\":\"m1_update_query\",";//type
            innerJson += "\"action\":\"request\",";//action
            innerJson += "\"platform\":\"" + 0 + "\"";//平台：PC端
            innerJson += "}";
            // The address is built directly from the resolved host, a fixed port,
            // SoftConfig.serviceName and a profile query, not from JKPTService.
            string updateUrl = $"http://{jabberDomain}:8088/webapi/{SoftConfig.serviceName}?profile=m1_update_query";
            string content = await GetHttpResponseAsync(updateUrl, innerJson);
            if (!string.IsNullOrEmpty(content))
            {
                // Json.NET maps the whole reply onto UpdateCheckedEventArgs by property name. A
                // null return tells the caller that no reply text came back.
                return JsonConvert.DeserializeObject<UpdateCheckedEventArgs>(content);
            }

            return null;
        }
        #endregion

        public async Task<string> RequestUploadFile(string filename, byte[] data)
        {
            // The metadata carries the current user's account, the application id and the file
            // bytes.
            ReqUploadFile file = new ReqUploadFile();
            file.account = Global.currentUser.Account;
            file.appid = SoftConfig.appId;
            file.data = data;
            // Json.NET writes a byte array as a base64 string, so the metadata part also carries
            // the file content, alongside the raw content part added below.
            string metadata = JsonConvert.SerializeObject(file);

            // A new HttpClient is created and disposed for each upload. With the 20-second
            // timeout, a slower upload fails with TaskCanceledException, which is not caught here.
            using (var client = new HttpClient())
            {
                // The user agent is a fixed prefix followed by SoftConfig.softVer.
                client.DefaultRequestHeaders.UserAgent.ParseAdd("QUADATEC-CLIENT" + SoftConfig.softVer);
                client.Timeout = TimeSpan.FromSeconds(20);
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StringContent(metadata), "metadata");//参数
                    content.Add(new ByteArrayContent(data), "content", filename);//文件流
                    // The target is SoftConfig.uploadUrl formatted with Global.domain.
                    HttpResponseMessage response = await client.PostAsync(string.Format(SoftConfig.uploadUrl, Global.domain), content);
                    // The body text is returned whatever the HTTP status code, so an error page
                    // comes back as if it were a result.
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        public string UploadFile(string filename, byte[] data)
        {
            string metadata = string.Empty;
            try
            {
                // The file name is appended to the query string as given.
                string url = "http://" + HostName + ":9090/plugins/fileproxy/fileproxy?type=upload&fileNameOrId=" + filename;
                // GetHttpResponses returns null when the request fails. The check below lets null
                // pass, so this method then returns null.
                metadata = GetHttpResponses(url, data);
                if (!string.IsNullOrEmpty(metadata))
                {
                    // Cuts out the text between <result> and </result>; 8 is the length of
                    // "<result>". For "<a><result>abc</result></a>", startIndex is 3 and endIndex
                    // is 14, so Substring(11, 3) gives "abc".
                    int startIndex = metadata.IndexOf("<result>");
                    int endIndex = metadata.IndexOf("</result>");
                    // When both tags are missing, each IndexOf gives -1, and Substring(7, -8)
                    // throws ArgumentOutOfRangeException. The catch logs it, and the untrimmed
                    // reply already stored in metadata is returned.
                    metadata = metadata.Substring(startIndex + 8, endIndex - startIndex - 8);
                }
            }
            catch (Exception e)
            {
                Global.log.Error("upload file failed,the reason is:" + e.Message);
            }
            return metadata;
        }

        /// <summary>
        /// 获取网页Post响应结果
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="PostData"></param>
        /// <returns></returns>
        private string GetHttpResponses(string uri, byte[] PostData)
        {
            // An empty address returns an empty string, while a failed request returns null, so
            // callers can tell the two apart.
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }

            HttpWebRequest request = null;
            //如果是发送HTTPS请求   
            if (uri.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // For https addresses this sets ServicePointManager's static certificate
                // validation callback, which applies to later requests in the application domain
                // too. It also sends this request as HTTP/1.0.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                request = WebRequest.Create(uri) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(uri) as HttpWebRequest;
            }
            // An empty WebProxy has no address, so the request goes straight to the server instead
            // of through a default system proxy.
            request.Proxy = new WebProxy();
            request.ContentType = "text/plain";
            request.Accept = "text/plain";
            request.Method = "POST";
            string content = "";
            try
            {
                // The whole body is written before GetResponse waits for the reply, and the reply
                // is decoded as UTF-8.
                Stream reqStream = request.GetRequestStream();
                reqStream.Write(PostData, 0, PostData.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            content = sr.ReadToEnd();
                        }
                    }
                }
                reqStream.Close();
                reqStream.Dispose();
                request.Abort();
            }
            catch (Exception e)
            {
                // Every failure is logged with the address and turned into null. This includes an
                // error HTTP status, which makes GetResponse throw WebException.
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
                return null;
            }

            return content;
        }

        #region  公众平台
        /// <summary>
        /// 请求查询服务账号
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public async Task<PublicAccountListEventArg> RequestQueryServiceAccount(string account)
        {
            //desc:返回描述
            //pubaccountid：id号
            //name:账号名称
            //desc：描述
            //identify：认证，true/fasle
            //reception：接收消息，true/false
            string id = "";//请求的操作id
            lock (mutex)
            {
                id = (++this.id).ToString();
            }

            string innerJson = "{";
            innerJson += "\"version\":\"1.0\",";//protocol version
            innerJson += "\"id\":\"" + id + "\",";//id
            innerJson += "\"type\":\"public_account_get\",";//type
            innerJson += "\"action\":\"request\",";//action
            innerJson += "\"username\":\"" + account + "\",";//用户账号
            innerJson += "\"sessionid\": \"\"";
            innerJson += "}";
            string serivce = string.Format(JKPTService, "public_account_get", Version);

            // Everything after this await runs inside one try, so a parse failure is logged and
            // arg is returned with whatever was already filled in.
            string content = await GetHttpResponseAsync(serivce, innerJson);

            PublicAccountListEventArg arg = new PublicAccountListEventArg();
            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    JObject jobj = JObject.Parse(content);

                    if (jobj["status"] != null)
                    {
                        arg.status = int.Parse(jobj["status"].ToString());
                    }

                    if (jobj["desc"] != null)
                    {
                        arg.desc = jobj["desc"].ToString();
                    }

                    // Entries are added one by one, so an entry that fails to parse ends the loop
                    // while earlier entries stay in List.
                    if (jobj["publicaccountinfos"] != null)
                    {
                        JArray array = JArray.Parse(jobj["publicaccountinfos"].ToString());

                        for (int i = 0; i < array.Count; i++)
                        {
                            JObject accountInfo = JObject.Parse(array[i].ToString());

                            PublicAccountInfo info = new PublicAccountInfo();
                            if (accountInfo["pubaccountid"] != null)
                            {
                                info.ID = accountInfo["pubaccountid"].ToString();
                            }
                            if (accountInfo["name"] != null)
                            {
                                info.Name = accountInfo["name"].ToString();
                            }
                            if (accountInfo["desc"] != null)
                            {
                                info.Desc = accountInfo["desc"].ToString();
                            }
                            // Reception and Identify become true only for the exact text "true".
                            // Other text sets them false, and an absent key leaves the default.
                            if (accountInfo["is_receive"] != null)
                            {
                                if (string.Compare("true", accountInfo["is_receive"].ToString()) == 0)
                                {
                                    info.Reception = true;
                                }
                                else
                                {
                                    info.Reception = false;
                                }
                            }
                            if (accountInfo["is_auth"] != null)
                            {
                                if (string.Compare("true", accountInfo["is_auth"].ToString()) == 0)
                                {
                                    info.Identify = true;
                                }
                                else
                                {
                                    info.Identify = false;
                                }
                            }
                            arg.List.Add(info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query public account list failed,the reason is:" + ex.Message);
            }
            return arg;
        }

        private List<PublicMenuInfo> ParseMenuList(string str)
        {
            // Builds a menu tree from a JSON array, recursing into sub_button. Text that is not a
            // JSON array is swallowed by the outer catch and gives an empty list, never null.
            List<PublicMenuInfo> menuList = new List<PublicMenuInfo>();
            try
            {
                JArray menus = JArray.Parse(str);
                for (int i = 0; i < menus.Count; i++)
                {
                    // Each item has its own try, so a bad item is logged and skipped while the
                    // rest are still parsed.
                    try
                    {
                        JObject menuObj = JObject.Parse(menus[i].ToString());
                        PublicMenuInfo info = new PublicMenuInfo();
                        // HasLine is true for every item except the last at its level, so three
                        // buttons give true, true, false. The test uses the array index, so if the
                        // last item fails to parse, the item before it keeps true.
                        info.HasLine = true;
                        if (menuObj["type"] != null)
                        {
                            info.type = menuObj["type"].ToString();
                        }
                        if (menuObj["name"] != null)
                        {
                            info.name = menuObj["name"].ToString();
                        }
                        if (menuObj["key"] != null)
                        {
                            info.key = menuObj["key"].ToString();
                        }
                        if (menuObj["url"] != null)
                        {
                            info.url = menuObj["url"].ToString();
                        }

                        if (i == menus.Count - 1)
                        {
                            info.HasLine = false;
                        }

                        // Submenus go through this same method, so each nested level gets its own
                        // last-item HasLine false and its own error handling.
                        if (menuObj["sub_button"] != null)
                        {
                            info.SubMenuList = ParseMenuList(menuObj["sub_button"].ToString());
                        }

                        menuList.Add(info);
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("parse public account MenuList exceptioned,the reason is:" + e.Message);
                    }
                }
            }
            catch (Exception)
            {

            }
            return menuList;
        }

        /// <summary>
        /// 请求查询公众账号菜单
        /// </summary>
        /// <returns></returns>
        public QueryPublicAccountMenuEventArgs RequestQueryPublicAccountMenu(string mobile, string account)
        {
            // Synchronous and wrapped in one try, so network or parse failures are logged and arg
            // is returned with what it already holds.
            QueryPublicAccountMenuEventArgs arg = new QueryPublicAccountMenuEventArgs();
            try
            {
                string id = "";//请求的操作id
                lock (mutex)
                {
                    id = (++this.id).ToString();
                }
                string innerJson = "{";
                innerJson += "\"version\":\"1.0\",";//protocol version
                innerJson += "\"id\":\"" + id + "\",";//id
                innerJson += "\"type\":\"public_account_menuquery\",";//type
                innerJson += "\"action\":\"request\",";//action
                innerJson += "\"sessionid\":\"\",";
                innerJson += "\"mobile\":\"" + mobile + "\",";
                innerJson += "\"pubaccountid\":\"" + account + "\"";
                innerJson += "}";
                string Service = string.Format(JKPTService, "public_account_menuquery", Version);

                string content = GetHttpResponseSync(Service, innerJson);

                if (!string.IsNullOrEmpty(content))
                {
                    JObject jobj = JObject.Parse(content);

                    if (jobj["status"] != null)
                    {
                        arg.status = int.Parse(jobj["status"].ToString());
                    }

                    if (jobj["desc"] != null)
                    {
                        arg.desc = jobj["desc"].ToString();
                    }

                    if (jobj["button"] != null)
                    {
                        // MenuList is replaced only when the reply has a button key.
                        arg.MenuList = ParseMenuList(jobj["button"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query public account list failed,the reason is:" + ex.Message);
            }
            return arg;
        }
        #endregion

        #region 群主操作功能 -- 创建群
        /// <summary>
        /// 创建群
        /// </summary>
        /// <param name="account"></param>
        /// <param name="size"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public async Task<RequestCreateChatroomEventArgs> RequestCreateChatroom(string account, string subject, string size, string type, string location)
        {
            string id = "";//请求的操作id
            lock (mutex)
            {
                id = (++this.id).ToString();
            }
            string innerJson = "{";
            innerJson += "\"version\":\"1.0\",";//protocol version
            innerJson += "\"id\":\"" + id + "\",";//id
            innerJson += "\"type\":\"osgroup_createroom\",";//type
            innerJson += "\"action\":\"request\",";//action
            innerJson += "\"account_owner\":\"" + account + "\",";//群主账号
            innerJson += "\"chatroom_subject\":\"" + subject + "\",";
            // Size and type are sent as quoted strings, exactly as the caller passes them.
            innerJson += "\"chatroom_size\":\"" + size + "\",";
            innerJson += "\"chatroom_type\":\"" + type + "\",";
            innerJson += "\"location\":\"" + location + "\"";
            innerJson += "}";
            string Service = string.Format(JKPTService, "osgroup_createroom", Version);

            string content = await GetHttpResponseAsync(Service, innerJson);

            RequestCreateChatroomEventArgs arg = new RequestCreateChatroomEventArgs();
            if (!string.IsNullOrEmpty(content))
            {
                // Reads desc, status and chatroomjid at any depth. There is no try here, so
                // malformed JSON or a non-integer status throws out of the task, and an empty
                // reply returns the defaults.
                JsonReader reader = new JsonTextReader(new StringReader(content));

                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "desc")
                    {
                        reader.Read();
                        arg.Desc = reader.Value.ToString();
                    }
                    else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "status")
                    {
                        reader.Read();
                        arg.Status = int.Parse(reader.Value.ToString());
                    }
                    else if (reader.TokenType == JsonToken.PropertyName && reader.Value.ToString() == "chatroomjid")
                    {
                        reader.Read();
                        arg.RoomJid = reader.Value.ToString();
                    }
                }
            }
            return arg;
        }
        #endregion

        #region 群主操作功能 -- 添加群成员
        /// <summary>
        /// 添加群成员
        /// </summary>
        /// <param name="account"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        public async Task<int> RequestAddChatroomMember(string roomjid, string account, List<string> members)
        {
            string id = "";//请求的操作id
            lock (mutex)
            {
                id = (++this.id).ToString();
            }
            string obj = "{";
            obj += "\"version\":\"1.0\",";//protocol version
            obj += "\"id\":\"" + id + "\",";//id
            obj += "\"type\":\"osgroup_addrealmemeber\",";//type
            obj += "\"action\":\"request\",";//action
            obj += "\"account_chatroom\":\"" + roomjid + "\",";//群账号
            obj += "\"account_owner\":\"" + account + "\","; //群主账号
            obj += "\"users\":[";
            // Writes the member array by hand. Every name but the last is followed by a space and
            // a comma, which JSON allows: members a and b give "users":["a" ,"b"], and an empty
            // list gives "users":[].
            for (int i = 0; i < members.Count; i++)
            {
                if (i == members.Count - 1)
                {
                    obj += "\"" + members[i] + "\"";
                }
                else
                {
                    obj += "\"" + members[i] + "\" ,";
                }
            }
            obj += "]";
            obj += "}";
            string Service = string.Format(JKPTService, "osgroup_addrealmemeber", Version);

            int result = 0;

            string content = await GetHttpResponseAsync(Service, obj);
            if (!string.IsNullOrEmpty(content))
            {
                try
                {
                    JObject jobj = JObject.Parse(content);

                    // Returns the server's status unchanged. 1 stands for failure when the reply
                    // is missing, is not JSON, or has no integer status.
                    result = int.Parse(jobj["status"].ToString());
                }
                catch (Exception)
                {
                    result = 1;
                }
            }
            else
            {
                result = 1;
            }
            return result;
        }
        #endregion
    }
}
