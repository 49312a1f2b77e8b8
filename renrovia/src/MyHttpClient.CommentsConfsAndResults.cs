using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Threading.Tasks;
using System.Windows.Media;
using Newtonsoft.Json.Linq;

namespace renrovia
{
    public partial class MyHttpClient
    {
        // 服务器地址，取自app.config的appSettings
        private string HostName = ConfigurationManager.AppSettings["HostName"];
        private string Port = ConfigurationManager.AppSettings["Port"];
        private string MeetingHostName = ConfigurationManager.AppSettings["MeetingHostName"];
        private string JKPTService = ConfigurationManager.AppSettings["JKPTService"];
        private string apiServer = ConfigurationManager.AppSettings["apiServer"];
        private string api2 = ConfigurationManager.AppSettings["api2"];
        private int id = 0;
        private object mutex = new object();
        private SetAdminEventHandler setAdminHandlers;
        private CloseSetAdminWindowEventHandler closeSetAdminWindowHandlers;

        public event ChatRoomVideoConfInvitationEventHandler ChatRoomVideoConfInvitationEvent;
        public delegate void ChatRoomVideoConfInvitationEventHandler(string roomAccount, string url, string confNo);

        private class RequestArgs
        {
            public System.Net.HttpWebRequest Request;
            public byte[] PostData;
        }

        private async Task<string> GetHttpResponseAsync(string url, string body)
        {
            return await Task.Run(() => GetHttpResponseSync(url, body));
        }

        private async Task<string> GetHttpResponseSyncAsync(string url, string body)
        {
            return await Task.Run(() => GetHttpResponseSync(url, body));
        }

