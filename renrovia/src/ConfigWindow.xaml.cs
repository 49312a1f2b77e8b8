/*
 * Settings window whose buttons either navigate `frame` to a settings page or switch to
 * `serFrame`, which hosts the feedback chat page. The personal, about, password and avatar pages
 * are static, so every ConfigWindow shares the same instances and their state. The cloud,
 * operation and config pages are created anew on each click. Most navigations log an operation
 * with curPage as the previous route and then update curPage. Closing the window empties serFrame
 * and clears Global.configWindow.
 */
#region namespace

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using renrovia;
using renrovia.ConfigControl;
using Newtonsoft.Json.Linq;

#endregion

namespace renrovia
{
    public partial class ConfigWindow : Window
    {
        public ConfigWindow()
        {
            try
            {
                InitializeComponent();
                // Owned by the main window, so it stays above it.
                Owner = System.Windows.Application.Current.MainWindow;
                this.Closed += new EventHandler(ConfigWindow_Closed);

            }

            catch (Exception ex)
            {
                // If initialisation throws, the error is only logged and the window object is
                // still created.
                Global.log.Error(
                    "init configwindow component failed,the reason is:" + ex.Message);
            }
        }

        void ConfigWindow_Closed(object sender, EventArgs e)
        {
            // Detaches the hosted service chat page, however the window closes. An element can have
            // only one parent panel, so this lets the page be added again in a later window.
            if (serFrame.Children.Count != 0)
            {
                serFrame.Children.Clear();
            }
            // The avatar page's cancel handler also resets this reference.
            Global.configWindow = null;
        }

        #region fields
        public ChatPage ServerChatPage;
        /// <summary>
        /// Static, so these pages are built once for the process and reused by every settings
        /// window.
        /// </summary>
        private static PersonInfoPage personInfoPage = new PersonInfoPage();
        private static About aboutPage = new About();
        private static SetPasswordPage pwdPage = new SetPasswordPage();
        private static UpdateAvaterPage avaterPage = new UpdateAvaterPage();
        /// <summary>
        /// Key into Global.ChatPageDic and the account given to a newly created feedback chat page.
        /// </summary>
        string ServerAccount = "gz_feedback_service";
        /// <summary>
        /// Route logged as the source of the next navigation.
        /// </summary>
        private string curPage = "/Setting";
        #endregion

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Sets the cloud button's caption per product version; any other value keeps the
            // caption from the XAML.
            switch (Global.AppVersion)
            {
                case Global.CompanyVersion.CYMERA:
                    yxCloud.Content = App.Current.FindResource("Btn_yxCloud").ToString();
                    break;
                case Global.CompanyVersion.OBNORIO:
                    yxCloud.Content = App.Current.FindResource("Btn_uuCloud").ToString();
                    break;
                case Global.CompanyVersion.WELLERA:
                    yxCloud.Content = App.Current.FindResource("Btn_workPlatform").ToString();
                    break;
            }

            frame.Navigate(personInfoPage);
            Global.log.OperationInfo(1, "256001", 0, curPage, "/Setting/Personal", null);
            curPage = "/Setting/Personal";
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Global.log.OperationInfo(1, "250086", 0, "/Setting", "/Setting", null);
            Close();
        }

        //拖动窗体
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void personInfo_Click(object sender, RoutedEventArgs e)
        {
            // Every page button hides the chat host and shows the page frame, reversing what
            // askQus_Click sets.
            serFrame.Visibility = Visibility.Hidden;
            frame.Visibility = Visibility.Visible;
            frame.Navigate(personInfoPage);
            Global.log.OperationInfo(1, "256001", 0, curPage, "/Setting/Personal", null);
            curPage = "/Setting/Personal";
        }

