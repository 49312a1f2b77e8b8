using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Configuration;
using System.Xml;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using System.Xml.Linq;
using System.Data.SqlTypes;

namespace renrovia
{
    public partial class MyHttpClient
    {
        /// <summary>
        /// Asks the JKPT service for one application's details and returns them in a
        /// QueryAppDetailInfoArgs. Every reply field is copied as text into
        /// queryAppDetailInfoArgs.info only when its key is present, so a field the server omits
        /// keeps whatever value the info object was created with. The method contains no await, so
        /// the HTTP round trip runs on the caller's thread and the returned task is already
        /// complete when the caller receives it.
        /// </summary>
        public async Task<QueryAppDetailInfoArgs> RequestQueryAppDetail(string appid)
        {
            // Created before the try so the caller gets an object back, filled as far as parsing
            // got, even when the request or the parsing throws.
            QueryAppDetailInfoArgs queryAppDetailInfoArgs = new QueryAppDetailInfoArgs();
            try
            {
                string id = "";
                // Post-increments the shared request counter inside the lock so two calls going
                // through this lock get different ids: with this.id at 7, this request is sent
                // with "7" and the next caller gets "8". Most methods below repeat this pattern.
                lock (this.mutex)
                {
                    int num = this.id;
                    this.id = num + 1;
                    id = num.ToString();
                }
                StringBuilder stringBuilder = new StringBuilder();
                StringWriter textWriter = new StringWriter(stringBuilder);
                // Writes an indented JSON object in the order version, id, type, action, app_id,
                // for example
                // {"version":"1.0","id":"7","type":"get_app_detail","action":"request","app_id":"<appid>"}.
                // The string is read from the builder only after this block has disposed the
                // writer.
                using (JsonWriter jsonWriter = (JsonWriter)new JsonTextWriter((TextWriter)textWriter))
                {
                    jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("version");
                    jsonWriter.WriteValue("1.0");
                    jsonWriter.WritePropertyName("id");
                    jsonWriter.WriteValue(id);
                    jsonWriter.WritePropertyName("type");
                    jsonWriter.WriteValue("get_app_detail");
                    jsonWriter.WritePropertyName("action");
                    jsonWriter.WriteValue("request");
                    jsonWriter.WritePropertyName("app_id");
                    jsonWriter.WriteValue(appid);
                    jsonWriter.WriteEndObject();
                }
                string data = stringBuilder.ToString();
                textWriter.Close();
                // string.Format fills JKPTService with the request type as the first argument and
                // Version as the second.
                string url = string.Format(JKPTService, "get_app_detail", Version);
                string HttpResultStr = GetHttpResponseSync(url, data);
                // A null or empty reply skips parsing entirely. The object is returned as
                // constructed, with no status set here and nothing logged.
                if (!string.IsNullOrEmpty(HttpResultStr))
                {
                    // JObject.Parse throws on anything that is not a JSON object, such as an HTML
                    // error page. That exception lands in the catch below and yields status 1.
                    JObject jo = JObject.Parse(HttpResultStr);
                    // int.Parse runs on the text of status, so a JSON number 0 and the string "0"
                    // both give 0. A non-numeric value throws, ending parsing with status 1 and
                    // leaving every later field unset.
                    if (jo["status"] != null)
                        queryAppDetailInfoArgs.status = int.Parse(jo["status"].ToString());
                    // Each optional field follows the same rule: it is copied through ToString
                    // only if the key exists. Numbers therefore arrive as their text (a JSON 1024
                    // becomes "1024"), and a JSON null, being present, becomes an empty string.
                    if (jo["app_id"] != null)
                        queryAppDetailInfoArgs.info.AppID = jo["app_id"].ToString();
                    if (jo["appkey"] != null)
                        queryAppDetailInfoArgs.info.Appkey = jo["appkey"].ToString();
                    if (jo["logo"] != null)
                        queryAppDetailInfoArgs.info.Logo = jo["logo"].ToString();
                    if (jo["platform"] != null)
                        queryAppDetailInfoArgs.info.Platform = jo["platform"].ToString();
                    if (jo["load_url"] != null)
                        queryAppDetailInfoArgs.info.Load_url = jo["load_url"].ToString();
                    if (jo["install_url"] != null)
                        queryAppDetailInfoArgs.info.Install_url = jo["install_url"].ToString();
                    if (jo["required"] != null)
                        queryAppDetailInfoArgs.info.Required = jo["required"].ToString();
                    if (jo["copyright"] != null)
                        queryAppDetailInfoArgs.info.CopyRight = jo["copyright"].ToString();
                    if (jo["app_name"] != null)
                        queryAppDetailInfoArgs.info.AppName = jo["app_name"].ToString();
                    if (jo["app_desc"] != null)
                        queryAppDetailInfoArgs.info.AppDesc = jo["app_desc"].ToString();
                    if (jo["app_level"] != null)
                        queryAppDetailInfoArgs.info.AppLevel = jo["app_level"].ToString();
                    if (jo["recommend"] != null)
                        queryAppDetailInfoArgs.info.Recommand = jo["recommend"].ToString();
                    if (jo["packagename"] != null)
                        queryAppDetailInfoArgs.info.Packagename = jo["packagename"].ToString();
                    if (jo["lang"] != null)
                        queryAppDetailInfoArgs.info.Lang = jo["lang"].ToString();
                    if (jo["fee_type"] != null)
                        queryAppDetailInfoArgs.info.Fee_type = jo["fee_type"].ToString();
                    if (jo["remark"] != null)
                        queryAppDetailInfoArgs.info.Remark = jo["remark"].ToString();
                    if (jo["price"] != null)
                        queryAppDetailInfoArgs.info.Price = jo["price"].ToString();
                    if (jo["price_suf"] != null)
                        queryAppDetailInfoArgs.info.Price_suf = jo["price_suf"].ToString();
                    if (jo["app_version"] != null)
                        queryAppDetailInfoArgs.info.App_version = jo["app_version"].ToString();
                    if (jo["pricetype"] != null)
                        queryAppDetailInfoArgs.info.PriceType = jo["pricetype"].ToString();
                    if (jo["orderNum"] != null)
                        queryAppDetailInfoArgs.info.OrderNum = jo["orderNum"].ToString();
                    if (jo["download_times"] != null)
                        queryAppDetailInfoArgs.info.DownloadTimes = jo["download_times"].ToString();
                    if (jo["grade"] != null)
                        queryAppDetailInfoArgs.info.Grade = jo["grade"].ToString();
                    if (jo["region"] != null)
                        queryAppDetailInfoArgs.info.Region = jo["region"].ToString();
                    if (jo["appSize"] != null)
                        queryAppDetailInfoArgs.info.AppSize = jo["appSize"].ToString();
                    if (jo["update_time"] != null)
                        queryAppDetailInfoArgs.info.Update_time = jo["update_time"].ToString();
                    if (jo["developer"] != null)
                        queryAppDetailInfoArgs.info.Developer = jo["developer"].ToString();
                    if (jo["developername"] != null)
                        queryAppDetailInfoArgs.info.Developername = jo["developername"].ToString();
                    if (jo["developer_url"] != null)
                        queryAppDetailInfoArgs.info.Developer_url = jo["developer_url"].ToString();
                    if (jo["app_class"] != null)
                        queryAppDetailInfoArgs.info.App_class = jo["app_class"].ToString();
                    if (jo["age_limit"] != null)
                        queryAppDetailInfoArgs.info.Age_limit = jo["age_limit"].ToString();
                    if (jo["compatibility"] != null)
                        queryAppDetailInfoArgs.info.Compatibility = jo["compatibility"].ToString();
                    // family_share is turned into display text from the WPF application resources.
                    // Only the exact text "1" maps to the Yes resource; any other value, such as
                    // 0, "true" or an empty string, maps to No. FindResource throws when the key
                    // is not defined, which sends the whole method to the catch with status 1.
                    if (jo["family_share"] != null)
                    {
                        if (jo["family_share"].ToString() == "1")
                        {
                            queryAppDetailInfoArgs.info.Family_share = Application.Current.FindResource("Yes").ToString();
                        }
                        else 
                        {
                            queryAppDetailInfoArgs.info.Family_share = Application.Current.FindResource("No").ToString();
                        }
                    }
                        
                    if (jo["duration"] != null)
                        queryAppDetailInfoArgs.info.Duration = jo["duration"].ToString();
                    if (jo["package_type"] != null)
                        queryAppDetailInfoArgs.info.Package_type = jo["package_type"].ToString();
                    if (jo["browser"] != null)
                        queryAppDetailInfoArgs.info.Browser = jo["browser"].ToString();
                    // Screenshots arrive as an array of objects. JArray.Parse throws if
                    // screenimglist is not an array, and the outer handler catches that, so status
                    // becomes 1 even though the scalar fields above are already filled.
                    if (jo["screenimglist"] != null)
                    {
                        JArray scr = JArray.Parse(jo["screenimglist"].ToString());
                        for (int i = 0; i < scr.Count(); i++)
                        {
                            // Per-entry guard: an entry that is not an object is skipped silently,
                            // and the remaining screenshots are still read.
                            try
                            {
                                JObject sim = JObject.Parse(scr[i].ToString());
                                AppDetailInfo.ScreenImage screenImage = new AppDetailInfo.ScreenImage();
                                if (sim["screenimgid"] != null)
                                {
                                    screenImage.id = sim["screenimgid"].ToString();
                                }
                                if (sim["screenimgurl"] != null)
                                {
                                    screenImage.url = sim["screenimgurl"].ToString();
                                }
                                // An entry is added even when it has neither screenimgid nor
                                // screenimgurl, leaving both members at their defaults.
                                // ScreenImageList must already exist on info, since nothing here
                                // creates it.
                                queryAppDetailInfoArgs.info.ScreenImageList.Add(screenImage);
                            }
                            catch (Exception E)
                            {

                            }
                        }
                    }

                }
            }
            catch(Exception E)
            {
                // Any exception from the request, the parsing or a resource lookup ends here.
                // status becomes 1 and only the message is logged, not the stack trace. Fields
                // filled before the failure remain in the returned object.
                queryAppDetailInfoArgs.status = 1;
                Global.log.Error("query app details failed,the reason is:" + E.Message);
            }
            return queryAppDetailInfoArgs;
        }

