/*
 * Shows one app's details, ratings and user comments, and lets the user open, order or install the
 * app. The caller stores the app through LoadAppInfo before the page loads. Page_Loaded_1 fills
 * the header from that stored app and starts three background loads: grade, details and
 * discussions. Each load posts its results back through the Dispatcher. The open/install button
 * branches on InstallStatus, and a new comment is posted before the discussions and grade are
 * reloaded. LoadAppDetails appends to Global.ownAppParams, which ownApp_Click reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading.Tasks;

namespace renrovia.AppDetail
{
    public partial class AppItemDetailInfoPage : Page
    {
        /// <summary>
        /// Backing list for the comment list, replaced wholesale by the server's list each time
        /// LoadAppDiscuss runs.
        /// </summary>
        private List<DiscussInfo> _discussList = new List<DiscussInfo>();

        public List<DiscussInfo> DiscussList
        {
            get { return _discussList; }
            set { _discussList = value; }
        }
        /// <summary>
        /// Only builds the XAML; info must be set through LoadAppInfo before Loaded fires, because
        /// Page_Loaded_1 reads info.AppName.
        /// </summary>
        public AppItemDetailInfoPage()
        {
            InitializeComponent();
            
        }
        //获取应用详情信息    
        private async Task LoadAppDetails(string appid)
        {
            // A status of 0 means success. The UI writes are queued through BeginInvoke because
            // this method is started from a Task.Run thread.
            var getAppdetailArg = await Global.HttpClient.RequestQueryAppDetail(appid);
            if (getAppdetailArg.status == 0)
            {
                Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    try
                    {
                        // When the server's description is empty, the remarks from the AppInfo
                        // passed to LoadAppInfo are shown instead.
                        if (!string.IsNullOrEmpty(getAppdetailArg.info.AppDesc))
                        {
                            descText.Text = getAppdetailArg.info.AppDesc;
                        }
                        else
                        {
                            descText.Text = info.AppRemarks;
                        }
                      
                        imageList.ItemsSource = getAppdetailArg.info.ScreenImageList;
                        if (!string.IsNullOrEmpty(getAppdetailArg.info.Grade))
                        {
                            levelstar.Value = Convert.ToDouble(getAppdetailArg.info.Grade);
                        }
                        // The wait indicator started in Page_Loaded_1 is only stopped on this
                        // success path.
                        wait.Stop();
                        wait.Visibility = Visibility.Collapsed;
                        companyName.Text = getAppdetailArg.info.Developername;
                        devCompany.Text = getAppdetailArg.info.Developername;
                        companyName.ToolTip = getAppdetailArg.info.Developername;
                        appType.Text = getAppdetailArg.info.App_class;
                        updateTime.Text = getAppdetailArg.info.Update_time;
                        appVersion.Text = getAppdetailArg.info.App_version;
                        appSize.Text = getAppdetailArg.info.AppSize;
                        appLevel.Text = getAppdetailArg.info.AppLevel;
                        familyShare.Text = getAppdetailArg.info.Family_share;
                        compatibility.Text = getAppdetailArg.info.Compatibility;
                        language.Text = getAppdetailArg.info.Lang;
                        // devUrl's text is what devWb_MouseLeftButtonDown later opens.
                        devUrl.Text = getAppdetailArg.info.Developer_url;
                     
                        //自有应用跳转
                        Global.ownAppParams.Add(getAppdetailArg.info.Developer);
                    }
                    catch (Exception e)
                    {
                        Global.log.Error("LoadAppDetails异常：" + e.Message);
                    }
                }));
            }

            // Version history is requested with the AppID from the detail response, only after the
            // detail request has finished.
            var verinfos = await Global.HttpClient.RequestQueryVersionInfos(getAppdetailArg.info.AppID);
            // This response reports status as the string "0", unlike the integer status of the
            // detail response.
            if (verinfos.Status == "0")
            {
                // Invoke blocks the calling thread until ItemsSource is set on the UI thread.
                Dispatcher.Invoke(() => { verHistory.ItemsSource = verinfos.VersionInfos; });
            }
        }
        //获取应用综合评分
        private async Task LoadAppCalculateGrade(string appid)
        {
            // The lambda runs on the UI thread, so after the await the text and bar assignments
            // touch controls directly.
            this.Dispatcher.BeginInvoke(new System.Action(async () =>
            {
                AppGradeInfo gradeinfo = await Global.HttpClient.GetAppDetails(Global.CurrentEnterCode, appid);
                if (gradeinfo != null)
                {
                    txt_grade.Text = gradeinfo.AvgGrade;
                    // GradeMap must contain keys "5" to "1"; a missing key makes the indexer throw
                    // KeyNotFoundException.
                    txt_count5.Text = gradeinfo.GradeMap["5"];
                    txt_count4.Text = gradeinfo.GradeMap["4"];
                    txt_count3.Text = gradeinfo.GradeMap["3"];
                    txt_count2.Text = gradeinfo.GradeMap["2"];
                    txt_count1.Text = gradeinfo.GradeMap["1"];
                    // The total sums every value in GradeMap. With counts 6, 3, 1, 0, 0, sum is
                    // 10, and the bars become 60, 30, 10, 0 and 0 percent.
                    int sum = 0;
                    foreach (string count in gradeinfo.GradeMap.Values)
                    {
                        sum += Convert.ToInt32(count);
                    }
                    txt_total.Text = sum.ToString();
                    // Guards the division; with no ratings the bars keep whatever values they
                    // already had.
                    if (sum > 0)
                    {
                        fivebar.Value = int.Parse(gradeinfo.GradeMap["5"]) / (double)sum * 100;
                        fourbar.Value = int.Parse(gradeinfo.GradeMap["4"]) / (double)sum * 100;
                        threebar.Value = int.Parse(gradeinfo.GradeMap["3"]) / (double)sum * 100;
                        twobar.Value = int.Parse(gradeinfo.GradeMap["2"]) / (double)sum * 100;
                        onebar.Value = int.Parse(gradeinfo.GradeMap["1"]) / (double)sum * 100;
                    }
                }
            }));
        }
        //获取应用评论
        private async Task LoadAppDiscuss( string appid)
        {
            // Also called again by AddDiscuss after a successful submission, so the list refreshes
            // with the new comment.
            Dispatcher.BeginInvoke(new System.Action(async () =>
            {
                //获取评论中首页的数据
                AppDiscussArge arge = await Global.HttpClient.GetAppDetails("", appid, 50, 1);
                DiscussList = arge.DiscussInfos;
                // Setting ItemsSource to null first forces the list to rebind even when the new
                // source looks the same to the binding.
                list_discuss.ItemsSource = null;
                list_discuss.ItemsSource = DiscussList;
            }));
        }
        //加载应用详情
        public void LoadAppInfo(AppInfo info)
        {
            try
            {
                // Only stores the app; nothing is loaded until the page's Loaded event.
                this.info = info;
            }
            catch (Exception)
            { }
        }
        public AppInfo info
        {
            get;
            set;
        }

        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait indicator is configured and activated before the loads start;
                // LoadAppDetails stops it.
                wait.SetPointSize(6);
                wait.SetRotatePoint(-5,-10);
                wait.Visibility = Visibility.Visible;
                wait.Active();
                nameText.Text = info.AppName;
                // The icon comes from the local SQLite cache and is only set when a path is stored
                // for this AppID.
                string avatarPath = Global.SQLiteClient.GetAvater(info.AppID);
                if (!string.IsNullOrEmpty(avatarPath))
                {
                    pic.Source = Global.GetImageSource(avatarPath, -1, -1);
                }
                // InstallStatus 1 labels the button Open, 2 Install and 0 Free; any other value
                // leaves the XAML content.
                if (info.InstallStatus == 1)
                {
                    openOrInstall.Content = Application.Current.FindResource("Btn_Open").ToString();
                }
                else if (info.InstallStatus == 2)
                {
                    openOrInstall.Content = Application.Current.FindResource("Btn_Install").ToString();
                }
                if (info.InstallStatus == 0)
                {
                    openOrInstall.Content = Application.Current.FindResource("Btn_Free").ToString();
                }
                // Clears the previous description and screenshots so stale data is not shown while
                // the loads run.
                descText.Text = string.Empty;
                imageList.ItemsSource = null;

                string appid = info.AppID;

                // The three loads are started without awaiting, so the surrounding try only covers
                // starting the task.
                Task.Run(() =>
                {
                    //评分获取
                    LoadAppCalculateGrade(appid);
                    //应用详情获取
                    LoadAppDetails(appid);
                    //获取应用评论
                    LoadAppDiscuss(info.AppID);
                });
            }
            catch (Exception)
            {
            }
        }

        private void rbtn_introduce_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can be raised while the XAML is still loading, before both grids are
            // assigned.
            if (grid_evaluation != null && grid_introduce != null)
            {
                grid_introduce.Visibility = Visibility.Visible;
                // Hidden keeps the grid's layout space, unlike Collapsed.
                grid_evaluation.Visibility = Visibility.Hidden;
            }
        }

        private void rbtn_evaluation_Checked(object sender, RoutedEventArgs e)
        {
            if (grid_evaluation != null && grid_introduce != null)
            {
                grid_introduce.Visibility = Visibility.Hidden;
                grid_evaluation.Visibility = Visibility.Visible;
            }
        }
        private void openOrInstall_Click(object sender, RoutedEventArgs e)
        {
            if (info != null)
            {
                // Same status codes as Page_Loaded_1: 1 opens the app, 0 goes through ordering,
                // and 2 installs it.
                if (info.InstallStatus == 1)
                {
                    Global.OpenApp(info.AppLoadURL, info.Browser);
                }
                else if (info.InstallStatus == 0)
                {
                    // IsAdmin is compared as a string, so values other than "false" and "true" do
                    // nothing.
                    if (info.IsAdmin == "false")
                    {
                        orderAppPopup.IsOpen = true;
                    }
                    else if(info.IsAdmin == "true")
                    {
                        AppOrderPage a = new AppOrderPage(info);
                        Global.appShowWindow.frame.Navigate(a);
                    }
                }                
                else if (info.InstallStatus == 2)
                {
                    // opt 1 is the install operation; OpApp picks the Install_Fail message for it
                    // and Prch_Fail for 0.
                    OpApp(1);
                }
            }
        }
        //免费应用点击安装调用接口
        private async Task OpApp(int opt)
        {
            try
            {
                string empid = string.Empty;
                if (Global.AppStorePage != null)
                {
                    empid = Global.AppStorePage.EmpID;
                }
                OperatorAppArgs result = await Global.HttpClient.OperatorApplication(Global.CurrentEnterCode, Global.CurrentUserName, info.AppID, info.AppType, opt);
                // A nonzero status shows the failure text chosen by opt and leaves info unchanged;
                // an opt other than 0 or 1 shows empty text.
                if (result.status != 0)
                {
                    string text = string.Empty;
                    if (opt == 0)
                    {
                        text = Application.Current.Resources["Prch_Fail"].ToString();
                    }
                    else if (opt == 1)
                    {
                        text = Application.Current.Resources["Install_Fail"].ToString();
                    }
                    string tipstr = Application.Current.Resources["Tip_Title"].ToString();//提示标题
                    string btn = Application.Current.Resources["Btn_Yes"].ToString();
                    MyMessageBox.Show(text, tipstr, btn);
                    return;
                }
                // The returned status and transaction key are written into the shared info, so the
                // next button click follows the new status.
                info.InstallStatus = result.installStatus;
                info.Transact_Key = result.transact_key;
                if (info.InstallStatus == 1)
                {
                    // ShowAppAdded touches controls and the shared store page, so it is run through the
                    // dispatcher.
                    Dispatcher.BeginInvoke(new ThreadDelegate(ShowAppAdded));
                }
            }
            catch (Exception e)
            {
                Global.log.Error("安装异常：" + e.Message);
            }
        }
        void ShowAppAdded()
        {
            // Switches the button to Open and shows the added status, then hands info to
            // Global.AppStorePage, which must be non-null here.
            openOrInstall.Content = Application.Current.FindResource("Btn_Open").ToString();
            statusText.Text = Application.Current.FindResource("Status_Added").ToString();
            Global.AppStorePage.AddNewApp(info);
        }
        //评论弹框
        private void btn_Comment_Click(object sender, RoutedEventArgs e)
        {
            commentPopup.IsOpen = true;
            // The star control is enabled each time the comment popup opens.
            commentstar.IsEnabled = true;
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            commentPopup.IsOpen = false;
            // Cancelling also clears the stars, text and anonymity box for the next attempt.
            SetInit();
        }

        private void Btn_submit_Click(object sender, RoutedEventArgs e)
        {
            DiscussInfo discussInfo = new DiscussInfo
            {
                AppId = info.AppID,
                AppVersion = info.AppVersion,
                AppName = info.AppName,
                Isanonymous = Isanonymous.IsChecked == true ? "1" : "0",
                Content = comment_Content.Text
                
            };
            // The star value is truncated to an int, so 3.7 becomes 3. A result of 0 shows the
            // score tip, keeps the popup open and sends nothing.
            int grade =(int)commentstar.Value;
            if (grade > 0)
                discussInfo.Grade = grade;
            else
            {
                MyMessageBox.Show(Application.Current.Resources["Score_Tip"].ToString(), "", "");
                commentPopup.IsOpen = true;
                return;
            }

            // The comment is attributed to the current user name, even when marked anonymous.
            discussInfo.Mobile = Global.CurrentUserName;
            commentPopup.IsOpen = false;

            // Not awaited: the popup is already closed, and the reload happens only when
            // AddDiscuss succeeds.
            AddDiscuss(discussInfo);
        }
        //评论添加
        private async Task AddDiscuss(DiscussInfo discussInfo)
        {
            // On a false result nothing is reloaded and the form keeps its content, because
            // SetInit runs only on success.
            bool result = await Global.HttpClient.AddAppDiscuss(Global.CurrentEnterCode, discussInfo);
            if (result)
            {
                LoadAppDiscuss(info.AppID);
                LoadAppCalculateGrade(info.AppID);
                SetInit();
            }
        }
        
        private void SetInit()
        {
            // Restores the empty form that btn_Comment_Click and the submit checks expect.
            commentstar.Value = 0;
            comment_Content.Text = "";
            Isanonymous.IsChecked = false;
        }

        private void devWb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens whatever developer URL LoadAppDetails last wrote into devUrl.
            string url = devUrl.Text;
            Global.StartWBrowser(url);
        }

        //查看自有应用点击事件
        private void ownApp_Click(object sender, RoutedEventArgs e)
        {
            AppStoreListPage pageauth = new AppStoreListPage();
            // The first three entries are the category; LoadAppDetails appends each detail page's
            // developer, so the last one is the app shown here.
            pageauth.ShowOwnApps(Global.ownAppParams[0], Global.ownAppParams[1], Global.ownAppParams[2], Global.ownAppParams[Global.ownAppParams.Count - 1]);
            // The window title becomes the developer name, and the new list page is registered in
            // Global.controls under that title.
            Global.appShowWindow.txt_title.Text = companyName.Text;
            Global.controls.Add(pageauth, Global.appShowWindow.txt_title.Text);

            // Navigates to the last key of Global.controls as enumerated, which is meant to be the
            // page just added.
            Global.appShowWindow.frame.Navigate(Global.controls.Keys.ToList()[Global.controls.Count - 1]);
        }
        //弹出框不推荐点击
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the order popup without sending anything.
            orderAppPopup.IsOpen = false;
        }
        //弹框推荐点击
        private void send_Click(object sender, RoutedEventArgs e)
        {
            orderAppPopup.IsOpen = false;
            // The order request is fired without awaiting after the popup closes, so its result is
            // not checked here.
            Global.HttpClient.AdminOrderApps(Global.CurrentEnterCode,Global.CurrentUserName,info.AppID);
        }
    }
}