        private void updatePwd_Click(object sender, RoutedEventArgs e)
        {
            serFrame.Visibility = Visibility.Hidden;
            frame.Visibility = Visibility.Visible;
            frame.Navigate(pwdPage);
            Global.log.OperationInfo(1, "256005", 0, curPage, "/Setting/Password", null);
            curPage = "/Setting/Password";
        }

        private void yxCloud_Click(object sender, RoutedEventArgs e)
        {
            serFrame.Visibility = Visibility.Hidden;
            frame.Visibility = Visibility.Visible;

            // A new instance each time, so its constructor queries the switch states again on
            // every visit.
            YxCloudPage p = new YxCloudPage();
            frame.Navigate(p);
            Global.log.OperationInfo(1, "250075", 0, curPage, "/Setting/Cloud", null);
            curPage = "/Setting/Cloud";
        }

        private void operateSet_Click(object sender, RoutedEventArgs e)
        {
            serFrame.Visibility = Visibility.Hidden;
            frame.Visibility = Visibility.Visible;
            OperationPage p = new OperationPage();
            frame.Navigate(p);
            Global.log.OperationInfo(1, "256011", 0, curPage, "/Setting/Operation", null);
            curPage = "/Setting/Operation";
        }

        private void autoAccept_Click(object sender, RoutedEventArgs e)
        {
            serFrame.Visibility = Visibility.Hidden;
            frame.Visibility = Visibility.Visible;
            // This navigation neither logs nor updates curPage, so the next logged move reports
            // the previous route as its source.
            frame.Navigate(new SetConfigPage());
        }

        private void aboutYX_Click(object sender, RoutedEventArgs e)
        {
            serFrame.Visibility = Visibility.Hidden;
            frame.Visibility = Visibility.Visible;
            frame.Navigate(aboutPage);
            Global.log.OperationInfo(1, "250082", 0, curPage, "/Setting/About", null);
            curPage = "/Setting/About";
        }

        private void updateAvater_Click(object sender, RoutedEventArgs e)
        {
            serFrame.Visibility = Visibility.Hidden;
            frame.Visibility = Visibility.Visible;
            frame.Navigate(avaterPage);
            Global.log.OperationInfo(1, "256007", 0, curPage, "/Setting/Photo", null);
            curPage = "/Setting/Photo";
        }

        /// <summary>
        /// 意见反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void askQus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                serFrame.Visibility = Visibility.Visible;
                frame.Visibility = Visibility.Hidden;
                // The chat page is already hosted here, so showing serFrame is enough.
                if (this.serFrame.Children.Count != 0)
                {
                    return;
                }
                if (Global.CurChatPage != null)
                {
                    // Hides whichever chat page was current, since the feedback page takes over
                    // CurChatPage below.
                    Global.CurChatPage.Visibility = Visibility.Hidden;
                }
                ChatPage ServerPage = null;
                if (Global.ChatPageDic.ContainsKey(ServerAccount))
                {
                    ServerPage = Global.ChatPageDic[ServerAccount];
                    ServerPage.UpdateMessageCenterRecord(ServerAccount);
                    // An existing page is removed from the main page's dataFrame before serFrame
                    // takes it.
                    Global.MainPage.dataFrame.Children.Remove(ServerPage);
                }
                else  //否则创建一个聊天界面
                {
                    ServerPage = new ChatPage();
                    ServerPage.IsServiceAccount = true;
                    // Registered under the service account so later openings reuse this page
                    // instead of creating another.
                    Global.ChatPageDic.Add(ServerAccount, ServerPage);
                    ServerPage.ChangeServiceAccount(ServerAccount);
                }
                ServerPage.Visibility = Visibility.Visible;
                Global.CurChatPage = ServerPage;
                serFrame.Children.Add(ServerPage);
                Global.log.OperationInfo(1, "256014", 0, curPage, "/Setting/Feedback", null);
                curPage = "/Setting/Feedback";
            }
            catch (Exception ex)
            {
                Global.log.Error("askQus_Click异常：" + ex.Message);
            }
        }
    }
}
