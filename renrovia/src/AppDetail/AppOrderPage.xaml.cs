/*
 * Shows an app's logo, name and author for an ordering agreement step. Once the agreement box is
 * checked, the apply button passes the same AppInfo on to AppOpenPage in the shared app window's
 * frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CefSharp.Wpf;
using LogLib;
namespace renrovia.AppDetail
{
    public partial class AppOrderPage : Page
    {
        private AppInfo appInfo;
        public AppOrderPage(AppInfo appInfo)
        {
            InitializeComponent();
            this.appInfo = appInfo;

        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Global.appShowWindow.txt_title.Text = Application.Current.FindResource("Apps").ToString();
            //加载进来的时候，传入进来的应用对象
            avater.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(appInfo.AppLogo));
            appName.Text = appInfo.AppName;
            devName.Text = appInfo.AppAuthor;

        }
        private void isAgree_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The border named bd lives in the button's control template, so it is found
                // through Template.FindName; if it is absent, the null access throws and is logged
                // below.
                Border border = this.btnApply.Template.FindName("bd", this.btnApply) as Border;
                if (isAgree.IsChecked == true)
                {
                    //设置申请应用按钮
                    border.Background = Global.GetSolidColorBrush("#18b4ed");

                }
                else {

                    border.Background = Global.GetSolidColorBrush("#d8d8d8");

                }

            }
            catch (Exception ex) {

                Global.log.Error("授权改变按钮背景异常："+ex.Message);
            
            }


        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {

            // Comparing with false lets both a checked box and an indeterminate null state
            // through.
            if (isAgree.IsChecked != false)
            {
                AppOpenPage appOpenPage = new AppOpenPage();
                appOpenPage.appInfo = appInfo;
                Global.appShowWindow.frame.Navigate(appOpenPage);


            }

        }
    }
}
