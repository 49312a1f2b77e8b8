/*
 * Shows one AppInfo as a tile with a name, a description, a logo and an action button. On load, it
 * fills the text, sets the button from InstallStatus, subscribes to the AppInfo's PropertyChanged
 * and starts a background logo download. A button click picks the action by InstallStatus: 0
 * orders, 1 opens the app, 2 installs through the server. The server reply writes a new
 * InstallStatus back, and the PropertyChanged handler redraws the button. Clicking the tile raises
 * AppInfoOpenEvent.
 */
using agsXMPP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using renrovia.AppDetail;
using Image = System.Windows.Controls.Image;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// UIAppItemInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class UIAppItemInfoControl : UserControl
    {
        public UIAppItemInfoControl()
        {
            InitializeComponent();
        }
        public AppInfo MyAppInfo
        {
            get { return (AppInfo)GetValue(AppInfoProperty); }
            set { SetValue(AppInfoProperty, value); 
                                }
        }
        /// <summary>
        /// The metadata has no change callback, so the UI is filled from MyAppInfo only in Loaded.
        /// A value set after that is not shown or subscribed.
        /// </summary>
        public static readonly DependencyProperty AppInfoProperty =
    DependencyProperty.Register("MyAppInfo", typeof(AppInfo), typeof(UIAppItemInfoControl),new PropertyMetadata());

        /// <summary>
        /// A CheckBox toggles itself before Click is raised, so the first line undoes that toggle.
        /// The checked state then changes only through InstallStatus.
        /// </summary>
        private void btn_Click_1(object sender, RoutedEventArgs e)
        {
            CheckBox rd = sender as CheckBox;
            rd.IsChecked = !rd.IsChecked;
            if(MyAppInfo!=null)
            {
                // InstallStatus values other than 0, 1 and 2 do nothing.
                switch(MyAppInfo.InstallStatus)
                {
                    case 0:
                        OrderApp();
                        break;
                        case 1:
                        //打开App
                        Global.OpenApp(MyAppInfo.AppLoadURL, MyAppInfo.Browser);
                        Global.appShowWindow.Close();
                        break;
                        case 2:
                        // Status 2 asks the server to install (opt 1). The result appears later
                        // through InstallStatus.
                        OpApp(1);
                        break;
                }
            }
        }



        public delegate void AppInfoOpenEventHandler(object sender, AppInfo appinfo);
        /// <summary>
        /// 应用打开事件
        /// </summary>
        private AppInfoOpenEventHandler _appinfoopenevent;
        /// <summary>
        /// The event is backed by an explicit delegate field, so handlers are combined into and
        /// removed from _appinfoopenevent.
        /// </summary>
        public event AppInfoOpenEventHandler AppInfoOpenEvent
        {
            add { this._appinfoopenevent = (AppInfoOpenEventHandler)Delegate.Combine(this._appinfoopenevent, value); }
            remove { this._appinfoopenevent = (AppInfoOpenEventHandler)Delegate.Remove(this._appinfoopenevent, value); }
        }
        /// <summary>
        /// Sends the user's enter code, user name and the app's ID and type with opt to
        /// OperatorApplication. A nonzero reply status shows a localized failure box. Any exception
        /// ends the method with no message.
        /// </summary>
        private async Task OpApp(int opt)//opt操作0订购，1安装
        {
            try
            {
                string transact_key = string.Empty;
                if(Global.AppStorePage!=null)
                {
                    transact_key = Global.AppStorePage.EmpID;
                }
                var args = await Global.HttpClient.OperatorApplication(Global.CurrentEnterCode, Global.CurrentUserName, this.MyAppInfo.AppID, this.MyAppInfo.AppType, opt);
           
                if (args.status != 0)
                {

                    string val = string.Empty;
                    // An opt other than 0 or 1 leaves the message text empty.
                    if (opt == 0)
                       val = Application.Current.Resources["Prch_Fail"].ToString();
                    else if (opt == 1)
                        val = Application.Current.Resources["Install_Fail"].ToString();
              
                    string title = Application.Current.Resources["Tip_Title"].ToString();
                    string btnTitle = Application.Current.Resources["Btn_Yes"].ToString();
                    MyMessageBox.Show(val, title, btnTitle);
                }
                // The reply's installStatus and transact_key are copied even when the status is
                // nonzero. A change to InstallStatus reaches PorpertyChanged, which updates the
                // button.
                MyAppInfo.InstallStatus = args.installStatus;
                MyAppInfo.Transact_Key = args.transact_key;
                // Status 1 means the app is now installed, so it is added to the store page on the
                // UI thread.
                if (MyAppInfo.InstallStatus == 1)
                    this.Dispatcher.BeginInvoke(new ThreadDelegate(AddAppToStorePage));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs through the dispatcher, and Global.AppStorePage must be set by then.
        /// </summary>
        private void AddAppToStorePage()
        {
            Global.AppStorePage.AddNewApp(MyAppInfo);
        }
        /// <summary>
        /// IsAdmin is compared as a string. Any value other than "true" or "false", null included,
        /// does nothing. An admin goes straight to AppOrderPage. Anyone else gets a detail page
        /// with the order popup open, which is registered in Global.controls under the detail
        /// title. The page then navigates to the last key of Global.controls.
        /// </summary>
        private async void OrderApp()
        {
            if (this.MyAppInfo.IsAdmin == "true")
            {
                //管理员权限订购，不提示
                AppOrderPage nextPage = new AppOrderPage(this.MyAppInfo);
                Global.appShowWindow.frame.Navigate(nextPage);
            }
            else if (this.MyAppInfo.IsAdmin == "false")
            {
                AppItemDetailInfoPage appDetail = new AppDetail.AppItemDetailInfoPage();
                appDetail.orderAppPopup.IsOpen = true;
                appDetail.info = this.MyAppInfo;
                Global.appShowWindow.backBtn.Visibility = Visibility.Visible;
                Global.appShowWindow.txt_title.Text = Application.Current.FindResource("APPDetail").ToString();
                Global.controls.Add(appDetail, Global.appShowWindow.txt_title.Text);
                Global.appShowWindow.frame.Navigate(Global.controls.Keys.ToList()[Global.controls.Count - 1]);
            }
        }

        /// <summary>
        /// Notifications may arrive off the UI thread, so the button update is marshalled through
        /// the Dispatcher. The mapping matches Loaded: 0 shows Free unchecked, 2 shows Install
        /// unchecked, and anything else shows Open checked.
        /// </summary>
        private void PorpertyChanged(object obj, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InstallStatus")
            {
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    if (MyAppInfo.InstallStatus == 0)
                    {
                        btn.Content =Application.Current.FindResource("Btn_Free").ToString();
                        btn.IsChecked = false;
                    }
                    else if (MyAppInfo.InstallStatus == 2)
                    {
                        btn.Content = Application.Current.FindResource("Btn_Install").ToString();
                        btn.IsChecked = false;
                    }
                    else
                    {
                        btn.Content = Application.Current.FindResource("Btn_Open").ToString();
                        btn.IsChecked = true;
                    }
                }));
            }
        }
        /// <summary>
        /// Runs from Task.Run. The logo is saved under ResourceDir plus "avaterImage\" and named
        /// after the text following the URL's last '/'. For example, ".../img/a.png" becomes
        /// "a.png". The path is stored through SQLiteClient, and then pic is shown.
        /// </summary>
        private async Task LoadAppLogo(string url)
        {
            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy= new System.Net.WebProxy();
                request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)(await request.GetResponseAsync()))
                {

                    using (Stream socketStream = response.GetResponseStream())
                    {
                        if (socketStream != null)
                        {

                            string filename = url.Substring(url.LastIndexOf("/") + 1);
                            string resDir = Global.ResourceDir;
                            filename = resDir + "avaterImage\\" + filename;
                            FileStream writeStream = null;
                            try
                            {
                                // CreateNew throws when the file already exists. A failed create
                                // is then treated as a cached copy. FileShare.Read lets readers
                                // open the file while it is written.
                                writeStream = new FileStream(filename, FileMode.CreateNew,FileAccess.ReadWrite,FileShare.Read);

                            }
                            catch (Exception ex)
                            {
                                writeStream = null;
                            }
                            if (writeStream == null)
                            { //文件存在
                                // If creation failed and no file exists, for example because the
                                // directory is missing, the method returns without setting a logo.
                                if (System.IO.File.Exists(filename))
                                    this.Dispatcher.BeginInvoke(new Action(async () =>
                                    {
                                        await Global.SQLiteClient.InsertAvater(this.MyAppInfo.AppID, filename, null);
                                        pic.Source = Global.GetImageSource(filename);
                                    }));
                                return;
                            }

                            byte[] buffer = new byte[2048];
                            long readSize = 2048;
                            long AllSize = 0;
                          
                            do
                            {
                                // ContentLength is -1 when unknown, which skips the clamp. For a
                                // 5000-byte response, the reads are 2048 and 2048, then the clamp
                                // asks for 904, then 0, and the loop ends. A short read also
                                // lowers the next request to that count.
                                if (response.ContentLength >= 0 && response.ContentLength - AllSize < readSize)
                                    readSize = response.ContentLength - AllSize;
                                int localSize = await socketStream.ReadAsync(buffer, 0, (int)readSize);
                                readSize = (long)localSize;
                                if (readSize > 0)
                                {
                                   await writeStream.WriteAsync(buffer, 0, (int)readSize);
                                   
                                }
                                AllSize += readSize;

                            } while (readSize > 0);
                            // The file is flushed and closed before its path is passed on, so the
                            // image is loaded from complete data.
                            await writeStream.FlushAsync();
                            writeStream.Close();
                            writeStream.Dispose();
                            // pic belongs to the UI thread, so the database insert and the image
                            // assignment are dispatched there.
                            this.Dispatcher.BeginInvoke(new Action(async()=>
                            {
                                await Global.SQLiteClient.InsertAvater(this.MyAppInfo.AppID, filename, null);
                                pic.Source = Global.GetImageSource(filename);
                            }));
                           

                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyAppInfo != null)
                {
                    
                    // The subscription lets server updates to InstallStatus redraw the button
                    // through PorpertyChanged.
                    this.MyAppInfo.PropertyChanged += PorpertyChanged;
                    name.Text = MyAppInfo.AppName;
                    desc.Text = MyAppInfo.AppRemarks;
                    desc.ToolTip = MyAppInfo.AppRemarks;
                    if (MyAppInfo.InstallStatus == 0)
                    {
                        btn.Content = Application.Current.FindResource("Btn_Free").ToString() ;
                        btn.IsChecked = false;
                    }
                    else if (MyAppInfo.InstallStatus == 2)
                    {
                        btn.Content = Application.Current.FindResource("Btn_Install").ToString();
                        btn.IsChecked = false;
                    }
                    else
                    {
                        btn.Content = Application.Current.FindResource("Btn_Open").ToString();
                        btn.IsChecked = true;
                    }
                    string url = MyAppInfo.AppLogo;
                    // The URL is copied to a local before the download starts on a pool thread, so
                    // Loaded does not wait on the network.
                    Task.Run(() => LoadAppLogo(url));
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void UserControl_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            if (_appinfoopenevent !=null)
            {
                // The event passes MyAppInfo as it stands, which may be null.
                _appinfoopenevent(this, MyAppInfo);
            }
        }
    }
}
