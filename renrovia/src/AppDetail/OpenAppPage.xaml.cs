/*
 * Shows one app's name and, when the user starts it, opens web apps in a browser and closes
 * Global.appShowWindow, while other app types only get a failure message. If the app's load URL
 * contains Global.replaceKey, the current user's login details are built into a JSON string,
 * encoded with Global.AESEncode and put in place of that marker before the URL is opened. Errors
 * while starting are logged, not shown.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia.AppDetail
{
    /// <summary>
    /// OpenAppPage.xaml 的交互逻辑
    /// </summary>
    public partial class OpenAppPage : Page
    {
        /// <summary>
        /// Set by the constructor; Page_Loaded and openApp_Click both read it without a null check.
        /// </summary>
        private AppInfo appInfo;

        

        public OpenAppPage(AppInfo appInfo)
        {
            this.InitializeComponent();
            this.appInfo = appInfo;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            appName.Text = this.appInfo.AppName;
        }

        private void wbtxt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string http = wbrun.Text;
            Global.StartWBrowser(http);
        }

        private void openApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type is lowercased before comparing, so "Web" or "WEB" also counts as a web
                // app.
                if (appInfo.AppType.ToLower() == "web")
                {
                    //打开web app
                    string url = appInfo.AppLoadURL;
                    //如果地址里面发现加密标识，则将信息加密后替换标识
                    if (url.IndexOf(Global.replaceKey) >= 0)
                    {
                        string info = "{\"mobile\":\"" + Global.CurrentUserName + "\",\"password\":\"" + Global.CurrentPassword + "\",\"entercode\":\"" + Global.CurrentEnterCode + "\"}";
                        url = url.Replace(Global.replaceKey, Global.AESEncode(info));
                    }

                    Global.StartWBrowser(url);
                    Global.appShowWindow.Close();
                }
                else
                {
                    MyMessageBox.Show(Application.Current.FindResource("FailTip").ToString(), "", "");
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("开始使用异常：" + ex.Message);
            }
        }
    }
}