        /// <summary>
        /// Fetches an application's version history from the JKPT service. The body is built as a
        /// JObject, and the app key is appid rather than app_id. Only a reply whose status is the
        /// text "0" is read; any other status leaves the returned object exactly as constructed.
        /// Like the detail query, it does not await, so the request completes before the task is
        /// returned.
        /// </summary>
        public async Task<VersionInfolist> RequestQueryVersionInfos(string appid)
        {
            VersionInfolist versionInfolist = new VersionInfolist();
            string id = "";
            string HttpResultStr = string.Empty;
            lock (this.mutex)
            {
                int num = this.id;
                this.id = num + 1;
                id = num.ToString();
            }
            JObject data = new JObject();
            data.Add("version", "1.0");
            data.Add("id", id);
            data.Add("type", "get_app_version_info");
            data.Add("action", "request");
            data.Add("appid", appid);
            string request_data = data.ToString();
            // Same JKPTService format as the detail query, with get_app_version_info as the type
            // argument.
            string url = string.Format(JKPTService, "get_app_version_info", Version);
            try
            {
                string result = GetHttpResponseSync(url, request_data);
                if (!string.IsNullOrEmpty(result))
                {
                    JObject jo = JObject.Parse(result);
                    // Status is copied only in the success case, so it can only be "0" here. A
                    // non-zero server status never reaches the caller, who sees whatever Status a
                    // new VersionInfolist starts with.
                    if (jo["status"] != null && jo["status"].ToString() == "0")
                    {
                        versionInfolist.Status = jo["status"].ToString();
                        if (jo["versionlist"] != null)
                        {
                            // VersionInfos is replaced with a fresh list only when versionlist is
                            // present. A successful reply without that key returns the list the
                            // object was created with.
                            versionInfolist.VersionInfos = new List<VersionInfo>();
                            // Entries are read in array order, so the first element of versionlist
                            // becomes VersionInfos[0].
                            JArray vs = JArray.Parse(jo["versionlist"].ToString());
                            for (int i = 0; i < vs.Count(); i++)
                            {
                                // A malformed entry is dropped without logging and the loop goes
                                // on, so VersionInfos can be shorter than versionlist.
                                try
                                {
                                    JObject vl = JObject.Parse(vs[i].ToString());
                                    VersionInfo vi = new VersionInfo();
                                    if (vl["appid"] != null)
                                    {
                                        vi.Appid = vl["appid"].ToString();
                                    }
                                    if (vl["version"] != null)
                                    {
                                        vi.Version = vl["version"].ToString();
                                    }
                                    if (vl["remark"] != null)
                                    {
                                        vi.Remark = vl["remark"].ToString();
                                    }
                                    if (vl["update_time"] != null)
                                    {
                                        vi.Update_time = vl["update_time"].ToString();
                                    }
                                    if (vl["update_content"] != null)
                                    {
                                        vi.Update_content = vl["update_content"].ToString();
                                    }
                                    versionInfolist.VersionInfos.Add(vi);
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
            }
            catch(Exception E)
            {
                // Status here is the text "1", a string, unlike the integer status of the detail
                // query.
                versionInfolist.Status = "1";
                Global.log.Error("query app version failed,the reason is:" + E.Message);
            }
            return versionInfolist;
        }

        /// <summary>
        /// Fetches user grade records for all apps of one enterprise and picks out the grade and
        /// count for the given appid. The request goes to the URL formed from the
        /// REMOTE_DOMAIN_NAME and apiurl settings, not to JKPTService. The reply is an envelope
        /// whose return_code must be "0" and whose return_info holds the payload.
        /// </summary>
        public async Task<AppGradeInfo> RequestQueryAppCalculategrade(string enterCode,string appid)
        {
            AppGradeInfo appGradeInfo = new AppGradeInfo();
            string id = "";
            // The two settings are joined with no separator added, so any slash between them must
            // be part of one of the setting values.
            string url = ConfigurationManager.AppSettings["REMOTE_DOMAIN_NAME"] + ConfigurationManager.AppSettings["apiurl"] + "?API_KEY_PLACEHOLDER";
            lock (this.mutex)
            {
                int num = this.id;
                this.id = num + 1;
                id = num.ToString();
            }
            JObject data = new JObject();
            data.Add("version", "1.2");
            data.Add("id", id);
            // The enterprise code is sent with an e_ prefix: enterCode "1001" becomes
            // enterprise_domain "e_1001".
            data.Add("enterprise_domain", "e_"+enterCode);
            data.Add("type", "query_app_grade");
            data.Add("action", "request");
            // The server is asked for all apps with the literal for_all. Narrowing to the
            // requested appid happens on the client in the loop below.
            data.Add("app_id", "for_all");
            string request_data = data.ToString();
            try
            {
                string HttpResultStr = GetHttpResponseSync(url, request_data);
                if (!string.IsNullOrEmpty(HttpResultStr))
                {
                    JObject jo = JObject.Parse(HttpResultStr);
                    // A reply with a missing or non-"0" return_code is ignored, so the result goes
                    // back with no status set and no users added. A success envelope without
                    // return_info makes the parse below throw, and the method returns status "1".
                    if (jo["return_code"] != null && jo["return_code"].ToString() == "0")
                    {
                        // return_info can be either a nested object or a string holding JSON.
                        // ToString gives the object's JSON text in the first case and the raw
                        // string in the second, and both parse here.
                        JObject result = JObject.Parse(jo["return_info"].ToString());
                        if (result["status"] != null)
                        {
                            appGradeInfo.status = result["status"].ToString();
                        }

                        if (result["userlist"] != null)
                        {
                            JArray userlist = JArray.Parse(result["userlist"].ToString());
                            // Each element is indexed as an object. An element that is not an
                            // object makes the indexer throw, which aborts the whole loop and sets
                            // status "1" while keeping the users already added.
                            for (int i = 0; i < userlist.Count; i++)
                            {
                                AppGradeInfo.UserInfo userInfo = new AppGradeInfo.UserInfo();
                                if (userlist[i]["id"] != null)
                                {
                                    userInfo.id = userlist[i]["id"].ToString();
                                }
                                if (userlist[i]["gradeValue"] != null)
                                {
                                    userInfo.gradeValue = userlist[i]["gradeValue"].ToString();
                                }
                                if (userlist[i]["times"] != null)
                                {
                                    userInfo.times = userlist[i]["times"].ToString();
                                }
                                // gradeValue and times are read before appid, so they are already
                                // on userInfo when the appid matches and can be copied. When
                                // several entries carry the requested appid, the last one wins:
                                // with entries (appA, grade 4) and (appA, grade 5), userGrade ends
                                // as "5".
                                if (userlist[i]["appid"] != null)
                                {
                                    userInfo.appid = userlist[i]["appid"].ToString();
                                    if (userlist[i]["appid"].ToString() == appid)
                                    {
                                        appGradeInfo.userGrade = userInfo.gradeValue;
                                        appGradeInfo.userTimes = userInfo.times;
                                    }
                                }
                                if (userlist[i]["userid"] != null)
                                {
                                    userInfo.userid = userlist[i]["userid"].ToString();
                                }

                                // Every user is added to userlist whether its appid matches or
                                // not, so callers get grades for all apps alongside userGrade and
                                // userTimes.
                                appGradeInfo.userlist.Add(userInfo);
                            }
                        }
                    }
                }
            }
            catch(Exception E)
            {
                // On any failure status becomes the text "1". Users added before the exception
                // stay in the list.
                appGradeInfo.status = "1";
                Global.log.Error("query app grade failed,the reason is::"+E.Message);
            }
            return appGradeInfo;
        }

        /// <summary>
        /// Fetches one page of comments on an app. The page size and number are sent as strings in
        /// limit and page, so pageSize 20 and pageno 2 go out as "limit":"20","page":"2". No range
        /// check is made, so zero or negative values reach the server unchanged.
        /// </summary>
        public async Task<AppDiscussArge> RequestQueryAppDiscuss(string enterCode,string appid,int pageSize,int pageno)
        {
            AppDiscussArge appDiscussArge = new AppDiscussArge();
            string id = "";
            // This URL is REMOTE_DOMAIN_NAME plus a fixed dispatch path. The app class,
            // notification and later-message queries below build theirs the same way.
            string url = ConfigurationManager.AppSettings["REMOTE_DOMAIN_NAME"] + "/api/data/dispatch.php?API_KEY_PLACEHOLDER";
            lock (this.mutex)
            {
                int num = this.id;
                this.id = num + 1;
                id = num.ToString();
            }
            JObject data = new JObject();
            data.Add("version", "1.1");
            data.Add("id", id);
            data.Add("enterprise_domain", "e_" + enterCode);
            data.Add("type", "query_app_discuss");
            data.Add("action", "request");
            data.Add("appid", appid);
            data.Add("limit", pageSize.ToString());
            data.Add("page", pageno.ToString());
            // desc is sent as the string "false", not as a JSON boolean.
            data.Add("desc", "false");
            string request_data = data.ToString();
            try
            {
                string HttpResultStr = GetHttpResponseSync(url, request_data);
                if (!string.IsNullOrEmpty(HttpResultStr))
                {
                    JObject jo = JObject.Parse(HttpResultStr);
                    // Only a return_code of "0" is read; otherwise status, Count and discusslist
                    // stay as the object was created.
                    if (jo["return_code"] != null && jo["return_code"].ToString() == "0")
                    {
                        JObject result = JObject.Parse(jo["return_info"].ToString());
                        if (result["status"] != null)
                        {
                            appDiscussArge.status = result["status"].ToString();
                        }
                        if (result["count"] != null)
                        {
                            // count is kept as text in Count and is not checked against the number
                            // of entries added below.
                            appDiscussArge.Count = result["count"].ToString();
                        }
                        if (result["discusslist"] != null)
                        {
                            // The array is named userlist but holds the comment entries. Each
                            // element must be an object, or the indexer throws and the method
                            // returns status "1" with the entries read so far.
                            JArray userlist = JArray.Parse(result["discusslist"].ToString());
                            for (int i = 0; i < userlist.Count; i++)
                            {
                                AppDiscussArge.DiscussInfo discussInfo = new AppDiscussArge.DiscussInfo();
                                if (userlist[i]["id"] != null)
                                {
                                    discussInfo.id = userlist[i]["id"].ToString();
                                }
                                if (userlist[i]["appid"] != null)
                                {
                                    discussInfo.appid = userlist[i]["appid"].ToString();
                                    
                                }
                                if (userlist[i]["userid"] != null)
                                {
                                    discussInfo.userid = userlist[i]["userid"].ToString();
                                }
                                if (userlist[i]["username"] != null)
                                {
                                    discussInfo.username = userlist[i]["username"].ToString();
                                }
                                if (userlist[i]["mobile"] != null)
                                {
                                    discussInfo.mobile = userlist[i]["mobile"].ToString();
                                }
                                if (userlist[i]["discussInfo"] != null)
                                {
                                    discussInfo.discussInfo = userlist[i]["discussInfo"].ToString();
                                }
                                if (userlist[i]["discusstime"] != null)
                                {
                                    discussInfo.discusstime = userlist[i]["discusstime"].ToString();
                                }

                                // Entries are appended in the server's order. Fields absent from
                                // an entry stay at the DiscussInfo defaults.
                                appDiscussArge.discusslist.Add(discussInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Same failure handling as the grade query: status becomes the text "1" and only
                // the message is logged.
                appDiscussArge.status = "1";
                Global.log.Error("query app discuss failed,the reason is::" + E.Message);
            }
            return appDiscussArge;
        }

        /// <summary>
        /// Queries the apps of one class level for a mobile user and returns them in a
        /// QueryAppClassInfoArgs. The enterprise comes from Global.enterprisecode rather than from
        /// a parameter. Each applist entry becomes an AppClassInfo, and several reply fields are
        /// written into two properties at once. Unlike the other queries, a failure sets no status:
        /// the object returns with whatever was parsed before the exception.
        /// </summary>
        public async Task<QueryAppClassInfoArgs> ReuquestGetAppClassInfo(string mobile, int level)
        {
            //////////////////////////////////获取分类应用开始///////////////////////////////////////////
            string id = "";    
            String apiurl = ConfigurationManager.AppSettings["REMOTE_DOMAIN_NAME"] + "/api/data/dispatch.php?API_KEY_PLACEHOLDER";
            String enterID = "e_" + Global.enterprisecode;
            bool flag = Int32.TryParse(Global.SynAppCounts, out int appCount);
            if (!flag)
            {
                appCount = 100;
            }

            // ClassList is created up front so a caller can enumerate it even after a failed
            // request.
            QueryAppClassInfoArgs queryAppclassInfoArgs = new QueryAppClassInfoArgs();
            queryAppclassInfoArgs.ClassList = new List<AppClassInfo>();


            string total = "";
            string count = "";

            try
            {
                lock (this.mutex)
                {
                    int num = this.id;
                    this.id = num + 1;
                    id = num.ToString();
                }
                JObject data_app_class = new JObject();
                data_app_class.Add("version", "1.1");
                data_app_class.Add("id", id);
                data_app_class.Add("enterprise_domain", enterID);
                data_app_class.Add("type", "query_app_class");     
                data_app_class.Add("action", "request");
                // level is added as a JSON number while mobile is a string, so level 2 is sent as
                // "level": 2.
                data_app_class.Add("level", level);
                data_app_class.Add("mobile", mobile);
                string url = apiurl;
                string request_data = data_app_class.ToString();


                string HttpResultStr = GetHttpResponseSync(url, request_data);
                if (!string.IsNullOrEmpty(HttpResultStr))
                {
                    JObject jo = JObject.Parse(HttpResultStr);
                    // The payload is nested in return_info and is read only when return_code is
                    // the text "0".
                    if (jo["return_code"] != null && jo["return_code"].ToString() == "0")
                    {
                        if (jo["return_info"] != null)
                        {
                            JObject jo1 = JObject.Parse(jo["return_info"].ToString());
                            // status, total and count are parsed with int.Parse outside the
                            // per-entry guard. A non-numeric value throws to the outer catch, and
                            // then no app entries are read at all.
                            if (jo1["status"] != null)
                                queryAppclassInfoArgs.status = int.Parse(jo1["status"].ToString());
                            if (jo1["total"] != null)
                                queryAppclassInfoArgs.total = int.Parse(jo1["total"].ToString());
                            if (jo1["count"] != null)
                                queryAppclassInfoArgs.count = int.Parse(jo1["count"].ToString());
                            if (jo1["applist"] != null)
                            {
                                JArray appArray = JArray.Parse(jo1["applist"].ToString());
                                // Each entry is reparsed from its text. A non-object element makes
                                // JObject.Parse throw, and the continue below skips it.
                                for (int i = 0; i < appArray.Count(); i++)
                                {
                                    try
                                    {
                                        JObject appclassinfo = JObject.Parse(appArray[i].ToString());
                                        AppClassInfo appclass = new AppClassInfo();
                                        // Chained assignment stores app_id in both ClassId and
                                        // AppID. logo, app_name and app_level are doubled the same
                                        // way below, so a key that is present sets both members of
                                        // its pair to the same text.
                                        if (appclassinfo["app_id"] != null)
                                            appclass.ClassId = appclass.AppID = appclassinfo["app_id"].ToString();
                                        if (appclassinfo["appkey"] != null)
                                            appclass.Appkey = appclassinfo["appkey"].ToString();
                                        if (appclassinfo["logo"] != null)
                                            appclass.LogoUrl = appclass.Logo = appclassinfo["logo"].ToString();
                                        if (appclassinfo["platform"] != null)
                                            appclass.Platform = appclassinfo["platform"].ToString();
                                        if (appclassinfo["load_url"] != null)
                                            appclass.Load_url = appclassinfo["load_url"].ToString();
                                        if (appclassinfo["install_url"] != null)
                                            appclass.Install_url = appclassinfo["install_url"].ToString();
                                        if (appclassinfo["required"] != null)
                                            appclass.Required = appclassinfo["required"].ToString();
                                        if (appclassinfo["copyright"] != null)
                                            appclass.Copyright = appclassinfo["copyright"].ToString();
                                        if (appclassinfo["app_name"] != null)
                                            appclass.ClassName = appclass.AppName = appclassinfo["app_name"].ToString();
                                        if (appclassinfo["app_desc"] != null)
                                            appclass.AppDesc = appclassinfo["app_desc"].ToString();
                                        if (appclassinfo["app_level"] != null)
                                            appclass.Level = appclass.AppLevel = appclassinfo["app_level"].ToString();
                                        if (appclassinfo["recommend"] != null)
                                            appclass.Recommand = appclassinfo["recommend"].ToString();
                                        if (appclassinfo["packagename"] != null)
                                            appclass.Packagename = appclassinfo["packagename"].ToString();
                                        if (appclassinfo["lang"] != null)
                                            appclass.Lang = appclassinfo["lang"].ToString();
                                        if (appclassinfo["fee_type"] != null)
                                            appclass.Fee_type = appclassinfo["fee_type"].ToString();
                                        if (appclassinfo["remark"] != null)
                                            appclass.Remark = appclassinfo["remark"].ToString();
                                        if (appclassinfo["price"] != null)
                                            appclass.Price = appclassinfo["price"].ToString();
                                        if (appclassinfo["price_suf"] != null)
                                            appclass.Price_suf = appclassinfo["price_suf"].ToString();
                                        if (appclassinfo["app_version"] != null)
                                            appclass.App_version = appclassinfo["app_version"].ToString();
                                        if (appclassinfo["row_num"] != null)
                                            appclass.Row_num = appclassinfo["row_num"].ToString();
                                        if (appclassinfo["pricetype"] != null)
                                            appclass.PriceType = appclassinfo["pricetype"].ToString();
                                        if (appclassinfo["orderNum"] != null)
                                            appclass.OrderNum = appclassinfo["orderNum"].ToString();
                                        // The download_times key is stored in Drawlive_times.
                                        if (appclassinfo["download_times"] != null)
                                            appclass.Drawlive_times = appclassinfo["download_times"].ToString();
                                        if (appclassinfo["grade"] != null)
                                            appclass.Grade = appclassinfo["grade"].ToString();
                                        if (appclassinfo["region"] != null)
                                            appclass.Region = appclassinfo["region"].ToString();
                                        if (appclassinfo["appSize"] != null)
                                            appclass.AppSize = appclassinfo["appSize"].ToString();
                                        if (appclassinfo["update_time"] != null)
                                            appclass.Update_time = appclassinfo["update_time"].ToString();
                                        if (appclassinfo["developer"] != null)
                                            appclass.Developer = appclassinfo["developer"].ToString();
                                        if (appclassinfo["developername"] != null)
                                            appclass.Developername = appclassinfo["developername"].ToString();
                                        if (appclassinfo["developer_url"] != null)
                                            appclass.Developer_url = appclassinfo["developer_url"].ToString();
                                        if (appclassinfo["app_class"] != null)
                                            appclass.App_class = appclassinfo["app_class"].ToString();
                                        if (appclassinfo["age_limit"] != null)
                                            appclass.Age_limit = appclassinfo["age_limit"].ToString();
                                        if (appclassinfo["compatibility"] != null)
                                            appclass.Compatibility = appclassinfo["compatibility"].ToString();
                                        // Same Yes/No mapping as the detail query. Here, though, a
                                        // missing resource key throws inside the per-entry guard,
                                        // so only this entry is lost and the rest of the list is
                                        // still read.
                                        if (appclassinfo["family_share"] != null){
                                            if (appclassinfo["family_share"].ToString() == "1")
                                            {
                                                appclass.Family_share = Application.Current.FindResource("Yes").ToString();
                                            }
                                            else {
                                                appclass.Family_share = Application.Current.FindResource("No").ToString();
                                            }
                                        }
                                           
                                        if (appclassinfo["duration"] != null)
                                            appclass.Duration = appclassinfo["duration"].ToString();
                                        if (appclassinfo["package_type"] != null)
                                            appclass.Package_type = appclassinfo["package_type"].ToString();
                                        if (appclassinfo["browser"] != null)
                                            appclass.Browser = appclassinfo["browser"].ToString();
                                        // isHasApp is stored as text in IsAppCome, with no
                                        // conversion to a boolean.
                                        if (appclassinfo["isHasApp"] != null)
                                            appclass.IsAppCome = appclassinfo["isHasApp"].ToString();
                                        // The entry is added only after every field is copied, so
                                        // an exception anywhere above means it is not added at
                                        // all.
                                        queryAppclassInfoArgs.ClassList.Add(appclass);
                                    }
                                    catch (Exception E1)
                                    {
                                        // The exception is discarded without logging; continue
                                        // only moves on to the next entry.
                                        continue;
                                    }

                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {

                // Only logged. status, total and count keep any values parsed before the failure.
                Global.log.Error("ReuquestGetAppClassInfo,the reason is:" + e.Message);
            }
            return queryAppclassInfoArgs;
            //////////////////////////////////获取分类应用结束///////////////////////////////////////////
        }

        /// <summary>
        /// Fetches custom notifications for the logged-in app since a given time. The request uses
        /// Global.enterprisecode and Global.Login.appid, fixes usertype to custom and sends time as
        /// lasttime. Notifications are read only when the envelope's return_code is "0" and the
        /// parsed status is 0.
        /// </summary>
        public async Task<DeviceCustomInfoArgs> RequestQueryDeviceCustoomInfo(string username,string time)
        {
            DeviceCustomInfoArgs deviceCustomInfoArgs = new DeviceCustomInfoArgs();
            // MessageInfo is created first so the list exists even if the request fails.
            deviceCustomInfoArgs.MessageInfo = new List<CustomMessageInfo>();
            string id = "";
            string url = ConfigurationManager.AppSettings["REMOTE_DOMAIN_NAME"] + "/api/data/dispatch.php?API_KEY_PLACEHOLDER";
            lock (this.mutex)
            {
                int num = this.id;
                this.id = num + 1;
                id = num.ToString();
            }
            JObject data = new JObject();
            data.Add("version", "1.1");
            data.Add("id", id);
            data.Add("enterprise_domain", "e_" + Global.enterprisecode);
            data.Add("type", "query_notifyinfo");
            data.Add("action", "request");
            data.Add("appid", Global.Login.appid);
            data.Add("usertype", "custom");
            // time goes out exactly as given; no format is checked or applied here.
            data.Add("lasttime", time);
            string request_data = data.ToString();
            try
            {
                string HttpResultStr = GetHttpResponseSync(url, request_data);
                if (!string.IsNullOrEmpty(HttpResultStr))
                {
                    JObject jo = JObject.Parse(HttpResultStr);
                    if (jo["return_code"] != null && jo["return_code"].ToString() == "0")
                    {
                        JObject result = JObject.Parse(jo["return_info"].ToString());
                        if (result["status"] != null)
                        {
                            deviceCustomInfoArgs.status = int.Parse(result["status"].ToString());
                        }
                        // The list is read only when status is 0 at this point. A non-zero status
                        // from the server leaves MessageInfo empty.
                        if (result["notifylist"] != null && deviceCustomInfoArgs.status == 0)
                        {
                            JArray notifylist = JArray.Parse(result["notifylist"].ToString());
                            for (int i = 0; i < notifylist.Count; i++)
                            {
                                // There is no per-entry guard here. One bad entry throws to the
                                // outer catch and stops the loop, keeping the entries already
                                // added.
                                JObject custom = JObject.Parse(notifylist[i].ToString());
                                CustomMessageInfo customMessageInfo = new CustomMessageInfo();
                                if (custom["remark"] != null)
                                    customMessageInfo.remark = custom["remark"].ToString();
                                if (custom["creator"] != null)
                                    customMessageInfo.creator = custom["creator"].ToString();
                                if (custom["cTime"] != null)
                                    customMessageInfo.cTime = custom["cTime"].ToString();
                                if (custom["message"] != null)
                                    customMessageInfo.message = custom["message"].ToString();
                                if (custom["file_name"] != null)
                                    customMessageInfo.file_name = custom["file_name"].ToString();
                                if (custom["file_path"] != null)
                                    customMessageInfo.file_path = custom["file_path"].ToString();
                                // DateTime.Parse uses the current culture, so the same time text
                                // can parse on one machine and throw on another. Such a failure
                                // ends the loop as described above and sets status 1.
                                if (custom["time"] != null)
                                    customMessageInfo.Time = DateTime.Parse(custom["time"].ToString());

                                deviceCustomInfoArgs.MessageInfo.Add(customMessageInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Any failure sets status 1. MessageInfo keeps the notifications added before the
                // exception.
                deviceCustomInfoArgs.status = 1;
                Global.log.Error("query device custom message failed,the reason is:" + E.Message);
            }

            return deviceCustomInfoArgs;
        }


        /// <summary>
        /// Fetches messages missed while this client was offline and records each one in the
        /// message center store and, when it is open, on the message center page. The result object
        /// is local: its status only gates the loop and nothing is returned, so callers learn of
        /// failure only from the log. Each message is written with an awaited store update, one
        /// after another in reply order.
        /// </summary>
        public async Task RequestQueryLaterMessage(string username)
        {
            //////////////////////////////////漏发消息获取开始///////////////////////////////////////////
            string id = "";
            LaterMessageArgs laterMessageArgs = new LaterMessageArgs();
            string url = ConfigurationManager.AppSettings["REMOTE_DOMAIN_NAME"] + "/api/data/dispatch.php?API_KEY_PLACEHOLDER";
            lock (this.mutex)
            {
                int num = this.id;
                this.id = num + 1;
                id = num.ToString();
            }
            JObject data = new JObject();
            data.Add("version", "1.0");
            data.Add("id", id);
            data.Add("enterprise_domain", "e_" + Global.enterprisecode);
            data.Add("type", "later_message_notify");
            data.Add("action", "request");
            data.Add("username", username);
            // notify is sent as an empty string.
            data.Add("notify", "");
            string request_data = data.ToString();
            try
            {
                string HttpResultStr = GetHttpResponseSync(url, request_data);
                if (!string.IsNullOrEmpty(HttpResultStr))
                {
                    JObject jo = JObject.Parse(HttpResultStr);
                    if (jo["return_code"] != null && jo["return_code"].ToString() == "0")
                    {
                        JObject result = JObject.Parse(jo["return_info"].ToString());
                        if (result["status"] != null)
                        {
                            laterMessageArgs.status = int.Parse(result["status"].ToString());
                        }
                        // Same gating as the notification query: the list is read only when the
                        // parsed status is 0.
                        if (result["notifylist"] != null && laterMessageArgs.status == 0)
                        {
                            JArray notifylist = JArray.Parse(result["notifylist"].ToString());
                            for (int i = 0; i < notifylist.Count; i++)
                            {
                                // No per-entry guard here either. A malformed entry or a failing
                                // store update ends the whole loop through the outer catch, and
                                // the messages after it are not recorded.
                                JObject our_data = JObject.Parse(notifylist[i].ToString());
                                CommonMessage commonMessage = new CommonMessage();
                                if (our_data["msg_id"] != null)
                                    commonMessage.msgid = our_data["msg_id"].ToString();
                                if (our_data["from"] != null)
                                    commonMessage.from = our_data["from"].ToString();
                                if (our_data["to"] != null)
                                    commonMessage.to = our_data["to"].ToString();
                                // Each message that has a time overwrites Global.PcLaterLoginTime.
                                // After the loop it holds the time of the last such message in
                                // reply order, not necessarily the latest time.
                                if (our_data["time"] != null)
                                {
                                    commonMessage.time = our_data["time"].ToString();
                                    Global.PcLaterLoginTime = our_data["time"].ToString();
                                }
                                if (our_data["content_format"] != null)
                                    commonMessage.content_format = our_data["content_format"].ToString();
                                if (our_data["content"] != null)
                                    commonMessage.content = our_data["content"].ToString();
                                if (our_data["format"] != null)
                                    commonMessage.format = our_data["format"].ToString();
                                if (our_data["type"] != null)
                                    commonMessage.type = our_data["type"].ToString();
                                if (our_data["subject"] != null)
                                    commonMessage.subject = our_data["subject"].ToString();
                                // file_bytes decides the message type by exact text. "0" makes it
                                // TEXT; any other value, such as "1024", makes it IMAGE; an absent
                                // key leaves messageType at its default.
                                if (our_data["file_bytes"] != null)
                                {
                                    if (our_data["file_bytes"].ToString() == "0")
                                    {
                                        commonMessage.messageType = MESSAGE_TYPE.TEXT;
                                    }
                                    else
                                    {
                                        commonMessage.messageType = MESSAGE_TYPE.IMAGE;
                                    }
                                }
                                MessageCenterRecord record = new MessageCenterRecord();//放进消息中心列表
                                // The record is keyed by the recipient account to, and its last
                                // message and time are taken from this message.
                                record.Account = commonMessage.to;
                                // The display name comes from the local company contacts. When the
                                // account is not found or the name is empty, the account itself is
                                // shown.
                                record.Name = Global.SQLiteClient.QueryCompanyContactName(commonMessage.to);
                                if (string.IsNullOrEmpty(record.Name))
                                {
                                    record.Name = commonMessage.to;
                                }
                                record.lastMessage = commonMessage.content;
                                record.lastTime = commonMessage.time;
                                // Awaited before the page is told, so the store update completes
                                // first. The second argument true is passed unchanged to
                                // UpdateMessageCenter.
                                await Global.SQLiteClient.UpdateMessageCenter(record, true);
                                // MessageCenterPage is null when no message center page exists;
                                // the store update above has still happened in that case.
                                if (Global.MessageCenterPage != null)
                                    Global.MessageCenterPage.AddNewMessageRecord(record);
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                // Sets the local status to 1, which nothing reads afterwards. The log line is the
                // only trace of the failure.
                laterMessageArgs.status = 1;
                Global.log.Error("query later message failed,the reason is:" + E.Message);
            }
            //////////////////////////////////漏发消息获取结束///////////////////////////////////////////
        }

        /// <summary>
        /// Asks the chatroom service whether account is an administrator of the room roomjid, on
        /// behalf of the logged-in user. The answer is true only when the reply nests status "0"
        /// and an admin value whose text is "True". Any other reply, an empty reply or an exception
        /// gives false.
        /// </summary>
        public async Task<bool> RequestQueryIsAdmin(string roomjid, string account)
        {
            bool isAdmin = false;
            string id = "";
            RequestApi requestApi = new RequestApi();
            requestApi.type = "m1_chatroom_validadm";
            requestApi.version = "1.0";
            if (requestApi != null)
            {
                lock (this.mutex)
                {
                    int num = this.id;
                    this.id = num + 1;
                    id = num.ToString();
                }
                requestApi.id = id;
                MyAccount user_get_name = new MyAccount();
                user_get_name.account = Global.user.account;
                user_get_name.password = Global.user.password;
                requestApi.user = user_get_name;
                RequestApi.MyParams infodata = new RequestApi.MyParams();
                infodata.admin_user = account;
                infodata.room_jid = roomjid;
                requestApi.data = infodata;
                StringBuilder stringBuilder = new StringBuilder();
                StringWriter textWriter = new StringWriter(stringBuilder);
                // The body carries the current user's account and password from Global.user in a
                // user object and the query in a data object:
                // {"type":"m1_chatroom_validadm","version":"1.0","id":...,"user":{"account":...,"password":...},"data":{"admin_user":...,"room_jid":...}}.
                using (JsonWriter jsonWriter = (JsonWriter)new JsonTextWriter((TextWriter)textWriter))
                {
                    jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("type");
                    jsonWriter.WriteValue("m1_chatroom_validadm");
                    jsonWriter.WritePropertyName("version");
                    jsonWriter.WriteValue("1.0");
                    jsonWriter.WritePropertyName("id");
                    jsonWriter.WriteValue(id);
                    jsonWriter.WritePropertyName("user");
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("account");
                    jsonWriter.WriteValue(Global.user.account);
                    jsonWriter.WritePropertyName("password");
                    jsonWriter.WriteValue(Global.user.password);
                    jsonWriter.WriteEndObject();
                    jsonWriter.WritePropertyName("data");
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("admin_user");
                    jsonWriter.WriteValue(account);
                    jsonWriter.WritePropertyName("room_jid");
                    jsonWriter.WriteValue(roomjid);
                    jsonWriter.WriteEndObject();
                    jsonWriter.WriteEndObject();
                }
                try
                {
                    string data = stringBuilder.ToString();
                    Global.log.Info("query admin room=" + roomjid + ",admin=" + account);
                    // Task.Run moves GetHttpResponseSync to a pool thread, so the caller's thread
                    // is free while the request runs. The address is Global.Configuration.
                    string result = await Task.Run(() => GetHttpResponseSync(Global.Configuration, data));
                    if (!string.IsNullOrEmpty(result))
                    {
                        // The reply nests three levels: the top-level data holds status, and its
                        // own data holds admin.
                        JObject chatRoomResult = JObject.Parse(result);
                        if (chatRoomResult["data"] != null)
                        {
                            JObject dataResult = JObject.Parse(chatRoomResult["data"].ToString());
                            if (dataResult["status"] != null && dataResult["status"].ToString() == "0")
                            {
                                if (dataResult["data"] != null)
                                {
                                    JObject dataResult_1 = JObject.Parse(dataResult["data"].ToString());
                                    if (dataResult_1["admin"] != null)
                                    {
                                        // A JSON boolean true gives the text "True" through
                                        // ToString, so both true and the string "True" match; the
                                        // string "true" does not.
                                        if (dataResult_1["admin"].ToString() == "True")
                                        {
                                            isAdmin = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception E)
                {
                    // A failure leaves isAdmin false, so a network error reads the same as "not an
                    // admin".
                    Global.log.Error("query group administrater failed,the reason is:" + E.Message);
                }
            }
            return isAdmin;
        }

        /// <summary>
        /// Requests the conference id and password for a chatroom's video conference. The body uses
        /// the same user and data layout as the admin query, with export_media_lib fixed to "0".
        /// status is taken from the reply, then forced to 1 if the reply's data lacks ResultInfo or
        /// anything throws.
        /// </summary>
        public async Task<VideoConfInviteArgs> RequestGetVideoConfInviteInfo(string roomjid, string enterCode = "default", string lang = "zh-cn")
        {
            VideoConfInviteArgs queryIpListArgs = new VideoConfInviteArgs();
            string id = "";
            RequestApi requestApi = new RequestApi();
            requestApi.version = "1.0";
            requestApi.type = "get_chatroom_conf_details";
            if (requestApi != null)
            {
                lock (this.mutex)
                {
                    int num = this.id;
                    this.id = num + 1;
                    id = num.ToString();
                }
                StringBuilder stringBuilder = new StringBuilder();
                StringWriter textWriter = new StringWriter(stringBuilder);
                using (JsonWriter jsonWriter = (JsonWriter)new JsonTextWriter((TextWriter)textWriter))
                {
                    jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("type");
                    jsonWriter.WriteValue("get_chatroom_conf_details");
                    jsonWriter.WritePropertyName("version");
                    jsonWriter.WriteValue("1.0");
                    jsonWriter.WritePropertyName("id");
                    jsonWriter.WriteValue(id);
                    jsonWriter.WritePropertyName("user");
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("account");
                    jsonWriter.WriteValue(Global.user.account);
                    jsonWriter.WritePropertyName("password");
                    jsonWriter.WriteValue(Global.user.password);
                    jsonWriter.WriteEndObject();
                    jsonWriter.WritePropertyName("data");
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("export_media_lib");
                    jsonWriter.WriteValue("0");
                    jsonWriter.WritePropertyName("room_jid");
                    jsonWriter.WriteValue(roomjid);
                    jsonWriter.WriteEndObject();
                    jsonWriter.WriteEndObject();
                }
                try
                {
                    string data = stringBuilder.ToString();
                    Global.log.Info("invite video conf request room=" + roomjid);
                    // Same offloading to a pool thread and same Global.Configuration address as
                    // the admin query.
                    string result = await Task.Run(() => GetHttpResponseSync(Global.Configuration, data));
                    if (!string.IsNullOrEmpty(result))
                    {
                        JObject chatRoomResult = JObject.Parse(result);
                        if (chatRoomResult["data"] != null)
                        {
                            JObject dataResult = JObject.Parse(chatRoomResult["data"].ToString());
                            // status is parsed from the middle data level. A non-numeric value
                            // throws and ends in status 1.
                            if (dataResult["status"] != null)
                            {
                                queryIpListArgs.status = int.Parse(dataResult["status"].ToString());
                            }
                            // When the middle level has no data at all, status keeps the server's
                            // value and no conference fields are set.
                            if (dataResult["data"] != null)
                            {
                                JObject dataResult_1 = JObject.Parse(dataResult["data"].ToString());
                                if (dataResult_1["ResultInfo"] != null)
                                {
                                    // ResultInfo may be a nested object or a string containing
                                    // JSON; both parse after ToString. conf_pwd and conf_id are
                                    // copied independently, so one may be set without the other.
                                    JObject jo = JObject.Parse(dataResult_1["ResultInfo"].ToString());
                                    if (jo["conf_pwd"] != null)
                                    {
                                        queryIpListArgs.conf_pwd = jo["conf_pwd"].ToString();
                                    }

                                    if (jo["conf_id"] != null)
                                    {
                                        queryIpListArgs.conf_id = jo["conf_id"].ToString();
                                    }

                                }
                                else if (dataResult_1["ResultInfo"] ==null)
                                {
                                    // A reply without ResultInfo counts as a failure even when its
                                    // status was 0.
                                    queryIpListArgs.status = 1;
                                }
                            }
                        }
                    }
                }
                catch (Exception E)
                {
                    // Any exception, including a failed parse at any level, gives status 1.
                    // Conference fields set before it remain.
                    queryIpListArgs.status = 1;
                    Global.log.Error("invite video conf exception,the reason is:" + E.Message);
                }
            }
            return queryIpListArgs;
        }

        /// <summary>
        /// Asks the chatroom service who has and who has not read message msgjid in room roomjid.
        /// Read and unread members are returned twice: as objects in readAccountList and
        /// unReadAccountList, and as bare account strings in readList and unReadList, added
        /// pairwise entry by entry.
        /// </summary>
        public async Task<QueryChatroomReadStatusArgs> RequestQueryChatroomMessageSendStatus(string roomjid, string msgjid)
        {
            QueryChatroomReadStatusArgs queryChatroomReadStatus = new QueryChatroomReadStatusArgs();
            // Both object lists are created here. readList and unReadList are not, so they must
            // already exist on a new QueryChatroomReadStatusArgs.
            queryChatroomReadStatus.readAccountList = new List<QueryChatroomReadStatusArgs.ReadAccount>();
            queryChatroomReadStatus.unReadAccountList = new List<QueryChatroomReadStatusArgs.UnReadAccount>();
            string id = "";
            RequestApi requestApi = new RequestApi();
            requestApi.version = "1.1";
            requestApi.type = "m1_chatroom_query_chat_status";
            if (requestApi != null)
            {
                lock (this.mutex)
                {
                    int num = this.id;
                    this.id = num + 1;
                    id = num.ToString();
                }
                requestApi.id = id;
                MyAccount user_get_name = new MyAccount();
                user_get_name.account = Global.user.account;
                user_get_name.password = Global.user.password;
                requestApi.user = user_get_name;
                RequestApi.MyParams infodata = new RequestApi.MyParams();
                infodata.room_jid = roomjid;
                infodata.msg_id = msgjid;
                requestApi.data = infodata;

                StringBuilder stringBuilder = new StringBuilder();
                StringWriter textWriter = new StringWriter(stringBuilder);
                using (JsonWriter jsonWriter = (JsonWriter)new JsonTextWriter((TextWriter)textWriter))
                {
                    jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("type");
                    jsonWriter.WriteValue("m1_chatroom_query_chat_status");
                    jsonWriter.WritePropertyName("version");
                    jsonWriter.WriteValue("1.1");
                    jsonWriter.WritePropertyName("id");
                    jsonWriter.WriteValue(id);
                    jsonWriter.WritePropertyName("user");
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("account");
                    jsonWriter.WriteValue(Global.user.account);
                    jsonWriter.WritePropertyName("password");
                    jsonWriter.WriteValue(Global.user.password);
                    jsonWriter.WriteEndObject();
                    jsonWriter.WritePropertyName("data");
                    jsonWriter.WriteStartObject();
                    jsonWriter.WritePropertyName("msg_id");
                    jsonWriter.WriteValue(msgjid);
                    jsonWriter.WritePropertyName("room_jid");
                    jsonWriter.WriteValue(roomjid);
                    jsonWriter.WriteEndObject();
                    jsonWriter.WriteEndObject();
                }
                try
                {
                    string data = stringBuilder.ToString();
                    Global.log.Info("query group words status room=" + roomjid + ",msg=" + msgjid);
                    // Same pool-thread offloading and Global.Configuration address as the other
                    // chatroom queries.
                    string result = await Task.Run(() => GetHttpResponseSync(Global.Configuration, data));
                    if (!string.IsNullOrEmpty(result))
                    {
                        JObject chatRoomResult = JObject.Parse(result);
                        if (chatRoomResult["data"] != null)
                        {
                            JObject dataResult = JObject.Parse(chatRoomResult["data"].ToString());
                            if (dataResult["data"] != null)
                            {
                                // Unlike the video conference reply, status, counts and lists all
                                // sit on the innermost data level here.
                                JObject dataResult1 = JObject.Parse(dataResult["data"].ToString());
                                if (dataResult1["status"] != null)
                                {
                                    queryChatroomReadStatus.status = int.Parse(dataResult1["status"].ToString());
                                }
                                if (dataResult1["read_count"] != null)
                                {
                                    // read_count and unread_count are kept as text and are not
                                    // compared with the lengths of the lists.
                                    queryChatroomReadStatus.readCount = dataResult1["read_count"].ToString();
                                }

                                if (dataResult1["read_list"] != null)
                                {
                                    JArray readAccountList = JArray.Parse(dataResult1["read_list"].ToString());
                                    // An empty read_list adds nothing, leaving both read lists
                                    // empty.
                                    if (readAccountList != null && readAccountList.Count > 0)
                                    {
                                        for (int i = 0; i < readAccountList.Count; i++)
                                        {
                                            QueryChatroomReadStatusArgs.ReadAccount readAccount = new QueryChatroomReadStatusArgs.ReadAccount();
                                            if (readAccountList[i]["read_name"] != null)
                                            {
                                                readAccount.readName = readAccountList[i]["read_name"].ToString();
                                            }
                                            if (readAccountList[i]["read_account"] != null)
                                            {
                                                readAccount.readAccount = readAccountList[i]["read_account"].ToString();
                                            }
                                            if (readAccountList[i]["read_timestamp"] != null)
                                            {
                                                readAccount.readTimestamp = readAccountList[i]["read_timestamp"].ToString();
                                            }
                                            queryChatroomReadStatus.readAccountList.Add(readAccount);
                                            // The account string is added even when read_account
                                            // is missing, so readList can contain null. Its length
                                            // stays equal to the number of ReadAccount objects
                                            // added.
                                            queryChatroomReadStatus.readList.Add(readAccount.readAccount);
                                        }
                                    }
                                }
                                if (dataResult1["unread_count"] != null)
                                {
                                    queryChatroomReadStatus.unReadCount = dataResult1["unread_count"].ToString();
                                }
                                if (dataResult1["unread_list"] != null)
                                {
                                    JArray unReadAccountList = JArray.Parse(dataResult1["unread_list"].ToString());
                                    if (unReadAccountList != null && unReadAccountList.Count > 0)
                                    {
                                        for (int i = 0; i < unReadAccountList.Count; i++)
                                        {
                                            QueryChatroomReadStatusArgs.UnReadAccount unReadAccount = new QueryChatroomReadStatusArgs.UnReadAccount();
                                            if (unReadAccountList[i]["unread_name"] != null)
                                            {
                                                unReadAccount.unReadName = unReadAccountList[i]["unread_name"].ToString();
                                            }
                                            if (unReadAccountList[i]["unread_account"] != null)
                                            {
                                                unReadAccount.unReadAccount = unReadAccountList[i]["unread_account"].ToString();
                                            }

                                            queryChatroomReadStatus.unReadAccountList.Add(unReadAccount);
                                            // Same pairing as the read side: unReadList receives
                                            // null for an entry without unread_account.
                                            queryChatroomReadStatus.unReadList.Add(unReadAccount.unReadAccount);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                catch (Exception E)
                {
                    Global.log.Error("query group words status failed,the reason is:" + E.Message);
                    // Logged first, then status 1. The lists may hold the members parsed before
                    // the failure.
                    queryChatroomReadStatus.status = 1;
                }
            }
            return queryChatroomReadStatus;
        }

        /// <summary>
        /// Sends an urge request for a message as an XML query to Global.UrgeMessageConfiguration
        /// and reports whether the reply accepted the IM part. It returns true only when the
        /// reply's root has a direct IM child whose status attribute is exactly "0".
        /// </summary>
        public async Task<bool> UrgedReadMessage(string msgId,string msgContent,string notifytype,string tomobile,string urgenttype)
        {
            bool flag = false;
            // The id comes from Global.messageListener.GetMessageID, not from the this.id counter
            // used by the JSON queries.
            string id = Global.messageListener.GetMessageID();
            // The root is a query element with version, id and type attributes. It is followed by
            // message, total, the four *_SENDALL flags, success and failed, in the order the Add
            // calls at the end append them.
            XElement element_Root = new XElement("query");
            XAttribute attribute_Version = new XAttribute("version", "1.2");
            XAttribute attribute_Id = new XAttribute("id", id);
            XAttribute attribute_Type = new XAttribute("type", "urgedinform");
            XElement element_residenter = new XElement("residenter_qunarUrgencyMessage", "");
            XElement element_msgid = new XElement("msg_id", msgId);
            XElement element_content = new XElement("content", msgContent);
            XElement element_notifytype = new XElement("notifytype", notifytype);
            XElement element_admin_mobile = new XElement("admin_mobile", "");
            XElement element_admin_account = new XElement("admin_account", "");
            XElement element_message = new XElement("message", "");
            // message holds msg_id, content and notifytype from the arguments, then empty
            // admin_mobile and admin_account elements and an empty residenter_qunarUrgencyMessage
            // element, in that order.
            element_message.Add(element_msgid);
            element_message.Add(element_content);
            element_message.Add(element_notifytype);
            element_message.Add(element_admin_mobile);
            element_message.Add(element_admin_account);
            element_message.Add(element_residenter);
            XElement element_total = new XElement("total", "");
            // The flag values are fixed: URGENT_SENDALL "0", IM_SENDALL "1", and empty
            // PHONE_SENDALL and MESSAGE_SENDALL.
            XElement element_URGENT_SENDALL = new XElement("URGENT_SENDALL", "0");
            XElement element_PHONE_SENDALL = new XElement("PHONE_SENDALL", "");
            XElement element_IM_SENDALL = new XElement("IM_SENDALL", "1");
            XElement element_MESSAGE_SENDALL = new XElement("MESSAGE_SENDALL", "");
            XElement element_success = new XElement("success", "");
            XElement element_URGENT_successlist = new XElement("URGENT_successlist", "");
            XElement element_PHONE_successlist = new XElement("PHONE_successlist", "");
            XElement element_IM_successlist = new XElement("IM_successlist", "");
            XElement element_MESSAGE_successlist = new XElement("MESSAGE_successlist", "");
            // Only IM_successlist has content: one successlist child carrying the current user's
            // account and an empty imstatus. The other success and failed lists are empty
            // elements.
            XElement element_IM_successlistChild = new XElement("successlist", "");
            XElement element_account = new XElement("account", Global.user.account);
            XElement element_imstatus = new XElement("imstatus", "");
            element_IM_successlistChild.Add(element_account);
            element_IM_successlistChild.Add(element_imstatus);
            element_IM_successlist.Add(element_IM_successlistChild);
            XElement element_failed = new XElement("failed", "");
            XElement element_URGENT_failedlist = new XElement("URGENT_failedlist", "");
            XElement element_PHONE_failedlist = new XElement("PHONE_failedlist", "");
            XElement element_IM_failedlist = new XElement("IM_failedlist", "");
            XElement element_MESSAGE_failedlist = new XElement("MESSAGE_failedlist", "");
            element_success.Add(element_URGENT_successlist);
            element_success.Add(element_PHONE_successlist);
            element_success.Add(element_IM_successlist);
            element_success.Add(element_MESSAGE_successlist);
            element_failed.Add(element_URGENT_failedlist);
            element_failed.Add(element_PHONE_failedlist);
            element_failed.Add(element_IM_failedlist);
            element_failed.Add(element_MESSAGE_failedlist);
            element_Root.Add(attribute_Version);
            element_Root.Add(attribute_Id);
            element_Root.Add(attribute_Type);
            element_Root.Add(element_message);
            element_Root.Add(element_total);
            element_Root.Add(element_URGENT_SENDALL);
            element_Root.Add(element_PHONE_SENDALL);
            element_Root.Add(element_IM_SENDALL);
            element_Root.Add(element_MESSAGE_SENDALL);
            element_Root.Add(element_success);
            element_Root.Add(element_failed);
            // XElement.ToString produces indented XML without an XML declaration.
            string data = element_Root.ToString();
            // Both the request and the reply are written at Error level, and the request text
            // includes the message content.
            Global.log.Error("Urged read data =" + data);
            // There is no await. The request runs on the caller's thread, and an exception thrown
            // by it or by XElement.Parse below is not caught here, so it faults the returned task
            // instead of yielding false.
            string result = GetHttpResponseSync(Global.UrgeMessageConfiguration, data);
            Global.log.Error("Urged read return data =" + result);
            if (!string.IsNullOrEmpty(result))
            {
                XElement element = XElement.Parse(result);
                // Only a direct IM child of the reply root is examined; Element does not find an
                // IM element deeper in the tree.
                XElement element_IM = element.Element("IM");
                XAttribute attribute_status = element_IM != null ? element_IM.Attribute("status") : null;
                if (attribute_status != null && attribute_status.Value == "0")
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// Starts the contact update request to HostName and Port without waiting for it. The reply
        /// is handled on the callback chain started by SendRequestCompanyContact, and this method
        /// returns before anything is sent. The boolean from that call is dropped.
        /// </summary>
        public void RequestUpdateCompanyContact(string account, string password, string time)
        {
            JObject request = new JObject();
            request.Add("version", "1.1");
            // Null arguments are sent as empty strings rather than as JSON nulls.
            request.Add("mobile", account ?? string.Empty);
            request.Add("passwd", password ?? string.Empty);
            request.Add("lasttime", time ?? string.Empty);
            // Formatting.None gives one compact line, such as
            // {"version":"1.1","mobile":"...","passwd":"...","lasttime":"..."}, unlike the
            // indented bodies of the queries.
            string requestInfo = request.ToString(Newtonsoft.Json.Formatting.None);
            SendRequestCompanyContact(HostName, Port, requestInfo);
        }

        /// <summary>
        /// Downloads the company contact archives listed in urls and unzips them into the local
        /// database. The downloads run one after another on a background task while this method
        /// polls a shared countdown. It returns false when a download or an unzip fails, or when
        /// the downloads have not finished 60 seconds after the method started. With no urls it
        /// does nothing and returns true.
        /// </summary>
        public async Task<bool> UpdateCompanyContact(string[] urls, long totalSize)
        {
            bool flag = true;
            // StartTime is both the log timer and the start of the 60-second limit checked below,
            // so it is set before any work.
            LogPlayer.Instance.StartTime = DateTime.Now;
            if (urls.Length > 0)
            {
                string modpath = Global.startPath + "\\db\\";
                // Countdown of unfinished downloads. It starts at the number of urls and each
                // download attempt decrements it once, success or not, so zero means every attempt
                // has ended.
                int Complete_number = urls.Length;
                Global.log.Info("給公司通訊錄數據庫下載開始");
                try
                {
                    LogPlayer.Instance.AddPlayer("給公司通訊錄數據庫下載str=" + modpath + "CompanyContacts.zip");
                    Global.log.Info("給公司通訊錄數據庫下載str=" + modpath + "CompanyContacts.zip");
                    Action updateFileAction = () =>
                    {
                        Action<String, String, String> downloadFile = (remotefilepath, filepath, localfilename) =>
                        {

                            // flag is captured by this closure and set to false from the
                            // background thread when FilesUnit.DownloadHttpRemoteFile reports
                            // failure. The polling loop and the unzip loop then see false.
                            if (!FilesUnit.DownloadHttpRemoteFile(Global.bAdministrator, remotefilepath, filepath, localfilename)) flag = false;
                            // Interlocked keeps the decrement atomic while the polling loop reads
                            // the counter from another thread.
                            Interlocked.Decrement(ref Complete_number);
                        };
                        for (int i = 0; i < urls.Length; i++)
                        {
                            // The first archive is named CompanyContacts.zip and the rest take
                            // their index: three urls give CompanyContacts.zip,
                            // CompanyContacts1.zip and CompanyContacts2.zip. The unzip loop below
                            // rebuilds the same names.
                            downloadFile(urls[i], Global.startPath + "\\db", i == 0 ? "CompanyContacts.zip" : "CompanyContacts" + i + ".zip");
                        }
                    };
                    // new Task plus Start queues the whole download sequence on the thread pool.
                    // The task itself is not awaited; completion is observed only through
                    // Complete_number.
                    Task temptask = new Task(updateFileAction);
                    temptask.Start();
                    // Polling loop. It ends when all downloads have ended, when
                    // Global.DownloadExit is set, or by returning false on timeout.
                    while (Complete_number != 0)
                    {
                        // Leaving on DownloadExit does not return. The code after the loop still
                        // logs and unzips while flag is true.
                        if (Global.DownloadExit)
                        {
                            break;
                        }
                        // The elapsed time is measured from StartTime, not from the last finished
                        // file, so the 60 seconds cover all archives together: if two archives
                        // take 50 seconds, the third has 10 left.
                        TimeSpan ts = DateTime.Now.Subtract(LogPlayer.Instance.StartTime).Duration();
                        while (ts.TotalSeconds < 60 && Complete_number != 0)
                        {
                            if (Global.DownloadExit)
                            {
                                break;
                            }
                            // Task.Delay(1) yields between checks so the caller's thread is not
                            // blocked. Each pass waits at least one millisecond, and the actual
                            // wait depends on the system timer resolution.
                            await Task.Delay(1);
                            ts = DateTime.Now.Subtract(LogPlayer.Instance.StartTime).Duration();
                        }
                        // On timeout, forceInitApp is set and the download window, if shown, gets
                        // the SYNCCOMPANYGRACE title before false is returned. The background task
                        // is not stopped and may keep downloading after this return.
                        if (ts.TotalSeconds >= 60 && Complete_number != 0)
                        {
                            Global.log.Info("下載出錯，等待1分鐘後重新執行");
                            Global.forceInitApp = true;
                            flag = false;
                            if (null != Global.DownLoadForm)
                            {
                                Global.DownLoadForm.SetTitle(Global.SYNCCOMPANYGRACE);
                            }
                            return false;
                        }
                        await Task.Delay(1);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions here are logged at Info level and do not change flag, so the
                    // method goes on to the unzip step.
                    Global.log.Info("联系人數據庫下載失敗：異常報錯 =" + e.Message);
                }
                Global.log.Info("给公司联系人库下载成功");
                // Archives are unzipped in index order. The loop stops at the first false from
                // UnZipCompanyContact, so later archives are skipped and the method returns false.
                for (int i = 0; i < urls.Length && flag; i++)
                {
                    flag = Global.SQLiteClient.UnZipCompanyContact(modpath + (i == 0 ? "CompanyContacts.zip" : "CompanyContacts" + i + ".zip"));
                }
                LogPlayer.Instance.AddPlayer("给公司联系人库下载成功");
                // StartTime is reset after a completed run.
                LogPlayer.Instance.StartTime = DateTime.Now;
            }
            return flag;
        }

        /// <summary>
        /// Starts an asynchronous text/plain POST of data to url and returns at once. The body is
        /// written in RequestCallback and the reply handled in ReadCallback. It returns false only
        /// when starting the request throws something other than a WebException; a WebException is
        /// logged and still returns true.
        /// </summary>
        private bool SendRequest(string url, string data)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.ContentType = "text/plain";
            webRequest.Proxy = new WebProxy();
            webRequest.Accept = "text/plain";
            webRequest.Method = "POST";
            try
            {
                RequestArgs requestArgs = new RequestArgs();
                requestArgs.Request = webRequest;
                // The body is encoded to UTF-8 bytes now and carried, together with the request,
                // to RequestCallback in a RequestArgs state object.
                requestArgs.PostData = Encoding.UTF8.GetBytes(data);
                webRequest.BeginGetRequestStream(new AsyncCallback(this.RequestCallback), (object)requestArgs);
            }
            catch (WebException E)
            {
                Global.log.Error("send request failed WebException,the reason is:" + E.Message);
                // Every failure path in this chain records the same OperationInfo entry alongside
                // its log line.
                Global.log.OperationInfo(1, "20004", 1, "", "/login", null);
            }
            catch (Exception E)
            {
                Global.log.Error("send request failed1,the reason is:"+E.Message);
                Global.log.OperationInfo(1, "20004", 1, "", "/login", null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// First callback: finishes getting the request stream, writes the prepared bytes and
        /// closes the stream, then starts reading the response. The order matters because
        /// HttpWebRequest sends the body only once the request stream is closed, and only then can
        /// the response be requested.
        /// </summary>
        private void RequestCallback(IAsyncResult asynchronousResult)
        {          
            Global.log.Info("begin to read data");
            RequestArgs state = (RequestArgs)asynchronousResult.AsyncState;
            // A missing state object ends the chain quietly, and no event is raised.
            if (state == null)
                return;
            try
            {
                Stream requestStream = state.Request.EndGetRequestStream(asynchronousResult);
                requestStream.Write(state.PostData, 0, state.PostData.Length);
                requestStream.Close();
                requestStream.Dispose();
                // The request itself, not the RequestArgs, is passed as state, because
                // ReadCallback casts AsyncState to WebRequest.
                state.Request.BeginGetResponse(new AsyncCallback(this.ReadCallback), (object)state.Request);
            }
            catch (Exception E)
            {
                // After a failure here the chain stops: ReadCallback is never reached and no event
                // is raised.
                Global.log.OperationInfo(1, "20004", 1, "", "/login", null);
                Global.log.Info("request call back excepitoned,the reason is:"+E.Message);
            }
        }

        /// <summary>
        /// Second callback: reads the whole reply as UTF-8 text, finds its type and raises the
        /// matching event. A login reply or an empty reply raises OnRequestLoginEvent,
        /// m1_contact_nickname_query raises OnRequestNicknameEvent, m1_chatroom_query raises
        /// OnGetAllChatroomEventHandler, and any other type raises nothing.
        /// </summary>
        private void ReadCallback(IAsyncResult asynchronousResult)
        {
            Global.log.Info("begin to read asyn");
            string resultdata = "";
            string type = "";
            WebRequest asyncState = (WebRequest)asynchronousResult.AsyncState;
            try
            {
                // The nested using blocks dispose the reader, the stream and the response, in that
                // order, before Abort below.
                using (HttpWebResponse webResponse = (HttpWebResponse)asyncState.EndGetResponse(asynchronousResult))
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            resultdata = streamReader.ReadToEnd();
                        }
                    }
                }
                // Abort runs only after the response has been fully read and disposed, and
                // releases the request.
                asyncState.Abort();
            }
            catch (Exception E)
            {
                // A failed read leaves resultdata empty, which the dispatch below treats as a
                // failed login.
                Global.log.OperationInfo(1, "20004", 1, "", "/login", null);
                Global.log.Error("read call back failed,the reason is:"+E.Message);
            }
            // First pass: scans the tokens for the first property named type, at any nesting
            // depth, and takes the value token after it.
            using (JsonReader typeReader = new JsonTextReader((TextReader)new StringReader(resultdata)))
            {
                while (typeReader.Read())
                {
                    if (typeReader.TokenType == JsonToken.PropertyName && typeReader.Value.ToString() == "type")
                    {
                        typeReader.Read();
                        type = typeReader.Value.ToString();
                        break;
                    }
                }
                // An empty reply takes this branch even though its type is empty. A network
                // failure on any request sent through SendRequest therefore reaches listeners as a
                // login with Status 1.
                if (type == "m1_contact_login" || string.IsNullOrEmpty(resultdata))
                {
                    RequestLoginEventArgs requestLoginEventArgs = new RequestLoginEventArgs();
                    if (string.IsNullOrEmpty(resultdata))
                    {
                        // Status is set to 1 before parsing. Reading an empty string yields no
                        // tokens, so the 1 stays.
                        requestLoginEventArgs.Status = 1;
                    }
                    try
                    {
                        // Second pass over the same text. Each recognised property name, wherever
                        // it occurs, overwrites its field, so when a name appears twice the later
                        // value wins. A failure jumps to the catch with Status 1, keeping the
                        // fields read before it.
                        using (JsonReader jsonReader = new JsonTextReader((TextReader)new StringReader(resultdata)))
                        {
                            while (jsonReader.Read())
                            {
                                if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "username")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.username = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "mobile")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.mobile = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "sessionId")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.sessionId = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "labels")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.labels = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "isBinding")
                                {
                                    jsonReader.Read();
                                    // isBinding, isUploadImg and status go through int.Parse on
                                    // the value's text, so a JSON number 1 and the string "1" both
                                    // parse, while "yes" throws.
                                    requestLoginEventArgs.isBinding = int.Parse(jsonReader.Value.ToString());
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "isUploadImg")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.isUploadImage = int.Parse(jsonReader.Value.ToString());
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "status")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.Status = int.Parse(jsonReader.Value.ToString());
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "im_username")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.IMAccount = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "im_pwd")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.IMPassword = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "sip_username")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.SIPAccount = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "sip_pwd")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.SIPPassword = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "nickname")
                                {
                                    jsonReader.Read();
                                    requestLoginEventArgs.nickname = jsonReader.Value.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        requestLoginEventArgs.Status = 1;
                    }
                    // The event is raised on every path through this branch, success or not.
                    this.OnRequestLoginEvent(requestLoginEventArgs);
                }
                else if (type == "m1_contact_nickname_query")
                {
                    // The defaults are a null nickname and status 1, so a reply without status
                    // reports failure.
                    string nickname = null;
                    int status = 1;
                    try
                    {
                        using (JsonReader jsonReader = new JsonTextReader((TextReader)new StringReader(resultdata)))
                        {
                            while (jsonReader.Read())
                            {
                                if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "nickname")
                                {
                                    jsonReader.Read();
                                    nickname = jsonReader.Value.ToString();
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "status")
                                {
                                    jsonReader.Read();
                                    status = int.Parse(jsonReader.Value.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        status = 1;
                    }
                    this.OnRequestNicknameEvent(nickname, status);
                }
                else if (type == "m1_chatroom_query")
                {
                    // Status starts at 1, so a reply without status, or one that fails to parse,
                    // reports failure.
                    GetAllChatroomEventArgs getAllChatroomEventArgs = new GetAllChatroomEventArgs();
                    getAllChatroomEventArgs.Status = 1;
                    try
                    {
                        using (JsonReader jsonReader = new JsonTextReader((TextReader)new StringReader(resultdata)))
                        {
                            while (jsonReader.Read())
                            {
                                if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "status")
                                {
                                    jsonReader.Read();
                                    getAllChatroomEventArgs.Status = int.Parse(jsonReader.Value.ToString());
                                }
                                else if (jsonReader.TokenType == JsonToken.PropertyName && jsonReader.Value.ToString() == "roomlist")
                                {
                                    // The room list is cut out of the raw reply text rather than
                                    // read from the token stream.
                                    int roomListStartIndex = resultdata.IndexOf("\"roomlist\":");
                                    string roomListStr = string.Empty;
                                    if (roomListStartIndex >= 0)
                                    {
                                        roomListStr = resultdata.Substring(roomListStartIndex + 12);
                                    }
                                    if (!string.IsNullOrEmpty(roomListStr))
                                    {
                                        int startIndex = roomListStr.IndexOf("[");
                                        int lastIndex = roomListStr.LastIndexOf("]");
                                        // Keeps the text between the first [ after the key and the
                                        // last ] in the rest of the reply. That text is then
                                        // wrapped back into brackets and parsed as an array.
                                        roomListStr = roomListStr.Substring(startIndex + 1, lastIndex - startIndex - 1);
                                        if (!string.IsNullOrEmpty(roomListStr))
                                        {
                                            // Each room object is read whole: a comma inside an
                                            // object separates its fields, not rooms.
                                            JArray rooms = JArray.Parse("[" + roomListStr + "]");
                                            ChatroomInfo chatroomInfo;
                                            // Each room is read with its own reader and only
                                            // roomJID is taken. A room without roomJID is still
                                            // added, with RoomJID unset.
                                            foreach (JToken room in rooms)
                                            {
                                                chatroomInfo = new ChatroomInfo();
                                                using (JsonReader roomListReader = room.CreateReader())
                                                {
                                                    while (roomListReader.Read())
                                                    {
                                                        if (roomListReader.TokenType == JsonToken.PropertyName && roomListReader.Value.ToString() == "roomJID")
                                                        {
                                                            roomListReader.Read();
                                                            chatroomInfo.RoomJID = roomListReader.Value.ToString();
                                                        }
                                                    }
                                                }
                                                getAllChatroomEventArgs.ChatroomList.Add(chatroomInfo);
                                            }
                                        }                                      
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception E)
                    {
                        // A failure keeps the rooms added so far, sets Status to 1 and stores the
                        // exception message in ErrorMsg.
                        getAllChatroomEventArgs.Status = 1;
                        getAllChatroomEventArgs.ErrorMsg = E.Message;
                    }
                    this.OnGetAllChatroomEventHandler(getAllChatroomEventArgs);
                }
            }

        }

        private bool SendRequestCompanyContact(string host, string port,string data)
        {
            // An empty or null port falls back to the Port field.
            if (string.IsNullOrEmpty(port))
            {
                port = Port;
            }
            String url = "http://" + host + ":" + port;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.ContentType = "text/plain";
            webRequest.Proxy = new WebProxy();
            webRequest.Accept = "text/plain";
            webRequest.Method = "POST";
            try
            {
                RequestArgs requestArgs = new RequestArgs();
                requestArgs.Request = webRequest;
                requestArgs.PostData = Encoding.UTF8.GetBytes(data);
                webRequest.BeginGetRequestStream(new AsyncCallback(this.RequestCompanyContactCallback), (object)requestArgs);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the body and closes the request stream before asking for the response, in the
        /// same order as RequestCallback.
        /// </summary>
        private void RequestCompanyContactCallback(IAsyncResult asynchronousResult)
        {
            RequestArgs state = (RequestArgs)asynchronousResult.AsyncState;
            if (state == null)
                return;
            try
            {
                Stream requestStream = state.Request.EndGetRequestStream(asynchronousResult);
                requestStream.Write(state.PostData, 0, state.PostData.Length);
                requestStream.Close();
                requestStream.Dispose();
                // The response continues in ReadCompanyContactCallback, with the request as state.
                state.Request.BeginGetResponse(new AsyncCallback(this.ReadCompanyContactCallback), (object)state.Request);
            }
            catch (Exception E)
            {
                // A failure is logged and ends the chain; no response is requested.
                Global.log.Error("RequestCompanyContactCallback1:"+E.Message);
            }
        }
    }
}
