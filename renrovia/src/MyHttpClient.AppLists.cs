/*
 * Sends requests to an application service and a video server and turns their JSON replies into
 * results for the caller. Each application-service request takes a number from the shared id
 * counter under mutex, builds a JSON body carrying version, id, type and action, and posts it
 * through GetHttpResponseSync to JKPTService formatted with the request type and Version. Replies
 * are read field by field, and app and role lists are built one element at a time, dropping any
 * element that fails to parse. Most failures are logged and turned into a status of 1 or an empty
 * string; putApporder lets them reach the caller instead.
 */
using LogLib;
using Microsoft.VisualBasic.ApplicationServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Xml;
using YXRemoteAssistServer;

namespace renrovia
{
	public partial class MyHttpClient
	{
		/// <summary>
		/// Asks the video server to apply a floor rule to one member of a conference and returns
		/// the server's integer "ret" code. It is the only method here that awaits anything, and it
		/// uses GetHttpResponse rather than the synchronous call the other methods use.
		/// </summary>
		public async Task<int> kickVideoMember(string confno, MyHttpClient.VideoMemberMode mode, string user)
		{
			// Starts at 1 so that an empty reply or a reply without "ret" reports 1 to the caller,
			// the same value returned when an exception is caught.
			int result = 1;

			try
			{
				string enforce_floor = "enforce_floor";
				// Only END switches to the per-user keyword; every other mode value sends the
				// plain keyword.
				if (mode == MyHttpClient.VideoMemberMode.END)
				{
					enforce_floor = "enforce_floor_user";
				}
				// The command is the VideoServer prefix followed by space-separated parts; for
				// confno "100", mode END and user "u1" the text after the prefix is "100
				// enforce_floor_user u1".
				string url = VideoServer + confno + " " + enforce_floor + " " + user;
				string jsonStr = await this.GetHttpResponse(url, true);
				if (!string.IsNullOrEmpty(jsonStr))
				{
					JObject jsonObj = JObject.Parse(jsonStr);
					JToken jtoken = jsonObj["ret"];
					if (jtoken != null)
					{
						// int.Parse throws on a non-integer "ret", which lands in the catch below
						// and yields 1.
						result = int.Parse(jsonObj["ret"].ToString());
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
		/// Fetches one page of the application catalogue for a user and class filter. Nothing is
		/// awaited, so the whole request runs synchronously inside the call and the returned task
		/// is already complete.
		/// </summary>
		public async Task<MyHttpClient.QueryAllAppListArgs> getAppList(string enterCode, string empid, string mobile, string classname, string classLevel, int startPage, int count)
		{
			MyHttpClient.QueryAllAppListArgs result = new MyHttpClient.QueryAllAppListArgs();
			try
			{
				string str = "";
				bool lockTaken = false;
				try
				{
					// Within these methods every increment of id happens under mutex, so two of
					// them running at once don't send the same request id. Post-increment sends
					// the current value: with id at 7 the request carries "7" and id becomes 8.
					Monitor.Enter(this.mutex, ref lockTaken);
					str = (this.id++).ToString();
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.mutex);
					}
				}
				StringBuilder sBuilder = new StringBuilder();
				StringWriter sWriter = new StringWriter(sBuilder);
				// The JSON must be finished and the writer disposed before sBuilder is read below;
				// reading inside the using block could return an unclosed object.
				using (JsonTextWriter writer = new JsonTextWriter(sWriter))
				{
					writer.Formatting = Newtonsoft.Json.Formatting.Indented;
					writer.WriteStartObject();
					writer.WritePropertyName("version");
					writer.WriteValue(Version);
					writer.WritePropertyName("id");
					writer.WriteValue(str);
					writer.WritePropertyName("type");
					writer.WriteValue("get_all_applist");
					writer.WritePropertyName("action");
					writer.WriteValue("request");
					writer.WritePropertyName("enter_code");
					writer.WriteValue(enterCode);
					writer.WritePropertyName("emp_id");
					writer.WriteValue(empid);
					writer.WritePropertyName("mobile");
					writer.WriteValue(mobile);
					writer.WritePropertyName("platform");
					string plat = "pc@";
					plat += new ApplicationBase().Info.Version.ToString();
					writer.WriteValue(plat);
					writer.WritePropertyName("classname");
					writer.WriteValue(classname);
					writer.WritePropertyName("classlevel");
					writer.WriteValue(classLevel);
					writer.WritePropertyName("start_page");
					writer.WriteValue(startPage);
					writer.WritePropertyName("count");
					writer.WriteValue(count);
					// The request asks the service to sort the list by priority; the client does
					// no ordering of its own.
					writer.WritePropertyName("sortfields");
					writer.WriteValue("priority");
					writer.WriteEndObject();
				}
				string msg = sBuilder.ToString();
				sWriter.Close();
				// JKPTService is a format string filled with the request type and Version as its
				// two arguments.
				string serviceurl = string.Format(this.JKPTService, "get_all_applist", Version);
				string jsonStr = this.GetHttpResponseSync(serviceurl, msg);
				// An empty or null reply leaves result exactly as constructed, with no entries
				// added and status untouched.
				if (!string.IsNullOrEmpty(jsonStr))
				{
					JObject jsonObj = JObject.Parse(jsonStr);
					// Status is copied only when present; int.Parse on a non-numeric status throws
					// and the outer catch turns it into 1.
					if (jsonObj["status"] != null)
					{
						result.status = int.Parse(jsonObj["status"].ToString());
					}
					// Unlike getDevAppsList, the list is read whatever the status says, so a
					// non-zero status can still come back with apps.
					if (jsonObj["applist"] != null)
					{
						JArray array = JArray.Parse(jsonObj["applist"].ToString());
						for (int i = 0; i < array.Count; i++)
						{
							// Each element has its own try so one bad entry is dropped while the
							// rest are kept; for example an "install_status" of "abc" makes
							// int.Parse throw and only that app is skipped.
							try
							{
								JObject jsonObjln = JObject.Parse(array[i].ToString());
								AppInfo appinfo = new AppInfo();
								if (jsonObjln["app_id"] != null)
								{
									appinfo.AppID = jsonObjln["app_id"].ToString();
								}
								if (jsonObjln["app_name"] != null)
								{
									appinfo.AppName = jsonObjln["app_name"].ToString();
								}
								if (jsonObjln["app_type"] != null)
								{
									appinfo.AppType = jsonObjln["app_type"].ToString();
								}
								if (jsonObjln["app_version"] != null)
								{
									appinfo.AppVersion = jsonObjln["app_version"].ToString();
								}
								if (jsonObjln["app_logo"] != null)
								{
									appinfo.AppLogo = jsonObjln["app_logo"].ToString();
								}
								if (jsonObjln["app_rel_time"] != null)
								{
									appinfo.AppPublishTime = jsonObjln["app_rel_time"].ToString();
								}
								if (jsonObjln["app_author"] != null)
								{
									appinfo.AppAuthor = jsonObjln["app_author"].ToString();
								}
								if (jsonObjln["app_remarks"] != null)
								{
									appinfo.AppRemarks = jsonObjln["app_remarks"].ToString();
								}
								if (jsonObjln["app_desc_url"] != null)
								{
									appinfo.AppDescUrl = jsonObjln["app_desc_url"].ToString();
								}
								if (jsonObjln["install_url"] != null)
								{
									appinfo.AppInstallURL = jsonObjln["install_url"].ToString();
								}
								if (jsonObjln["load_url"] != null)
								{
									appinfo.AppLoadURL = jsonObjln["load_url"].ToString();
								}
								if (jsonObjln["packagename"] != null)
								{
									appinfo.AppPackge = jsonObjln["packagename"].ToString();
								}
								if (jsonObjln["transact_key"] != null)
								{
									appinfo.Transact_Key = jsonObjln["transact_key"].ToString();
								}
								if (jsonObjln["enter_code"] != null)
								{
									appinfo.Enter_Code = jsonObjln["enter_code"].ToString();
								}
								if (jsonObjln["enter_name"] != null)
								{
									appinfo.Enter_Name = jsonObjln["enter_name"].ToString();
								}
								if (jsonObjln["param"] != null)
								{
									appinfo.Param = jsonObjln["param"].ToString();
								}
								if (jsonObjln["comm_param"] != null)
								{
									appinfo.CommParam = jsonObjln["comm_param"].ToString();
								}
								if (jsonObjln["app_class1_name"] != null)
								{
									appinfo.AppClass1Name = jsonObjln["app_class1_name"].ToString();
								}
								if (jsonObjln["app_class1_priority"] != null)
								{
									appinfo.AppClass1Priority = jsonObjln["app_class1_priority"].ToString();
								}
								if (jsonObjln["app_class1_code"] != null)
								{
									appinfo.AppClass1Code = jsonObjln["app_class1_code"].ToString();
								}
								if (jsonObjln["app_class2_name"] != null)
								{
									appinfo.AppClass2Name = jsonObjln["app_class2_name"].ToString();
								}
								if (jsonObjln["app_class2_priority"] != null)
								{
									appinfo.AppClass2Priority = jsonObjln["app_class2_priority"].ToString();
								}
								if (jsonObjln["app_class2_code"] != null)
								{
									appinfo.AppClass2Code = jsonObjln["app_class2_code"].ToString();
								}
								if (jsonObjln["priority"] != null)
								{
									appinfo.Priority = jsonObjln["priority"].ToString();
								}
								if (jsonObjln["attr_code"] != null)
								{
									appinfo.AttrCode = jsonObjln["attr_code"].ToString();
								}
								if (jsonObjln["attr_name"] != null)
								{
									appinfo.AttrName = jsonObjln["attr_name"].ToString();
								}
								if (jsonObjln["update_time"] != null)
								{
									appinfo.UpdateTime = jsonObjln["update_time"].ToString();
								}
								// install_status, download_times and grade are the only parsed
								// numeric fields, so they are the ones that can cause an element
								// to be skipped; all others are copied as text.
								if (jsonObjln["install_status"] != null)
								{
									appinfo.InstallStatus = int.Parse(jsonObjln["install_status"].ToString());
								}
								if (jsonObjln["platform"] != null)
								{
									appinfo.Platform = jsonObjln["platform"].ToString();
								}
								if (jsonObjln["isNeedUpdate"] != null)
								{
									appinfo.IsNeedUpdate = jsonObjln["isNeedUpdate"].ToString();
								}
								if (jsonObjln["download_times"] != null)
								{
									appinfo.Download_times = int.Parse(jsonObjln["download_times"].ToString());
								}
								// double.Parse uses the current culture's number format to read
								// the grade text.
								if (jsonObjln["grade"] != null)
								{
									appinfo.Grade = double.Parse(jsonObjln["grade"].ToString());
								}
								if (jsonObjln["appSize"] != null)
								{
									appinfo.AppSize = jsonObjln["appSize"].ToString();
								}
								if (jsonObjln["package_type"] != null)
								{
									appinfo.Package_type = jsonObjln["package_type"].ToString();
								}
								if (jsonObjln["browser"] != null)
								{
									appinfo.Browser = jsonObjln["browser"].ToString();
								}
								// An app is added only after every present field has been read, so
								// a skipped element never appears half-filled.
								result.AppList.Add(appinfo);
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure outside the per-element loop reports status 1, but apps already
				// added to AppList stay in the result.
				result.status = 1;
				Global.log.Error("query all app list failed,the reason is:" + ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Fetches one page of apps for a given developer, following the same request and parsing
		/// path as getAppList with a different request type and a developer field. Like getAppList
		/// it completes synchronously.
		/// </summary>
		public async Task<MyHttpClient.QueryAllAppListArgs> getDevAppsList(string enterCode, string empid, string developer, string mobile, string classLevel, int startPage, int count)
		{
			MyHttpClient.QueryAllAppListArgs result = new MyHttpClient.QueryAllAppListArgs();
			try
			{
				string str = "";
				bool lockTaken = false;
				try
				{
					Monitor.Enter(this.mutex, ref lockTaken);
					str = (this.id++).ToString();
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.mutex);
					}
				}
				StringBuilder sBuilder = new StringBuilder();
				StringWriter sWriter = new StringWriter(sBuilder);
				using (JsonTextWriter writer = new JsonTextWriter(sWriter))
				{
					writer.Formatting = Newtonsoft.Json.Formatting.Indented;
					writer.WriteStartObject();
					writer.WritePropertyName("version");
					writer.WriteValue(Version);
					writer.WritePropertyName("id");
					writer.WriteValue(str);
					writer.WritePropertyName("type");
					writer.WriteValue("get_developer_apps");
					writer.WritePropertyName("action");
					writer.WriteValue("request");
					writer.WritePropertyName("enter_code");
					writer.WriteValue(enterCode);
					writer.WritePropertyName("emp_id");
					writer.WriteValue(empid);
					writer.WritePropertyName("developer");
					writer.WriteValue(developer);
					writer.WritePropertyName("mobile");
					writer.WriteValue(mobile);
					writer.WritePropertyName("platform");
					string plat = "pc@";
					plat += new ApplicationBase().Info.Version.ToString().Substring(0, 5);
					writer.WriteValue(plat);
					writer.WritePropertyName("classlevel");
					writer.WriteValue(classLevel);
					writer.WritePropertyName("start_page");
					writer.WriteValue(startPage);
					writer.WritePropertyName("count");
					writer.WriteValue(count);
					writer.WriteEndObject();
				}
				string msg = sBuilder.ToString();
				sWriter.Close();
				string serviceurl = string.Format(this.JKPTService, "get_developer_apps", Version);
				string jsonStr = this.GetHttpResponseSync(serviceurl, msg);
				if (!string.IsNullOrEmpty(jsonStr))
				{
					JObject jsonObj = JObject.Parse(jsonStr);
					if (jsonObj["status"] != null)
					{
						result.status = int.Parse(jsonObj["status"].ToString());
					}
					// The list is read only when status is exactly "0". If "applist" is present
					// but "status" is missing, ToString on the missing token throws and the outer
					// catch sets status 1.
					if (jsonObj["applist"] != null && jsonObj["status"].ToString() == "0")
					{
						JArray array = JArray.Parse(jsonObj["applist"].ToString());
						for (int i = 0; i < array.Count; i++)
						{
							try
							{
								JObject jsonObjln = JObject.Parse(array[i].ToString());
								AppInfo appinfo = new AppInfo();
								if (jsonObjln["app_id"] != null)
								{
									appinfo.AppID = jsonObjln["app_id"].ToString();
								}
								if (jsonObjln["app_name"] != null)
								{
									appinfo.AppName = jsonObjln["app_name"].ToString();
								}
								if (jsonObjln["app_type"] != null)
								{
									appinfo.AppType = jsonObjln["app_type"].ToString();
								}
								if (jsonObjln["app_version"] != null)
								{
									appinfo.AppVersion = jsonObjln["app_version"].ToString();
								}
								if (jsonObjln["app_logo"] != null)
								{
									appinfo.AppLogo = jsonObjln["app_logo"].ToString();
								}
								if (jsonObjln["app_rel_time"] != null)
								{
									appinfo.AppPublishTime = jsonObjln["app_rel_time"].ToString();
								}
								if (jsonObjln["app_author"] != null)
								{
									appinfo.AppAuthor = jsonObjln["app_author"].ToString();
								}
								if (jsonObjln["app_remarks"] != null)
								{
									appinfo.AppRemarks = jsonObjln["app_remarks"].ToString();
								}
								if (jsonObjln["app_desc_url"] != null)
								{
									appinfo.AppDescUrl = jsonObjln["app_desc_url"].ToString();
								}
								if (jsonObjln["install_url"] != null)
								{
									appinfo.AppInstallURL = jsonObjln["install_url"].ToString();
								}
								if (jsonObjln["load_url"] != null)
								{
									appinfo.AppLoadURL = jsonObjln["load_url"].ToString();
								}
								if (jsonObjln["packagename"] != null)
								{
									appinfo.AppPackge = jsonObjln["packagename"].ToString();
								}
								if (jsonObjln["transact_key"] != null)
								{
									appinfo.Transact_Key = jsonObjln["transact_key"].ToString();
								}
								if (jsonObjln["enter_code"] != null)
								{
									appinfo.Enter_Code = jsonObjln["enter_code"].ToString();
								}
								if (jsonObjln["enter_name"] != null)
								{
									appinfo.Enter_Name = jsonObjln["enter_name"].ToString();
								}
								if (jsonObjln["param"] != null)
								{
									appinfo.Param = jsonObjln["param"].ToString();
								}
								if (jsonObjln["comm_param"] != null)
								{
									appinfo.CommParam = jsonObjln["comm_param"].ToString();
								}
								if (jsonObjln["app_class1_name"] != null)
								{
									appinfo.AppClass1Name = jsonObjln["app_class1_name"].ToString();
								}
								if (jsonObjln["app_class1_priority"] != null)
								{
									appinfo.AppClass1Priority = jsonObjln["app_class1_priority"].ToString();
								}
								if (jsonObjln["app_class1_code"] != null)
								{
									appinfo.AppClass1Code = jsonObjln["app_class1_code"].ToString();
								}
								if (jsonObjln["app_class2_name"] != null)
								{
									appinfo.AppClass2Name = jsonObjln["app_class2_name"].ToString();
								}
								if (jsonObjln["app_class2_priority"] != null)
								{
									appinfo.AppClass2Priority = jsonObjln["app_class2_priority"].ToString();
								}
								if (jsonObjln["app_class2_code"] != null)
								{
									appinfo.AppClass2Code = jsonObjln["app_class2_code"].ToString();
								}
								if (jsonObjln["priority"] != null)
								{
									appinfo.Priority = jsonObjln["priority"].ToString();
								}
								if (jsonObjln["attr_code"] != null)
								{
									appinfo.AttrCode = jsonObjln["attr_code"].ToString();
								}
								if (jsonObjln["attr_name"] != null)
								{
									appinfo.AttrName = jsonObjln["attr_name"].ToString();
								}
								if (jsonObjln["update_time"] != null)
								{
									appinfo.UpdateTime = jsonObjln["update_time"].ToString();
								}
								if (jsonObjln["install_status"] != null)
								{
									appinfo.InstallStatus = int.Parse(jsonObjln["install_status"].ToString());
								}
								if (jsonObjln["platform"] != null)
								{
									appinfo.Platform = jsonObjln["platform"].ToString();
								}
								if (jsonObjln["isNeedUpdate"] != null)
								{
									appinfo.IsNeedUpdate = jsonObjln["isNeedUpdate"].ToString();
								}
								if (jsonObjln["download_times"] != null)
								{
									appinfo.Download_times = int.Parse(jsonObjln["download_times"].ToString());
								}
								if (jsonObjln["grade"] != null)
								{
									appinfo.Grade = double.Parse(jsonObjln["grade"].ToString());
								}
								if (jsonObjln["appSize"] != null)
								{
									appinfo.AppSize = jsonObjln["appSize"].ToString();
								}
								if (jsonObjln["package_type"] != null)
								{
									appinfo.Package_type = jsonObjln["package_type"].ToString();
								}
								// This mapping is the same as in getAppList except that "browser"
								// is not read, so Browser stays at its default for developer apps.
								result.AppList.Add(appinfo);
							}
							catch
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Apps added before a failure are kept; only the status is overwritten with 1.
				result.status = 1;
				Global.log.Error("query all app list failed,the reason is:" + ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Places an app order for a list of mobiles and returns the service's status as text.
		/// There is no try/catch, so a failure in the request or in JSON parsing surfaces as a
		/// faulted task for the caller.
		/// </summary>
		public async Task<string> putApporder(string order_level, string enter_code, string mobiles, string appid, string app_type)
		{
			string result = "";
			string requestId = "";
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.mutex, ref lockTaken);
				requestId = (this.id++).ToString();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.mutex);
				}
			}
			// JObject.Add throws on a duplicate property name, so each key here must stay unique.
			JObject jsonObj = new JObject();
			jsonObj.Add("version", Version);
			jsonObj.Add("id", requestId);
			jsonObj.Add("type", "put_app_order");
			jsonObj.Add("action", "request");
			jsonObj.Add("order_level", order_level);
			jsonObj.Add("enter_code", enter_code);
			jsonObj.Add("mobilelist", mobiles);
			jsonObj.Add("appid", appid);
			jsonObj.Add("app_type", app_type);
			string msg = jsonObj.ToString();
			string serviceurl = string.Format(this.JKPTService, "put_app_order", Version);
			string jsonStr = this.GetHttpResponseSync(serviceurl, msg);
			// The result has three outcomes: "" when the reply is empty, "1" when the reply has no
			// status, and otherwise the status text exactly as the service sent it.
			if (!string.IsNullOrEmpty(jsonStr))
			{
				JObject json = JObject.Parse(jsonStr);
				if (json["status"] != null)
				{
					result = json["status"].ToString();
				}
				else
				{
					result = "1";
				}
			}
			return result;
		}

		/// <summary>
		/// Looks up the roles matching a role name or id for one phone number in an enterprise.
		/// Status and Rolelist are filled only when the service answers status "0"; any other
		/// answer returns the object as constructed.
		/// </summary>
		public async Task<MyHttpClient.PersonRolelist> getpersonRolelist(string enterNum, string mphone, string roleName, long roleId)
		{
			MyHttpClient.PersonRolelist result = new MyHttpClient.PersonRolelist();
			string requestId = "";
			bool lockTaken = false;
			try
			{
				Monitor.Enter(this.mutex, ref lockTaken);
				requestId = (this.id++).ToString();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this.mutex);
				}
			}
			// roleId is added as a JSON number, not a string, unlike the other fields in this
			// body.
			JObject jsonObj = new JObject();
			jsonObj.Add("version", Version);
			jsonObj.Add("id", requestId);
			jsonObj.Add("type", "get_role_list");
			jsonObj.Add("action", "request");
			jsonObj.Add("enterNum", enterNum);
			jsonObj.Add("mphone", mphone);
			jsonObj.Add("roleName", roleName);
			jsonObj.Add("roleId", roleId);
			string msg = jsonObj.ToString();
			string serviceurl = string.Format(this.JKPTService, "get_role_list", Version);
			// The try covers only the call and the parsing, so building the request body happens
			// outside it.
			try
			{
				string jsonStr = this.GetHttpResponseSync(serviceurl, msg);
				if (!string.IsNullOrEmpty(jsonStr))
				{
					JObject json = JObject.Parse(jsonStr);
					// A missing status and a non-zero status are treated the same: the result is
					// left untouched and no error is logged.
					if (json["status"] != null && json["status"].ToString() == "0")
					{
						result.Status = json["status"].ToString();
						if (json["data"] != null)
						{
							// Rolelist is created only when "data" is present, so a success reply
							// without data leaves Rolelist as the PersonRole constructor set it.
							result.Rolelist = new List<MyHttpClient.PersonRole>();
							JArray array = JArray.Parse(json["data"].ToString());
							for (int i = 0; i < array.Count; i++)
							{
								try
								{
									JObject jsonObjln = JObject.Parse(array[i].ToString());
									MyHttpClient.PersonRole personRole = new MyHttpClient.PersonRole();
									if (jsonObjln["roleDesc"] != null)
									{
										personRole.RoleDesc = jsonObjln["roleDesc"].ToString();
									}
									if (jsonObjln["roleUserId"] != null)
									{
										// roleUserId, userId, createLong and roleId go through
										// long.Parse; a value that isn't an integer makes that
										// role be skipped by the empty catch.
										personRole.RoleUserId = long.Parse(jsonObjln["roleUserId"].ToString());
									}
									if (jsonObjln["nickName"] != null)
									{
										personRole.NickName = jsonObjln["nickName"].ToString();
									}
									if (jsonObjln["orgNo"] != null)
									{
										personRole.OrgNo = jsonObjln["orgNo"].ToString();
									}
									if (jsonObjln["userId"] != null)
									{
										personRole.UserId = long.Parse(jsonObjln["userId"].ToString());
									}
									if (jsonObjln["roleName"] != null)
									{
										personRole.RoleName = jsonObjln["roleName"].ToString();
									}
									if (jsonObjln["loginNo"] != null)
									{
										personRole.LoginNo = jsonObjln["loginNo"].ToString();
									}
									if (jsonObjln["createLong"] != null)
									{
										personRole.CreateLong = long.Parse(jsonObjln["createLong"].ToString());
									}
									if (jsonObjln["roleId"] != null)
									{
										personRole.RoleId = long.Parse(jsonObjln["roleId"].ToString());
									}
									// Roles are added in the order the service listed them.
									result.Rolelist.Add(personRole);
								}
								catch (Exception)
								{
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failure after some roles were added keeps those roles but reports Status "1".
				result.Status = "1";
				Global.log.Error("query PersonalRole failed,the reason is:" + ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Requests details of one app for a session and returns only the service's status as text,
		/// or "" on failure. Nothing is awaited, so the call completes synchronously.
		/// </summary>
		public async Task<string> GetAppInfo(string appid, string mobile, string entercode, string sessionid)
		{
			string result2;
			try
			{
				string requestId = "";
				string result = string.Empty;
				bool lockTaken = false;
				try
				{
					Monitor.Enter(this.mutex, ref lockTaken);
					// Pre-increment sends the new value rather than the old one: with id at 7 this
					// request carries "8", where the other methods would send "7", and id becomes
					// 8 either way.
					requestId = (++this.id).ToString();
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this.mutex);
					}
				}
				JObject jsonObj = new JObject();
				jsonObj.Add("version", Version);
				jsonObj.Add("id", requestId);
				jsonObj.Add("type", "get_app_info");
				jsonObj.Add("action", "request");
				jsonObj.Add("appid", appid);
				jsonObj.Add("session_id", sessionid);
				jsonObj.Add("enter_code", entercode);
				jsonObj.Add("mobile", mobile);
				string msg = jsonObj.ToString();
				string serviceurl = string.Format(this.JKPTService, "get_app_info", Version);
				string jsonStr = this.GetHttpResponseSync(serviceurl, msg);
				// The three outcomes match putApporder: "" when the reply is empty, "1" when the
				// reply has no status, and otherwise the status text.
				if (!string.IsNullOrEmpty(jsonStr))
				{
					JObject json = JObject.Parse(jsonStr);
					JToken jtoken = json["status"];
					if (jtoken != null)
					{
						result = json["status"].ToString();
					}
					else
					{
						result = "1";
					}
				}
				result2 = result;
			}
			catch (Exception ex)
			{
				Global.log.Error("put_app_order failed,the reason is:" + ex.Message);
				// Any exception, including a reply that isn't valid JSON, is logged and reported
				// as "", the same value an empty reply gives.
				result2 = "";
			}
			return result2;
		}
	}
}
