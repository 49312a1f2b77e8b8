/*
 * A window that hosts app pages in a frame and keeps a back stack in Global.controls, a shared
 * page-to-title dictionary whose last entry is treated as the current page. Loading adds the store
 * list page as the root, showing a detail page adds a new entry and shows the back button, and
 * going back removes the last entry and navigates to the entry before it. Closing clears the stack
 * and resets Global.appShowWindow.
 */
using renrovia.AppDetail;
using renrovia.MyUserControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia
{
    /// <summary>
    /// AppShowListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AppShowListWindow
    {
        /// <summary>
        /// Created once per window and added as the stack root when the window loads; ShowAppList
        /// reuses this same instance.
        /// </summary>
        private AppStoreListPage storelistPage =new AppStoreListPage();
        public AppShowListWindow()
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow; ;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// 展示应用列表
        /// </summary>
        public void ShowAppList(string empid, string classname, string classlevel)
        {
            try
            {
                Show();
                Activate();
                storelistPage.ShowAppList(empid,classname,classlevel);
            }
            catch (Exception)
            {
            }
        }

        private void Window_Closed_1(object sender, EventArgs e)
        {
            if (Global.controls != null)
            {
                Global.controls.Clear();
            }
            Global.appShowWindow = null;
        }

        public void ShowBackup()
        {
            // Expects at least two entries, which is the case while the back button is visible.
            // For example, with [list, detail], detail is removed, the title becomes the list's
            // title, the count is 1 so the back button hides, and the frame returns to the list
            // page.
            Global.controls.Remove(Global.controls.Keys.Last());
            int count = Global.controls.Count;
            txt_title.Text = Global.controls.Values.ToList()[Global.controls.Count - 1];
            if (count < 2)
            {
                //隐藏返回
                backBtn.Visibility = Visibility.Hidden;
            }
            frame.Navigate(Global.controls.Keys.ToList()[Global.controls.Count - 1]);
        }

        /// <summary>
        /// 显示应用详情信息
        /// </summary>
        public void ShowAppDetailInfo(AppInfo info)
        {
            try
            {
                detailPage = new AppItemDetailInfoPage();
                detailPage.LoadAppInfo(info);
                txt_title.Text = Application.Current.FindResource("APPDetail").ToString();
                // A new page object is created on each call, so Add does not meet a duplicate key
                // here.
                Global.controls.Add(detailPage, txt_title.Text);
                backBtn.Visibility = Visibility.Visible;
                frame.Navigate(Global.controls.Keys.ToList()[Global.controls.Count - 1]);
            }
            catch (Exception ex)
            {
                Global.log.Error("显示应用详情异常："+ex.Message);
            }
        }

        AppItemDetailInfoPage detailPage = null;

        private void Window_Loaded_1(object sender, System.Windows.RoutedEventArgs e)
        {
            Top = Global.MainWindow.Top;
            // Aligns with the main window's top and shifts right by half of this window's own
            // width.
            Left = Global.MainWindow.Left + Width / 2;
            if(Global.controls==null)
            {
                Global.controls = new Dictionary<Page, string>();
            }
            Global.controls.Add(storelistPage, txt_title.Text);
            frame.Navigate(Global.controls.Keys.ToList()[Global.controls.Count - 1]);
        }

        private void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Global.controls.Clear();
            Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void backBtn_Clicked(object sender)
        {
            ShowBackup();
        }
    }
}
