/*
 * Creates, opens and closes the per-user SQLite databases a desktop client uses to store its local
 * data. The databases hold avatars, company info, message-center records, chatrooms, room admins,
 * work accounts, app classes and apps. InitAvater and Init build a folder under Global.ResourceDir
 * for each area, one subfolder per Global.CurrentUserName, and open one connection per database
 * file, creating each table only when its file is new. UnInit closes the connections held in the
 * fields and hashtables and clears them. ReloadContact moves the company contact folder to a "(1)"
 * variant; UnZipCompanyContact extracts a zip into whichever folder is current and reopens it.
 * UpdateMessageRecord adds the FileName and FileState columns to every message database file in
 * one folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace renrovia
{
    public partial class MySQLiteClient
    {
        /// <summary>
        /// Each path below is a per-user folder built as ResourceDir + area folder +
        /// CurrentUserName and stays null until InitAvater or Init runs.
        /// </summary>
        private string CompanyContactPath;//企业通讯录存储路径
        private string PersonalContactPath;//个人通讯录存储路径
        private string HistoryPath;//消息存储路径
        /// <summary>
        /// Set only by InitAvater, not by Init, and kept without a trailing separator, so file
        /// names are appended with a leading backslash.
        /// </summary>
        private string AvaraterPath;//头像存储路径
        private string ChatroomPath;//聊天室数据存储路径
        private string GZAccountPath;//工作账号同步路径
        /// <summary>
        /// Unlike the folder paths above, appPath and appClassPath hold full .db3 file paths inside
        /// the same per-user AppClass folder.
        /// </summary>
        private String appPath;
        private string appClassPath; //应用分类

        /// <summary>
        /// Replaced by Init, ReloadContact and UnZipCompanyContact; each of these closes or
        /// overwrites the previous connection, so callers must not keep their own reference to it.
        /// </summary>
        private SQLiteConnection CompanyInfoSQL;//企业信息数据库
        private SQLiteConnection PersonalContactSQL;//个人通讯录数据库
        private SQLiteConnection MessageCenterSQL;//消息中心数据库
        /// <summary>
        /// Values are SQLiteConnection objects, filled elsewhere; UnInit closes every value and
        /// clears the table, and UnZipCompanyContact locks on this instance while it does the same.
        /// </summary>
        private Hashtable CompanyContactSQL = new Hashtable();//企业通讯录数据库——按组织ID分组——用Hashtable存储
        /// <summary>
        /// Closed and emptied by UnInit in the same way as CompanyContactSQL.
        /// </summary>
        private Hashtable HistorySQL = new Hashtable();//消息数据库——按用户账号（EnterCode）分组——用Hashtable存储
        private SQLiteConnection avaterSQL;//头像数据库
        private SQLiteConnection chatroomSQL;//聊天室数据库
        private SQLiteConnection chatroomAdminSQL;//聊天室管理员数据库
        /// <summary>
        /// Closed and emptied by UnInit; an exception while closing still leaves it cleared.
        /// </summary>
        private Hashtable chatroomMemberSQL = new Hashtable();//聊天室成员数据库——按聊天室id分组——用Hashtable存储
        private SQLiteConnection GZAccountSQL;//工作账号数据库
        private SQLiteConnection appClassSQL;//应用分类数据库
        private SQLiteConnection appSQL;//应用数据库

        /// <summary>
        /// Cleared by UnInit and UnZipCompanyContact, so any cached company list is dropped
        /// whenever the company database is closed or replaced.
        /// </summary>
        private List<CompanyInfo> _companyList = new List<CompanyInfo>();

        private object chatroomMutex = new object();
        private object adminAndAppMutex = new object();

        #region 公共方法
        /// <summary>
        /// Opens nothing; InitAvater and Init must run before any connection field is non-null.
        /// </summary>
        public MySQLiteClient()
        { }

        /// <summary>
        /// 初始化数据头像数据库
        /// </summary>
        /// <returns></returns>
        public async Task<bool> InitAvater()
        {
            var oncondir = Global.ResourceDir;//易信掌中云目录
            try
            {
                // Without this folder nothing below can be created, so a failure here ends the
                // method at once with false.
                if (!Directory.Exists(oncondir))
                {
                    Directory.CreateDirectory(oncondir);
                }
            }
            catch (Exception e)
            {
                Global.log.Error("create quadatec dir failed,the reason is:" + e.Message);
                return false;
            }

            //头像更新
            AvaraterPath = oncondir + "Avater";

            // AvaraterPath is a plain concatenation, so Global.ResourceDir must end with a
            // separator; with ResourceDir + "Avater" the database becomes ResourceDir +
            // "Avater\avater.db3".
            if (!Directory.Exists(AvaraterPath))
            {
                try
                {
                    Directory.CreateDirectory(AvaraterPath);
                }
                catch (Exception e)
                {
                    // A failure is only logged; the CreateFile call below then throws for the
                    // missing folder, and the outer catch returns false.
                    Global.log.Error("create avater dir failed,the reason is:" + e.Message);
                }
            }
            //avater.db3
            try
            {
                var avaterPath = AvaraterPath + @"\avater.db3";
                // The flag records whether the file was just made, so the table is created only in
                // a brand-new file; an existing file is opened as it is, and its schema is not
                // checked.
                var isCreated = false;
                if (!File.Exists(avaterPath))
                {
                    SQLiteConnection.CreateFile(avaterPath);
                    isCreated = true;
                }

                avaterSQL = new SQLiteConnection();
                SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                connstr.DataSource = avaterPath;
                avaterSQL.ConnectionString = connstr.ToString();
                avaterSQL.Open();
                using (SQLiteCommand cmdNew = new SQLiteCommand(avaterSQL))
                {
                    if (isCreated)
                    {
                        // Account is required; Path and TimeStamp are stored as text columns.
                        cmdNew.CommandText = "Create Table AvaterInfo(ID INTEGER PRIMARY KEY AUTOINCREMENT,Account varchar(50) NOT NULL,Path varchar(512) NOT NULL,TimeStamp varchar(50));";
                        cmdNew.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("init chatroom  sql failed,the reason is:" + e.Message);
                // On any failure the connection is closed and the field is set to null, so other
                // code sees null rather than a half-opened connection.
                if (avaterSQL != null)
                {
                    avaterSQL.Close();
                }
                avaterSQL = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 初始化数据库
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Init()
        {
            try
            {
                var oncondir = Global.ResourceDir;//易信掌中云目录
                // This is the only inner failure that returns at once; the later blocks all depend
                // on this folder.
                try
                {
                    if (!Directory.Exists(oncondir))
                    {
                        Directory.CreateDirectory(oncondir);
                    }
                }
                catch (Exception e)
                {
                    Global.log.Error("create quadatec dir failed,the reason is:" + e.Message);
                    return false;
                }

                // Each area folder is made once, and its per-user subfolder is made inside the
                // block that opens that area's database.
                var companyContactDir = oncondir + @"CompanyContact\";//企业通讯录文件夹目录
                if (!Directory.Exists(companyContactDir))
                {
                    try
                    {
                        Directory.CreateDirectory(companyContactDir);
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("create company contact dir failed,the reason is:" + e.Message);
                    }
                }
                try
                {
                    //删除旧的通讯录
                    var oldCompanyContactPath = companyContactDir + Global.CurrentUserName + "(1)";
                    // The "(1)" folder is where ReloadContact writes, so each Init deletes any
                    // reloaded contacts and switches CompanyContactPath back to the plain per-user
                    // folder.
                    CompanyContactPath = companyContactDir + Global.CurrentUserName;//企业通讯录路径(当前用户——用户名)
                    if (Directory.Exists(oldCompanyContactPath))
                    {
                        Directory.Delete(oldCompanyContactPath, true);
                    }

                    if (!Directory.Exists(CompanyContactPath))
                    {
                        Directory.CreateDirectory(CompanyContactPath);
                    }

                    var dbPath = CompanyContactPath + @"\company.db3";

                    // As in every block below, the CREATE TABLE runs only when CreateFile has just
                    // made an empty file.
                    var isNeed = false;
                    if (!File.Exists(dbPath))
                    {
                        SQLiteConnection.CreateFile(dbPath);
                        isNeed = true;
                    }

                    CompanyInfoSQL = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                    connstr.DataSource = dbPath;
                    CompanyInfoSQL.ConnectionString = connstr.ToString();
                    CompanyInfoSQL.Open();
                    if (isNeed)
                    {
                        using (SQLiteCommand cmdNew = new SQLiteCommand(CompanyInfoSQL))
                        {
                            cmdNew.CommandText = "Create Table CompanyInfo(ID INTEGER PRIMARY KEY AUTOINCREMENT,EnterCode varchar(256) NOT NULL,EnterName Text);";
                            cmdNew.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    // This catch only logs; CompanyInfoSQL keeps whatever value it had reached
                    // when the exception was thrown.
                    Global.log.Error("init company contact sql failed,the reason is:" + e.Message);
                }
                var personalContactDir = oncondir + @"PersonalContact\";//个人通讯录文件夹目录
                if (!Directory.Exists(personalContactDir))
                {
                    try
                    {
                        Directory.CreateDirectory(personalContactDir);
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("create personal contact dir failed,the reason is:" + e.Message);
                    }
                }
                // Only the folder is made here and no connection is opened. These lines sit
                // outside any inner try, so a failure jumps to the outer catch and skips every
                // database after this point.
                PersonalContactPath = personalContactDir + Global.CurrentUserName;//个人通讯录路径(当前用户——用户名)
                if (!Directory.Exists(PersonalContactPath))
                {
                    Directory.CreateDirectory(PersonalContactPath);
                }

                var historyDir = oncondir + @"History\";//消息历史记录
                if (!Directory.Exists(historyDir))
                {
                    try
                    {
                        Directory.CreateDirectory(historyDir);
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("create history dir failed,the reason is:" + e.Message);
                    }
                }
                try
                {
                    // Set before anything that can throw, so the path is valid even when opening
                    // the database fails.
                    HistoryPath = historyDir + Global.CurrentUserName;
                    if (!Directory.Exists(HistoryPath))
                    {
                        Directory.CreateDirectory(HistoryPath);
                    }

                    var dbPath = HistoryPath + @"\messageCenter.db3";
                    var isNeed = false;
                    if (!File.Exists(dbPath))
                    {
                        SQLiteConnection.CreateFile(dbPath);
                        isNeed = true;
                    }

                    MessageCenterSQL = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                    connstr.DataSource = dbPath;
                    MessageCenterSQL.ConnectionString = connstr.ToString();
                    MessageCenterSQL.Open();
                    if (isNeed)
                    {
                        using (SQLiteCommand cmdNew = new SQLiteCommand(MessageCenterSQL))
                        {
                            // One row per conversation, holding its last message, last time and
                            // unread count; Account is the only required column.
                            cmdNew.CommandText = "Create Table MessageCenterRecord(ID INTEGER PRIMARY KEY AUTOINCREMENT,Account varchar(512) NOT NULL,Type INTEGER,Name Text,lastMessage Text,lastTime varchar(128),EnterCode varchar(256),UnReadCount INTEGER);";
                            cmdNew.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    Global.log.Error("init history  sql failed,the reason is:" + e.Message);
                    // The failed connection is closed and set to null, so MessageCenterSQL is
                    // either open or null after Init.
                    if (MessageCenterSQL != null)
                    {
                        MessageCenterSQL.Close();
                    }
                    MessageCenterSQL = null;
                }

                //----添加聊天功能时增加以下数据库--begin-
                var chatroomDir = oncondir + @"Chatroom\";//聊天室文件夹
                if (!Directory.Exists(chatroomDir))
                {
                    try
                    {
                        Directory.CreateDirectory(chatroomDir);
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("create chatroom dir failed,the reason is:" + e.Message);
                    }
                }

                try
                {
                    // ChatroomPath is also used by the room-admin block below, which runs even if
                    // this block fails later.
                    ChatroomPath = chatroomDir + Global.CurrentUserName;
                    if (!Directory.Exists(ChatroomPath))
                    {
                        Directory.CreateDirectory(ChatroomPath);
                    }

                    var dbPath = ChatroomPath + @"\chatroom.db3";//聊天室数据库
                    //修改数据库结构，储存在原有的库中无法进行修改
                    #region 升级聊天室数据库
                    if (!Global.GetIsChatroomSQLUpdate(Global.CurrentUserName))
                    {
                        // The per-user flag makes this deletion happen once per user name. After
                        // SetIsChatroomSQLUpdate(true), later runs keep the file, and the fresh
                        // file gets the current ChatroomInfo schema below.
                        try
                        {
                            if (File.Exists(dbPath))
                            {
                                File.Delete(dbPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A second delete is tried after the first one fails; if that also
                            // throws, control goes to the chatroom catch, the flag stays false,
                            // and the deletion is tried again on the next Init.
                            File.Delete(dbPath);
                        }
                        //操作完成，将修改更新标志设为true
                        Global.SetIsChatroomSQLUpdate(Global.CurrentUserName, true);
                    }
                    #endregion

                    // The file is always absent after the one-time deletion above, so that run
                    // always creates the table.
                    var isNeed = false;
                    if (!File.Exists(dbPath))
                    {
                        SQLiteConnection.CreateFile(dbPath);
                        isNeed = true;
                    }

                    chatroomSQL = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                    connstr.DataSource = dbPath;
                    chatroomSQL.ConnectionString = connstr.ToString();
                    chatroomSQL.Open();
                    if (isNeed)
                    {
                        using (SQLiteCommand cmdNew = new SQLiteCommand(chatroomSQL))
                        {
                            cmdNew.CommandText = "Create Table ChatroomInfo(ID INTEGER PRIMARY KEY AUTOINCREMENT," +
                                "RoomJID varchar(512) NOT NULL,RoomName text,MemberCount INTEGER default(0),ModifyTime text);";
                            cmdNew.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    Global.log.Error("init chatroom  sql failed,the reason is:" + e.Message);
                    if (chatroomSQL != null)
                    {
                        chatroomSQL.Close();
                    }
                    chatroomSQL = null;
                }

                //创建或打开聊天室管理员数据库
                try
                {
                    // Stored next to chatroom.db3 but outside the one-time deletion, so an
                    // existing roomAdmin.db3 is kept as it is.
                    var chatroomAdminPath = ChatroomPath + @"\roomAdmin.db3";
                    var isNeed = false;
                    if (!File.Exists(chatroomAdminPath))
                    {
                        SQLiteConnection.CreateFile(chatroomAdminPath);
                        isNeed = true;
                    }

                    chatroomAdminSQL = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                    connstr.DataSource = chatroomAdminPath;
                    chatroomAdminSQL.ConnectionString = connstr.ToString();
                    chatroomAdminSQL.Open();
                    if (isNeed)
                    {
                        using (SQLiteCommand cmdNew = new SQLiteCommand(chatroomAdminSQL))
                        {
                            // AccountList keeps all admins of one room in a single text column,
                            // next to the RoomJID.
                            cmdNew.CommandText = "Create Table chatroomAdmin(ID INTEGER PRIMARY KEY AUTOINCREMENT," +
                                "RoomJID varchar(512) NOT NULL,AccountList text);";
                            cmdNew.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    Global.log.Error("init chatroom  sql failed,the reason is:" + e.Message);
                    if (chatroomAdminSQL != null)
                    {
                        chatroomAdminSQL.Close();
                    }
                    chatroomAdminSQL = null;
                }

                var gzAccountDir = oncondir + @"GZAccount\";//工作账号同步文件夹
                if (!Directory.Exists(gzAccountDir))
                {
                    try
                    {
                        Directory.CreateDirectory(gzAccountDir);
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("create gzAccount dir failed,the reason is:" + e.Message);
                    }
                }

                try
                {
                    // Same pattern as the other areas: a per-user folder, then gzAccount.db3 with
                    // its table created only when the file is new.
                    GZAccountPath = gzAccountDir + Global.CurrentUserName;
                    if (!Directory.Exists(GZAccountPath))
                    {
                        Directory.CreateDirectory(GZAccountPath);
                    }

                    var dbPath = GZAccountPath + @"\gzAccount.db3";
                    var isNeed = false;
                    if (!File.Exists(dbPath))
                    {
                        SQLiteConnection.CreateFile(dbPath);
                        isNeed = true;
                    }

                    GZAccountSQL = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                    connstr.DataSource = dbPath;
                    GZAccountSQL.ConnectionString = connstr.ToString();
                    GZAccountSQL.Open();
                    if (isNeed)
                    {
                        using (SQLiteCommand cmdNew = new SQLiteCommand(GZAccountSQL))
                        {
                            cmdNew.CommandText = "Create Table GZAccount(ID INTEGER PRIMARY KEY AUTOINCREMENT," +
                                "AccountID varchar(512) NOT NULL,Name text,Desc Text,IsAuth INTEGER default(0),IsReceive INTEGER default(0),isAttend INTEGER default(0));";
                            cmdNew.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    Global.log.Error("init gzAccount  sql failed,the reason is:" + e.Message);
                    if (GZAccountSQL != null)
                    {
                        GZAccountSQL.Close();
                    }
                    GZAccountSQL = null;
                }

                //应用分类数据库
                var appClassDir = oncondir + @"AppClass\";//应用分类文件夹
                if (!Directory.Exists(appClassDir))
                {
                    try
                    {
                        Directory.CreateDirectory(appClassDir);
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("create gzAccount dir failed,the reason is:" + e.Message);
                    }
                }

                try
                {
                    // appClass.db3 and app.db3 share this folder and this try block, so a failure
                    // while opening appClass.db3 also skips app.db3.
                    var currentAccountDir = appClassDir + Global.CurrentUserName;
                    if (!Directory.Exists(currentAccountDir))
                    {
                        Directory.CreateDirectory(currentAccountDir);
                    }
                    appClassPath = currentAccountDir + @"\appClass.db3";
                    appPath = currentAccountDir + @"\app.db3";

                    var isNeed = false;
                    if (!File.Exists(appClassPath))
                    {
                        SQLiteConnection.CreateFile(appClassPath);
                        isNeed = true;
                    }

                    appClassSQL = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                    connstr.DataSource = appClassPath;
                    appClassSQL.ConnectionString = connstr.ToString();
                    appClassSQL.Open();
                    if (isNeed)
                    {
                        using (SQLiteCommand cmdNew = new SQLiteCommand(appClassSQL))
                        {
                            cmdNew.CommandText = "Create Table AppClass(ID INTEGER PRIMARY KEY AUTOINCREMENT," +
                                "ClassID varchar(512) NOT NULL,ClassName text,LogoUrl Text,Level varchar(128),Code varchar(128),Priority varchar(128),Image text);";
                            cmdNew.ExecuteNonQuery();
                        }
                    }

                    //应用数据库
                    isNeed = false;
                    // Unlike appClass.db3, app.db3 also checks its schema when the file already
                    // exists, because its table gained a column later.
                    appSQL = new SQLiteConnection();
                    SQLiteConnectionStringBuilder connstr1 = new SQLiteConnectionStringBuilder();
                    if (!File.Exists(appPath))
                    {
                        SQLiteConnection.CreateFile(appPath);
                        isNeed = true;
                    }
                    else
                    {
                        // Counts schema rows for the App table whose CREATE text contains
                        // ",IsNeedUpdate". For example, a file without an App table, or with an
                        // App table lacking that column, gives 0 and is rebuilt; a current file
                        // gives 1 and is kept.
                        var sqlstr = "select count(1) from sqlite_master where tbl_name='App' and sql like '%,IsNeedUpdate%';";//把表中新加的字段IsNeedUpdate添加进入检查条件
                        connstr1.DataSource = appPath;
                        appSQL.ConnectionString = connstr1.ToString();
                        appSQL.Open();
                        SQLiteCommand cmd = new SQLiteCommand(appSQL);
                        cmd.CommandText = sqlstr;
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        var get = reader.Read();
                        // COUNT always returns one row, so Read succeeds and only the "0" result
                        // leads to a rebuild.
                        if (get && reader[0].ToString() == "0")
                        {

                            //清空旧的配置文件
                            reader.Close();
                            reader.Dispose();
                            // Reader, command and connection are all released before File.Delete,
                            // because SQLite keeps the file locked while they are open; the
                            // builder is cleared and its DataSource set again below.
                            connstr1.Clear();
                            cmd.Dispose();
                            appSQL.Close();
                            appSQL.Dispose();
                            // Deleting and recreating the file drops every stored app row; isNeed
                            // then makes the full App table be created again.
                            File.Delete(appPath);
                            SQLiteConnection.CreateFile(appPath);
                            isNeed = true;
                        }
                        else
                        {
                            // The up-to-date file is closed here and reopened through the new
                            // connection below, so both branches end at the same open code.
                            reader.Close();
                            cmd.Dispose();
                            appSQL.Close();
                        }
                    }
                    // A new connection replaces the one closed or disposed above; for a brand-new
                    // file this is the first connection opened on it.
                    appSQL = new SQLiteConnection();
                    connstr1.DataSource = appPath;
                    appSQL.ConnectionString = connstr1.ToString();
                    appSQL.Open();
                    if (isNeed)
                    {
                        using (SQLiteCommand cmdNew = new SQLiteCommand(appSQL))
                        {
                            // The column list includes IsNeedUpdate, so the check above passes on
                            // later runs and this file is not rebuilt again.
                            cmdNew.CommandText = "Create Table App(ID INTEGER PRIMARY KEY AUTOINCREMENT," +
                                "AppID varchar(512) NOT NULL,AppName text,AppType varchar(128),AppVersion varchar(128),AppLogo text,AppPublishTime varchar(128)," +
                                "AppAuthor text,AppRemarks text,AppDescUrl text,AppInstallURL text,AppLoadURL text,AppPackge text,Transact_Key text,Enter_Code varchar(128)," +
                                "Enter_Name varchar(128),Param text,CommParam text,AppClass1Name varchar(256),AppClass1Priority text,AppClass1Code text,AppClass2Name text," +
                                "AppClass2Priority text,AppClass2Code text,Priority text,Image text,AttrCode text,AttrName text,UpdateTime text,InstallStatus Integer default(0),type Integer defualt(0),Platform text," +
                                "IsNeedUpdate text,Download_times text,Grade text,AppSize text,Package_type text);";//添加“IsNeedUpdate”字段用来判断应用是否可以更新
                            cmdNew.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e)
                {
                    //数据库处理失败不能删除文件
                    Global.log.Error("init gzAccount  sql failed,the reason is:" + e.Message);
                    // Only appClassSQL is closed and set to null here; appSQL keeps the value it
                    // had reached when the exception was thrown.
                    if (appClassSQL != null)
                    {
                        appClassSQL.Close();
                    }
                    appClassSQL = null;
                }
            }
            catch (Exception e)
            {
                // Reached only by steps outside the inner blocks, such as the personal contact
                // folder; connections opened before the failure remain open.
                Global.log.Error("init sql file failed,the reason is:" + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 反初始化
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UnInit()
        {
            // Closes the three connection hashtables first, then the single connections. Each
            // table's catch still clears it, so after an exception in Close the table is empty
            // even though any later connections in it were not closed. avaterSQL belongs to
            // InitAvater and is not handled here.
            try
            {
                //企业通讯录数据库
                try
                {
                    // DictionaryEntry iteration over a Hashtable; values that are not
                    // SQLiteConnection become null through "as" and are skipped.
                    foreach (DictionaryEntry item in CompanyContactSQL)
                    {
                        var conn = item.Value as SQLiteConnection;
                        if (conn != null) conn.Close();
                    }
                    CompanyContactSQL.Clear();
                }
                catch (Exception e)
                {
                    CompanyContactSQL.Clear();
                }

                //消息中心
                try
                {
                    foreach (DictionaryEntry item in HistorySQL)
                    {
                        var conn = item.Value as SQLiteConnection;
                        if (conn != null) conn.Close();
                    }
                    HistorySQL.Clear();
                }
                catch (Exception e)
                {
                    HistorySQL.Clear();
                }
                //聊天室成员数据库
                try
                {
                    foreach (DictionaryEntry item in chatroomMemberSQL)
                    {
                        var conn = item.Value as SQLiteConnection;
                        if (conn != null) conn.Close();
                    }
                    chatroomMemberSQL.Clear();
                }
                catch (Exception e)
                {
                    chatroomMemberSQL.Clear();
                }

                // _companyList is cleared together with CompanyInfoSQL, because the list comes
                // from that database.
                if (CompanyInfoSQL != null) CompanyInfoSQL.Close();
                CompanyInfoSQL = null;
                _companyList.Clear();

                if (PersonalContactSQL != null) PersonalContactSQL.Close();
                PersonalContactSQL = null;

                // MessageCenterSQL and chatroomSQL are closed here but set to null only at the
                // end, so a throw in between leaves them non-null but closed.
                if (MessageCenterSQL != null) MessageCenterSQL.Close();
                if (chatroomSQL != null) chatroomSQL.Close();
                if (chatroomAdminSQL != null) chatroomAdminSQL.Close();
                chatroomAdminSQL = null;

                if (appClassSQL != null) appClassSQL.Close();
                appClassSQL = null;

                if (appSQL != null) appSQL.Close();
                appSQL = null;

                chatroomSQL = null;
                MessageCenterSQL = null;
            }
            catch (Exception e)
            {
                Global.log.Error("SQL client uninit failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }
        //更新联系人
        public void ReloadContact()
        {
            //删除旧的通讯录
            var oldCompanyContactPath = Global.ResourceDir + @"CompanyContact\" + Global.CurrentUserName + "(1)";
            // Despite the variable name, this is the new "(1)" folder, and CompanyContactPath
            // points to it before the try, so it stays switched even if the rebuild fails. The
            // next Init deletes this folder and switches back.
            CompanyContactPath = oldCompanyContactPath;//企业通讯录路径(当前用户——用户名)
            try
            {
                // The open connection is let go first, so the folder can be deleted and the reloaded files copied over it.
                if (CompanyInfoSQL != null) CompanyInfoSQL.Close();
                // The folder is always deleted and made again, so every reload starts from an
                // empty company folder.
                if (Directory.Exists(oldCompanyContactPath))
                {
                    Directory.Delete(oldCompanyContactPath, true);
                }
                Directory.CreateDirectory(oldCompanyContactPath);

                var dbPath = oldCompanyContactPath + @"\company.db3";

                // Right after the folder is recreated the file never exists, so isNeed is always
                // true here and a fresh CompanyInfo table is always created.
                var isNeed = false;
                if (!File.Exists(dbPath))
                {
                    SQLiteConnection.CreateFile(dbPath);
                    isNeed = true;
                }

                CompanyInfoSQL = new SQLiteConnection();
                SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                connstr.DataSource = dbPath;
                CompanyInfoSQL.ConnectionString = connstr.ToString();
                CompanyInfoSQL.Open();
                if (isNeed)
                {
                    using (SQLiteCommand cmdNew = new SQLiteCommand(CompanyInfoSQL))
                    {
                        cmdNew.CommandText = "Create Table CompanyInfo(ID INTEGER PRIMARY KEY AUTOINCREMENT,EnterCode varchar(256) NOT NULL,EnterName Text);";
                        cmdNew.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is only logged; callers get no result and cannot tell whether the
                // folder was rebuilt.
                Global.log.Error("reload company contact sql failed,the reason is:" + e.Message);
                return;
            }
        }

        /// <summary>
        /// 把下载的通讯录压缩包（company.db3 和各企业的数据库）解压到当前通讯录目录，再重新打开
        /// </summary>
        public bool UnZipCompanyContact(string zipFile)
        {
            // Extracts into CompanyContactPath as it stands, which is the plain folder after Init
            // or the "(1)" folder after ReloadContact. Returns false on any failure, which may
            // leave the company connections closed.
            try
            {
                // Locking on the hashtable keeps other code that locks the same instance from
                // using these connections while they are closed and removed. Open connections
                // would keep SQLite from letting the files be overwritten.
                lock (CompanyContactSQL)
                {
                    foreach (DictionaryEntry item in CompanyContactSQL)
                    {
                        var conn = item.Value as SQLiteConnection;
                        if (conn != null) conn.Close();
                    }
                    CompanyContactSQL.Clear();
                }
                // CompanyInfoSQL is closed outside the lock and is replaced below by the result of
                // InitSQL.
                if (CompanyInfoSQL != null) CompanyInfoSQL.Close();
                _companyList.Clear();
                // Each database goes where InitSQL opens it: CompanyContactPath + "\" + file name.
                using (var zip = System.IO.Compression.ZipFile.OpenRead(zipFile))
                {
                    foreach (var entry in zip.Entries)
                    {
                        // Directory entries in a zip have an empty Name, so only file entries are
                        // extracted.
                        if (entry.Name != "")
                        {
                            // Only the entry's file name is used, so folders inside the zip are
                            // flattened. Two entries with the same name in different folders
                            // overwrite each other, and overwrite=true also replaces any existing
                            // database of that name.
                            System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, CompanyContactPath + @"\" + entry.Name, true);
                        }
                    }
                }
                // The connection is reopened on the extracted company.db3.
                CompanyInfoSQL = InitSQL(CompanyContactPath, "company", SQLType.CompanyInfo);
            }
            catch (Exception e)
            {
                // An exception during extraction leaves the company databases closed and the
                // hashtable empty until a later reload or Init.
                Global.log.Error("unzip company contact failed,the reason is:" + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 更新消息日志，新增加了FileName字段，原有数据库中消息日志无此字段，需要添加。
        /// </summary>
        /// <param name="info"></param>
        private void UpdateMessageRecord(FileSystemInfo info)
        {
            // A missing path or a plain file is ignored silently, so callers can pass any
            // FileSystemInfo.
            if (!info.Exists)
            {
                return;
            }
            DirectoryInfo dirInfo = info as DirectoryInfo;
            //不是目录 
            if (dirInfo == null)
            {
                return;
            }
            // Only the direct children are scanned; subfolders are not visited.
            FileSystemInfo[] files = dirInfo.GetFileSystemInfos();
            foreach (var file in files)
            {
                // Every regular file is opened as a SQLite database; a file that is not one fails
                // inside the try and is skipped.
                FileInfo fi = file as FileInfo;
                //是文件 
                if (fi != null)
                {

                    try
                    {

                        var msgSQL = new System.Data.SQLite.SQLiteConnection();
                        System.Data.SQLite.SQLiteConnectionStringBuilder connstr = new System.Data.SQLite.SQLiteConnectionStringBuilder();
                        connstr.DataSource = fi.FullName;
                        msgSQL.ConnectionString = connstr.ToString();
                        msgSQL.Open();
                        using (var cmdNew = new SQLiteCommand(msgSQL))
                        {
                            // The columns are added only to files that contain a MessageRecord
                            // table.
                            cmdNew.CommandText = "SELECT COUNT(*) FROM sqlite_master where type='table' and name='MessageRecord';";
                            var result = Convert.ToInt32(cmdNew.ExecuteScalar());
                            // With the table present, FileName is added first and FileState is
                            // added by the ExecuteNonQuery after this block. When the table is
                            // absent, that call runs the count query again and nothing changes.
                            // Adding a column that already exists throws, so a second run on the
                            // same file ends in the catch.
                            if (1 == result)
                            {
                                cmdNew.CommandText = "Alter Table MessageRecord add FileName varchar(512)";
                                cmdNew.ExecuteNonQuery();
                                cmdNew.CommandText = "Alter Table MessageRecord add FileState INTEGER";
                            }
                            cmdNew.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        Global.log.Equals(e.Message);
                    }

                }
            }
        }
        #endregion
    }
}
