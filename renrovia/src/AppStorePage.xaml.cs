/*
 * Backs the app store page by keeping three bound lists: office apps, showcase apps and app
 * categories. On first load it fills them from the local SQLite cache, then queries the server on
 * a worker thread for categories, the personal app list and a banner. New entries are merged into
 * the lists through the UI dispatcher and written back to SQLite. Logo images are saved under the
 * avaterImage folder of Global.ResourceDir, and their local path is stored against the app or
 * category ID so later loads take them from disk. Tile clicks launch web apps, category clicks
 * open a shared AppShowListWindow, and a right-click menu deletes an app on the server and then
 * locally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MyUserControl = renrovia.MyUserControl;

namespace renrovia
{
    /// <summary>
    /// AppStorePage.xaml 的交互逻辑
    /// </summary>
    public partial class AppStorePage : Page
    {
        /// <summary>
        /// Holds the apps whose AttrCode is "100" and is bound to myofficeAppList. RemoveApp swaps
        /// in a new collection instance, so code should read this field each time instead of
        /// keeping a reference to it.
        /// </summary>
        private ObservableCollection<AppInfo> _myappList = new ObservableCollection<AppInfo>();
        /// <summary>
        /// Holds the apps whose AttrCode is "101" and is bound to myShowAppList. Like the office
        /// list, RemoveApp replaces this instance.
        /// </summary>
        private ObservableCollection<AppInfo> _myShowAppList = new ObservableCollection<AppInfo>();
        /// <summary>
        /// Categories bound to myappclassList. Entries are only ever added here, and UnInit is the
        /// only place that empties it.
        /// </summary>
        private ObservableCollection<AppClassInfo> _myappClassList = new ObservableCollection<AppClassInfo>();
        /// <summary>
        /// Null until GetAppCenter gets a status 0 reply, which sets it to the reply's emp_id.
        /// Category clicks pass it on to the app list window.
        /// </summary>
        public string EmpID { get; set; }
        /// <summary>
        /// Target of the banner, set by LoadAdver from the first advert's messageurl. Until then a
        /// banner click passes the empty string to Global.StartWBrowser.
        /// </summary>
        private string InfoURL = string.Empty;
        /// <summary>
        /// WPF can raise Loaded each time the page is shown again. This flag keeps Page_Loaded_1
        /// from binding, subscribing and loading more than once until UnInit clears it.
        /// </summary>
        private bool isLoaded;
        public AppStorePage()
        {
            InitializeComponent();
        }

        

        private void refreshBtn_Clicked_1(object sender)
        {
            // Moves the server queries off the UI thread. All list changes inside them go back
            // through the dispatcher.
            Task.Run(() => { LoadApp(); });
        }

        //打开应用商城介绍
        private void regCompanyBtn_Clicked_1(object sender)
        {
            // Opens the advert link that LoadAdver stored. Unlike the preview-mouse handler, this
            // path writes no operation log.
            Global.StartWBrowser(InfoURL);
        }

        //执行应用点击事件
        private void FunctionButton_Clicked_1(object sender)
        {
            try
            {
                // Each tile is a FunctionButton whose MyObject carries the AppInfo it was built
                // from.
                MyUserControl.FunctionButton functionButton = sender as MyUserControl.FunctionButton;
                if (functionButton != null)
                {
                    AppInfo info = functionButton.MyObject as AppInfo;
                    string url = info.AppLoadURL;
                    // Only AppType "web", compared case-insensitively, is launched. Any other type
                    // shows a not-listed message instead.
                    if (info.AppType.ToLower() == "web")
                    {
                        // When the URL contains Global.replaceKey, the key is replaced by the
                        // AES-encoded JSON of the current user's mobile, password and enterprise
                        // code. The opened page therefore receives these login values inside its
                        // URL.
                        if (url.IndexOf(Global.replaceKey) >= 0)
                        {
                            string str = "{\"mobile\":\"" + Global.CurrentUserName + "\",\"password\":\"" + Global.CurrentPassword + "\",\"entercode\":\"" + Global.CurrentEnterCode + "\"}";
                            url = url.Replace(Global.replaceKey, Global.AESEncode(str));
                        }

                        // Browser "in" hosts a CefWebBrowser in the main page's webGrid. Any other
                        // value hands the URL to Global.StartWBrowser.
                        if(info.Browser == "in")
                        {
                            MyUserControl.CefWebBrowser browser = new MyUserControl.CefWebBrowser(url);
                            Global.MainPage.webGrid.Visibility = Visibility.Visible;
                            // Clearing the grid first means only the newest embedded browser stays
                            // in webGrid.
                            Global.MainPage.webGrid.Children.Clear();
                            Global.MainPage.webGrid.Children.Add(browser);
                        } else
                        {
                            Global.StartWBrowser(url);
                        }
                        // The operation log is written only after a web app was launched. The app
                        // ID appears both in the code string and in the logged path.
                        string log = "250048:" + info.AppID;
                        string logUrl = "/AppCenter/" + info.AppID;
                        Global.log.OperationInfo(1, log, 0, "/AppCenter", logUrl);
                    }
                    else
                    {
                        MyMessageBox.Show("该类型应用未上架！", "", "");
                    }
                }
            }
            catch (Exception ee)
            {
                // Any failure here, including a MyObject that is not an AppInfo, is only logged;
                // no message is shown.
                Global.log.Error("点击应用异常：" + ee.Message);
            }
        }

        //显示应用类的应用列表
        private void FunctionButton_Clicked_2(object sender)
        {
            try
            {
                // Category tiles carry an AppClassInfo in MyObject instead of an AppInfo.
                MyUserControl.FunctionButton functionButton = sender as MyUserControl.FunctionButton;
                if (functionButton != null)
                {
                    AppClassInfo info = functionButton.MyObject as AppClassInfo;
                    // The window is created on the first category click and reused for later ones
                    // through Global.appShowWindow.
                    if (Global.appShowWindow == null)
                    {
                        Global.appShowWindow = new AppShowListWindow();
                    }
                    // A fresh list each click makes ownAppParams hold exactly EmpID, ClassName and
                    // Level in that order, the same arguments passed to ShowAppList.
                    Global.ownAppParams = new List<string>();
                    Global.ownAppParams.Add(EmpID);
                    Global.ownAppParams.Add(info.ClassName);
                    Global.ownAppParams.Add(info.Level);
                    Global.appShowWindow.ShowAppList(EmpID, info.ClassName, info.Level);
                }
            }
            catch (Exception ee)
            {
                Global.log.Error("显示应用列表异常：" + ee.Message);
            }
        }

        //加载应用LOGO图片
        private async Task LoadAppImage(AppInfo info)
        {
            try
            {
                // Downloads an app logo and saves it under its last URL segment. For example, a
                // URL ending in "/logo/a1.png" is saved as ResourceDir + "avaterImage\a1.png", so
                // two logos that share a file name share one local file.
                var httpRequest = (HttpWebRequest)WebRequest.Create(info.AppLogo);
                // A WebProxy with no address sends the request directly instead of through the
                // system default proxy.
                httpRequest.Proxy = new WebProxy();
                httpRequest.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)await httpRequest.GetResponseAsync())
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        ThreadDelegate operationDelegate = null;
                        //下载且保存LOGO图片到本地
                        int startIndex = info.AppLogo.LastIndexOf("/");
                        var filename = info.AppLogo.Substring(startIndex + 1);
                        var path = Global.ResourceDir;
                        filename = path + "avaterImage\\" + filename;
                        // FileMode.CreateNew throws when the file already exists. The catch turns
                        // every creation failure into null, and File.Exists below tells an earlier
                        // download apart from other failures.
                        FileStream writeStream = null;
                        try
                        {
                            //新建本地文件
                            writeStream = new FileStream(filename, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                        }
                        catch(Exception)
                        {
                            writeStream = null;
                        }

                        // When the file already exists, the response body is not read. The
                        // existing path is recorded in SQLite and set on info.Image on the UI
                        // thread. If creation failed and no file exists, nothing is recorded and
                        // info.Image keeps the remote URL set by the caller.
                        if (writeStream == null)
                        {
                            //文件存在
                            if (File.Exists(filename))
                            {
                                this.Dispatcher.BeginInvoke(operationDelegate = async () =>
                                {
                                    await Global.SQLiteClient.InsertAvater(info.AppID, filename);
                                    info.Image = filename;
                                }, new object[] { });
                            }
                            return;
                        }
                        else
                        {
                            // Copies the body in chunks of at most 2048 bytes.
                            byte[] btBuffer = new byte[2048];
                            long osize = 2048;
                            long nSize = 0;
                            while (true)
                            {
                                // When ContentLength is known, each request is cut to what
                                // remains. With 5000 bytes the reads are 2048, 2048 and then 904.
                                // The next request asks for 0 bytes, gets 0 and ends the loop.
                                // With ContentLength -1 the loop reads until the stream returns 0.
                                if (response.ContentLength >= 0 && response.ContentLength - nSize < osize)
                                {
                                    osize = response.ContentLength - nSize;
                                }

                                // osize is both the requested count and the number of bytes read.
                                // After a short read, the next request is no larger than that
                                // short count.
                                osize = await responseStream.ReadAsync(btBuffer, 0, (int)osize);
                                if (osize <= 0)
                                    break;

                                await writeStream.WriteAsync(btBuffer, 0, (int)osize);

                                nSize += osize;
                                if (osize <= 0)
                                    break;
                            }

                            // The file is flushed and closed before its path is recorded, so
                            // SQLite and the tile never point at a partly written file.
                            await writeStream.FlushAsync();
                            writeStream.Close();
                            writeStream.Dispose();

                            // Like the existing-file branch, this marshals the SQLite insert and
                            // the Image change to the UI thread, because info is bound to a tile.
                            this.Dispatcher.BeginInvoke(operationDelegate = async () =>
                            {
                                await Global.SQLiteClient.InsertAvater(info.AppID, filename);
                                info.Image = filename;
                            }, new object[] { });
                        }
                    }
                }
                httpRequest.Abort();
            }
            catch (Exception e)
            {
                // Network and file errors end here. The caller has already set info.Image to the
                // remote logo URL, so the tile still shows that.
                Global.log.Error("LoadAppImage异常1：" + e.Message);
            }
        }

        //加载应用类LOGO图片
        private async Task LoadAppImage(AppClassInfo info)
        {
            try
            {
                // Same download and caching steps as the AppInfo overload, keyed by ClassId. This
                // overload awaits the SQLite insert directly and never changes info.Image.
                var httpRequest = (HttpWebRequest)WebRequest.Create(info.LogoUrl);
                httpRequest.Proxy = new WebProxy();
                httpRequest.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)await httpRequest.GetResponseAsync())
                using (Stream responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        //下载且保存LOGO图片到本地
                        int startIndex = info.LogoUrl.LastIndexOf("/");
                        var filename = info.LogoUrl.Substring(startIndex + 1);
                        var path = Global.ResourceDir;
                        filename = path + "avaterImage\\" + filename;
                        FileStream writeStream = null;
                        try
                        {
                            //新建本地文件
                            writeStream = new FileStream(filename, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                        }
                        catch (Exception)
                        {
                            writeStream = null;
                        }
                        // A category tile keeps its remote LogoUrl until a later GetAppClass reads
                        // the cached path from SQLite.
                        if (writeStream == null)
                        {
                            //文件存在
                            if (File.Exists(filename))
                            {
                                await Global.SQLiteClient.InsertAvater(info.ClassId, filename);
                            }
                            return;
                        }
                        else
                        {
                            byte[] btBuffer = new byte[2048];
                            long osize = 2048;
                            long nSize = 0;
                            while (true)
                            {
                                if (response.ContentLength >= 0 && response.ContentLength - nSize < osize)
                                {
                                    osize = response.ContentLength - nSize;
                                }

                                osize = await responseStream.ReadAsync(btBuffer, 0, (int)osize);
                                if (osize <= 0)
                                    break;

                                await writeStream.WriteAsync(btBuffer, 0, (int)osize);

                                nSize += osize;
                                if (osize <= 0)
                                    break;
                            }

                            await writeStream.FlushAsync();
                            writeStream.Close();
                            writeStream.Dispose();

                            // Records the new file against ClassId only. The tile's Image is not
                            // switched to the local file in this pass.
                            await Global.SQLiteClient.InsertAvater(info.ClassId, filename);
                        }
                    }
                }
                httpRequest.Abort();
            }
            catch (Exception e)
            {
                Global.log.Error("LoadAppImage异常2：" + e.Message);
            }
        }

        //加载应用商城图片
        private async Task LoadAppStoreImage(string url)
        {
            try
            {
                // Caches the banner image and shows it from disk.
                ThreadDelegate operationDelegate = null;
                //下载且保存LOGO图片到本地
                int startIndex = url.LastIndexOf("/");
                var filename = url.Substring(startIndex + 1);
                var path = Global.ResourceDir;
                filename = path + "avaterImage\\" + filename;
                // Global.AppStore holds the local path of the banner already saved. If the URL
                // maps to that same path, there is nothing to download. On the first run AppStore
                // is empty, so the image is fetched.
                if (filename != Global.AppStore)
                {
                    var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpRequest.Proxy = new WebProxy();
                    httpRequest.Method = "GET";
                    using (HttpWebResponse response = (HttpWebResponse)await httpRequest.GetResponseAsync())
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        if (responseStream != null)
                        {
                            FileStream writeStream = null;
                            try
                            {
                                //新建本地文件
                                writeStream = new FileStream(filename, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                            }
                            catch (Exception) { return; }

                            byte[] btBuffer = new byte[2048];
                            long osize = 2048;
                            long nSize = 0;
                            while (true)
                            {
                                if (response.ContentLength >= 0 && response.ContentLength - nSize < osize)
                                {
                                    osize = response.ContentLength - nSize;
                                }

                                osize = await responseStream.ReadAsync(btBuffer, 0, (int)osize);
                                if (osize <= 0)
                                    break;

                                await writeStream.WriteAsync(btBuffer, 0, (int)osize);

                                nSize += osize;
                                if (osize <= 0)
                                    break;
                            }

                            await writeStream.FlushAsync();
                            writeStream.Close();
                            writeStream.Dispose();
                            // Set only after the file is complete, so Load on a later visit can
                            // show it from disk and this method skips the next download of the
                            // same banner.
                            Global.AppStore = filename;

                            this.Dispatcher.BeginInvoke(operationDelegate = async () =>
                            {
                                // ImageSource objects must be applied on the UI thread, so the
                                // swap to the local file goes through the dispatcher.
                                regCompanyBtn.Source = (ImageSource)Global.GetImageSource(filename, -1, -1);
                            }, new object[] { });
                        }
                    }
                    httpRequest.Abort();
                }
            }
            catch (Exception e)
            {
                Global.log.Error("LoadAppStoreImage异常：" + e.Message);
            }
        }

        //加载应用
        public async Task LoadApp()
        {
            try
            {
                // GetAppClass runs until its first await and then continues on its own, while
                // GetAppCenter runs to completion on the calling thread. Errors inside GetAppClass
                // are logged by its own handler.
                GetAppClass();
                GetAppCenter();
            }
            catch (Exception e)
            {
                Global.log.Error("LoadApp异常：" + e.Message);
            }
        }

        //获取应用类
        private async Task GetAppClass()
        {
            try
            {
                //应用类服务端已经加上了企业号和账户的过滤，所以这里可以直接显示
                MyHttpClient.QueryAppClassInfoArgs result = await Global.HttpClient.ReuquestGetAppClassInfo(Global.CurrentUserName, 1);
                // Status 0 means success. Any other status is only logged and the category list is
                // left unchanged.
                if (result.status == 0)
                {
                    foreach(AppClassInfo info in result.ClassList)
                    {
                        ThreadDelegate operationDelegate = null;
                        // A cached local logo path is used when one exists. Otherwise the tile
                        // shows the remote LogoUrl while LoadAppImage fetches it in the
                        // background.
                        string strImage = Global.SQLiteClient.GetAvater(info.ClassId);
                        if (!string.IsNullOrEmpty(strImage))
                        {
                            info.Image = strImage;
                        }
                        else
                        {
                            info.Image = info.LogoUrl;
                            LoadAppImage(info);
                        }

                        // A category whose ClassId is already listed is kept as it is. Server
                        // changes to that category do not replace its tile in this pass, and
                        // categories dropped by the server stay in the list.
                        this.Dispatcher.BeginInvoke(operationDelegate = () =>
                        {
                            //查找是否已经显示，因为定时器会不断刷新
                            AppClassInfo ai = _myappClassList.FirstOrDefault(d => d.ClassId == info.ClassId);
                            if (ai == null)
                            {
                                _myappClassList.Add(info);
                            }
                        }, new object[] { });
                        // Every category in the reply goes to AddClassApp, including those already
                        // shown. Each call is awaited before the next category is handled.
                        await Global.SQLiteClient.AddClassApp(info);
                    }
                } else
                {
                    Global.log.Error("获取应用类失败" + result.status);
                }
            }
            catch (Exception e)
            {
                Global.log.Error("GetAppClass异常：" + e.Message);
            }
        }

        //获取应用中心
        private void GetAppCenter()
        {
            // This query is synchronous. From LoadApp it runs on a worker thread. From the update
            // event it runs on the UI thread, where the Dispatcher.Invoke calls below run
            // directly.
            MyHttpClient.QueryPersonalAppListArgs appCenterArgs = Global.HttpClient.ReqeustQueryPersonalAppList(Global.CurrentEnterCode, string.Empty, Global.CurrentUserName);
            if (appCenterArgs.status == 0)
            {
                // Updated on every successful reply, so later category clicks use the latest
                // emp_id.
                EmpID = appCenterArgs.emp_id;
                foreach (AppInfo info in appCenterArgs.AppList)
                {
                    // Same cache-or-download choice as for categories, keyed by AppID.
                    string strImage = Global.SQLiteClient.GetAvater(info.AppID);
                    if (!string.IsNullOrEmpty(strImage))
                    {
                        info.Image = strImage;
                    }
                    else
                    {
                        info.Image = info.AppLogo;
                        LoadAppImage(info);
                    }

                    // AttrCode "100" goes to the office list with AddApp(info, 0), and "101" to
                    // the showcase list with AddApp(info, 1). Other codes are neither shown nor
                    // cached, but they still count as present in RemoveApp.
                    if (info.AttrCode == "100")
                    {
                        ThreadDelegate operationDelegate = null;
                        // Invoke, unlike BeginInvoke, waits until the add is applied. RemoveApp
                        // below then reads _myappList with this app already in it.
                        this.Dispatcher.Invoke(operationDelegate = () =>
                        {
                            // double.NaN makes the Height automatic so the section shows.
                            // DeleteApp sets it back to 0 when the list becomes empty.
                            myofficeGrid.Height = double.NaN;
                            //查找是否已经显示，因为定时器会不断刷新
                            AppInfo ai = _myappList.FirstOrDefault(d => d.AppID == info.AppID);
                            if (ai == null)
                            {
                                _myappList.Add(info);
                            }
                        }, new object[] { });
                        Global.SQLiteClient.AddApp(info, 0);
                    }
                    else if (info.AttrCode == "101")
                    {
                        ThreadDelegate operationDelegate = null;
                        // Same synchronous add for the showcase list.
                        this.Dispatcher.Invoke(operationDelegate = () =>
                        {
                            myShowGrid.Height = double.NaN;
                            //查找是否已经显示，因为定时器会不断刷新
                            AppInfo ai = _myShowAppList.FirstOrDefault(d => d.AppID == info.AppID);
                            if (ai == null)
                            {
                                _myShowAppList.Add(info);
                            }
                        }, new object[] { });
                        Global.SQLiteClient.AddApp(info, 1);
                    }
                }

                //如果当前的应用列表中重的应用已经被删除，则将界面删除
                RemoveApp(appCenterArgs.AppList);
            }
        }

        //从应用列表中清除已经被删除的应用
        private void RemoveApp(List<AppInfo> appinfos)
        {
            // Rebuilds each list from its current entries that still appear in the server reply,
            // keeping display order. The server's AppInfo object replaces the shown one. For
            // example, if the office list shows A and B and the reply holds A and D (D was added
            // above), B is deleted from SQLite and the new list is A and D. An app that changed
            // AttrCode stays in the list it is already in.
            ObservableCollection<AppInfo> apps = new ObservableCollection<AppInfo>();
            for (int i = 0; i < _myappList.Count; i++)
            {
                AppInfo appinfo = appinfos.FirstOrDefault(d => d.AppID == _myappList[i].AppID);
                if (appinfo == null)
                {
                    Global.SQLiteClient.DeleteApp(_myappList[i].AppID);
                    continue;
                }
                apps.Add(appinfo);
            }
            ObservableCollection<AppInfo> appshows = new ObservableCollection<AppInfo>();
            for (int i = 0; i < _myShowAppList.Count; i++)
            {
                AppInfo appinfo = appinfos.FirstOrDefault(d => d.AppID == _myShowAppList[i].AppID);
                if (appinfo == null)
                {
                    Global.SQLiteClient.DeleteApp(_myShowAppList[i].AppID);
                    continue;
                }
                appshows.Add(appinfo);
            }

            // New collections are assigned instead of editing the old ones. ItemsSource is first
            // set to null, then the controls are rebound to the filtered lists. Section heights
            // are left unchanged.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _myappList = null;
                _myShowAppList = null;
                this.myofficeAppList.ItemsSource = null;
                this.myShowAppList.ItemsSource = null;
                _myappList = apps;
                _myShowAppList = appshows;
                myofficeAppList.ItemsSource = _myappList;
                myShowAppList.ItemsSource = _myShowAppList;
            }), new object[] { });
        }

        //加载广告条
        private async Task LoadAdver()
        {
            try
            {
                ThreadDelegate operationDelegate = null;
                // Asks for adverts for Global.APPID and the current enterprise. Only the first
                // advert is used.
                var arg = await Global.HttpClient.RequestGetAppAdver(Global.APPID, Global.CurrentEnterCode);
                if (arg.status == 0 && arg.AdverList.Count > 0)
                {
                    this.Dispatcher.BeginInvoke(operationDelegate = () =>
                    {
                        // The remote image is shown directly only when no banner has been saved
                        // locally yet. Otherwise the one Load already showed from disk stays until
                        // LoadAppStoreImage finishes.
                        if (string.IsNullOrEmpty(Global.AppStore))
                        {
                            this.regCompanyBtn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(arg.AdverList[0].imageUrl));
                        }
                        // This is started from the UI thread. Its download awaits do not block the
                        // UI, and it switches the button to the local file once that file is
                        // saved.
                        LoadAppStoreImage(arg.AdverList[0].imageUrl);
                        InfoURL = arg.AdverList[0].messageurl;
                    }, new object[] { });
                }
            }
            catch (Exception e)
            {
                Global.log.Error("LoadAdver异常：" + e.Message);
            }
        }

        //初始化加载
        private async Task Load()
        {
            try
            {
                // Shows the saved banner at once, before LoadAdver's server reply arrives.
                if (!string.IsNullOrEmpty(Global.AppStore))
                {
                    regCompanyBtn.Source = (ImageSource)Global.GetImageSource(Global.AppStore, -1, -1);
                }
                // Fills the lists from SQLite on the UI thread so the page has content before the
                // server queries finish. GetAppClass and GetAppCenter check by ID before adding.
                List<AppClassInfo> appClassList = await Global.SQLiteClient.GetAppClass();
                foreach(AppClassInfo info in appClassList)
                {
                    this._myappClassList.Add(info);
                }
                List<AppInfo> appOffice = await Global.SQLiteClient.GetAppList(0);
                // A section is expanded only when its cached list has entries. Otherwise its
                // height is left as the XAML sets it.
                if (appOffice.Count > 0)
                {
                    myofficeGrid.Height = double.NaN;
                    foreach (AppInfo info in appOffice)
                    {
                        this._myappList.Add(info);
                    }
                }
                List<AppInfo> appShow = await Global.SQLiteClient.GetAppList(1);
                if (appShow.Count > 0)
                {
                    myShowGrid.Height = double.NaN;
                    foreach (AppInfo info in appShow)
                    {
                        this._myShowAppList.Add(info);
                    }
                }
            }
            catch (Exception e)
            {
                Global.log.Error("Load异常：" + e.Message);
            }
        }

        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The setup below runs once per UnInit cycle.
                if (!isLoaded)
                {
                    isLoaded = true;
                    companyNameText.Text = Global.CurrentEnterName;
                    // The collections are bound before anything fills them, so later adds from
                    // Load and the server queries appear in the controls.
                    myofficeAppList.ItemsSource = _myappList;
                    myappclassList.ItemsSource = _myappClassList;
                    myShowAppList.ItemsSource = _myShowAppList;
                    // Lets other parts of the program ask for a refresh of the app lists.
                    Global.MessageHandler.UpdateAppCenterEvent += MessageHandler_UpdateAppCenterEvent;
                    // BeginInvoke queues Load to run after this handler returns. It stays on the
                    // UI thread because it changes controls and bound collections directly.
                    this.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        Load();
                    }));
                    // The server calls run on a worker thread. Their UI changes go through the
                    // dispatcher, and LoadAdver starts only after LoadApp has returned from its
                    // synchronous GetAppCenter part.
                    Task.Run(() =>
                    {
                        LoadApp();
                        LoadAdver();
                    });
                }
            }
            catch(Exception ee)
            {
                Global.log.Error("Page_Loaded_1异常：" + ee.Message);
            }
        }

        /// <summary>
        /// Change of account: the next user's company, apps and categories load when the page is shown again.
        /// </summary>
        public void UnInit()
        {
            // With isLoaded false, the next Loaded event rebinds, resubscribes and reloads. The
            // clears empty whichever collection instances are currently in the fields.
            isLoaded = false;
            _myappList.Clear();
            _myShowAppList.Clear();
            _myappClassList.Clear();
            // Pairs with the subscription in Page_Loaded_1, so a page that is loaded again holds
            // the handler only once.
            Global.MessageHandler.UpdateAppCenterEvent -= MessageHandler_UpdateAppCenterEvent;
        }

        private void MessageHandler_UpdateAppCenterEvent(object sender, EventArgs e)
        {
            try
            {
                // Only the personal app list is queried again; categories and the banner are not.
                // The try covers scheduling only, and GetAppCenter has no handler of its own.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GetAppCenter();
                }));
            }
            catch (Exception ee)
            {
                Global.log.Error("刷新应用中心异常：" + ee.Message);
            }
        }

        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Opens a fixed external page in the browser.
            Global.StartWBrowser("http://www.vendor-portal.example/pages/tcydbg.jsp");
        }

        private void Grid_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            // Opens another fixed external page.
            Global.StartWBrowser("http://www.vendor-portal.example/pages/tcqyyx.jsp");
        }

        private void regCompanyBtn_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            //打开应用商城介绍
            Global.StartWBrowser(InfoURL);
            Global.log.OperationInfo(1, "250047", 0, "/AppCenter", "/AppCenter/Banner");
        }

        //删除应用
        private async Task DeleteApp(string appid)
        {
            try
            {
                // Called from a worker thread. The server removal happens first, and nothing local
                // changes until its status is known.
                int status = await Global.HttpClient.RequestRemoveApp(Global.CurrentEnterCode, string.Empty, Global.CurrentUserName, appid);
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    // A non-zero status shows the App_Delete resource text and logs the operation
                    // with result 1. The app stays in both the list and SQLite.
                    if (status != 0)
                    {
                        MyMessageBox.Show(Application.Current.Resources["App_Delete"].ToString(), "", "");
                        Global.log.OperationInfo(1, "253001", 1, "/AppCenter", "/AppCenter/Delete");
                        return;
                    }
                    // The office list is searched first and the showcase list only if the app is
                    // not found there. At most one entry is removed.
                    AppInfo info = _myappList.FirstOrDefault(d => d.AppID == appid);
                    if (info != null)
                    {
                        _myappList.Remove(info);
                        Global.SQLiteClient.DeleteApp(info.AppID);
                    }
                    else
                    {
                        info = _myShowAppList.FirstOrDefault(d => d.AppID == appid);
                        if (info != null)
                        {
                            _myShowAppList.Remove(info);
                            Global.SQLiteClient.DeleteApp(info.AppID);
                        }
                    }
                    // A section whose list is now empty is collapsed to height 0. GetAppCenter,
                    // Load and AddNewApp expand it again.
                    if (_myappList.Count <= 0)
                    {
                        this.myofficeGrid.Height = 0;
                    }
                    if (_myShowAppList.Count <= 0)
                    {
                        this.myShowGrid.Height = 0;
                    }
                    Global.log.OperationInfo(1, "253001", 0, "/AppCenter", "/AppCenter/Delete");
                }));
            }
            catch (Exception e)
            {
                Global.log.Error("删除应用异常：" + e.Message);
            }
        }

        //从办公应用列表中移除应用
        public void UpdateMyOffice(AppInfo appInfo)
        {
            // Removes the app from the office list only, never the showcase list. The SQLite row
            // is deleted only if the removal succeeded, and the section height is not adjusted.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                AppInfo info = _myappList.FirstOrDefault(d => d.AppID == appInfo.AppID);
                if (info != null && _myappList.Remove(info))
                {
                    Global.SQLiteClient.DeleteApp(info.AppID);
                }
            }), new object[] { });
        }

        /// <summary>
        /// The app whose tile was right-clicked. It is set when the popup opens and cleared by
        /// MenuItem_Click_1 whatever the user answers.
        /// </summary>
        private AppInfo currentAppInfo;
        private void FunctionButton_MouseRightButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            MyUserControl.FunctionButton functionButton = sender as MyUserControl.FunctionButton;
            if (functionButton != null)
            {
                // The popup's menu item acts on this app rather than on the sender of its own
                // click.
                currentAppInfo = functionButton.MyObject as AppInfo;
                popup.IsOpen = true;
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = false;
            if (currentAppInfo != null)
            {
                // The ID is copied into a local first. The background task then still has it after
                // currentAppInfo is cleared below.
                string appid = currentAppInfo.AppID;
                string content = Application.Current.Resources["IsDelete"].ToString();
                string title = Application.Current.Resources["Tip_Title"].ToString();
                string btnNo = Application.Current.Resources["Btn_No"].ToString();
                string btnYes = Application.Current.Resources["Btn_Yes"].ToString();
                // Deletion starts only for a MessageBoxResult.OK answer, off the UI thread because
                // DeleteApp awaits the server.
                if (MyMessageBox.ShowMessageBox(content, title, btnNo, btnYes) == MessageBoxResult.OK)
                {
                    Task.Run(() => { DeleteApp(appid); });
                }

                currentAppInfo = null;
            }
        }

        //动态增加应用
        public void AddNewApp(AppInfo info)
        {
            // Uses the same cache-or-download logo choice as GetAppCenter.
            string strImage = Global.SQLiteClient.GetAvater(info.AppID);
            if (!string.IsNullOrEmpty(strImage))
            {
                info.Image = strImage;
            }
            else
            {
                info.Image = info.AppLogo;
                LoadAppImage(info);
            }
            // This must run on the UI thread because it changes the grids and lists directly.
            // Unlike GetAppCenter, any AttrCode other than "100" goes to the showcase list, and
            // AddApp is not called for the new app.
            if (info.AttrCode == "100")
            {
                myofficeGrid.Height = double.NaN;
                _myappList.Add(info);
            }
            else
            {
                myShowGrid.Height = double.NaN;
                _myShowAppList.Add(info);
            }
        }
    }

}
