/*
 * Sends HTTP requests with HttpWebRequest and returns the whole response body as a UTF-8 string.
 * The GET can add Basic authentication, and the two POST overloads differ only in whether the body
 * arrives as text or as bytes. Each returns an empty string when the URI is null or empty, and
 * null after logging through Global.log when anything inside its try block throws, so callers must
 * check for both. The partial class also declares the video conference enums and event handler
 * delegates.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Interop;
using renrovia;

namespace renrovia
{
    public partial class MyHttpClient
    {
        // 用GetResponseAsync发送一个http的get请求
        public async static Task<string> HttpGetAsync(string uri, bool userAuth)
        {
            // An empty result here means no request was made, unlike null, which marks a request
            // that failed.
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }

            // Created before the try block, so an exception from parsing the URI reaches the
            // caller rather than becoming null.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            // 是否需要身份验证
            if (userAuth)
            {
                var uid = "freeswitch";
                var pwd = "<password>";
                var auth = uid + ":" + pwd;
                // The credentials are registered for this URI and also sent as a ready-made Basic
                // header, which carries them on the first request instead of waiting for a 401
                // challenge. The header value is the Base64 of the UTF-8 bytes of the two parts
                // joined by a colon.
                CredentialCache netCache = new CredentialCache();
                netCache.Add(new Uri(uri), "Basic", new NetworkCredential(uid, pwd));
                request.Credentials = netCache;
                request.Headers.Add("Authorization",
                    "Basic " + Convert.ToBase64String(new UTF8Encoding().GetBytes(auth)));
            }

            // 构造一个Web请求的内容
            request.ContentType = "text/plain";
            // A WebProxy with no address sends the request directly instead of through the
            // system's default proxy.
            request.Proxy = new WebProxy();
            request.Accept = "text/plain";
            request.Method = "GET";

            String retString = "";

            try
            {
                // response为响应
                using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            // The body is decoded as UTF-8 whatever charset the response declares.
                            retString = sr.ReadToEnd();
                        }
                    }
                }
                request.Abort();
            }
            catch (Exception e)
            {
                // GetResponseAsync throws a WebException for error status codes too, so a 404 or
                // 500 also ends here and yields null.
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
                return null;
            }

            return retString;
        }

        /// <summary>
        /// Values run Invite 1, CancelInvite 2, then Accept 11 through NoAnswer 14, modify 21 and
        /// update 22. The lowercase names are aliases with the same numbers, so add equals Invite
        /// and timeout equals NoAnswer, and turning such a value back into a name may give either
        /// spelling.
        /// </summary>
        public enum ChangeVideoFlag
        {
            Invite = 1, // 只是邀请域成员加入视频会议,还需要通过下面的APPLY(请求)或ADMIN(命令)独立发起
            CancelInvite, // 请求发起者退出本次视频会议
            Accept = 11, // 请求接受
            Reject, // 请求拒绝
            NotSurport, // 暂不支持视频会议
            NoAnswer, // 无响应
            add = Invite,
            cancel = CancelInvite,
            accept = Accept,
            reject = Reject,
            timeout = NoAnswer,
            modify = 21, // 服务器修改会议描述
            update, // 更新电话号码 默认同意
        }
        /// <summary>
        /// Numbered 0 to 2 in declaration order.
        /// </summary>
        public enum VideoConfMode
        {
            FreeMode = 0, // 自由发言,服务端不处理发言次序和管理员流程
            AdminMode, // 主席管理员模式,服务端开启主席管理员流程,有管理员批准发言和指定发言
            SquenceMode, // 序列发言模式,只有上一个人发言结束后,服务端通知下一个人发言,到队列最后停止
        }
        /// <summary>
        /// Numbered 0 to 3 in declaration order, so all is 2 and END is 3.
        /// </summary>
        public enum VideoMemberMode
        {
            UserAccount = 0, // 使用域成员账号发言
            MemberID, // 使用域成员的视频会议成员ID发言
            all,
            END,
        }


        // 用GetRequestStreamAsync发送一个http的post请求
        public async Task<string> HttpPostAsync(string uri, string data)
        {
            // Unlike the static GET, both POST overloads are instance methods and send no
            // credentials.
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            // 构造一个Web请求的内容
            request.ContentType = "text/plain";
            request.Proxy = new WebProxy();
            request.Accept = "text/plain";
            request.Method = "POST";

            String retString = "";

            try
            {
                // The body has to be written to the request stream before GetResponseAsync, which
                // is the call that sends the request and waits for the reply.
                Stream reqStream = await request.GetRequestStreamAsync();
                // A null data string makes GetBytes throw inside the try, so it is logged and null
                // is returned.
                byte[] PostData = System.Text.Encoding.UTF8.GetBytes(data);
                await reqStream.WriteAsync(PostData, 0, PostData.Length);

                using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            retString = sr.ReadToEnd();
                        }
                    }
                }
                reqStream.Close();
                reqStream.Dispose();
                request.Abort();
            }
            catch (Exception e)
            {
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
                return null;
            }

            return retString;
        }

        // 用GetRequestStreamAsync发送一个http的post请求
        public async Task<string> HttpPostAsync(string uri, byte[] PostData)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);

            // 构造一个Web请求的内容
            request.ContentType = "text/plain";
            request.Proxy = new WebProxy();
            request.Accept = "text/plain";
            request.Method = "POST";

            String retString = "";

            try
            {
                Stream reqStream = await request.GetRequestStreamAsync();
                // The bytes are sent unchanged; a null array fails at PostData.Length inside the
                // try and also returns null.
                await reqStream.WriteAsync(PostData, 0, PostData.Length);

                using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                        {
                            retString = sr.ReadToEnd();
                        }
                    }
                }
                reqStream.Close();
                reqStream.Dispose();
                request.Abort();
            }
            catch (Exception e)
            {
                Global.log.Error("get response from url:" + uri + " failed,the reason is:" + e.Message);
                return null;
            }

            return retString;
        }

        // 关闭设置管理员的管理窗口
        public delegate void CloseSetAdminWindowEventHandler();
        // 设置管理员
        public delegate void SetAdminEventHandler(ChatroomMemberInfo member);

        // 下载头像完成事件处理的句柄
        public delegate void DownloadPhotoEventHandler(object sender, DownloadPhotoEventArgs e);

        //========交换组织机构
        public delegate void CompanyContactUpdateEventHandler(object sender, CompanyContactUpdatingEventArgs e);
        /// <summary>
        /// Unlike the other handlers it carries no event arguments, only the sender.
        /// </summary>
        public delegate void CompanyContactUpdateFinishedEventHandler(object sender);

        // 请求登陆申请后产生的事件
        public delegate void RequestLoginEventHandler(object sender, RequestLoginEventArgs e);
        // 请求昵称产生的事件
        public delegate void RequestNicknameEventHandler(object sender, RequestNicknameEventArgs e);
        // 获取聊天室成员
        public delegate void GetAllChatroomEventHandler(object sender, GetAllChatroomEventArgs e);

    }
}
