/*
 * Wraps several JSON-over-HTTP requests about an enterprise's applications: a user's order
 * permission, an admin order request, installing or operating an app, uninstalling it, its grade
 * summary, a page of its reviews, and posting a review. Every request takes the next value of the
 * shared id counter under the mutex lock. It then serializes a flat object that starts with
 * version, id, type and action "request", and posts it to the URL made by formatting JKPTService
 * with the type and a version. Replies are parsed as JObject, and several methods treat a status
 * of "0" as success. Each request method catches all exceptions, logs them through Global.log and
 * returns a fallback value instead of throwing. The public wrappers at the end only await their
 * private counterparts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace renrovia
{
    public partial class MyHttpClient
    {
        /// <summary>
        /// Asks for the caller's permission on one app and returns the reply's permissioned value
        /// as text. The method contains no await, so the blocking GetHttpResponseSync call runs on
        /// the caller's thread before the task is handed back.
        /// </summary>
        private async Task<string> GetPersonalRoleAsync(string appid, string mobile, string entercode, string sessionid)
        {
            // Post-increment under the lock: with this.id at 7 the request carries "7" and the
            // field becomes 8, so two calls going through this lock never get the same id.
            var id = "";
            lock (mutex)
            {
                id = (this.id++).ToString();
            }
            // Stays empty on an empty reply, a non-zero status, a missing permissioned field, or
            // any exception, so callers can only tell "no role" from the empty string.
            var personRole = string.Empty;
            var postJson = new JObject();
            postJson.Add("version", Version);
            postJson.Add("id", id);
            postJson.Add("type", "get_apporder_right");
            postJson.Add("action", "request");
            postJson.Add("appid", appid);
            postJson.Add("mobile", mobile);
            postJson.Add("entercode", entercode);
            postJson.Add("sessionid", sessionid);


            // JObject.ToString emits indented JSON, the same layout the JsonTextWriter bodies
            // below produce.
            var JsonStr = postJson.ToString();
            // The request type is format argument 0 and Version is argument 1 of JKPTService; the
            // same type string also goes in the body.
            var httpUrl = string.Format(JKPTService, "get_apporder_right", Version);
            try
            {
                var responseRaw = GetHttpResponseSync(httpUrl, JsonStr);
                if (!string.IsNullOrEmpty(responseRaw))
                {
                    var BackJson = JObject.Parse(responseRaw); //返回的对象
                    // Both status and permissioned must be present, and status must read "0"; a
                    // numeric 0 in the reply also stringifies to "0", so either form passes.
                    if (BackJson["status"] != null && BackJson["status"].ToString() == "0" &&
                        BackJson["permissioned"] != null)
                    {
                        personRole = BackJson["permissioned"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                // Request failures and JSON parse errors both land here; the role is returned
                // empty.
                Global.log.Error("query PersonalRole failed,the reason is:" + e.Message);
            }

            return personRole;
        }

        /// <summary>
        /// Sends an admin order request for one app and returns the reply's status text unchanged.
        /// Like GetPersonalRoleAsync, it blocks inside GetHttpResponseSync before the task is
        /// returned.
        /// </summary>
        private async Task<string> GetApporderOpearatorAsync(string enter_code, string mobile, string appid)
        {
            var id = "";
            lock (mutex)
            {
                id = (this.id++).ToString();
            }
            // Three outcomes are possible: the reply's status text, "1" when a non-empty reply
            // lacks status, and empty when the reply is empty or an exception occurs. Callers can
            // therefore tell a missing reply from a failed one.
            var status = string.Empty;
            var postJson = new JObject();
            postJson.Add("version", Version);
            postJson.Add("id", id);
            postJson.Add("type", "post_admin_order_apps");
            postJson.Add("action", "request");
            postJson.Add("enter_code", enter_code);
            postJson.Add("mobile", mobile);
            postJson.Add("appid", appid);


            var JsonStr = postJson.ToString();
            var httpUrl = string.Format(JKPTService, "post_admin_order_apps", Version);
            try
            {
                var responseRaw = GetHttpResponseSync(httpUrl, JsonStr);
                if (!string.IsNullOrEmpty(responseRaw))
                {
                    var BackJson = JObject.Parse(responseRaw); //返回的对象
                    if (BackJson["status"] != null)
                    {
                        status = BackJson["status"].ToString();
                    }
                    else
                    {
                        // A parsed reply without status counts as failure, using the same "1" the
                        // other methods use for failure.
                        status = "1";
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("邀请管理员订购应用接口异常：" + e.Message);
            }

            return status;
        }


        /// <summary>
        /// Sends an add_apps_install request carrying the operation code opt and the app type, and
        /// returns status, transact_key and install_status gathered into an OperatorAppArgs.
        /// </summary>
        public async Task<OperatorAppArgs> OperatorApplication(string enterCode, string mobile, string appid,
            string appType, int opt)
        {
            // Returned on every path. Fields the reply omits keep whatever OperatorAppArgs starts
            // with, and an empty reply returns it untouched.
            var args = new OperatorAppArgs(); //调用返回值
            try
            {
                var id = "";
                lock (mutex)
                {
                    id = (this.id++).ToString();
                }

                // Builds the body with a JsonTextWriter over a StringBuilder; indented formatting
                // matches the JObject bodies of the first two methods.
                var stringBuilder = new StringBuilder();
                var stringWriter = new StringWriter(stringBuilder);
                using (JsonWriter jw = new JsonTextWriter(stringWriter))
                {
                    jw.Formatting = Newtonsoft.Json.Formatting.Indented;

                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    // The version is fixed at "2.0" here, in both the body and the URL below,
                    // rather than taken from Version.
                    jw.WriteValue("2.0");
                    jw.WritePropertyName("id");
                    jw.WriteValue(id);
                    jw.WritePropertyName("type");
                    jw.WriteValue("add_apps_install");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");

                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);

                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);

                    jw.WritePropertyName("app_id");
                    jw.WriteValue(appid);

                    jw.WritePropertyName("app_type");
                    jw.WriteValue(appType);

                    jw.WritePropertyName("opt");
                    // opt goes out as a JSON string, so 3 becomes "3" rather than a number.
                    jw.WriteValue(opt.ToString());

                    jw.WriteEndObject();
                }
                // Read only after the using block has disposed the writer, so the closing brace is
                // already in the builder; the StringBuilder keeps its text after the writer
                // closes.
                var JsonStr = stringBuilder.ToString();
                stringWriter.Close();

                var httpUrl = string.Format(JKPTService, "add_apps_install", "2.0");
                // Unlike the first two methods, this one awaits the asynchronous GetHttpResponse,
                // so the caller's thread is not blocked.
                var result = await GetHttpResponse(httpUrl, JsonStr);
                {
                    var responseRaw = result;
                    if (!string.IsNullOrEmpty(responseRaw))
                    {
                        var BackJson = JObject.Parse(responseRaw); //返回的对象
                        if (BackJson["status"] != null)
                        {
                            // int.Parse throws on a non-numeric status, which sends control to the
                            // catch and turns the result into status 1.
                            args.status = int.Parse(BackJson["status"].ToString());
                        }

                        if (BackJson["transact_key"] != null)
                        {
                            args.transact_key = BackJson["transact_key"].ToString();
                        }
                        if (BackJson["install_status"] != null)
                        {
                            // Also parsed with int.Parse, so a non-numeric install_status fails
                            // the whole call even if status was already read.
                            args.installStatus = int.Parse(BackJson["install_status"].ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure reports status 1, but transact_key or installStatus already copied
                // before the exception stay in args.
                args.status = 1;
                Global.log.Error("request operator app failed, op type is:" + opt + ",the reason is:" + e.Message);
            }

            return args;
        }


        /// <summary>
        /// Asks the server to uninstall an app for one employee, identified by emp_id and mobile,
        /// and returns the reply's numeric status.
        /// </summary>
        private async Task<int> RequestDeleteAppAsync(string enterCode, string empid, string mobile, string appid)
        {
            // Starts at 1, so an empty reply or a reply without status reports failure, the same
            // value the catch sets.
            var status = 1;
            try
            {
                var id = "";
                lock (mutex)
                {
                    id = (this.id++).ToString();
                }

                var stringBuilder = new StringBuilder();
                var stringWriter = new StringWriter(stringBuilder);
                using (JsonWriter jw = new JsonTextWriter(stringWriter))
                {
                    jw.Formatting = Newtonsoft.Json.Formatting.Indented;

                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(id);
                    jw.WritePropertyName("type");
                    jw.WriteValue("m1_apps_uninstall");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");

                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);

                    jw.WritePropertyName("emp_id");
                    jw.WriteValue(empid);
                    jw.WritePropertyName("mobile");
                    jw.WriteValue(mobile);

                    jw.WritePropertyName("app_id");
                    jw.WriteValue(appid);

                    jw.WriteEndObject();
                }
                var JsonStr = stringBuilder.ToString();
                stringWriter.Close();

                var httpUrl = string.Format(JKPTService, "m1_apps_uninstall", Version);
                // The request task starts here and is awaited just below, with nothing run in
                // between.
                var result = GetHttpResponse(httpUrl,JsonStr);
                {
                    var responseRaw = await result;
                    if (!string.IsNullOrEmpty(responseRaw))
                    {
                        var BackJson = JObject.Parse(responseRaw); //返回的对象
                        if (BackJson["status"] != null)
                        {
                            // A non-numeric status throws and is turned into 1 by the catch.
                            status = int.Parse(BackJson["status"].ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                status = 1;
                Global.log.Error("reqeust delete app failed,the reason is:" + e.Message);
            }

            return status;
        }

        /// <summary>
        /// Fetches an app's grade summary: appid, average grade and per-grade values. Returns null
        /// unless the reply has status "0", and also on an empty reply or an exception raised
        /// before the object is created.
        /// </summary>
        private async Task<AppGradeInfo> GetAppDetailsAsync(string enterCode, string appid)
        {
            AppGradeInfo info = null;
            try
            {
                var id = "";
                lock (mutex)
                {
                    id = (this.id++).ToString();
                }

                var stringBuilder = new StringBuilder();
                var stringWriter = new StringWriter(stringBuilder);
                using (JsonWriter jw = new JsonTextWriter(stringWriter))
                {
                    jw.Formatting = Newtonsoft.Json.Formatting.Indented;

                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(id);
                    jw.WritePropertyName("type");
                    jw.WriteValue("get_app_calculategrade.");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");

                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);

                    jw.WritePropertyName("appid");
                    jw.WriteValue(appid);

                    jw.WriteEndObject();
                }
                var JsonStr = stringBuilder.ToString();
                stringWriter.Close();

                var httpUrl = string.Format(JKPTService, "get_app_calculategrade", Version);
                var result = GetHttpResponse(httpUrl, JsonStr);
                {
                    var responseRaw = await result;
                    if (!string.IsNullOrEmpty(responseRaw))
                    {
                        var BackJson = JObject.Parse(responseRaw); //返回的对象
                        // Only a successful status creates info, which is how callers tell success
                        // (non-null) from failure (null).
                        if (BackJson["status"] != null && BackJson["status"].ToString() == "0")
                        {
                            info = new AppGradeInfo();
                            if (BackJson["appid"] != null)
                            {
                                info.AppId = BackJson["appid"].ToString();
                            }
                            if (BackJson["avgGrade"] != null)
                            {
                                // AvgGrade is kept as the reply's text, with no numeric parsing,
                                // so its format passes through as sent.
                                info.AvgGrade = BackJson["avgGrade"].ToString();
                            }
                            if (BackJson["gradeMap"] != null)
                            {
                                // Keys "1" to "5" are read one by one. If one is absent, indexing
                                // the null token throws, the catch logs it, and the already
                                // created info is returned with a GradeMap holding only the keys
                                // read so far.
                                info.GradeMap = new Dictionary<string,string>();
                                info.GradeMap.Add("1",BackJson["gradeMap"]["1"].ToString());
                                info.GradeMap.Add("2", BackJson["gradeMap"]["2"].ToString());
                                info.GradeMap.Add("3", BackJson["gradeMap"]["3"].ToString());
                                info.GradeMap.Add("4", BackJson["gradeMap"]["4"].ToString());
                                info.GradeMap.Add("5", BackJson["gradeMap"]["5"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query app details failed,the reason is:" + e.Message);
            }

            return info;
        }

        /// <summary>
        /// Overload that fetches one page of an app's reviews instead of its grade summary;
        /// pageSize and pageno go out as JSON numbers exactly as given.
        /// </summary>
        private async Task<AppDiscussArge> GetAppDetailsAsync(string enterCode, string appid, int pageSize, int pageno)
        {
            // Returned on every path, so a failed call still yields an AppDiscussArge, holding its
            // starting values plus whatever was filled before the failure.
            var args = new AppDiscussArge(); //调用返回值
            try
            {
                var id = "";
                lock (mutex)
                {
                    id = (this.id++).ToString();
                }

                var stringBuilder = new StringBuilder();
                var stringWriter = new StringWriter(stringBuilder);
                using (JsonWriter jw = new JsonTextWriter(stringWriter))
                {
                    jw.Formatting = Newtonsoft.Json.Formatting.Indented;

                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(id);
                    jw.WritePropertyName("type");
                    jw.WriteValue("get_apps_discuss");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");

                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);

                    jw.WritePropertyName("appid");
                    jw.WriteValue(appid);

                    jw.WritePropertyName("pagesize");
                    jw.WriteValue(pageSize);

                    jw.WritePropertyName("pageno");
                    jw.WriteValue(pageno);

                    jw.WriteEndObject();
                }
                var JsonStr = stringBuilder.ToString();
                stringWriter.Close();

                var httpUrl = string.Format(JKPTService,"get_apps_discuss",Version);
                var result = GetHttpResponse(httpUrl, JsonStr);
                {
                    var responseRaw = await result;
                    if (!string.IsNullOrEmpty(responseRaw))
                    {
                        var BackJson = JObject.Parse(responseRaw); //返回的对象
                        if (BackJson["status"] != null && BackJson["status"].ToString() == "0")
                        {
                            JObject appDiscuss = null;
                            if (BackJson["appDiscuss"] != null)
                            {
                                // The appDiscuss node is reparsed from its string form into a
                                // JObject of its own, from which the paging fields and pageData
                                // are read.
                                appDiscuss = JObject.Parse(BackJson["appDiscuss"].ToString());
                            }
                            if (appDiscuss["hasNextPage"] != null)
                            {
                                // Convert goes through the token's IConvertible. A value that
                                // cannot be converted throws into the outer catch, leaving the
                                // paging fields set so far.
                                args.HasNextPage = Convert.ToBoolean(appDiscuss["hasNextPage"]);
                            }
                            if (appDiscuss["hasPreviousPage"] != null)
                            {
                                args.HasPreviousPage = Convert.ToBoolean(appDiscuss["hasPreviousPage"]);
                            }
                            if (appDiscuss["pageCount"] != null)
                            {
                                args.PageCount = Convert.ToInt32(appDiscuss["pageCount"]);
                            }
                            if (appDiscuss["pageIndex"] != null)
                            {
                                args.PageIndex = Convert.ToInt32(appDiscuss["pageIndex"]);
                            }
                            if (appDiscuss["pageSize"] != null)
                            {
                                args.PageSize = Convert.ToInt32(appDiscuss["pageSize"]);
                            }
                            if (appDiscuss["recordeCount"] != null)
                            {
                                args.RecordeCount = Convert.ToInt32(appDiscuss["recordeCount"]);
                            }
                            if (appDiscuss["pageData"] != null)
                            {
                                // A fresh list is created whenever pageData is present; it stays
                                // empty when pageData is an empty array.
                                args.DiscussInfos = new List<DiscussInfo>();
                                var discussArry = JArray.Parse(appDiscuss["pageData"].ToString());
                                for (var i = 0; i < discussArry.Count; i++)
                                {
                                    // Each item has its own try, so one bad entry, for example a
                                    // non-numeric grade or an unparsable object, is dropped
                                    // silently while the rest of the page is kept.
                                    try
                                    {
                                        var discussItem = JObject.Parse(discussArry[i].ToString() /*获取数组中的对象*/);
                                        var info = new DiscussInfo();
                                        if (discussItem["appid"] != null)
                                        {
                                            info.AppId = discussItem["appid"].ToString();
                                        }
                                        if (discussItem["create_date"] != null)
                                        {
                                            info.CreateDate = discussItem["create_date"].ToString();
                                        }
                                        if (discussItem["content"] != null)
                                        {
                                            info.Content = discussItem["content"].ToString();
                                        }
                                        if (discussItem["grade"] != null)
                                        {
                                            // int.Parse on the grade text; a value such as "4"
                                            // gives 4, while "4.5" throws and drops this review.
                                            info.Grade = int.Parse(discussItem["grade"].ToString());
                                        }
                                        if (discussItem["user_name"] != null)
                                        {
                                            info.UserName = discussItem["user_name"].ToString();
                                        }
                                        if (discussItem["mobile"] != null)
                                        {
                                            info.Mobile = discussItem["mobile"].ToString();
                                        }
                                        if (discussItem["isanonymous"] != null)
                                        {
                                            info.Isanonymous = discussItem["isanonymous"].ToString();
                                        }
                                        // Only an isanonymous of exactly "0" shows the poster's
                                        // avatar, looked up by mobile. Any other value, including
                                        // whatever Isanonymous starts as when the field is absent,
                                        // gets the default avatar and the AnonymousUser string
                                        // resource.
                                        if (info.Isanonymous == "0")
                                        {
                                            info.BitmapPath = Global.AvaterManager.GetAvaterImage(info.Mobile);
                                        }
                                        else
                                        {
                                            info.BitmapPath = Global.AvaterManager.GetDefaultAvater();
                                            // Overwrites any user_name read above. FindResource
                                            // throws when the key is not found, which drops this
                                            // item through the inner catch.
                                            info.UserName = Application.Current.FindResource("AnonymousUser").ToString();
                                        }
                                        args.DiscussInfos.Add(info);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("query app details failed,the reason is:" + e.Message);
            }

            return args;
        }

        /// <summary>
        /// Returns true only when the reply carries status "0", so a rejected review reports
        /// false.
        /// </summary>
        private async Task<bool> AddAppDiscussAsync(string enterCode, DiscussInfo info)
        {
            // Stays false on an empty reply and on any exception, including a reply that is not
            // valid JSON.
            var stat = false;
            try
            {
                var id = "";
                lock (mutex)
                {
                    id = (this.id++).ToString();
                }

                var stringBuilder = new StringBuilder();
                var stringWriter = new StringWriter(stringBuilder);
                using (JsonWriter jw = new JsonTextWriter(stringWriter))
                {
                    jw.Formatting = Newtonsoft.Json.Formatting.Indented;

                    jw.WriteStartObject();
                    jw.WritePropertyName("version");
                    jw.WriteValue(Version);
                    jw.WritePropertyName("id");
                    jw.WriteValue(id);
                    jw.WritePropertyName("type");
                    jw.WriteValue("add_apps_discuss");
                    jw.WritePropertyName("action");
                    jw.WriteValue("request");

                    jw.WritePropertyName("enter_code");
                    jw.WriteValue(enterCode);

                    jw.WritePropertyName("mobile");
                    // Every review field is copied from info as given; nothing here fills in
                    // create_date, user_name or mobile, so the caller must set them beforehand.
                    jw.WriteValue(info.Mobile);

                    jw.WritePropertyName("appid");
                    jw.WriteValue(info.AppId);

                    jw.WritePropertyName("user_name");
                    jw.WriteValue(info.UserName);

                    jw.WritePropertyName("create_date");
                    jw.WriteValue(info.CreateDate);

                    jw.WritePropertyName("content");
                    jw.WriteValue(info.Content);

                    jw.WritePropertyName("grade");
                    // Grade is written as the value info holds, while isanonymous is written as
                    // its string, the same field the review reader compares with "0".
                    jw.WriteValue(info.Grade);

                    jw.WritePropertyName("isanonymous");
                    jw.WriteValue(info.Isanonymous);

                    jw.WriteEndObject();
                }
                var JsonStr = stringBuilder.ToString();
                stringWriter.Close(); //创建出的JSon对象
                var httpUrl = string.Format(JKPTService,"add_apps_discuss",Version);
                var textResult = await GetHttpResponse(httpUrl, JsonStr);
                {
                    var responeRaw = textResult;
                    if (!string.IsNullOrEmpty(responeRaw))
                    {
                        var BackJson = JObject.Parse(responeRaw); //返回的对象
                        // A reply without status, or with any status other than "0", gives false.
                        stat = BackJson["status"] != null && BackJson["status"].ToString() == "0";
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("add app discuss failed,the reason is:" + e.Message);
            }

            return stat;
        }

        /// <summary>
        /// This wrapper and the ones below only await the matching private method and add no
        /// handling of their own, because each private method already catches, logs and returns its
        /// fallback.
        /// </summary>
        public async Task<string> GetPersonalRole(string appid, string mobile, string entercode, string sessionid)
        {
            return await GetPersonalRoleAsync(appid, mobile, entercode, sessionid);
        }

        public async Task<string> GetApporderOpearator(string enter_code, string mobile, string appid)
        {
            return await GetApporderOpearatorAsync(enter_code, mobile, appid);
        }

        public async Task<int> RequestDeleteApp(string enterCode, string empid, string mobile, string appid)
        {
            return await RequestDeleteAppAsync(enterCode, empid, mobile, appid);
        }

        /// <summary>
        /// Both GetAppDetails overloads forward to private GetAppDetailsAsync overloads chosen by
        /// argument count: two arguments give the grade summary, four give a page of reviews.
        /// </summary>
        public async Task<AppGradeInfo> GetAppDetails(string enterCode, string appid)
        {
            return await GetAppDetailsAsync(enterCode,appid);
        }

        public async Task<AppDiscussArge> GetAppDetails(string enterCode, string appid, int pageSize, int pageno)
        {
            return await GetAppDetailsAsync(enterCode, appid,pageSize,pageno);
        }

        /// <summary>
        /// Returns the bool from AddAppDiscussAsync unchanged, so false covers both a rejected
        /// review and a failed request.
        /// </summary>
        public async Task<bool> AddAppDiscuss(string enterCode, DiscussInfo info)
        {
            return await AddAppDiscussAsync(enterCode, info);
        }

    }
}
