using System;
using System.Text;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using renrovia.BaseClass;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace renrovia
{
    public partial class MyHttpClient
    {
        #region "教育删除"
        /// <summary>
        /// 教育删除
        /// </summary>
        public bool DeleteEduExp(string eid)
        {
            bool result = false;
            string tmpid = "";
            // Every request takes a new id from the shared counter under the mutex, so concurrent
            // calls never send the same id. The value is copied to a local inside the lock so that
            // a later increment cannot change it.
            lock (mutex)
            {
                ++id;
                tmpid = id.ToString();
            }
            JObject request = new JObject();
            request.Add("version", Version);
            request.Add("id", tmpid);
            request.Add("type", "account_edu_delete");
            request.Add("action", "request");
            request.Add("eid", eid);
            string jsonString = request.ToString();
            // The service template is filled with the request type and Version, so the endpoint
            // always matches the "type" field in the body.
            string url = string.Format(JKPTService, "account_edu_delete", Version);
            // Returns true only when the server answers with status "0". An empty response, a
            // missing status, any other status or a parse error all give false.
            string response = GetHttpResponseSync(url, jsonString);            
            string ret = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(response))
                {
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null)
                    {
                        ret = jsonreturn["status"].ToString();
                    }
                    if (ret == "0")
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("教育经历删除异常：" + ex.Message);
            }
            return result;
        }

        #endregion 


        #region "Label"
        /// <summary>
        /// 获取个人标签
        /// </summary>
        public string GetPersonLabels()
        {
            string id = "";
            string ret = string.Empty;
            string result = string.Empty;
            try
            {
                lock (mutex)
                {
                    ++this.id;
                    id = this.id.ToString();
                }
                JObject request = new JObject();
                request.Add("version", Version);
                request.Add("id", id);
                request.Add("type", "m1_contact_label_query");
                request.Add("action", "request");
                request.Add("flag", "1");
                request.Add("username", Global.CurrentUserName);
                string jsonString = request.ToString();
                string url = string.Format(JKPTService, "m1_contact_label_query", Version);
                result = GetHttpResponseSync(url, jsonString);
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonreturn = JObject.Parse(result);
                    result = string.Empty;
                    if (jsonreturn["status"] != null)
                    {
                        ret = jsonreturn["status"].ToString();
                    }
                    // The labels are taken only on status "0". Status "2" and any other nonzero
                    // status are both logged as a conflict between username and flag.
                    if (ret == "0")
                    {
                        if (jsonreturn["labels"] != null)
                        {
                            result = jsonreturn["labels"].ToString();
                        }
                    }
                    else if (ret == "2")
                    {
                        Global.log.Error("获取个人标签：参数冲突（username与flag）");
                    }
                    else
                    {
                        Global.log.Error("获取个人标签：参数冲突（username与flag）");
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("获取个人标签异常：" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 设置个人标签
        /// </summary>
        /// <param name="label"></param>
        public bool SetPersonLabel(string label)
        {
            // Returns true only on status "0". Status "2" means the label content is longer than
            // 255 bytes, and that case is logged.
            bool result = false;
            string id = "";
            string ret = string.Empty;
            try
            {
                lock (mutex)
                {
                    ++this.id;
                    id = this.id.ToString();
                }
                JObject request = new JObject();
                request.Add("version", Version);
                request.Add("id", id);
                request.Add("type", "m1_contact_label");
                request.Add("action", "request");
                request.Add("username", Global.CurrentUserName);
                request.Add("label_content", label);
                string jsonString = request.ToString();
                string url = string.Format(JKPTService, "m1_contact_label", Version);
                string response = GetHttpResponseSync(url, jsonString);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null)
                    {
                        ret = jsonreturn["status"].ToString();
                    }
                    if (ret == "0")
                    {
                        result = true;
                    }
                    else if (ret == "2")
                    {
                        Global.log.Error("设置个人标签：标签内容过长，超过255个字节");
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("设置个人标签异常：" + ex.Message);
            }
            return result;

        }

        #endregion


        #region "教育，工作经历"
        /// <summary>
        /// 教育，工作经历
        /// </summary>
        public AccountBackground GetAccountBackground()
        {
            string id = "";
            lock (mutex)
            {
                ++this.id;
                id = this.id.ToString();
            }
            string ret = string.Empty;
            JObject request = new JObject();
            request.Add("version", Version);
            request.Add("id", id);
            request.Add("type", "account_background_show");
            request.Add("action", "request");
            // The current user name is sent under the "mobile" key.
            request.Add("mobile", Global.CurrentUserName);
            string jsonString = request.ToString();
            string url = string.Format(JKPTService, "account_background_show", Version);
            string response = GetHttpResponseSync(url, jsonString);
            AccountBackground result = null;
            try
            {
                if (!string.IsNullOrEmpty(response))
                {
                    // The object is created before the status check, so a failed parse after this
                    // point still returns the partly filled object.
                    result = new AccountBackground();
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null)
                    {
                        ret = jsonreturn["status"].ToString();
                    }
                    if (ret == "0")
                    {
                        List<Edu> eduList = new List<Edu>();
                        if (jsonreturn["edulist"] != null)
                        {
                            foreach (JToken item in jsonreturn["edulist"])
                            {
                                Edu edu = new Edu();
                                if (item["eduid"] != null)
                                {
                                    edu.Eduid = item["eduid"].ToString();
                                }
                                if (item["ename"] != null)
                                {
                                    edu.Ename = item["ename"].ToString();
                                }
                                if (item["emajor"] != null)
                                {
                                    edu.Emajor = item["emajor"].ToString();
                                }
                                if (item["edegree"] != null)
                                {
                                    // The degree code is mapped through Global.GetDegree(). A code
                                    // with no matching key gives the default value of that
                                    // dictionary's value type.
                                    edu.Edegree = Global.GetDegree().FirstOrDefault(x => item["edegree"].ToString() == x.Key).Value;
                                }
                                if (item["etime"] != null)
                                {
                                    edu.Etime = item["etime"].ToString();
                                }
                                if (item["edesc"] != null)
                                {
                                    edu.Edesc = item["edesc"].ToString();
                                }
                                eduList.Add(edu);
                            }
                            result.Edulist = eduList;
                        }
                        List<Job> jobList = new List<Job>();
                        if (jsonreturn["joblist"] != null)
                        {
                            foreach (JToken item in jsonreturn["joblist"])
                            {
                                Job job = new Job();
                                if (item["jid"] != null)
                                {
                                    job.Jid = item["jid"].ToString();
                                }
                                if (item["jname"] != null)
                                {
                                    job.Jname = item["jname"].ToString();
                                }
                                if (item["jtitle"] != null)
                                {
                                    job.Jtitle = item["jtitle"].ToString();
                                }
                                if (item["jdesc"] != null)
                                {
                                    job.Jdesc = item["jdesc"].ToString();
                                }
                                if (item["jtime"] != null)
                                {
                                    job.Jtime = item["jtime"].ToString();
                                }
                                jobList.Add(job);
                            }
                            result.Joblist = jobList;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("获取基本信息异常：" + ex.Message);
            }
            return result;
        }

        #endregion


        #region "download_msg"

        //获取最近7天消息记录
        public string GetMessageRecordUrl()
        {
            string id = "";
            string ret = string.Empty;
            string fileUrl = string.Empty;
            try
            {
                lock (mutex)
                {
                    ++this.id;
                    id = this.id.ToString();
                }
                JObject request = new JObject();
                request.Add("version", Version);
                request.Add("id", id);
                request.Add("type", "download_msg");
                request.Add("action", "request");
                request.Add("username", Global.CurrentUserName);
                string jsonString = request.ToString();
                // This endpoint is built from HostName and a fixed port rather than from the
                // JKPTService template.
                string url = "http://" + HostName + ":9108/apis/download_msg/v1.0";
                string result = GetHttpResponseSync(url, jsonString);
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonreturn = JObject.Parse(result);
                    if (jsonreturn["status"] != null)
                    {
                        ret = jsonreturn["status"].ToString();
                    }
                    if (ret == "0")
                    {
                        // file_url is read without a null check. If it is missing, the exception
                        // is caught and an empty string is returned.
                        fileUrl = jsonreturn["file_url"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("获取最近7天聊天记录异常：" + ex.Message);
            }
            return fileUrl;
        }


        /// <summary>
        /// Any download failure is only logged and not rethrown, so the caller cannot tell from
        /// this call whether the file was written.
        /// </summary>
        public void DwonLoadMessageRecordZip(string fileUrl, string fileName)
        {
            try
            {
                WebClient webClient = new WebClient();
                webClient.DownloadFile(fileUrl, fileName);
            }
            catch (Exception ex)
            {
                Global.log.Error("获取最近7天聊天记录文件异常：" + ex.Message);
            }
        }

        #endregion

        #region "单聊--download_msg"

        //获取最近7天单聊消息记录
        public string GetP2PMessageRecordUrl(string relator)
        {
            string id = "";
            string ret = string.Empty;
            string fileUrl = string.Empty;
            try
            {
                lock (mutex)
                {
                    ++this.id;
                    id = this.id.ToString();
                }
                JObject request = new JObject();
                request.Add("version", Version);
                request.Add("id", id);
                request.Add("type", "download_p2p_msg");
                request.Add("action", "request");
                request.Add("username", Global.CurrentUserName);
                request.Add("relator", relator);
                string jsonString = request.ToString();
                string url = string.Format(JKPTService, "download_p2p_msg", Version);
                string result = GetHttpResponseSync(url, jsonString);
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonreturn = JObject.Parse(result);
                    if (jsonreturn["status"] != null)
                    {
                        ret = jsonreturn["status"].ToString();
                    }
                    if (ret == "0")
                    {
                        // As in the other archive calls, a missing file_url ends in the catch
                        // block and gives an empty string.
                        fileUrl = jsonreturn["file_url"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("获取最近7天聊天记录异常：" + ex.Message);
            }
            return fileUrl;
        }

        #endregion

        #region "群聊--download_msg"

        //获取最近7天群聊消息记录
        public string GetGroupMessageRecordUrl(string groupId)
        {
            string id = "";
            string ret = string.Empty;
            string fileUrl = string.Empty;
            try
            {
                lock (mutex)
                {
                    ++this.id;
                    id = this.id.ToString();
                }
                JObject request = new JObject();
                request.Add("version", Version);
                request.Add("id", id);
                request.Add("type", "download_group_msg");
                request.Add("action", "request");
                request.Add("username", Global.CurrentUserName);
                request.Add("groupId", groupId);
                string jsonString = request.ToString();
                string url = string.Format(JKPTService, "download_group_msg", Version);
                string result = GetHttpResponseSync(url, jsonString);
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonreturn = JObject.Parse(result);
                    if (jsonreturn["status"] != null)
                    {
                        ret = jsonreturn["status"].ToString();
                    }
                    if (ret == "0")
                    {
                        fileUrl = jsonreturn["file_url"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("获取最近7天聊天记录异常：" + ex.Message);
            }
            return fileUrl;
        }

        #endregion

        #region 聊天室设置管理员
        /// <summary>
        /// The add and remove accessors forward handlers to the backing delegate field.
        /// </summary>
        public event SetAdminEventHandler SetAdminEvent
        {
            add { setAdminHandlers += value; }
            remove { setAdminHandlers -= value; }
        }
        public event CloseSetAdminWindowEventHandler CloseSetAdminWindow
        {
            add { closeSetAdminWindowHandlers += value; }
            remove { closeSetAdminWindowHandlers -= value; }
        }
        public void OnSetAdminEvent(ChatroomMemberInfo member)
        {
            // The null check skips the call when no handler is attached.
            if (setAdminHandlers != null)
            {
                setAdminHandlers(member);
            }
        }
        public void OnCloseSetAdminWindow()
        {
            if (closeSetAdminWindowHandlers != null)
            {
                closeSetAdminWindowHandlers();
            }
        }
        /// <summary>
        /// Sets the role of user in roomJID on behalf of owner, and returns true only on status
        /// "0". The "sysflag" value is always sent as a JSON boolean true.
        /// </summary>
        public bool SetChatroomRole(string roomJID, string owner, string user, string role)
        {
            string id = "";
            string ret = string.Empty;
            bool result = false;
            try
            {
                lock (mutex)
                {
                    ++this.id;
                    id = this.id.ToString();
                }
                JObject request = new JObject();
                request.Add("version", Version);
                request.Add("id", id);
                request.Add("type", "m1_chatroom_role_set");
                request.Add("action", "request");
                request.Add("roomJID", roomJID);
                request.Add("owner", owner);
                request.Add("user", user);
                request.Add("role", role);
                request.Add("sysflag", true);
                string jsonString = request.ToString();
                string url = string.Format(JKPTService, "m1_chatroom_role_set", Version);
                string response = GetHttpResponseSync(url, jsonString);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null)
                    {
                        ret = jsonreturn["status"].ToString();
                    }
                    if (ret == "0")
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("设置群管理员异常：" + ex.Message);
            }
            return result;
        }
        #endregion


        #region 通讯录屏蔽查询
        /// <summary>
        /// Returns the whole response body, not only its "data" part, when the status is "0" and
        /// "data" is present. In every other case it returns an empty string.
        /// </summary>
        public string HideContactInfo()
        {
            string status = string.Empty;
            string strResult = string.Empty;
            string id = "";
            lock (mutex)
            {
                ++this.id;
                id = this.id.ToString();
            }
            try
            {
                string url = string.Format(JKPTService, "get_hide_nodes", Version);

                JObject jsonObj = new JObject();
                jsonObj.Add("version", Version);
                jsonObj.Add("id", id);
                jsonObj.Add("action", "request");
                jsonObj.Add("mobile", Global.CurrentUserName);
                jsonObj.Add("type", "get_hide_nodes");

                string jsonStr = jsonObj.ToString();
                string response = GetHttpResponseSync(url, jsonStr);

                if (!string.IsNullOrEmpty(response))
                {
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null)
                    {
                        status = jsonreturn["status"].ToString();
                    }
                    // Both conditions must hold. A status of "0" without "data" still gives an
                    // empty string.
                    if (status == "0" && jsonreturn["data"] != null)
                    {
                        strResult = response;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("通讯录屏蔽异常：" + ex.Message);
            }
            return strResult;
        }

        #endregion



        /// <summary>
        /// Returns the server time as text, or null on any failure, unlike most calls here, which
        /// return an empty string.
        /// </summary>
        public string CurIMServerTime()
        {
            // null is kept as the failure value, so callers must test for null rather than for an
            // empty string.
            string time = null;

            string id = "";
            lock (mutex)
            {
                ++this.id;
                id = this.id.ToString();
            }

            JObject request = new JObject();
            request.Add("version", Version);
            request.Add("id", id);
            request.Add("type", "get_server_currenttime");
            request.Add("action", "request");
            string jsonString = request.ToString();
            string url = string.Format(JKPTService, "get_server_currenttime", Version);

            try
            {
                string response = GetHttpResponseSync(url, jsonString);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null && jsonreturn["status"].ToString() == "0"
                        && jsonreturn["time"] != null)
                    {
                        time = jsonreturn["time"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query CurIMServerTime failed,the reason is:" + ex.Message);
            }

            return time;
        }

        /// <summary>
        /// Returns true only when the status is "0" and switch_status is "1". A failed request
        /// therefore reads the same as a switch that is off.
        /// </summary>
        public bool QueryMessageSwitch(string account, int type)
        {
            bool result = false;

            try
            {
                string id = "";
                lock (mutex)
                {
                    ++this.id;
                    id = this.id.ToString();
                }

                // The body is built by hand with version fixed at "1.0" instead of Version. Both
                // the account and the type are sent as JSON strings.
                string json = "{";
                json += "\"version\":\"1.0\",";
                json += "\"id\":\"" + id + "\",";
                json += "\"type\":\"m1_switch_query\",";
                json += "\"action\":\"request\",";
                json += "\"username\":\"" + account + "\",";
                json += "\"switch_type\":\"" + type.ToString() + "\"";
                json += "}";

                string url = string.Format(JKPTService, "m1_switch_query", Version);

                string response = GetHttpResponseSync(url, json);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null && jsonreturn["status"].ToString() == "0"
                        && jsonreturn["switch_status"] != null && jsonreturn["switch_status"].ToString() == "1")
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("query switch failed,the reason is:" + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns true when the server accepts the change with status "0". turn_type is sent as a
        /// string, like switch_type.
        /// </summary>
        public bool SetMessageSwitch(string account, int type, int turnType)
        {
            bool result = false;

            try
            {
                string id = "";
                lock (mutex)
                {
                    ++this.id;
                    id = this.id.ToString();
                }

                // The version is again fixed at "1.0" here and does not come from Version.
                string json = "{";
                json += "\"version\":\"1.0\",";
                json += "\"id\":\"" + id + "\",";
                json += "\"type\":\"m1_switch_turn\",";
                json += "\"action\":\"request\",";
                json += "\"username\":\"" + account + "\",";
                json += "\"switch_type\":\"" + type.ToString() + "\",";
                json += "\"turn_type\":\"" + turnType.ToString() + "\"";
                json += "}";

                string url = string.Format(JKPTService, "m1_switch_turn", Version);
                string response = GetHttpResponseSync(url, json);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null && jsonreturn["status"].ToString() == "0")
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("set switch failed,the reason is:" + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Uploads a log file and reports whether the server answered with status "0". The query id
        /// is the current counter plus one, read without taking the mutex, and the shared counter
        /// is left unchanged. Any exception is logged and turns into false.
        /// </summary>
        public bool UploadLogFile(string filename, byte[] data)
        {
            bool ret = false;
            try
            {
                string url = string.Format(apiServer, "upload_file_userlog", Version);
                // The file name and the app id are passed in the query string, and the raw bytes
                // go in the request body.
                url += string.Format("?id={0}&type=quadatec&appid={1}&filename={2}",
                    id + 1, Global.APPID, filename);

                string response = GetHttpResponses(url, data);

                if (!string.IsNullOrEmpty(response))
                {
                    JObject jsonreturn = JObject.Parse(response);
                    if (jsonreturn["status"] != null && jsonreturn["status"].ToString() == "0")
                    {
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("upload log file failed,the reason is:" + ex.Message);
            }

            return ret;
        }

        #region 与服务器通信
        /// <summary>
        /// Posts the given bytes to the uri and returns the response body read as UTF-8. An empty
        /// or null uri gives an empty string without any request. A failed request or read is
        /// logged and gives null, so callers must check for both null and empty.
        /// </summary>
        private string GetResponse(string uri, byte[] postData = null)
        {
            if (string.IsNullOrEmpty(uri))
                return string.Empty;

            HttpWebRequest httpWebRequest = System.Net.WebRequest.Create(uri) as System.Net.HttpWebRequest;
            httpWebRequest.ContentType = "text/plain";
            // An empty WebProxy sends the request directly and skips any proxy configured on the
            // system.
            httpWebRequest.Proxy = new System.Net.WebProxy();
            httpWebRequest.Accept = "text/plain";
            httpWebRequest.Method = "post";
            string result = "";
            try
            {
                Stream webStream = null;
                // When postData is null, no body is written and the request goes out as a POST
                // with no content.
                if (postData != null)
                {
                    webStream = httpWebRequest.GetRequestStream();
                    webStream.Write(postData, 0, postData.Length);
                }

                using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    using (Stream stream = httpWebResponse.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }

                if (webStream != null)
                {
                    webStream.Close();
                    webStream.Dispose();
                }
                // Abort is called after the body has been fully read, so it only releases the
                // connection and loses no data.
                httpWebRequest.Abort();
            }
            catch (Exception exp)
            {
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + exp.Message);
                return null;
            }
            return result;
        }

        #endregion
    }
}
