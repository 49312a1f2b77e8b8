/*
 * Holds the app's process-wide state as static members: shared service objects, the logged-in
 * session, settings, cached lists, and helper methods for text, files, downloaded chat records and
 * lookups. Values under the settings region are re-read from the application configuration on
 * every access. The on/off preferences are stored as strings through the private config object and
 * read back by comparing with bool.TrueString. Chat records are handled in a fixed order:
 * ParseRecordFile writes each line through SQLiteClient, and DeleteRecordFile removes the
 * extracted folder and the archive.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using renrovia.BaseClass;
using renrovia.Direction;

namespace renrovia
{
    /// <summary>
    /// 全局变量（非界面部分）；页面、窗口和界面方法在 Global.UI.cs
    /// </summary>
    public partial class Global
    {
        public enum CompanyVersion { CYMERA, OBNORIO, CallaZo, WELLERA }

        #region 服务
        /// <summary>
        /// These service objects are created once, when the class is first used, and every caller
        /// shares the same instances.
        /// </summary>
        public static LogHelper log = new LogHelper();
        public static MyHttpClient HttpClient = new MyHttpClient();
        public static MySQLiteClient SQLiteClient = new MySQLiteClient();
        public static MessageListener messageListener = new MessageListener();
        /// <summary>
        /// This field is private, so per-user and on/off settings are reached only through the
        /// accessor methods and properties below.
        /// </summary>
        private static MyConfig config = new MyConfig();
        #endregion

        #region 会话
        /// <summary>
        /// These are plain static fields. They start as null until assigned, and every reader sees
        /// the last value written.
        /// </summary>
        public static string CurrentUserName;
        public static string CurrentPassword;
        public static string CurrentNickName;
        public static string CurrentEnterCode;
        public static string CurrentEnterName;
        public static string IMAccount;
        public static string IMPassword;
        public static string ResourceKey = "pc";
        //同一个登录用户的其它叫法
        public static string mobile { get { return CurrentUserName; } }
        public static string UserName { get { return CurrentUserName; } }
        public static string enterprisecode { get { return CurrentEnterCode; } }
        /// <summary>
        /// Each read builds a new SessionUser, which copies the session fields as they are at that
        /// moment. A later change to CurrentUserName does not reach an object already obtained.
        /// currentUser and Login also create a fresh object on every read.
        /// </summary>
        public static SessionUser user { get { return new SessionUser(); } }
        public static SessionUser currentUser { get { return user; } }
        public static SessionUser Login { get { return user; } }
        #endregion

        #region 配置
        public static CompanyVersion AppVersion = CompanyVersion.CYMERA;
        public static string APPTitle = "Quadatec";
        /// <summary>
        /// The trailing backslash is required because DbConfig and downloadPhotoApp append file and
        /// folder names straight onto this path.
        /// </summary>
        public static string ResourceDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Quadatec\\";
        /// <summary>
        /// Unlike ResourceDir, this path has its trailing backslash trimmed, so callers must add a
        /// separator before a file name.
        /// </summary>
        public static string startPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        public static string replaceKey = "{param}";
        public static string KEY = "TRIPLEDES_KEY_PLACEHOLDER";
        public static string SYNCCOMPANYGRACE = "通讯录同步失败，稍后重试";
        /// <summary>
        /// Each getter looks up AppSettings again on every read. A key missing from the
        /// configuration yields null.
        /// </summary>
        public static string APPID { get { return Setting("APPID"); } }
        public static string YXDomain { get { return Setting("YXDomain"); } }
        public static string domain { get { return Setting("domain"); } }
        public static string Configuration { get { return Setting("Configuration"); } }
        public static string UrgeMessageConfiguration { get { return Setting("UrgeMessageConfiguration"); } }
        public static string userAvatarHost { get { return Setting("userAvatarHost"); } }
        public static string userAvatarUrl { get { return Setting("userAvatarUrl"); } }
        public static string SynAppCounts { get { return Setting("SynAppCounts"); } }
        public static string DbConfig { get { return "Data Source=" + ResourceDir + "config.db3"; } }
        public static string downloadPhotoApp { get { return ResourceDir + "avaterImage\\"; } }
        #endregion

        #region 状态
        /// <summary>
        /// The timestamp is kept as a string and starts at "0".
        /// </summary>
        public static string LastCompanyContactUpdateTime = "0";
        public static string PcLaterLoginTime;
        public static string CutHideMainwindow = "false";
        public static string AppStore;
        public static string isIEWbrowser;
        public static bool Login_state;
        public static bool IsReloadContact;
        public static bool reloadAgain;
        public static bool DownloadExit;
        public static bool forceInitApp;
        public static bool bAdministrator;
        public static int VideoConfDescState;
        /// <summary>
        /// The value is stored as the text "True" or "False". On read, only an exact "True" counts
        /// as set, so a missing key, or "true" in lowercase, reads as false.
        /// </summary>
        public static bool NotExitTip { get { return GetBool("NotExitTip"); } set { config.SetValue("NotExitTip", value.ToString()); } }
        public static bool NotShowInTaskBar { get { return GetBool("NotShowInTaskBar"); } set { config.SetValue("NotShowInTaskBar", value.ToString()); } }
        public static bool AutoStartUp { get { return GetBool("AutoStartUp"); } set { config.SetValue("AutoStartUp", value.ToString()); } }
        public static bool Shortcuts { get { return GetBool("Shortcuts"); } set { config.SetValue("Shortcuts", value.ToString()); } }
        public static bool CutScreen { get { return GetBool("CutScreen"); } set { config.SetValue("CutScreen", value.ToString()); } }
        #endregion

        #region 集合
        //ContactData 含 WPF 类型的字段，列表在首次使用时创建
        private static List<ContactData> allContact, publicAccountList;
        /// <summary>
        /// The list is created on first access and the same instance is returned after that, so
        /// items added through one reference are visible through every other.
        /// </summary>
        public static List<ContactData> AllContact { get { return allContact ?? (allContact = new List<ContactData>()); } }
        public static ContactData CurrentDoubleTalkContact;
        public static List<ContactData> PublicAccountList { get { return publicAccountList ?? (publicAccountList = new List<ContactData>()); } }
        public static List<PulicAccountInfo> PublicAccountInfoList = new List<PulicAccountInfo>();
        public static List<HideList> hideContactslist;
        public static Dictionary<string, string> spaceDic = new Dictionary<string, string>();
        public static List<string> ownAppParams = new List<string>();
        public static List<Locaddress> countrylist = new List<Locaddress>();
        public static List<Locaddress> provincelist = new List<Locaddress>();
        public static List<Locaddress> citylist = new List<Locaddress>();
        public static List<Locaddress> arealist = new List<Locaddress>();
        public static List<LocationInfo> provinceList = new List<LocationInfo>();
        public static Dictionary<string, List<LocationInfo>> cityList = new Dictionary<string, List<LocationInfo>>();
        public static Dictionary<int, string> parendDic = new Dictionary<int, string>();
        public static Dictionary<int, Dictionary<int, string>> childDic = new Dictionary<int, Dictionary<int, string>>();
        /// <summary>
        /// The list is computed once at class initialisation. It holds 60 entries running down from
        /// the current year: Y, Y-1, … Y-59. It is not refreshed if the process keeps running into
        /// a new year.
        /// </summary>
        public static List<string> yearstart = Enumerable.Range(0, 60).Select(i => (DateTime.Now.Year - i).ToString()).ToList();
        #endregion

        #region 用户配置
        /// <summary>
        /// Settings are kept per user name. As with GetBool, only the exact text "True" returns
        /// true.
        /// </summary>
        public static bool GetIsAutoLogin(string user) { return config.GetSubValue(user, "IsAutoLogin") == bool.TrueString; }
        public static void SetIsAutoLogin(string user, bool value) { config.SetSubValue(user, "IsAutoLogin", value.ToString()); }
        public static bool GetIsAutoAccept(string user) { return config.GetSubValue(user, "IsAutoAccept") == bool.TrueString; }
        public static void SetIsAutoAccept(string user, bool value) { config.SetSubValue(user, "IsAutoAccept", value.ToString()); }
        public static bool GetIsChatroomSQLUpdate(string user) { return config.GetSubValue(user, "IsChatroomSQLUpdate") == bool.TrueString; }
        public static void SetIsChatroomSQLUpdate(string user, bool value) { config.SetSubValue(user, "IsChatroomSQLUpdate", value.ToString()); }

        private static bool GetBool(string key) { return config.GetValue(key) == bool.TrueString; }
        /// <summary>
        /// Returns null for a key that is not in AppSettings.
        /// </summary>
        private static string Setting(string key) { return ConfigurationManager.AppSettings[key]; }
        #endregion

        #region Win32
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateWindowEx(int dwExStyle, string lpszClassName, string lpszWindowName, int style, int x, int y, int width, int height, IntPtr hwndParent, IntPtr hMenu, IntPtr hInst, [MarshalAs(UnmanagedType.AsAny)] object pvParam);
        [DllImport("user32.dll")]
        public static extern bool DestroyWindow(IntPtr hwnd);
        [DllImport("winmm.dll")]
        public static extern int waveInGetNumDevs();
        [DllImport("winmm.dll")]
        public static extern int waveOutGetNumDevs();
        #endregion

        #region 文本与加密
        public static string AESEncode(string str)
        {
            // The result comes from Encrypt on a new YXDES instance created for each call.
            return new YXDES().Encrypt(str);
        }

        public static string GenerateNonce()
        {
            // The "N" format gives 32 lowercase hex digits with no hyphens.
            // MessageListener.GetMessageID produces IDs in the same format.
            return Guid.NewGuid().ToString("N");
        }

        public static string GetContent(string msg)
        {
            // Returns the message unchanged.
            return msg;
        }

        /// <summary>
        /// Writes each '&amp;' that starts no XML entity as "&amp;amp;", so link markup whose URL joins its
        /// parameters with bare ampersands parses, and the parser gives the ampersands back.
        /// </summary>
        public static string EscapeBareAmpersands(string markup)
        {
            // Example: "a?x=1&y=2&amp;z" becomes "a?x=1&amp;y=2&amp;z". Only the five predefined
            // entities and numeric references are left alone, so "&nbsp;" is escaped too.
            return System.Text.RegularExpressions.Regex.Replace(markup, "&(?!(amp|lt|gt|quot|apos|#[0-9]+|#x[0-9a-fA-F]+);)", "&amp;");
        }
        #endregion

        #region 文件
        public static long file_size(string path)
        {
            // FileInfo.Length throws if the file does not exist.
            return new FileInfo(path).Length;
        }

        public static void LoadFlie(string path, Uri uri)
        {
            try
            {
                // The download is synchronous. On failure the error is only logged and the method
                // returns normally, so the caller cannot tell it failed. The arguments are in the
                // reverse order of DownloadFile's.
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(uri, path);
                }
            }
            catch (Exception ex)
            {
                log.Error("下载文件异常：" + ex.Message);
            }
        }

        public static byte[] GetBytes(FileStream fileStream)
        {
            // The buffer is sized to the whole stream, but reading starts at the stream's current
            // position. If that position is not 0, the trailing bytes stay zero.
            byte[] readByte = new byte[fileStream.Length];
            int start = 0;
            int readLength;
            // A single Read may return fewer bytes than asked for, so the loop keeps going until
            // the buffer is full or Read returns 0. For example, a 10-byte file might arrive as 4
            // bytes and then 6.
            while (start < readByte.Length && (readLength = fileStream.Read(readByte, start, readByte.Length - start)) > 0)
            {
                start += readLength;
            }
            return readByte;
        }

        public static void UnZipFile(string zipFile, string dir)
        {
            // No file filter is passed, and the archive is extracted into dir.
            new FastZip().ExtractZip(zipFile, dir, null);
        }

        /// <summary>
        /// 解析下载的聊天记录：每行一条消息，"发送时间|UID|发送方|接收方或群|内容"，
        /// 文件路径含 group 的是群消息
        /// </summary>
        public static void ParseRecordFile(string dir)
        {
            // Files are read recursively under dir. The "group" test is made case-insensitively on
            // the full path, so a folder name containing it also marks its files as group
            // messages.
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                bool group = file.ToLower().Contains("group");
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    // The split is capped at 5 parts, so any '|' inside the content stays in the
                    // fifth field. Lines with fewer than 5 fields are skipped.
                    string[] message = line.Split(new[] { '|' }, 5);
                    if (message.Length < 5) continue;
                    // Wait blocks on each write, so messages are stored one at a time and in file
                    // order. A failed write surfaces as an AggregateException that stops the whole
                    // parse.
                    SQLiteClient.UpdateMessage(message, group).Wait();
                }
            }
        }

        public static void DeleteRecordFile(string dir, string zipFile)
        {
            // Each delete runs only if its target exists, so calling this twice, or before
            // extraction, does not throw.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            if (File.Exists(zipFile)) File.Delete(zipFile);
        }
        #endregion

        #region 查询
        public static string DefaultWebBrowserFilePath()
        {
            try
            {
                // This reads the default value of the http open command. If the key is missing,
                // the null dereference is caught below and an empty string is returned.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
                {
                    string command = key.GetValue("").ToString();
                    // The text is cut just after ".exe" and the quotes are trimmed. For example,
                    // "\"X:\\dir\\b.exe\" \"%1\"" becomes X:\dir\b.exe.
                    return command.Substring(0, command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) + 4).Trim('"');
                }
            }
            catch (Exception ex)
            {
                log.Error("读取默认浏览器异常：" + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// 与 ContactData.GetContactList 的隐藏规则相同
        /// </summary>
        public static bool IsHide(CompanyContact contact)
        {
            // Only the first hide entry for the contact's enterprise is used. With no hide list or
            // no entry, the contact is shown.
            var hideitem = hideContactslist == null ? null : hideContactslist.FirstOrDefault(e => e.EnterId == contact.EnterCode);
            if (hideitem == null || hideitem.List == null) return false;
            // A Type 1 contact is matched by its own node ID, and any other contact by its
            // parent's.
            string nodeId = contact.Type == 1 ? contact.NodeID : contact.ParentID;
            var info = hideitem.List.FirstOrDefault(d => d.NodeId.ToString() == nodeId);
            if (info == null) return false;
            // NodeType 0 hides everything in the node. NodeType 1 hides only the contact whose
            // mobile matches. NodeType 2 hides every Type 2 contact except the one whose mobile
            // matches.
            return info.NodeType == 0 || (info.NodeType == 1 && info.Mobile == contact.Mobile)
                || (info.NodeType == 2 && contact.Type == 2 && info.Mobile != contact.Mobile);
        }

        /// <summary>
        /// 学历：键为下拉框序号
        /// </summary>
        public static Dictionary<string, string> GetDegree()
        {
            string[] names = { "博士", "硕士", "本科", "大专", "高中", "其他" };
            // The keys are the indexes "0" through "5", in the order of the array above.
            return names.Select((name, i) => new { name, i }).ToDictionary(x => x.i.ToString(), x => x.name);
        }

        public static List<string> GetYearEnd()
        {
            // The fixed first label comes before the 60 years, so the end-year list has 61
            // entries.
            return new[] { "至今" }.Concat(yearstart).ToList();
        }
        #endregion

        /// <summary>
        /// 登录用户（user / currentUser / Login 三种叫法）
        /// </summary>
        public class SessionUser
        {
            /// <summary>
            /// The field initialisers copy the session values when the object is constructed, not
            /// when they are read.
            /// </summary>
            public string account = CurrentUserName;
            public string password = CurrentPassword;
            public string labels = CurrentNickName;
            public string appid = APPID;
            public string Account { get { return account; } }
        }

        public class MessageListener
        {
            public string GetMessageID()
            {
                return Guid.NewGuid().ToString("N");
            }
        }
    }
}
