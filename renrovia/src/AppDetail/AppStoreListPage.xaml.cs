/*
 * Fills a bound list of apps for the store page: either the general list for a category or the
 * apps of one developer. ShowAppList and ShowOwnApps clear _applist and start LoadApps or
 * LoadOwnApps on the thread pool. Each of those fetches from Global.HttpClient and adds the
 * results through the page's Dispatcher, because the collection becomes applist's ItemsSource once
 * the page loads. An item's open event hands its AppInfo to the shared app window's detail view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace renrovia.AppDetail
{
    public partial class AppStoreListPage : Page
    {


        #region 私有变量

        /// <summary>
        /// Cleared by the Show methods and filled only through Dispatcher callbacks, because it
        /// backs the applist control.
        /// </summary>
        ObservableCollection<AppInfo> _applist = new ObservableCollection<AppInfo>();//应用列表

        #endregion




        #region 初始化应用列表
        public AppStoreListPage()
        {
            InitializeComponent();
        }
        #endregion


        #region 加载应用列表
        private async Task LoadApps(string empid, string classname, string classlevel)
        {
            try
            {
                // The last two arguments are fixed at 0 and 10, unlike the 0 and 20 that
                // LoadOwnApps sends.
                var arg = await Global.HttpClient.getAppList(Global.CurrentEnterCode, empid, Global.CurrentUserName, classname, classlevel, 0, 10);
                // A non-zero status leaves the list empty, since it was already cleared, and
                // nothing is logged.
                if (arg.status == 0)
                {
                    Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        // Role lookups are awaited one at a time inside the loop, so apps are
                        // added in the server's order and each waits for the previous lookup.
                        foreach (AppInfo appInfo in arg.AppList)
                        {
                            // Status 0 first gets its admin flag from the role lookup and is then
                            // passed to UpdateMyOffice. Status 2 is passed on unchanged, and any
                            // other status is only added to the list.
                            if (appInfo.InstallStatus == 0)
                            {


                                //更新应用是否当前用户能管理
                                appInfo.IsAdmin = await Global.HttpClient.GetPersonalRole(appInfo.AppID, Global.CurrentUserName, Global.CurrentEnterCode, "");
                                Global.AppStorePage.UpdateMyOffice(appInfo);


                            }
                            else if (appInfo.InstallStatus == 2)
                            {
                                //还原当前应用
                                Global.AppStorePage.UpdateMyOffice(appInfo);
                            }

                            this._applist.Add(appInfo);


                        }

                    }));

                }
            }
            catch (Exception ex)
            {
                Global.log.Error("LoadApps1:" + ex.Message);

            }

        }

        #endregion


        #region 用来调用显示应用列表


        public void ShowAppList(string empid, string classname, string classlevel)
        {
            try
            {
                this._applist.Clear();
                Action action = () =>
                    {
                        // Errors from the request are caught and logged inside LoadApps, not by
                        // this method's catch.
                        LoadApps(empid, classname, classlevel);

                    };

                Task.Run(action);
            }
            catch (Exception ex)
            {
            }
        }

        #endregion


        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Apps added before loading still appear, because the same collection instance is
                // assigned here.
                applist.ItemsSource = _applist;
            }
            catch (Exception ex)
            {
            }

        }

 

        private void UIAppItemInfoControl_AppInfoOpenEvent_1(object sender, AppInfo appinfo)
        {

            try
            {
                // Does nothing when the shared app window has not been created.
                if (Global.appShowWindow != null)
                {
                    Global.appShowWindow.ShowAppDetailInfo(appinfo);
                }

            }
            catch (Exception ex)
            {

            }
        }
        #region 用来调用显示应用列表


        public void ShowOwnApps(string empid, string classname, string classlevel,string developer)
        {
            try
            {
                this._applist.Clear();
                Action action = () =>
                {
                    LoadOwnApps(empid, classname, classlevel, developer);

                };

                Task.Run(action);
            }
            catch (Exception ex)
            {
                Global.log.Error("获取下属应用异常：" + ex.Message);
            }
        }

        #endregion


        #region 加载应用列表
        private async Task LoadOwnApps(string empid, string classname, string classlevel,string developer)
        {
            try
            {
                // Passes the developer and classlevel to the developer-app request, with 0 and 20
                // as the last two arguments.
                var arg = await Global.HttpClient.getDevAppsList(Global.CurrentEnterCode, empid, developer, Global.CurrentUserName, classlevel, 0, 20);
                if (arg.status == 0)
                {
                    Dispatcher.BeginInvoke(new ThreadDelegate(async () =>
                    {
                        foreach (AppInfo appInfo in arg.AppList)
                        {
                            // As in LoadApps: ordering an app that is not installed needs to know
                            // whether the user may manage it.
                            if (appInfo.InstallStatus == 0)
                            {
                                appInfo.IsAdmin = await Global.HttpClient.GetPersonalRole(appInfo.AppID, Global.CurrentUserName, Global.CurrentEnterCode, "");
                            }
                            // Unlike LoadApps, this loop passes no app to UpdateMyOffice.
                            this._applist.Add(appInfo);
                        }

                    }));

                }
            }
            catch (Exception ex)
            {
                Global.log.Error("加载应用异常：" + ex.Message);

            }

        }

        #endregion


    }
}
