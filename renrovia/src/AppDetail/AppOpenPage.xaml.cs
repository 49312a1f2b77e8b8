/*
 * Lets the user choose who may use an app and then orders it for the current enterprise. Contacts
 * picked in an InviteChatroomWindow dialog arrive through window_SelectedResult and go into
 * _contactList. userList shows that list, and each row's remove button takes entries out by mobile
 * number. Opening reads the radio buttons into a right type and builds a user string for the
 * some-users case. It then sends the order and, on success, navigates the shared app window to
 * OpenAppPage and reloads the app store. appInfo must be set before opening, since the order reads
 * its AppID and AppType.
 */
using CefSharp.Wpf;
using LogLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using CefSharp;
using renrovia;
using System.Threading.Tasks;
namespace renrovia.AppDetail
{
    /// <summary>
    /// AppOpenPage.xaml 的交互逻辑
    /// </summary>
    public partial class AppOpenPage :Page
    {

        #region 成员变量
      
        /// <summary>
        /// Holds at most one contact per Mobile, which the lookups below rely on because
        /// SingleOrDefault throws when more than one element matches.
        /// </summary>
        ObservableCollection<ContactData> _contactList = new ObservableCollection<ContactData>();
        #endregion
        public AppOpenPage()
        {
            
            InitializeComponent();
 
            userList.ItemsSource = _contactList;
            
        
        }

        #region 属性
        public AppInfo appInfo
        {
            get;
            set;

        }
        #endregion


        private void btn_select_Click(object sender, RoutedEventArgs e)
        {

            InviteChatroomWindow chatSelectControl = new InviteChatroomWindow();
            chatSelectControl.IsChatroom = false;
            // The handler is attached before ShowDialog so that a selection made inside the modal
            // dialog reaches this page.
            chatSelectControl.SelectedResult += window_SelectedResult;
            chatSelectControl.ShowDialog();
        }

        /// <summary>
        /// 回调事件方法（选中联系人回调）
        /// </summary>
        void window_SelectedResult(ObservableCollection<ContactData> list)
        {
            foreach (var item in list)
            {
                // Checking against _contactList, which grows inside this loop, also drops
                // duplicates within the incoming list itself.
                var t = _contactList.SingleOrDefault(c => c.Mobile == item.Mobile);
                if (t == null)
                {
                    _contactList.Add(item);
                }

            }
      
             
        }

        /// <summary>
        /// 删除人员
        /// </summary>

        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Each row's remove button carries that contact's mobile number in its Tag, which is
            // matched against Mobile below.
            string mobile = btn.Tag.ToString();
            var user = _contactList.SingleOrDefault(c => c.Mobile == mobile);
            if (user!=null)
            {
                _contactList.Remove(user);
            }

        }



        private void btn_open_Click(object sender, RoutedEventArgs e)
        {
            OrderApp();


        }

        /// <summary>
        /// 订购应用
        /// </summary>
        private async Task OrderApp()
        {

            try
            {

                // users stays empty for the admin and all-users choices, and rightType stays empty
                // if no radio button is checked.
                string users = String.Empty;
                string rightType = String.Empty;
                //获取选中的单选按钮
                if (rbtn_admin.IsChecked == true)
                {

                    rightType = "1";
                }
                else if (rbtn_All.IsChecked == true)
                {

                    rightType = "2";

                }
                else if (rbtn_some.IsChecked == true)
                {

                    rightType = "3";
                    StringBuilder sb = new StringBuilder();
                    // Joins the mobiles with commas and skips the comma after the last one, so
                    // contacts a and b give "a,b".
                    for (int i = 0; i < _contactList.Count;i++ )
                    {
                        sb.Append(_contactList[i].Mobile);
                        if (_contactList.Count - 1 != i) 
                        {
                            sb.Append(",");
                        }
                       
                    }
                    //把自己添加到应用中
                    if (!sb.ToString().Contains(Global.CurrentUserName))
                    {
                      sb.Append(",");
                      sb.Append(Global.CurrentUserName);
                    }
                    users = sb.ToString();

                }


                string orderState = await Global.HttpClient.putApporder(rightType, Global.CurrentEnterCode, users, appInfo.AppID, appInfo.AppType);

                // A reply of "0" is the success case; any other reply shows the OrderAppTip
                // resource text and stays on this page.
                if (orderState == "0")
                {

                    OpenAppPage openAppPage = new OpenAppPage(appInfo);

                    Global.appShowWindow.frame.Navigate(openAppPage);
                    //更新缓存

                    UpdateAppStore();
                }
                else
                {
                    MyMessageBox.Show(Application.Current.FindResource("OrderAppTip").ToString(), "", "");
                }

            }
            catch (Exception ex)
            {

                // Failures in the request or the navigation are only logged, not shown to the
                // user.
                Global.log.Error("订购应用程序异常：" + ex.Message);

            }

        }

        /// <summary>
        /// 更新缓存
        /// </summary>
        private async void UpdateAppStore()
        {
            Global.AppStorePage.LoadApp();
        }

    }
}
