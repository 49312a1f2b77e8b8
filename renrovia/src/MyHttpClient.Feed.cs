/*
 * Fetches colleague-circle feed data from the server's JSON API and turns it into FeedFollower
 * models, and sends posts, likes, unlikes and photo uploads back to it. The three readers
 * (GetFriendsCircleList for a page, GetFeedFollower for one feed, GetFeedFollowerByComment for an
 * already-received comment reply) build each model field by field from a JToken, adding nested
 * CommentEntity, FeedLikeUser and Photo lists. The writers build a query string or a JObject body,
 * send it through the class's GetResponse, GetHttpResponseSync or PostHttpResponse helpers, and
 * treat a response.result of "0" as success. Every method catches all exceptions, logs them
 * through Global.log and returns null or false, so callers must check the return value. The
 * current user's phone comes from Global.CurrentUserName, and JKPT_AddBlog shares the class's id
 * counter under the mutex lock.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;

namespace renrovia
{
    public partial class MyHttpClient
    {
        //获取同事圈列表
        public ObservableCollection<FeedFollower> GetFriendsCircleList(int pageNo, int pageSize = 10)
        {
            // Stays null unless the response has response.object.result. It is created before the
            // items are read, so an exception partway through still returns the items added so
            // far.
            ObservableCollection<FeedFollower> list = null;
            try
            {
                // pageNo and pageSize are placed into the query as given, and the current user is
                // sent as the phone parameter. For example, pageNo 2 with the default pageSize
                // gives pageNo=2&pageSize=10.
                string url = string.Format(this.api2 + "/feed/list4followerByPhone.json?phone={0}&source=windows&version=2.0.0&pageNo={1}&pageSize={2}&publicKey=&sign=&readTime=&isSign=true&appId=APP_ID_PLACEHOLDER", Global.CurrentUserName, pageNo, pageSize);
                // An empty or null response skips parsing and returns null. A body that is not
                // valid JSON makes JObject.Parse throw, which is caught and logged.
                string response = this.GetResponse(url);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    // The expected shape is response.object.result, an array of feed items. If any
                    // level is missing, the method returns null instead of an empty list.
                    if (json["response"] != null)
                    {
                        JToken respjson = json["response"];
                        if (respjson["object"] != null)
                        {
                            JToken data = respjson["object"];
                            if (data["result"] != null)
                            {
                                // A non-null but empty collection means the server returned an
                                // empty result array, which is different from the null returned
                                // for a malformed response.
                                list = new ObservableCollection<FeedFollower>();
                                // If result is not a JSON array, the as-cast yields null and the
                                // foreach throws. The exception is caught, and the empty list
                                // created above is returned.
                                JArray jarray = data["result"] as JArray;
                                foreach (JToken item in jarray)
                                {
                                    FeedFollower model = new FeedFollower();
                                    // ToString on a missing key throws because the indexer returns
                                    // null, which ends the loop at this item. Fields read this way
                                    // must be present in every item.
                                    model.Id = item["id"].ToString();
                                    // Convert.ToInt64 on a missing key gets a null object and
                                    // returns 0, so absent numeric fields become 0 instead of
                                    // throwing.
                                    model.CommentNum = Convert.ToInt64(item["commentNum"]);
                                    model.CreateTime = Convert.ToInt64(item["createTime"]);
                                    model.Detail = item["detail"].ToString();
                                    model.Icon = item["icon"].ToString();
                                    // When likeNum renders as an empty string, LikeNum keeps its
                                    // default value instead of being converted.
                                    if (item["likeNum"].ToString() != "")
                                    {
                                        model.LikeNum = Convert.ToInt64(item["likeNum"]);
                                    }
                                    model.Link = item["link"].ToString();
                                    model.Location = item["location"].ToString();
                                    model.Mobile = item["mobile"].ToString();
                                    model.NickName = item["nickName"].ToString();
                                    model.Path = item["path"].ToString();
                                    model.PostType = item["postType"].ToString();
                                    model.ResId = Convert.ToInt64(item["resId"]);
                                    model.ResType = item["resType"].ToString();
                                    model.ShareContent = item["shareContent"].ToString();
                                    model.ShareType = item["shareType"].ToString();
                                    model.Singer = item["singer"].ToString();
                                    // Covers are optional, so a missing smallCover or largeCover
                                    // leaves the property unset instead of throwing.
                                    if (item["smallCover"] != null)
                                    {
                                        model.SmallCover = item["smallCover"].ToString();
                                    }
                                    if (item["largeCover"] != null)
                                    {
                                        model.LargeCover = item["largeCover"].ToString();
                                    }
                                    model.Source = item["source"].ToString();
                                    model.Title = item["title"].ToString();
                                    model.Type = item["type"].ToString();
                                    model.UserId = Convert.ToInt64(item["userId"]);
                                    // CommentList is always set to a collection here, even when
                                    // the item has no commentList array, so list consumers can
                                    // bind or iterate without a null check.
                                    JArray commentList = item["commentList"] as JArray;
                                    model.CommentList = new ObservableCollection<CommentEntity>();
                                    if (commentList != null)
                                    {
                                        foreach (JToken comment in commentList)
                                        {
                                            CommentEntity c = new CommentEntity();
                                            c.Id = comment["id"].ToString();
                                            if (comment["commentTopicEntity"] != null)
                                            {
                                                c.CommentTopicEntity = comment["commentTopicEntity"].ToString();
                                            }
                                            c.Content = comment["content"].ToString();
                                            c.CreateTime = Convert.ToInt64(comment["createTime"]);
                                            c.DynamicType = comment["dynamicType"].ToString();
                                            c.FeedId = comment["feedId"].ToString();
                                            c.Mobile = comment["mobile"].ToString();
                                            c.ParentId = comment["parentId"].ToString();
                                            c.ResId = Convert.ToInt64(comment["resId"]);
                                            c.ResType = comment["resType"].ToString();
                                            c.ResUserId = Convert.ToInt64(comment["resUserId"]);
                                            c.Source = comment["source"].ToString();
                                            c.ToMobile = comment["toMobile"].ToString();
                                            c.TopicId = comment["topicId"].ToString();
                                            // toUserId is only converted when it is non-empty, so
                                            // top-level comments that target no user keep the
                                            // default ToUserId. The key itself must still exist.
                                            if (comment["toUserId"].ToString() != "")
                                            {
                                                c.ToUserId = Convert.ToInt64(comment["toUserId"]);
                                            }
                                            // Type is read as an int while the other identifiers
                                            // are longs or strings. A missing key gives 0.
                                            c.Type = Convert.ToInt32(comment["type"]);
                                            c.UserId = Convert.ToInt64(comment["userId"]);
                                            model.CommentList.Add(c);
                                        }
                                    }
                                    // The like-user and photo lists are always created as empty
                                    // lists, so a feed with nothing in either still has non-null
                                    // collections.
                                    model.FeedLikeUserList = new List<FeedLikeUser>();
                                    JArray feedLikeUserList = item["feedLikeUserList"] as JArray;
                                    if (feedLikeUserList != null)
                                    {
                                        foreach (JToken feedLikeUser in feedLikeUserList)
                                        {
                                            FeedLikeUser flu = new FeedLikeUser();
                                            flu.Id = feedLikeUser["id"].ToString();
                                            flu.CreateTime = Convert.ToInt64(feedLikeUser["createTime"]);
                                            flu.FeedId = feedLikeUser["feedId"].ToString();
                                            flu.Nickname = feedLikeUser["nickname"].ToString();
                                            flu.Phone = feedLikeUser["phone"].ToString();
                                            flu.UserId = Convert.ToInt64(feedLikeUser["userId"]);
                                            model.FeedLikeUserList.Add(flu);
                                        }
                                    }
                                    model.PhotoList = new List<Photo>();
                                    JArray photoList = item["photoList"] as JArray;
                                    if (photoList != null)
                                    {
                                        foreach (JToken photo in photoList)
                                        {
                                            Photo p = new Photo();
                                            // Each photo carries three paths (mid, src and small),
                                            // and all three must be present or the whole page read
                                            // stops here.
                                            p.Mid = photo["mid"].ToString();
                                            p.Src = photo["src"].ToString();
                                            p.Small = photo["small"].ToString();
                                            model.PhotoList.Add(p);
                                        }
                                    }
                                    // This checks the top-level response object, not the feed
                                    // item, and when the key is present it only attaches an empty
                                    // dictionary.
                                    if (json["ExtendPara"] != null)
                                    {
                                        model.ExtendPara = new Dictionary<string, string>();
                                    }
                                    // Items are added in server order, so the page keeps the
                                    // ordering the API returned.
                                    list.Add(model);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log records only the exception message, and the method goes on to return
                // whatever list exists at this point.
                Global.log.Error("获取同事圈动态失败：" + ex.Message);
            }
            return list;
        }

        //获取单个动态数据
        public FeedFollower GetFeedFollower(string feedId)
        {
            // Stays null on any failure, a non-zero result code or a missing object, so null is
            // the only failure signal to callers.
            FeedFollower model = null;
            try
            {
                // The feedId is placed into the query as given. No phone parameter is sent, unlike
                // the list and like calls.
                string url = string.Format(this.api2 + "/feed/findById.json?source=windows&version=2.0.0&feedId={0}&publicKey=&sign=&isSign=true", feedId);
                string response = this.GetResponse(url);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    if (json["response"] != null)
                    {
                        JToken respjson = json["response"];
                        // Unlike the list call, this requires response.result to equal the string
                        // "0" before anything is read. Any other code returns null.
                        if (respjson["result"] != null && respjson["result"].ToString() == "0" && respjson["object"] != null)
                        {
                            JToken data = respjson["object"];
                            model = new FeedFollower();
                            model.Id = data["id"].ToString();
                            // commentNum gets the same empty-string guard as likeNum here, while
                            // the list reader converts commentNum without it.
                            if (data["commentNum"].ToString() != "")
                            {
                                model.CommentNum = Convert.ToInt64(data["commentNum"]);
                            }
                            model.CreateTime = Convert.ToInt64(data["createTime"]);
                            model.Detail = data["detail"].ToString();
                            model.Icon = data["icon"].ToString();
                            if (data["likeNum"].ToString() != "")
                            {
                                model.LikeNum = Convert.ToInt64(data["likeNum"]);
                            }
                            model.Link = data["link"].ToString();
                            model.Location = data["location"].ToString();
                            model.Mobile = data["mobile"].ToString();
                            model.NickName = data["nickName"].ToString();
                            model.Path = data["path"].ToString();
                            model.PostType = data["postType"].ToString();
                            model.ResId = Convert.ToInt64(data["resId"]);
                            model.ResType = data["resType"].ToString();
                            model.ShareContent = data["shareContent"].ToString();
                            model.ShareType = data["shareType"].ToString();
                            model.Singer = data["singer"].ToString();
                            if (data["smallCover"] != null)
                            {
                                model.SmallCover = data["smallCover"].ToString();
                            }
                            if (data["largeCover"] != null)
                            {
                                model.LargeCover = data["largeCover"].ToString();
                            }
                            model.Source = data["source"].ToString();
                            model.Title = data["title"].ToString();
                            model.Type = data["type"].ToString();
                            model.UserId = Convert.ToInt64(data["userId"]);
                            // CommentList is only created when commentList exists and is a JSON
                            // array. Otherwise it stays at the FeedFollower default, which may be
                            // null, unlike in GetFriendsCircleList.
                            JArray commentList = data["commentList"] as JArray;
                            if (data["commentList"] != null)
                            {
                                commentList = data["commentList"] as JArray;
                                if (commentList != null)
                                {
                                    model.CommentList = new ObservableCollection<CommentEntity>();
                                    foreach (JToken comment in commentList)
                                    {
                                        CommentEntity c = new CommentEntity();
                                        c.Id = comment["id"].ToString();
                                        if (comment["commentTopicEntity"] != null)
                                        {
                                            c.CommentTopicEntity = comment["commentTopicEntity"].ToString();
                                        }
                                        c.Content = comment["content"].ToString();
                                        c.CreateTime = Convert.ToInt64(comment["createTime"]);
                                        c.DynamicType = comment["dynamicType"].ToString();
                                        c.FeedId = comment["feedId"].ToString();
                                        c.Mobile = comment["mobile"].ToString();
                                        c.ParentId = comment["parentId"].ToString();
                                        c.ResId = Convert.ToInt64(comment["resId"]);
                                        c.ResType = comment["resType"].ToString();
                                        c.ResUserId = Convert.ToInt64(comment["resUserId"]);
                                        c.Source = comment["source"].ToString();
                                        c.ToMobile = comment["toMobile"].ToString();
                                        c.TopicId = comment["topicId"].ToString();
                                        if (comment["toUserId"].ToString() != "")
                                        {
                                            c.ToUserId = Convert.ToInt64(comment["toUserId"]);
                                        }
                                        c.Type = Convert.ToInt32(comment["type"]);
                                        c.UserId = Convert.ToInt64(comment["userId"]);
                                        model.CommentList.Add(c);
                                    }
                                }
                            }
                            // FeedLikeUserList is created whenever the key exists, so a present
                            // but non-array value gives an empty list, and a missing key leaves
                            // the property untouched.
                            if (data["feedLikeUserList"] != null)
                            {
                                model.FeedLikeUserList = new List<FeedLikeUser>();
                                JArray feedLikeUserList = data["feedLikeUserList"] as JArray;
                                if (feedLikeUserList != null)
                                {
                                    foreach (JToken feedLikeUser in feedLikeUserList)
                                    {
                                        FeedLikeUser flu = new FeedLikeUser();
                                        flu.Id = feedLikeUser["id"].ToString();
                                        flu.CreateTime = Convert.ToInt64(feedLikeUser["createTime"]);
                                        flu.FeedId = feedLikeUser["feedId"].ToString();
                                        flu.Nickname = feedLikeUser["nickname"].ToString();
                                        flu.Phone = feedLikeUser["phone"].ToString();
                                        flu.UserId = Convert.ToInt64(feedLikeUser["userId"]);
                                        model.FeedLikeUserList.Add(flu);
                                    }
                                }
                            }
                            // PhotoList follows the same rule as the like users: an empty list if
                            // the key exists, untouched if it does not.
                            if (data["photoList"] != null)
                            {
                                model.PhotoList = new List<Photo>();
                                JArray photoList = data["photoList"] as JArray;
                                if (photoList != null)
                                {
                                    foreach (JToken photo in photoList)
                                    {
                                        Photo p = new Photo();
                                        p.Mid = photo["mid"].ToString();
                                        p.Src = photo["src"].ToString();
                                        p.Small = photo["small"].ToString();
                                        model.PhotoList.Add(p);
                                    }
                                }
                            }
                            // As in the list reader, only the presence of a top-level ExtendPara
                            // key is checked, and the dictionary is left empty.
                            if (json["ExtendPara"] != null)
                            {
                                model.ExtendPara = new Dictionary<string, string>();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("获取按Id同事圈动态失败：" + ex.Message);
            }
            // A partly filled model is discarded if an exception occurs, because the null
            // initialisation is only replaced after parsing succeeds as far as the exception.
            return model;
        }

        //根据客户端动态评论结果上传成功之后的评论返回的结果格式处理后获取返回值
        public FeedFollower GetFeedFollowerByComment(string content)
        {
            // The input is a JSON string already received from a comment upload, so no request is
            // made here. The feed sits at the top-level object key rather than under response.
            FeedFollower model = null;
            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    // An empty or null content string returns null without parsing.
                    JObject json = JObject.Parse(content);
                    // No result code is checked, so any JSON with an object key produces a model.
                    if (json["object"] != null)
                    {
                        JToken data = json["object"];
                        model = new FeedFollower();
                        // commentNum, likeNum, singer and the cover fields are not read from this
                        // payload, so those properties keep their defaults.
                        model.Id = data["id"].ToString();
                        model.CreateTime = Convert.ToInt64(data["createTime"]);
                        model.Detail = data["detail"].ToString();
                        model.Icon = data["icon"].ToString();
                        model.Link = data["link"].ToString();
                        model.Location = data["location"].ToString();
                        model.Mobile = data["mobile"].ToString();
                        model.NickName = data["nickName"].ToString();
                        model.Path = data["path"].ToString();
                        model.PostType = data["postType"].ToString();
                        model.ResId = Convert.ToInt64(data["resId"]);
                        model.ResType = data["resType"].ToString();
                        model.ShareContent = data["shareContent"].ToString();
                        model.ShareType = data["shareType"].ToString();
                        model.Source = data["source"].ToString();
                        model.Title = data["title"].ToString();
                        model.Type = data["type"].ToString();
                        model.UserId = Convert.ToInt64(data["userId"]);
                        JArray commentList = data["commentList"] as JArray;
                        if (data["commentList"] != null)
                        {
                            commentList = data["commentList"] as JArray;
                            if (commentList != null)
                            {
                                model.CommentList = new ObservableCollection<CommentEntity>();
                                foreach (JToken comment in commentList)
                                {
                                    CommentEntity c = new CommentEntity();
                                    c.Id = comment["id"].ToString();
                                    c.Content = comment["content"].ToString();
                                    c.CreateTime = Convert.ToInt64(comment["createTime"]);
                                    c.DynamicType = comment["dynamicType"].ToString();
                                    c.FeedId = comment["feedId"].ToString();
                                    c.Mobile = comment["mobile"].ToString();
                                    // parentId and toMobile are optional in this payload, so
                                    // missing keys leave the properties unset instead of throwing
                                    // as in the other two readers.
                                    if (comment["parentId"] != null)
                                    {
                                        c.ParentId = comment["parentId"].ToString();
                                    }
                                    c.ResId = Convert.ToInt64(comment["resId"]);
                                    c.ResType = comment["resType"].ToString();
                                    c.ResUserId = Convert.ToInt64(comment["resUserId"]);
                                    c.Source = comment["source"].ToString();
                                    if (comment["toMobile"] != null)
                                    {
                                        c.ToMobile = comment["toMobile"].ToString();
                                    }
                                    c.TopicId = comment["topicId"].ToString();
                                    // toUserId is checked both for presence and for emptiness. A
                                    // missing key or an empty value both keep the default
                                    // ToUserId.
                                    if (comment["toUserId"] != null && comment["toUserId"].ToString() != "")
                                    {
                                        c.ToUserId = Convert.ToInt64(comment["toUserId"]);
                                    }
                                    c.Type = Convert.ToInt32(comment["type"]);
                                    c.UserId = Convert.ToInt64(comment["userId"]);
                                    model.CommentList.Add(c);
                                }
                            }
                        }
                        // Like users and photos follow the same present-key rule as
                        // GetFeedFollower.
                        if (data["feedLikeUserList"] != null)
                        {
                            model.FeedLikeUserList = new List<FeedLikeUser>();
                            JArray feedLikeUserList = data["feedLikeUserList"] as JArray;
                            if (feedLikeUserList != null)
                            {
                                foreach (JToken feedLikeUser in feedLikeUserList)
                                {
                                    FeedLikeUser flu = new FeedLikeUser();
                                    flu.Id = feedLikeUser["id"].ToString();
                                    flu.CreateTime = Convert.ToInt64(feedLikeUser["createTime"]);
                                    flu.FeedId = feedLikeUser["feedId"].ToString();
                                    flu.Nickname = feedLikeUser["nickname"].ToString();
                                    flu.Phone = feedLikeUser["phone"].ToString();
                                    flu.UserId = Convert.ToInt64(feedLikeUser["userId"]);
                                    model.FeedLikeUserList.Add(flu);
                                }
                            }
                        }
                        if (data["photoList"] != null)
                        {
                            model.PhotoList = new List<Photo>();
                            JArray photoList = data["photoList"] as JArray;
                            if (photoList != null)
                            {
                                foreach (JToken photo in photoList)
                                {
                                    Photo p = new Photo();
                                    p.Mid = photo["mid"].ToString();
                                    p.Src = photo["src"].ToString();
                                    p.Small = photo["small"].ToString();
                                    model.PhotoList.Add(p);
                                }
                            }
                        }
                        if (json["ExtendPara"] != null)
                        {
                            model.ExtendPara = new Dictionary<string, string>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("获取同事圈动态评论：" + ex.Message);
            }
            // Returns null when content is empty, lacks an object key, or fails to parse.
            return model;
        }

        //添加博文
        public bool AddBlog(string anonymous, string content, string authorityBlog, List<string> picList = null, List<string> companylist = null)
        {
            // Becomes true only when the server answers with response.result equal to "0". Network
            // errors, empty replies and other codes all give false.
            bool success = false;
            try
            {
                // Parameters travel as a JSON body rather than in the query string, unlike the
                // feed readers.
                string url = this.api2 + "/user/addBlogV2.json";
                JObject p = new JObject();
                p.Add("anonymous", anonymous);
                p.Add("content", content);
                // Signature fields are sent as fixed values alongside the user phone and the
                // MyHttpClient.Version constant.
                p.Add("publicKey", "PUBLIC_KEY_PLACEHOLDER");
                p.Add("isSign", "true");
                p.Add("phone", Global.CurrentUserName);
                p.Add("source", "windows");
                p.Add("version", MyHttpClient.Version);
                p.Add("sign", "SIGN_PLACEHOLDER");
                // The streams array is added only when picList has at least one entry, so posts
                // without pictures omit the key entirely.
                if (picList != null && picList.Count > 0)
                {
                    JArray ja = new JArray();
                    foreach (string item in picList)
                    {
                        // Each string is sent exactly as given, in list order. These are expected
                        // to be identifiers produced by the upload calls.
                        ja.Add(item);
                    }
                    p.Add("streams", ja);
                }
                p.Add("authorityBlog", authorityBlog);
                // Unlike streams, companyId is added whenever companylist is non-null, so an empty
                // list still sends an empty array.
                if (companylist != null)
                {
                    JArray ja = new JArray();
                    foreach (string item in companylist)
                    {
                        ja.Add(item);
                    }
                    p.Add("companyId", ja);
                }

                // JObject.ToString produces indented JSON, which becomes the request body.
                string param = p.ToString();

                // Blocks until the server answers. The call runs synchronously on the calling
                // thread.
                string response = this.GetHttpResponseSync(url, param);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    // Each level is null-checked, so a reply without response or result counts as
                    // failure instead of throwing.
                    if (json["response"] != null && json["response"]["result"] != null && json["response"]["result"].ToString() == "0")
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("添加同事圈博文失败：" + ex.Message);
            }
            return success;
        }
        public bool JKPT_AddBlog(string anonymous, string content, string authorityBlog, List<string> picList = null, List<string> companylist = null)
        {
            bool success = false;
            try
            {
                // JKPTService is a format string. The request type and version fill its two slots
                // to form the endpoint.
                string url = string.Format(this.JKPTService, "put_user_blog", "2.0");
                string Id = "";
                // The shared counter is read and incremented under mutex, so concurrent posts get
                // distinct request ids. Post-increment sends the value before the increment, for
                // example 5 is sent and the counter becomes 6.
                lock (mutex)
                {
                    Id = (id++).ToString();
                }
                JObject p = new JObject();
                // version, id, type and action form a request envelope that is sent in the same
                // flat object as the blog fields.
                p.Add("version", "2.0");
                p.Add("id", Id);
                p.Add("type", "put_user_blog");
                p.Add("action", "request");

                p.Add("anonymous", anonymous);
                p.Add("content", content);
                p.Add("phone", Global.CurrentUserName);
                p.Add("source", "windows");
                // Here streams is added for any non-null picList, including an empty one, which
                // differs from AddBlog's non-empty rule.
                if (picList != null)
                {
                    JArray ja = new JArray();
                    foreach (string item in picList)
                    {
                        ja.Add(item);
                    }
                    p.Add("streams", ja);
                }
                p.Add("authorityBlog", authorityBlog);
                if (companylist != null)
                {
                    JArray ja = new JArray();
                    foreach (string item in companylist)
                    {
                        ja.Add(item);
                    }
                    // This endpoint receives the companies under the key companylist, while
                    // AddBlog uses companyId.
                    p.Add("companylist", ja);
                }

                string param = p.ToString();
                // Posted through PostHttpResponse rather than the synchronous helper used by
                // AddBlog. The same result "0" rule decides success.
                string response = this.PostHttpResponse(url, param);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    if (json["response"] != null && json["response"]["result"] != null && json["response"]["result"].ToString() == "0")
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Shares its log message with AddBlog, so the log alone does not tell which
                // endpoint failed.
                Global.log.Error("添加同事圈博文失败：" + ex.Message);
            }
            return success;
        }
        //点赞
        public bool FeedLike(string feedId)
        {
            bool success = false;
            try
            {
                // A like is a GET with the current user's phone and the feed id in the query. The
                // response body is used only for its result code.
                string url = string.Format(this.api2 + "/like/feedLike.json?phone={0}&source=windows&version=2.0.0&feedId={1}&publicKey=&sign=&isSign=true", Global.CurrentUserName, feedId);
                string response = this.GetResponse(url);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    // Any result other than "0", including a missing response, returns false. The
                    // caller decides whether to roll back a like shown in the UI.
                    if (json["response"] != null && json["response"]["result"] != null && json["response"]["result"].ToString() == "0")
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error(string.Format("点赞FeedId：{0}失败：{1}", feedId, ex.Message));
            }
            return success;
        }

        //取消点赞
        public bool CancelFeedLike(string feedId)
        {
            bool success = false;
            try
            {
                // Mirrors FeedLike on the cancelFeedLike path with the same parameters and success
                // rule.
                string url = string.Format(this.api2 + "/like/cancelFeedLike.json?phone={0}&source=windows&version=2.0.0&feedId={1}&publicKey=&sign=&isSign=true", Global.CurrentUserName, feedId);
                string response = this.GetResponse(url);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    if (json["response"] != null && json["response"]["result"] != null && json["response"]["result"].ToString() == "0")
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The feed id is included in the log so a failed unlike can be traced to its feed.
                Global.log.Error(string.Format("取消点赞FeedId：{0}失败：{1}", feedId, ex.Message));
            }
            return success;
        }

        //上传图片
        public string UploadImg(byte[] data)
        {
            // Receives the string form of response.object on success, and stays null otherwise.
            string mid = null;
            try
            {
                // string.Format has no placeholders here, so the URL is used as written.
                string url = string.Format(this.api2 + "/user/uploadImg.json?source=windows&version=2.0.0&publicKey=&sign=&isSign=true");

                // This GetResponse overload takes the image bytes as the request payload, unlike
                // the query-only calls above.
                string response = this.GetResponse(url, data);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    // Requires result "0" and a non-null object. A success code without an object
                    // still returns null.
                    if (json["response"] != null && json["response"]["result"] != null && json["response"]["result"].ToString() == "0" && json["response"]["object"] != null)
                    {
                        // The object is returned as text. For a string value that is the plain
                        // string, while an object value would come back as its JSON text.
                        mid = json["response"]["object"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error(string.Format("上传博文图片失败：{0}", ex.Message));
            }
            return mid;
        }
        public Photo SavePhotos(string streams, string title)
        {
            // Stays null unless response.object exists. The result code is not examined here.
            Photo model = null;
            try
            {
                // streams and title are placed into the query as given, with a version of 1.1
                // instead of the 2.0.0 used elsewhere.
                string url = string.Format(this.api2 + "/user/savePhotos.json?token= &source=windows&version=1.1&streams={0}&title={1}&publicKey=&sign=&isSign=true", streams, title);

                string response = this.GetResponse(url);
                if (!string.IsNullOrEmpty(response))
                {
                    JObject json = JObject.Parse(response);
                    // A model is created whenever object is present, even if it contains none of
                    // the three path keys, in which case all paths stay unset.
                    if (json["response"] != null && json["response"]["object"] != null)
                    {
                        model = new Photo();
                        JToken data = json["response"]["object"];
                        // The server's saveSrcpath, middlePath and microPath map to Src, Mid and
                        // Small, matching the three fields the feed readers take from photoList.
                        if (data["saveSrcpath"] != null)
                        {
                            model.Src = data["saveSrcpath"].ToString();
                        }
                        if (data["middlePath"] != null)
                        {
                            model.Mid = data["middlePath"].ToString();
                        }
                        if (data["microPath"] != null)
                        {
                            model.Small = data["microPath"].ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Uses the same log text as UploadImg, so both upload steps report failures
                // identically.
                Global.log.Error(string.Format("上传博文图片失败：{0}", ex.Message));
            }
            return model;
        }
    }
}
