/*
 * Wraps HTTP POST calls to the platform and meeting servers, and builds on them the JSON requests
 * for contact-book updates, password and avatar changes, the personal card, and job and education
 * records. The profile methods take a request id from the shared id counter under mutex. Each
 * fills a JObject with version, id, type, action and its own fields, formats JKPTService into a
 * URL, posts it through GetHttpResponseSync and treats status "0" as success. The transport
 * helpers differ in content type, timeout and how they report failure: some return an empty
 * string, some null, and one returns an error description. On https addresses they first install
 * CheckValidationResult as the process-wide certificate callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using renrovia.BaseClass;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace renrovia
{
    public partial class MyHttpClient
    {
        /// <summary>
        /// 平台返回推送的企业通讯录更新
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void ReadCompanyContactCallback(IAsyncResult asynchronousResult)
        {
            // Completion callback for an asynchronous response. The request object comes back
            // through AsyncState, so the caller must have passed the HttpWebRequest itself as the
            // state argument.
            HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;

            String responseString = "";

            try
            {
                // EndGetResponse rethrows any error of the asynchronous request here. This
                // includes error HTTP status codes, which HttpWebRequest raises as WebException,
                // so all of them land in the catch below.
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                {
                    using (Stream post = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(post, Encoding.UTF8))
                        {
                            responseString = reader.ReadToEnd();
                        }
                    }
                }

                // Abort is reached only after a successful read; on failure control jumps to the
                // catch and skips it.
                request.Abort();

            }
            catch (Exception ex)
            {
                // Only the message is logged; the method carries on and still raises the event.
                Global.log.Error("RequestCompanyContactCallback2:" + ex.Message);
            }

            // Parsing runs even after a failed fetch; with responseString still empty the reader
            // yields no tokens, so the failure status 1 is raised to subscribers.
            JsonReader jr = new JsonTextReader(new StringReader(responseString));
            {
                // A status in the body overrides this default, and any other field stays unset
                // when its key is absent.
                CompanyContactUpdatingEventArgs companyContactInfo = new CompanyContactUpdatingEventArgs();
                companyContactInfo.status = 1;

                // Scans tokens instead of deserializing, so a matching property name at any
                // nesting depth is taken, and a key seen twice keeps its last value. After each
                // name, the extra Read moves onto its value.
                while (jr.Read())
                {
                    if (JsonToken.PropertyName == jr.TokenType && jr.Value.ToString() == "status")
                    {
                        jr.Read();
                        // int.Parse here and the parses for sendnum and filesize run outside the
                        // try, so a non-numeric value throws out of this callback instead of being
                        // logged.
                        companyContactInfo.status = int.Parse((jr.Value).ToString());

                    }
                    else if (JsonToken.PropertyName == jr.TokenType && (jr.Value).ToString() == "version")
                    {
                        jr.Read();
                        // The value is kept as text exactly as sent, whether the JSON holds a
                        // number or a string.
                        companyContactInfo.version = (jr.Value).ToString();

                    }
                    else if (JsonToken.PropertyName == jr.TokenType && (jr.Value).ToString() == "nowtime")
                    {
                        jr.Read();
                        companyContactInfo.nowtime = (jr.Value).ToString();

                    }
                    else if (JsonToken.PropertyName == jr.TokenType && (jr.Value).ToString() == "sendnum")
                    {
                        jr.Read();
                        companyContactInfo.sendnum = int.Parse((jr.Value).ToString());

                    }
                    else if (JsonToken.PropertyName == jr.TokenType && (jr.Value).ToString() == "filedir")
                    {
                        jr.Read();
                        string downloadlisturl = (jr.Value).ToString();
                        // For example, "a.zip|b.zip" gives two entries. A value without '|' gives
                        // a single entry holding the whole string, and an empty value gives one
                        // empty entry.
                        companyContactInfo.downloadList = downloadlisturl.Split('|');
                    }
                    else if (JsonToken.PropertyName == jr.TokenType && (jr.Value).ToString() == "filesize")
                    {
                        jr.Read();
                        // A long is used so that sizes beyond the int range parse.
                        companyContactInfo.totalSize = long.Parse((jr.Value).ToString());
                    }
                }

                // Raised once per callback, whether the fetch succeeded or failed.
                OnCompanyContactUpdateEvent(companyContactInfo);
            }
        }

        /// <summary>
        /// 获取http地址响应
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private async Task<string> GetHttpResponse(string host, string port, string path, string data)
        {
            // Task.Delay(0) returns an already finished task, so the await does not yield. The
            // whole request runs synchronously on the caller's thread before the returned task
            // completes.
            await Task.Delay(0);
            // Null is returned for an empty host or a failed request creation. Otherwise the
            // result is the body, or an error description after a WebException.
            string result = null;

            if (string.IsNullOrEmpty(host))
                return null;

            Uri address = new Uri(string.Format("{0}://{1}:{2}{3}", "http", host, port, path));
            // Create and initialize the web request
            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(address);
                // HTTP/1.0 is set unconditionally here, while the other helpers set it only for
                // https addresses.
                request.ProtocolVersion = HttpVersion.Version10;
                request.Method = "POST";
                request.ContentType = "text/plain";
                request.Accept = "text/plain";
                // Thirty seconds covers connecting and waiting for the response; reading the body
                // falls under ReadWriteTimeout instead.
                request.Timeout = 30 * 1000;
                // Assigning a new WebProxy replaces the default system proxy for this request.
                request.Proxy = new WebProxy();
            }
            catch (Exception e)
            {
                Global.log.Error(e.Message);
                return null;
            }
            //Add the post data to the web request
            try
            {
                // A null or empty data sends the POST without writing any body.
                if (data != null && data.Length > 0)
                {
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        // The body is UTF-8 encoded, which lets Chinese text pass even though the
                        // content type names no charset.
                        byte[] postContent = Encoding.UTF8.GetBytes(data);
                        requestStream.Write(postContent, 0, postContent.Length);
                    }
                }

                // Get response
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Reached only for a success status; error statuses arrive as WebException and
                    // are handled below.
                    Global.log.Info(string.Format("get response from url:{0},response status is:{1},reason is:{2}", request.Address.ToString(), response.StatusCode.ToString(), response.StatusDescription.ToString()));
                    // Get the response stream
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // On a WebException the error body is read and folded into the returned text, so
                // callers receive an error description string instead of null. ex.Response is null
                // when no response arrived, such as on a timeout or DNS failure, and then the
                // content is left empty.
                string content = string.Empty;
                if (ex.Response != null)
                {
                    // The error body is read with the StreamReader default of UTF-8.
                    using (StreamReader errorReader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        content = errorReader.ReadToEnd();
                    }
                }
                result = string.Format("{0}: {1}, error content:{2}", "get", address, content);

            }
            finally
            {
                // Runs on every path after the request was created, including exceptions other
                // than WebException, which still propagate into the returned task.
                request.Abort();
            }



            return result;
        }

      
        /// <summary>
        /// 获取http地址响应
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="userAuth"></param>
        /// <returns></returns>
        private async Task<string> GetHttpResponse(string uri, bool userAuth = true)
        {
            // Same non-yielding await as the host/port overload, so the request completes
            // synchronously.
            await Task.Delay(0);
            // An empty string, not null, signals both an empty uri and any failure.
            string result = "";

            if (string.IsNullOrEmpty(uri))
                return result;

            HttpWebRequest request = null;
            if (uri.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // The callback is assigned on ServicePointManager, so it applies process-wide to
                // every later HTTPS request, not only this one.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                request = WebRequest.Create(uri) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(uri) as HttpWebRequest;
            }
            // The proxy, method, headers and timeout are set for both branches; only the https
            // branch changes the protocol version.
            request.Proxy = new WebProxy();
            request.Method = "POST";
            // The request stream is opened below but nothing is written, so this POST carries an
            // empty body.
            request.ContentType = "application/octet-stream";
            request.Accept = "text/plain";
            request.Timeout = 30 * 1000;

            try
            {
                using (System.IO.Stream post = request.GetRequestStream())
                {
                    //输出请求头
                    foreach (var item in request.Headers)
                    {
                        // Every header already set on the request is logged before it is sent, one
                        // line per header.
                        Global.log.Info(string.Format("head key:{0}, value:{1}", item.ToString(), request.Headers.Get(item.ToString())));
                    }

                    // The response is requested while the request stream is still open inside its
                    // using block.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        Global.log.Info(string.Format("get response from url:{0},response status is:{1},reason is:{2}", request.Address.ToString(), response.StatusCode.ToString(), response.StatusDescription.ToString()));
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                            {
                                result = reader.ReadToEnd();
                            }
                        }
                    }
                }
                request.Abort();
            }
            catch (Exception e)
            {
                // Any exception, including a WebException for an error status, ends here and
                // leaves result empty.
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Forwards to PostHttpResponse, so data goes out as UTF-8 JSON with a 30 second timeout.
        /// The task it returns is already complete.
        /// </summary>
        private async Task<string> GetHttpResponse(string uri, string data)
        {
            await Task.Delay(0);
            string result = null;

            result = PostHttpResponse(uri, data);

            return result;
        }

        /// <summary>
        /// Posts raw bytes and returns the UTF-8 decoded body, or an empty string for an empty uri
        /// or any failure.
        /// </summary>
        private async Task<string> GetHttpResponse(string uri, byte[] PostData)
        {
            await Task.Delay(0);
            string result = "";

            if (string.IsNullOrEmpty(uri))
                return result;

            HttpWebRequest request = null;
            if (uri.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // Installs the same process-wide certificate callback as the other https branches.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                request = WebRequest.Create(uri) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(uri) as HttpWebRequest;
            }
            request.Proxy = new WebProxy();
            // No Timeout is set in this overload, so HttpWebRequest's default of 100 seconds
            // applies.
            request.Method = "POST";

            request.ContentType = "application/octet-stream";
            request.Accept = "text/plain";

            try
            {
                // PostData is written to the stream as the request body; a null array sends an
                // empty body.
                using (System.IO.Stream post = request.GetRequestStream())
                {
                    if (PostData != null)
                    {
                        // A non-null array is written whole; a zero-length one writes nothing.
                        post.Write(PostData, 0, PostData.Length);
                    }
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        Global.log.Info(string.Format("get response from url:{0},response status is:{1},reason is:{2}", request.Address.ToString(), response.StatusCode.ToString(), response.StatusDescription.ToString()));
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                            {
                                result = reader.ReadToEnd();
                            }
                        }
                    }
                }
                request.Abort();
            }
            catch (Exception e)
            {
                // Failures are only logged, and the caller sees an empty string.
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
            }

            return result;
        }

        /// <summary>
        /// 同步方式
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private string PostHttpResponse(string uri, string data)
        {
            // Check if the url is not null
            string res = string.Empty;
            // Posts data as UTF-8 JSON and blocks until the whole response is read. An empty uri
            // or any failure gives an empty string.
            if (string.IsNullOrEmpty(uri))
                return res;

            // Create and initialize the web request
            HttpWebRequest request = null;
            if (uri.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                request = WebRequest.Create(uri) as HttpWebRequest;
                // Only https addresses are downgraded to HTTP/1.0; plain http keeps the default
                // version.
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(uri) as HttpWebRequest;
            }

            request.Proxy = new WebProxy();
            // The charset in the content type matches the UTF-8 encoding applied to data below.
            request.ContentType = "application/json;charset=UTF-8";
            request.Accept = "text/plain";
            request.Method = "POST";
            // Timeout covers connecting and getting the response; reading the body is governed by
            // ReadWriteTimeout.
            request.Timeout = 30 * 1000;//反馈意见 单次下载需要的时间
            try
            {
                // The request stream is not in a using block. It is closed explicitly below once
                // the response has been read, and an exception skips those closing lines.
                Stream post = request.GetRequestStream();
                // 对发送的数据进行UTF8编码，以便发送中文
                byte[] bs = Encoding.UTF8.GetBytes(data);

                // A null data throws in GetBytes before this write and falls into the catch, which
                // returns an empty string.
                post.Write(bs, 0, bs.Length);
                // Get response
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Get the response stream
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        // The body is decoded as UTF-8 whatever charset the server declares.
                        using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            res = reader.ReadToEnd();
                        }
                    }
                }
                // Dispose after Close has no further effect on a Stream.
                post.Close();
                post.Dispose();
                request.Abort();
            }
            catch (Exception e)
            {
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
            }

            return res;
        }

        /// <summary>
        /// Same sequence as PostHttpResponse, but the body is labelled text/plain. Every profile
        /// method below sends its JSON through this one.
        /// </summary>
        private string GetHttpResponseSync(string uri, string data)
        {
            // Check if the url is not null
            string res = string.Empty;
            if (string.IsNullOrEmpty(uri))
                return res;

            // Create and initialize the web request
            HttpWebRequest request = null;

            if (uri.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // Setting the shared callback again on each https call replaces the one set before
                // it.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);

                request = WebRequest.Create(uri) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(uri) as HttpWebRequest;
            }

            request.Proxy = new WebProxy();
            request.ContentType = "text/plain";
            request.Accept = "text/plain";
            request.Method = "POST";
            request.Timeout = 30 * 1000;//反馈意见 单次下载需要的时间
            try
            {
                Stream post = request.GetRequestStream();
                // A null data throws here and is caught, giving an empty result.
                byte[] postContent = Encoding.UTF8.GetBytes(data);
                post.Write(postContent, 0, postContent.Length);
                // Get response
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Get the response stream
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            res = reader.ReadToEnd();
                        }
                    }
                }
                post.Close();
                post.Dispose();
                // Abort runs only on the success path, after the body has been read.
                request.Abort();
                
            }
            catch (Exception e)
            {
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
            }

            return res;
        }

        /// <summary>
        /// 视频会议用户预览图片上传
        /// </summary>
        /// <param name="username">上传预览图片的昵称</param>
        /// <param name="meetingid">上传预览图片用户所在的会议ID</param>
        /// <param name="on">上传预览图片的在线状态 上传是必须是on状态值</param>
        /// <param name="data">视频会议图片预览图片二进制数据</param>
        /// <returns></returns>
        public MeetingImgEventArg Requestvideomeetingimg(string username, string meetingid, string on, byte[] data)
        {
            // Returned in every case, so on failure the caller gets whatever defaults
            // MeetingImgEventArg sets.
            MeetingImgEventArg eventArg = new MeetingImgEventArg();

            try
            {
                // The third format argument carries the version plus the start of the query
                // string, so the later parameters join with "&". MeetingHostName and the fixed
                // port 9108 form the host part.
                string urlServiceInfo = string.Format("http://{0}:9108/apis/{1}/v{2}", MeetingHostName, "upload_vidomeeting_img", "1.0?id=123456");
                // The values are appended verbatim, without URL encoding.
                urlServiceInfo += "&mobile=" + username;
                urlServiceInfo += "&meetingno=" + meetingid;
                urlServiceInfo += "&onview=" + on;
                // A null or empty result, from an empty uri or any request failure, skips parsing
                // and returns eventArg unchanged.
                string result = GetMeetingHttpResponse(urlServiceInfo, data);

                //解析返回的数据
                if (!string.IsNullOrEmpty(result))
                {
                    // A body that is not a JSON object throws here, and the outer catch handles
                    // it.
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        // int.Parse on a non-numeric status throws to the outer catch before
                        // imglist is read, so the list stays empty.
                        eventArg.status = int.Parse(jsonResult["status"].ToString());
                    }

                    if (jsonResult["desc"] != null)
                    {
                        // desc is copied as text; a missing key leaves the default.
                        eventArg.desc = jsonResult["desc"].ToString();
                    }

                    //开始读取视频会议用户 头像列表
                    if (jsonResult["imglist"] != null)
                    {
                        // imglist is serialized back to text and parsed as a JArray, so a
                        // non-array value throws to the outer catch.
                        JArray jsonArray = JArray.Parse(jsonResult["imglist"].ToString());
                        for (int i = 0; i < jsonArray.Count; i++)
                        {
                            // With a try per item, one malformed entry is logged and skipped
                            // without losing the rest.
                            try
                            {
                                //item是转换后的字典列表，需要取里面的值
                                JObject item = JObject.Parse(jsonArray[i].ToString());
                                MeetingImgInfo info = new MeetingImgInfo();
                                // Entries with no url, or whose url text ends in "null", are
                                // skipped before anything is added.
                                if (item["url"] != null && !item["url"].ToString().EndsWith("null"))
                                {
                                    info.url = item["url"].ToString();
                                }
                                else
                                    continue;
                                // A missing mobile still keeps the entry, with mobile left at its
                                // default.
                                if (item["mobile"] != null)
                                {
                                    info.mobile = item["mobile"].ToString();
                                }

                                eventArg.InfoList.Add(info);
                            }
                            catch (Exception e)
                            {
                                Global.log.Error("parse public account list exceptioned,the reason is:" + e.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the stack trace rather than the message.
                Global.log.Error("query videomeeting img info failed,the reason is:" + e.StackTrace);
            }

            return eventArg;
        }
        /// <summary>
        /// Returns an empty string for an empty uri, null on any failure, and the body otherwise.
        /// Requestvideomeetingimg checks IsNullOrEmpty and treats both the same. No timeout is set,
        /// so the 100 second default applies.
        /// </summary>
        private string GetMeetingHttpResponse(string uri, byte[] PostData)
        {
            string result = "";

            if (string.IsNullOrEmpty(uri))
                return string.Empty;

            // WebRequest.Create runs outside the try, so an invalid uri throws to the caller,
            // where Requestvideomeetingimg's outer catch takes it.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = new WebProxy();
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            request.Accept = "text/plain";
            try
            {
                using (System.IO.Stream post = request.GetRequestStream())
                {
                    // This method writes the body; a null PostData throws and gives a null
                    // return.
                    post.Write(PostData, 0, PostData.Length);
                }

                // Here the request stream is disposed before the response is requested, which
                // finishes the body first.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
                request.Abort();
            }
            catch (Exception e)
            {
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
                // Returning null here, instead of the empty result, tells failure apart from an
                // empty uri.
                return null;
            }

            return result;
        }

         /// <summary>
        /// 修改密码
        /// </summary>
        /// <param name="oldpasswd"></param>
        /// <param name="newpasswd"></param>
        /// <returns></returns>
        public bool RequestModifyPassword(string oldpasswd, string newpasswd)
        {
            // True only when the reply parses and carries status "0". An empty reply, a missing
            // status or any exception gives false.
            bool bRet = false;

            try
            {
                //json创建id
                string id = string.Empty;
                string status = string.Empty;
                // The shared counter is post-incremented under mutex, so calls here get distinct
                // ids. With the counter at 5, this request sends "5" and leaves 6.
                lock (mutex)
                {
                    id = (this.id++).ToString();
                }

                //拼装JSON请求
                JObject json = new JObject();

                // The version is the literal "2.0" here, while the other requests send the Version
                // field.
                json.Add("version", "2.0");
                json.Add("id", id);
                json.Add("type", "m1_contact_updatepwd");
                json.Add("action", "request");
                json.Add("username", Global.CurrentUserName); //mobile、username 

                // Both passwords go into the JSON as given; no hashing happens in this method.
                json.Add("appid", Global.APPID);
                json.Add("password", oldpasswd);
                json.Add("new_password", newpasswd);

                string content = json.ToString();
                //拼装URL
                string url = string.Format(this.JKPTService, "m1_contact_updatepwd", "2.0");

                // The URL above fills JKPTService's {0} with the message type and {1} with the
                // version. This call blocks until the reply arrives or 30 seconds pass.
                string result = GetHttpResponseSync(url, content);
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        // JValue.ToString gives "0" for both the number 0 and the string "0", so
                        // either form counts as success.
                        status = jsonResult["status"].ToString();
                    }
                    if (status == "0")
                    {
                        bRet = true;
                    }
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("修改密码异常：" + ex.Message);
            }

            return bRet;
        }

        /// <summary>
        /// 上传头像
        /// </summary>
        /// <param name="photo_type">1->学历证，2->职称证，3->身份证，4(其他)操作证，5(其他)证书 6->头像</param>
        /// <returns></returns>
        public bool RequestUploadAvater(string photo_type,string data)
        {
            // Follows the same request-and-status pattern as RequestModifyPassword but sends the
            // Version field; success means status "0".
            bool bRet = false;

            try
            {
                string status = string.Empty;
                //json创建id
                string id = "";

                lock (mutex)
                {
                    id = (this.id++).ToString();
                }

                //拼装JSON请求
                JObject json = new JObject();
                // The version sent here must match the one formatted into the URL below; both come
                // from Version.
                json.Add("version", Version);
                json.Add("id", id);

                json.Add("type", "m1_contact_photo_upload");
                json.Add("action", "request");

                json.Add("username", Global.CurrentUserName); //mobile、username 

                //uid_type--->1,表示使用username参数作为用户唯一标识，2,表示使用mobile参数作为用户唯一标识
                json.Add("uid_type", "2");
                json.Add("photo_type", photo_type);
                // data goes into the JSON unchanged, so it must already be in the form the server
                // expects for the photo.
                json.Add("photo_content", data);

                string content = json.ToString();
                //拼装URL
                string url = string.Format(this.JKPTService, "m1_contact_photo_upload", Version);

                // Failures inside GetHttpResponseSync are logged there and arrive as an empty
                // string, which gives false.
                string result = GetHttpResponseSync(url, content);
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        status = jsonResult["status"].ToString();
                    }
                    if (status == "0")
                    {
                        bRet = true;
                    }
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("上传头像异常：" + ex.Message);
            }

            return bRet;
        }

        /// <summary>
        /// 校验服务器证书
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Accepts a certificate only when no policy errors are reported, so a name mismatch,
            // chain errors or a missing certificate each fail the HTTPS request.
            return errors == SslPolicyErrors.None;
        }

        #region 基本信息
        /// <summary>
        /// 自己的个人名片
        /// </summary>
        /// <param name="mobile"></param>
        /// <returns></returns>
        public PersonInfo GetPerInfo(string mobile)
        {
            //json创建id
            string id = "";
            string status = string.Empty;

            // The id is taken and the request is built and sent outside the try; only the parsing
            // below is guarded.
            lock (mutex)
            {
                id = (this.id++).ToString();
            }

            //拼装JSON请求
            JObject json = new JObject();
            json.Add("version", Version);
            json.Add("id", id);
            json.Add("type", "account_baseinfo_show");
            json.Add("action", "request");

            // The card is looked up by the mobile passed in, not by the current user.
            json.Add("mobile", mobile); //mobile、username  

            string content = json.ToString();
            //拼装URL
            string url = string.Format(this.JKPTService, "account_baseinfo_show", Version);

            // Send failures come back as an empty string, so they end in a null return instead of
            // an exception.
            string result = GetHttpResponseSync(url, content);
            PersonInfo info = null;
            try
            {
                //解析返回的数据
                if (!string.IsNullOrEmpty(result))
                {
                    // A PersonInfo is created for any non-empty reply. When status is not "0" its
                    // fields stay unset, and null is returned only for an empty reply.
                    info = new PersonInfo();
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        status = jsonResult["status"].ToString();
                    }
                    if (status == "0")
                    {
                        if (jsonResult["sex"] != null)
                        {
                            // Sex "1" maps to the Chk_Man resource text and any other value to
                            // Chk_Woman. FindResource throws for a missing key, and the catch then
                            // returns info only partly filled.
                            info.Sex = jsonResult["sex"].ToString() == "1" ? Application.Current.FindResource("Chk_Man").ToString() : Application.Current.FindResource("Chk_Woman").ToString();
                        }
                        if (jsonResult["direction"] != null)
                        {
                            info.Direction = jsonResult["direction"].ToString();
                        }
                        if (jsonResult["jobtitle"] != null)
                        {
                            info.JobTitle = jsonResult["jobtitle"].ToString();
                        }
                        if (jsonResult["workaddress"] != null)
                        {
                            info.WorkAddress = jsonResult["workaddress"].ToString();
                        }
                        if (jsonResult["email"] != null)
                        {
                            info.Email = jsonResult["email"].ToString();
                        }
                        if (jsonResult["name"] != null)
                        {
                            info.Name = jsonResult["name"].ToString();
                        }
                        if (jsonResult["company"] != null)
                        {
                            info.Company = jsonResult["company"].ToString();
                        }
                        if (jsonResult["wechat"] != null)
                        {
                            info.WeChat = jsonResult["wechat"].ToString();
                        }
                        if (jsonResult["qq"] != null)
                        {
                            info.QQ = jsonResult["qq"].ToString();
                        }

                    }
                
                }
            }
            catch(Exception ex)
            {
                Global.log.Error("获取个人信息异常：" + ex.Message);
            }

            return info;
        }

        /// <summary>
        /// 设置个人信息
        /// </summary>
        /// <param name="personinfo"></param>
        /// <returns></returns>
        public bool SetPerInfo(PersonInfo personinfo)
        {
            bool bRet = false;
            string result = "";

            //json创建id
            string id = "";
            string status = string.Empty;

            try
            {
                // Everything from the id onward is inside the try, so a null personinfo gives
                // false instead of throwing.
                lock (mutex)
                {
                    id = (this.id++).ToString();
                }

                //拼装JSON请求
                JObject json = new JObject();
                json.Add("version", Version);
                json.Add("id", id);
                json.Add("type", "account_baseinfo_set");
                json.Add("action", "request");

                // The owner is taken from Global.CurrentUserName and sent as mobile, not from
                // personinfo.
                json.Add("mobile", Global.CurrentUserName); //mobile、username 
                json.Add("name", personinfo.Name);
                json.Add("sex", personinfo.Sex);
                json.Add("direction", personinfo.Direction);
                json.Add("company", personinfo.Company);
                json.Add("jobtitle", personinfo.JobTitle);
                json.Add("workaddress", personinfo.WorkAddress);
                json.Add("email", personinfo.Email);

                json.Add("wechat", personinfo.WeChat);
                json.Add("qq", personinfo.QQ);

                string content = json.ToString();
                //拼装URL
                string url = string.Format(this.JKPTService, "account_baseinfo_set", Version);

                // An empty reply from a failed send leaves bRet false.
                result = GetHttpResponseSync(url, content);
                //解析返回的数据
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        status = jsonResult["status"].ToString();
                    }
                    if (status == "0")
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The logged text is fixed and does not include the exception's message.
                Global.log.Error("设置基本信息：标签内容过长，超过255个字节");
            }

            return bRet;
        }
        #endregion

        #region 工作经历
        /// <summary>
        /// 添加工作经历
        /// </summary>
        /// <param name="jobExp"></param>
        /// <returns></returns>
        public bool SetJobExp(JobExp jobExp)
        {
            bool bRet = false;
            string result = "";

            //json创建id
            string id = "";
            string status = string.Empty;

            // This id and JSON are built outside the try, so a null jobExp throws to the caller;
            // only the reply parsing is guarded.
            lock (mutex)
            {
                id = (this.id++).ToString();
            }

            //拼装JSON请求
            JObject json = new JObject();
            json.Add("version", Version);
            json.Add("id", id);
            json.Add("type", "account_job_set");
            json.Add("action", "request");

            // Unlike SetPerInfo, the owner comes from jobExp.Mobile rather than the current user.
            json.Add("mobile", jobExp.Mobile); //mobile、username 
            json.Add("cname", jobExp.Cname);
            json.Add("jobtitle", jobExp.Jobtitle);
            json.Add("time", jobExp.Time);
            json.Add("desc", jobExp.Desc); //可选项为空“”

            string content = json.ToString();
            //拼装URL
            string url = string.Format(this.JKPTService, "account_job_set", Version);

            // Transport failures are logged inside GetHttpResponseSync and arrive here as an empty
            // string, which yields false.
            result = GetHttpResponseSync(url, content);

            try
            {
                //解析返回的数据
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        status = jsonResult["status"].ToString();
                    }
                    if (status == "0")
                    {
                        bRet = true;
                    }
                
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("工作经历设置异常：" + ex.Message);
            }

            return bRet;
        }

        
        /// <summary>
        /// 修改工作经历
        /// </summary>
        /// <param name="jobExp"></param>
        /// <returns></returns>
        public bool UpdateJobExp(JobExp jobExp)
        {
            bool bRet = false;
            string result = "";

            //json创建id
            string id = "";
            string status = string.Empty;

            lock (mutex)
            {
                id = (this.id++).ToString();
            }

            //拼装JSON请求
            JObject json = new JObject();
            json.Add("version", Version);
            json.Add("id", id);
            json.Add("type", "account_job_update");
            json.Add("action", "request");

            // An update identifies the record by jid alone and sends no mobile.
            json.Add("jid", jobExp.Id);
            json.Add("cname", jobExp.Cname);
            json.Add("jobtitle", jobExp.Jobtitle);
            json.Add("time", jobExp.Time);
            json.Add("desc", jobExp.Desc); //可选项为空“”

            string content = json.ToString();
            //拼装URL
            string url = string.Format(this.JKPTService, "account_job_update", Version);

            // Same blocking send and status check as SetJobExp.
            result = GetHttpResponseSync(url, content);

            try
            {
                //解析返回的数据
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        status = jsonResult["status"].ToString();
                    }
                    if (status == "0")
                    {
                        bRet = true;
                    }

                }
            }
            catch (Exception ex)
            {
                Global.log.Error("工作经历修改异常：" + ex.Message);
            }

            return bRet;
        }

        /// <summary>
        /// 删除工作经历
        /// </summary>
        /// <param name="jid"></param>
        /// <returns></returns>
        public bool DeleteJobExp(string jid)
        {
            bool bRet = false;
            string result = "";

            //json创建id
            string id = "";
            string status = string.Empty;

            lock (mutex)
            {
                id = (this.id++).ToString();
            }

            //拼装JSON请求
            JObject json = new JObject();
            json.Add("version", Version);
            json.Add("id", id);
            json.Add("type", "account_job_delete");
            json.Add("action", "request");

            // Only the record id is sent, so the result rests entirely on the server's status for
            // that jid.
            json.Add("jid", jid);

            string content = json.ToString();
            //拼装URL
            string url = string.Format(this.JKPTService, "account_job_delete", Version);

            // A missing jid reaches the server as a null JSON value.
            result = GetHttpResponseSync(url, content);

            try
            {
                //解析返回的数据
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        status = jsonResult["status"].ToString();
                    }
                    if (status == "0")
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("工作经历删除异常：" + ex.Message);
            }

            return bRet;
        }
        #endregion

        #region 教育经历
        /// <summary>
        /// 添加教育经历
        /// </summary>
        /// <param name="eduExp"></param>
        /// <returns></returns>
        public bool SetEduExp(EduExp eduExp)
        {
            bool bRet = false;
            string result = "";

            //json创建id
            string id = "";
            string status = string.Empty;

            // Like SetJobExp, the id and JSON are built before the try, so a null eduExp throws to
            // the caller.
            lock (mutex)
            {
                id = (this.id++).ToString();
            }

            //拼装JSON请求
            JObject json = new JObject();
            json.Add("version", Version);
            json.Add("id", id);
            json.Add("type", "account_edu_set");
            json.Add("action", "request");

            // The owner is eduExp.Mobile, matching how job records name their owner.
            json.Add("mobile", eduExp.Mobile);
            json.Add("school", eduExp.School);
            json.Add("major", eduExp.Major);
            json.Add("degree", eduExp.Degree);
            json.Add("time", eduExp.Time);
            json.Add("desc", eduExp.Desc);

            string content = json.ToString();
            //拼装URL
            string url = string.Format(this.JKPTService, "account_edu_set", Version);

            // A failed send returns an empty string and the method returns false.
            result = GetHttpResponseSync(url, content);

            try
            {
                //解析返回的数据
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        status = jsonResult["status"].ToString();
                    }
                    if (status == "0")
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("教育经历设置异常：" + ex.Message);
            }

            return bRet;
        }

        /// <summary>
        /// 修改教育经历
        /// </summary>
        /// <param name="eduExp"></param>
        /// <returns></returns>
        public bool UpdateEduExp(EduExp eduExp)
        {
            bool bRet = false;
            string result = "";

            //json创建id
            string id = "";
            string status = string.Empty;

            lock (mutex)
            {
                id = (this.id++).ToString();
            }

            //拼装JSON请求
            JObject json = new JObject();
            json.Add("version", Version);
            json.Add("id", id);
            json.Add("type", "account_edu_update");
            json.Add("action", "request");

            // The record is addressed by eid, taken from eduExp.Id, in the same way UpdateJobExp
            // uses jid.
            json.Add("eid", eduExp.Id);
            json.Add("school", eduExp.School);
            json.Add("major", eduExp.Major);
            json.Add("degree", eduExp.Degree);
            json.Add("time", eduExp.Time);
            json.Add("desc", eduExp.Desc); //可选项为空“”

            string content = json.ToString();
            //拼装URL
            string url = string.Format(this.JKPTService, "account_edu_update", Version);

            result = GetHttpResponseSync(url, content);

            try
            {
                //解析返回的数据
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jsonResult = JObject.Parse(result);
                    if (jsonResult["status"] != null)
                    {
                        status = jsonResult["status"].ToString();
                    }
                    // Only status "0" counts as success; a reply without a status leaves the empty
                    // default and returns false.
                    if (status == "0")
                    {
                        bRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("教育经历修改异常：" + ex.Message);
            }

            return bRet;
        }
        #endregion
    }
}