        /// <summary>
        /// 群视频会议：创建会议
        /// </summary>
        public async Task<QueryVideoConfArgs> CreateVideoConfAsync(string roomjid, string type, List<string> members)
        {
            QueryVideoConfArgs args = new QueryVideoConfArgs();
            args.status = 1;
            string id = "";
            lock (mutex)
            {
                id = (++this.id).ToString();
            }
            JObject request = new JObject();
            request.Add("version", Version);
            request.Add("id", id);
            request.Add("type", "m1_video_conf_create");
            request.Add("action", "request");
            request.Add("roomjid", roomjid);
            request.Add("conftype", type);
            request.Add("userlist", new JArray(members));
            string content = await GetHttpResponseAsync(string.Format(JKPTService, "m1_video_conf_create", Version), request.ToString());
            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    JObject jobj = JObject.Parse(content);
                    args.status = int.Parse(jobj["status"].ToString());
                    args.RoomJid = jobj["roomjid"] != null ? jobj["roomjid"].ToString() : roomjid;
                    if (jobj["name"] != null)
                        args.Name = jobj["name"].ToString();
                    if (jobj["confid"] != null)
                        args.ConfId = jobj["confid"].ToString();
                }
            }
            catch (Exception ex)
            {
                args.status = 1;
                Global.log.Error("create video conf failed,the reason is:" + ex.Message);
            }
            return args;
        }

        public async Task<List<PublicMenuInfo>> GetPublicMenu(string account, string mobile)
        {
            return await Task.Run(() => RequestQueryPublicAccountMenu(mobile, account).MenuList);
        }

        /// <summary>
        /// 从服务器取群成员数，写入本地群信息
        /// </summary>
        public async Task InterUpdataChatroomMemberCount(string roomjid)
        {
            QueryChatroomMembersEventArgs arg = await Task.Run(() => RequestQueryChatroomMembers(roomjid));
            if (arg.status == 0)
            {
                ChatroomInfo info = new ChatroomInfo();
                info.RoomJID = roomjid;
                info.RoomName = Global.SQLiteClient.GetChatroomName(roomjid);
                info.MemberCount = arg.MemberList.Count;
                await Global.SQLiteClient.UpdateChatroom(info);
            }
        }

        //评论
        public CommentEntity AddComment(string feedId, string resType, long resId, string text, string parentId)
        {
            CommentEntity c = null;
            try
            {
                string url = string.Format(this.api2 + "/comment/addComment.json?phone={0}&source=windows&version=2.0.0&feedId={1}&resType={2}&resId={3}&content={4}&parentId={5}&publicKey=&sign=&isSign=true",
                    Global.CurrentUserName, feedId, resType, resId, Uri.EscapeDataString(text ?? ""), parentId);
                string response = this.GetResponse(url);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    JToken respjson = json["response"];
                    if (respjson != null && respjson["result"] != null && respjson["result"].ToString() == "0")
                    {
                        JToken comment = respjson["object"];
                        c = new CommentEntity();
                        c.Id = comment["id"].ToString();
                        c.Content = text;
                        c.FeedId = feedId;
                        c.ResType = resType;
                        c.ResId = resId;
                        c.ParentId = parentId;
                        c.Mobile = Global.CurrentUserName;
                        c.NickName = Global.CurrentNickName;
                        c.CreateTime = comment["createTime"] != null ? Convert.ToInt64(comment["createTime"]) : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error(string.Format("评论FeedId：{0}失败：{1}", feedId, ex.Message));
            }
            return c;
        }

        //删除评论
        public bool DelComment(string commentId)
        {
            return FeedRequest(string.Format(this.api2 + "/comment/delComment.json?phone={0}&source=windows&version=2.0.0&commentId={1}&publicKey=&sign=&isSign=true", Global.CurrentUserName, commentId));
        }

        //删除动态
        public bool DelFeedFollowers(string feedId)
        {
            return FeedRequest(string.Format(this.api2 + "/feed/delFeed.json?phone={0}&source=windows&version=2.0.0&feedId={1}&publicKey=&sign=&isSign=true", Global.CurrentUserName, feedId));
        }

        private bool FeedRequest(string url)
        {
            try
            {
                string response = this.GetResponse(url);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    return json["response"] != null && json["response"]["result"] != null && json["response"]["result"].ToString() == "0";
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("feed request " + url + " failed:" + ex.Message);
            }
            return false;
        }

        #region 返回结果
        public class RequestLoginEventArgs : EventArgs
        {
            public string username;
            public string mobile;
            public string sessionId;
            public string labels;
            public int isBinding;
            public int isUploadImage;
            public int Status;
            public string IMAccount;
            public string IMPassword;
            public string SIPAccount;
            public string SIPPassword;
            public string nickname;
        }

        public class CompanyContactUpdatingEventArgs : EventArgs
        {
            public int status;
            public string version;
            public string nowtime;
            public int sendnum;
            public string[] downloadList = new string[0];
            public long totalSize;
        }

        public class RequestNicknameEventArgs : EventArgs
        {
            public RequestNicknameEventArgs(string nickname, int status)
            {
                this.nickname = nickname;
                this.status = status;
            }
            public string nickname;
            public int status;
        }

        public class ChatRoomInfo
        {
            public string ChatroomID;
            public string ChatroomName;
            public string Owner;
            public int ChatroomSize;
            public int ChatroomType;
            public int MembersNumber;
        }

        public class GetAllChatroomEventArgs : EventArgs
        {
            public int status;
            public string desc;
            public List<ChatRoomInfo> List = new List<ChatRoomInfo>();
            public int Status;
            public List<ChatroomInfo> ChatroomList = new List<ChatroomInfo>();
            public string ErrorMsg;
        }

        public class DownloadPhotoEventArgs : EventArgs
        {
            public int Status = 1;
            public bool IsFind;
            public string UpdateTimestamp;
            public string Desc;
            public string filePath;
            public string PhotoType;
            public string PhotoContent;
        }

        public class AdverInfo
        {
            public string imageUrl;
            public string messageurl;
        }

        public class QueryAdverArgs
        {
            public int status = 1;
            public string desc;
            public string advertisement;
            public List<AdverInfo> AdverList = new List<AdverInfo>();
        }

        public class MainEnterEventArgs
        {
            public int status = 1;
            public string desc;
            public string enter_code;
            public string enter_name;
            public bool isAdmin;
        }

        public class PublicAccountInfo
        {
            public string ID;
            public string Name;
            public string Desc;
            public bool Reception;
            public bool Identify;
        }

        public class PublicAccountInfoEventArg
        {
            public int status = 1;
            public string desc;
            public PulicAccountInfo info = new PulicAccountInfo();
        }

        public class PublicAccountListEventArg
        {
            public int status = 1;
            public string desc;
            public List<PublicAccountInfo> List = new List<PublicAccountInfo>();
            public List<PulicAccountInfo> InfoList = new List<PulicAccountInfo>();
        }

        public class QueryPublicAccountMenuEventArgs
        {
            public int status = 1;
            public string desc;
            public List<PublicMenuInfo> MenuList = new List<PublicMenuInfo>();
        }

        public class RequestCreateChatroomEventArgs
        {
            public int Status = 1;
            public string Desc;
            public string RoomJid;
        }

        public class UpdateCheckedEventArgs
        {
            public int isUpdate;
            public string url;
            public string UpdateVersion;
            public string UpdateDesc;
        }

        public class QueryChatroomMembersEventArgs
        {
            public string RoomJid;
            public int status = 1;
            public List<ChatroomMemberInfo> MemberList = new List<ChatroomMemberInfo>();
        }

        public class VideoConfInfo
        {
            public string ConfId;
            public string ConfName;
            public string ConfNo;
        }

        public class VideoConf
        {
            public string confno;
            public string mode = "0";
            public int count;
            public List<VideoConfMember> MemberList = new List<VideoConfMember>();
        }

        public class VideoConfMember : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            private string _mobile;
            private string _id;
            private string _name;
            private bool _speak;
            private bool _floor;
            private ImageSource _imageSource;
            private double _uiWidth;
            private double _uiHeight;
            public string mobile { get { return _mobile; } set { _mobile = value; OnPropertyChanged("mobile"); } }
            public string id { get { return _id; } set { _id = value; OnPropertyChanged("id"); } }
            public string name { get { return _name; } set { _name = value; OnPropertyChanged("name"); } }
            public bool speak { get { return _speak; } set { _speak = value; OnPropertyChanged("speak"); } }
            public bool floor { get { return _floor; } set { _floor = value; OnPropertyChanged("floor"); } }
            public ImageSource ImageSource { get { return _imageSource; } set { _imageSource = value; OnPropertyChanged("ImageSource"); } }
            public double UIWidth { get { return _uiWidth; } set { _uiWidth = value; OnPropertyChanged("UIWidth"); } }
            public double UIHeight { get { return _uiHeight; } set { _uiHeight = value; OnPropertyChanged("UIHeight"); } }
        }

        public class QueryVideoConfArgs
        {
            public int status = 1;
            public string errorcode;
            public string errmsg;
            public List<VideoConfInfo> confInfo = new List<VideoConfInfo>();
            public VideoConf Conf = new VideoConf();
            public string RoomJid;
            public string Name;
            public string ConfId;
        }

        public class QueryVideoConfListArgs
        {
            public int status = 1;
            public List<VideoConfInfo> VideoList = new List<VideoConfInfo>();
            public List<VideoConf> ConfList = new List<VideoConf>();
        }

        public class QueryVideoConfModeArgs
        {
            public int status = 1;
            public VideoConfMode mode;
            public string errorCode;
            public string errmsg;
            public int data;
        }

        public class QueryPersonalAppListArgs
        {
            public int status = 1;
            public string enter_code;
            public string enter_name;
            public string emp_id;
            public List<AppInfo> AppList = new List<AppInfo>();
        }

        public class QueryAllAppListArgs
        {
            public int status = 1;
            public string msg_range;
            public string msg_total;
            public List<AppInfo> AppList = new List<AppInfo>();
        }

        public class RoleOp
        {
            public string enter_code;
            public string role_id;
            public string role_name;
            public string role_desc;
            public string emp_type;
        }

        public class PersonRole
        {
            public long RoleUserId;
            public long RoleId;
            public long UserId;
            public string LoginNo;
            public string NickName;
            public string OrgNo;
            public string RoleName;
            public string RoleDesc;
            public long CreateLong;
        }

        public class PersonRolelist
        {
            public string Status;
            public List<PersonRole> Rolelist = new List<PersonRole>();
            public int status = 1;
            public List<RoleOp> roleOpList = new List<RoleOp>();
        }

        public class QueryAppDetailInfoArgs
        {
            public int status = 1;
            public AppDetailInfo info = new AppDetailInfo();
        }

        public class VersionInfo
        {
            public string Appid { get; set; }
            public string Version { get; set; }
            public string Remark { get; set; }
            public string Update_time { get; set; }
            public string Update_content { get; set; }
        }

        public class VersionInfolist
        {
            public string Status;
            public List<VersionInfo> VersionInfos = new List<VersionInfo>();
        }

        public class QueryAppClassInfoArgs
        {
            public int status = 1;
            public int total;
            public int count;
            public List<AppClassInfo> ClassList = new List<AppClassInfo>();
        }

        public class CustomMessageInfo
        {
            public string remark;
            public string creator;
            public string cTime;
            public string message;
            public string file_name;
            public string file_path;
            public DateTime Time;
        }

        public class DeviceCustomInfoArgs
        {
            public int status = 1;
            public List<CustomMessageInfo> MessageInfo = new List<CustomMessageInfo>();
        }

        public class LaterMessageArgs
        {
            public int status;
        }

        public class VideoConfInviteArgs
        {
            public int status = 1;
            public string conf_pwd;
            public string conf_id;
            public string imageUrl;
            public string content;
            public string title;
        }

        public class QueryChatroomReadStatusArgs
        {
            public class ReadAccount
            {
                public string readName;
                public string readAccount;
                public string readTimestamp;
            }
            public class UnReadAccount
            {
                public string unReadName;
                public string unReadAccount;
            }
            public int status = 1;
            public string readCount;
            public string unReadCount;
            public List<ReadAccount> readAccountList = new List<ReadAccount>();
            public List<UnReadAccount> unReadAccountList = new List<UnReadAccount>();
            public List<string> readList = new List<string>();
            public List<string> unReadList = new List<string>();
            public List<string> UrgentList = new List<string>();
            public List<string> SendList = new List<string>();
        }

        public class MeetingImgInfo
        {
            public string url;
            public string mobile;
        }

        public class MeetingImgEventArg
        {
            public int status = 1;
            public string desc;
            public List<MeetingImgInfo> InfoList = new List<MeetingImgInfo>();
        }

        public class MyAccount
        {
            public string account;
            public string password;
        }

        public class RequestApi
        {
            public class MyParams
            {
                public string admin_user;
                public string room_jid;
                public string msg_id;
            }
            public string type;
            public string version;
            public string id;
            public MyAccount user;
            public MyParams data;
        }

        public class ReqUploadFile
        {
            public string account;
            public string appid;
            public byte[] data;
        }
        #endregion
    }

    public class OperatorAppArgs
    {
        public int status = 1;
        public int installStatus;
        public string transact_key;
    }

    public class AppGradeInfo
    {
        public class UserInfo
        {
            public string id;
            public string userid;
            public string appid;
            public string gradeValue;
            public string times;
        }
        public string status;
        public List<UserInfo> userlist = new List<UserInfo>();
        public string userGrade;
        public string userTimes;
        public string AppId;
        public string AvgGrade;
        public Dictionary<string, string> GradeMap = new Dictionary<string, string>();
    }

    public class DiscussInfo
    {
        public string Mobile { get; set; }
        public string AppId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string UserName { get; set; }
        public string CreateDate { get; set; }
        public string Content { get; set; }
        public int Grade { get; set; }
        public string Isanonymous { get; set; }
        public ImageSource BitmapPath { get; set; }
    }

    public class AppDiscussArge
    {
        public class DiscussInfo
        {
            public string id;
            public string appid;
            public string userid;
            public string username;
            public string mobile;
            public string discussInfo;
            public string discusstime;
        }
        public string status;
        public string Count;
        public List<DiscussInfo> discusslist = new List<DiscussInfo>();
        public int PageIndex;
        public int PageSize;
        public int PageCount;
        public int RecordeCount;
        public bool HasPreviousPage;
        public bool HasNextPage;
        public List<renrovia.DiscussInfo> DiscussInfos = new List<renrovia.DiscussInfo>();
    }

    public class PersonInfo
    {
        public string Name;
        public string Sex;
        public string Direction;
        public string JobTitle;
        public string WorkAddress;
        public string Email;
        public string Company;
        public string WeChat;
        public string QQ;
    }
}
