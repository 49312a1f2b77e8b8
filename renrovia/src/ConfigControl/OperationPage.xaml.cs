/*
 * Backs the operation settings page: contact downloads, auto login, taskbar behaviour, start-up
 * registration, the send key and the screenshot hotkey. Each download button sets reloadData or
 * updateData and disables both buttons. It then subscribes CompanyContactUpdate to the HTTP
 * client's update event and requests the contacts. That handler queues the download on the
 * dispatcher, copies files between the user's contact folder and its "(1)" backup folder, restores
 * the buttons and opens the contact page. The other handlers keep paired check boxes opposite and
 * push each choice into Global, the open chat pages, the main window or the registry Run key.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace renrovia.ConfigControl
{
    /// <summary>
    /// Description for OperationPage.
    /// </summary>
    public partial class OperationPage : Page
    {
        /// <summary>
        /// Set by a full reload and cleared by CompanyContactUpdate once the reply is handled; it
        /// selects the reload branch and its backup copy.
        /// </summary>
        private bool reloadData = false;

        /// <summary>
        /// Set by an incremental update and cleared the same way; while it is true,
        /// reloadUpdateBtn_Click does not refuse a repeated full reload.
        /// </summary>
        private bool updateData = false;

        /// <summary>
        /// Initializes a new instance of the OperationPage class.
        /// </summary>
        public OperationPage()
        {
            InitializeComponent();
            // The box starts from the value stored for the current user, and auto_login_Click
            // writes it back.
            this.AutoLogin.IsChecked = Global.GetIsAutoLogin(Global.CurrentUserName);
        }

        #region 4.0.3.0

        //增量下载通讯录
        private void updateBtn_Click(object sender, RoutedEventArgs e)
        {
            // Start time for the elapsed milliseconds logged on both success and failure.
            DateTime now = DateTime.Now;
            try
            {
                this.updateData = true;
                this.reloadUpdateBtn.IsEnabled = false;
                this.updateBtn.IsEnabled = false;
                // Subscribed before the request is sent so the handler is in place for the reply;
                // CompanyContactUpdate removes one subscription after it queues its work.
                Global.HttpClient.CompanyContactUpdateEvent += new MyHttpClient.CompanyContactUpdateEventHandler(this.CompanyContactUpdate);
                // LastCompanyContactUpdateTime is the base for changes since the last successful
                // update; CompanyContactUpdate moves it forward.
                Global.HttpClient.RequestUpdateCompanyContact(Global.CurrentUserName, Global.MainPage.MD5Encode(Global.CurrentPassword), Global.LastCompanyContactUpdateTime);
                // Shows 80% once the request call returns; 100% appears only in
                // CompanyContactUpdate on success.
                this.Progress();
                // Success and failure logs differ only in the third argument, 0 here and 1 in the
                // catch block.
                Global.log.OperationInfo(1, "256012", 0, "/Setting/Operation", "/Setting/Operation", new int?((int)DateTime.Now.Subtract(now).TotalMilliseconds));
            }
            catch (System.Exception ex)
            {
                Global.log.Error("增量更新通讯录异常：" + ex.Message);
                Global.log.OperationInfo(1, "256012", 1, "/Setting/Operation", "/Setting/Operation", new int?((int)DateTime.Now.Subtract(now).TotalMilliseconds));
                // Handled as a failed reply: the flag is cleared, the buttons come back and the
                // handler is removed.
                this.CompanyContactUpdate(this, new MyHttpClient.CompanyContactUpdatingEventArgs { status = 1 });
            }
        }

        /// <summary>
        /// 4.1.1.1 全量下载通讯录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void reloadUpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            DateTime now = DateTime.Now;
            try
            {
                // A full reload after an earlier successful one (Global.reloadAgain) is refused
                // with a message unless an incremental update is still pending; the buttons are
                // re-enabled because nothing was started.
                if (!this.updateData && Global.reloadAgain)
                {
                    MyMessageBox.Show(Application.Current.Resources["Operate_TipSucc"].ToString(), "", "");
                    this.reloadUpdateBtn.IsEnabled = true;
                    this.updateBtn.IsEnabled = true;
                    return;
                }
                Global.IsReloadContact = true;
                this.reloadData = true;
                this.reloadUpdateBtn.IsEnabled = false;
                this.updateBtn.IsEnabled = false;
                Global.SQLiteClient.ReloadContact();
                Global.HttpClient.CompanyContactUpdateEvent += new MyHttpClient.CompanyContactUpdateEventHandler(this.CompanyContactUpdate);
                // "0" in place of the last update time requests the whole contact list rather than
                // the changes since a given time.
                Global.HttpClient.RequestUpdateCompanyContact(Global.CurrentUserName, Global.MainPage.MD5Encode(Global.CurrentPassword), "0");
                this.Progress();
                Global.log.OperationInfo(1, "256013", 0, "/Setting/Operation", "/Setting/Operation", new int?((int)DateTime.Now.Subtract(now).TotalMilliseconds));
            }
            catch (System.Exception ex)
            {
                Global.log.OperationInfo(1, "256013", 1, "/Setting/Operation", "/Setting/Operation", new int?((int)DateTime.Now.Subtract(now).TotalMilliseconds));
                Global.log.Error("全量下载通讯录异常：" + ex.Message);
                // Handled as a failed reply, which also copies the contacts back into the reset
                // folder.
                this.CompanyContactUpdate(this, new MyHttpClient.CompanyContactUpdatingEventArgs { status = 1 });
            }
        }

        //4.1.1.2 处理进度条
        private void Progress()
        {
            // BeginInvoke queues the change on the UI thread and returns at once, so Progress can
            // be called from any thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.percent.Visibility = Visibility.Visible;
                this.progress.Visibility = Visibility.Visible;
                this.progress.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/Progress1.png"));
                // The 80% is a fixed value, not measured progress.
                this.percent.Text = "80%";
            }));
        }

        /// <summary>
        /// Called by the HTTP client's update event with the reply, or directly with status 1 from
        /// the catch blocks. All handling is queued on the dispatcher, and the method returns at
        /// once.
        /// </summary>
        private void CompanyContactUpdate(object sender, MyHttpClient.CompanyContactUpdatingEventArgs e)
        {
            try
            {
                this.Dispatcher.BeginInvoke(new ThreadDelegate(async () =>
                {
                    // A failed request (status not 0) brings no download list: it counts as a failed update.
                    bool result = e.status == 0 && await Global.HttpClient.UpdateCompanyContact(e.downloadList, e.totalSize);
                    string contactPath = Global.ResourceDir + "CompanyContact\\" + Global.CurrentUserName;
                    string backupPath = Global.ResourceDir + "CompanyContact\\" + Global.CurrentUserName + "(1)";
                    if (this.reloadData)
                    {
                        this.reloadData = false;
                        if (result)
                        {
                            this.progress.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/Progress2.png"));
                            this.percent.Text = "100%";
                            MyMessageBox.Show(Application.Current.Resources["Operate_TipReSucc"].ToString(), "", "");
                            // On success the backup folder's files overwrite same-named files in
                            // the downloaded folder, and reloadAgain makes the next full reload
                            // ask for confirmation instead of running.
                            this.CopyFiles(backupPath, contactPath);
                            Global.reloadAgain = true;
                        }
                        else
                        {
                            // CopyFiles takes the source first, so this copies from the contact
                            // folder into the backup folder.
                            this.CopyFiles(contactPath, backupPath);
                            MyMessageBox.Show(Application.Current.Resources["Operate_TipReFail"].ToString(), "", "");
                        }
                    }
                    // Both flags are checked in turn, so if both were set, one reply finishes both
                    // operations with the same result.
                    if (this.updateData)
                    {
                        this.updateData = false;
                        if (result)
                        {
                            this.progress.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/Progress2.png"));
                            this.percent.Text = "100%";
                            MyMessageBox.Show(Application.Current.Resources["Operate_TipUpdateSucc"].ToString(), "", "");
                            // The backup folder may not exist, so it is checked first; without
                            // this check CopyFiles would only log the missing folder.
                            if (Directory.Exists(backupPath))
                            {
                                this.CopyFiles(backupPath, contactPath);
                            }
                        }
                        else
                        {
                            MyMessageBox.Show(Application.Current.Resources["Operate_TipUpdateFail"].ToString(), "", "");
                        }
                    }
                    // Runs for every outcome, so the buttons come back and the contact page opens
                    // whether the download succeeded or failed.
                    this.progress.Visibility = Visibility.Collapsed;
                    this.percent.Visibility = Visibility.Collapsed;
                    this.reloadUpdateBtn.IsEnabled = true;
                    this.updateBtn.IsEnabled = true;
                    Global.MainPage.ContentFrame.Navigate(Global.ContactPage);
                    Global.MainPage.Tab1.IsChecked = true;
                    // Only a successful update with a non-empty server time moves the base for the
                    // next incremental request forward.
                    if (result && !string.IsNullOrEmpty(e.nowtime))
                    {
                        Global.LastCompanyContactUpdateTime = e.nowtime;
                    }
                }), new object[0]);
                // Removed right after queuing, so each subscription added by a click serves one
                // reply; a direct call from a catch block also removes the subscription that click
                // added.
                Global.HttpClient.CompanyContactUpdateEvent -= new MyHttpClient.CompanyContactUpdateEventHandler(this.CompanyContactUpdate);
            }
            catch (System.Exception ex)
            {
                Global.log.Error("更新通讯录异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 4.1.1.3  复制指定路径下的所有文件到目标路径
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destPath"></param>
        public void CopyFiles(string sourcePath, string destPath)
        {
            try
            {
                // Copies only the top-level files of sourcePath and overwrites same-named files in
                // destPath; subfolders are skipped. The first failure stops the loop and is
                // logged, and files already copied stay in place.
                string[] files = Directory.GetFiles(sourcePath);
                for (int i = 0; i < files.Length; i++)
                {
                    string path = files[i];
                    FileInfo fileInfo = new FileInfo(path);
                    string destFileName = destPath + @"\" + fileInfo.Name;
                    fileInfo.CopyTo(destFileName, true);
                }
            }
            catch (System.Exception ex)
            {
                Global.log.Error("复制文件异常：" + ex.Message);
            }
        }
        #endregion
        private void auto_login_Click(object sender, RoutedEventArgs e)
        {
            if (this.AutoLogin.IsChecked == true)
            {
                Global.SetIsAutoLogin(Global.CurrentUserName, true);
            }
            else
            {
                Global.SetIsAutoLogin(Global.CurrentUserName, false);
            }
            // The choice is stored twice, per user through Global and through
            // LoginPage.SaveAutoLogin.
            Global.LoginPage.SaveAutoLogin(this.AutoLogin.IsChecked == true);
        }

        #region 4.7.0.0
        /// <summary>
        /// Each pair of boxes works like a radio pair: here only one side is checked from Global,
        /// and the click handlers keep the other side its opposite.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //4.7.0.0 设置控件状态
            if (Global.NotShowInTaskBar)
            {
                this.NotExit.IsChecked = Global.NotShowInTaskBar;
            }
            else
            {
                this.Exit.IsChecked = !Global.NotShowInTaskBar;
            }
            if (Global.AutoStartUp)
            {
                this.chk_AutoStartUp.IsChecked = true;
            }
            if (Global.Shortcuts)
            {
                this.chk_CEnter.IsChecked = true;
            }
            else
            {
                this.chk_Enter.IsChecked = true;
            }
            if (Global.CutScreen)
            {
                this.chk_CAZ.IsChecked = true;
            }
            else
            {
                this.chk_CAA.IsChecked = true;
            }
        }
        /// <summary>
        /// 4.7.0.0 改变任务栏状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotExit_Click(object sender, RoutedEventArgs e)
        {
            // Exit becomes the opposite of NotExit, and NotExit's state is stored; Exit_Click does
            // the same from the other side, so after either click the two boxes differ.
            this.Exit.IsChecked = !(bool)this.NotExit.IsChecked;
            Global.NotShowInTaskBar = this.NotExit.IsChecked.Value;
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.NotExit.IsChecked = !(bool)this.Exit.IsChecked;
            Global.NotShowInTaskBar = this.NotExit.IsChecked.Value;
        }
        /// <summary>
        /// 4.7.0.0 验证项目是否存在系统中
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public bool IsExistKey(string keyName)
        {
            bool result = false;
            RegistryKey rk = Registry.LocalMachine;
            // Opened read-only: a user without administrator rights may read the Run key but not
            // write it.
            RegistryKey runKey = rk.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", false);
            // When the Run key is absent, each level of the path is opened or created with
            // CreateSubKey, and the new, empty key is scanned.
            if (runKey == null)
            {
                RegistryKey software = rk.CreateSubKey("SOFTWARE");
                RegistryKey microsoft = software.CreateSubKey("Microsoft");
                RegistryKey windows = microsoft.CreateSubKey("Windows");
                RegistryKey currentVersion = windows.CreateSubKey("CurrentVersion");
                runKey = currentVersion.CreateSubKey("Run");
            }
            string[] valueNames = runKey.GetValueNames();
            for (int i = 0; i < valueNames.Length; i++)
            {
                string keys = valueNames[i];
                // Names are compared upper-cased, so "App" matches a value named "APP".
                if (keys.ToUpper() == keyName.ToUpper())
                {
                    result = true;
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// 4.7.0.0 设置开机自动启动
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="keyValue"></param>
        /// <returns>是否写入成功</returns>
        public bool WriteKey(string keyName, string keyValue)
        {
            bool result = false;
            RegistryKey rk = Registry.LocalMachine;
            try
            {
                // Opens the Run key for writing; any exception is logged and false is returned,
                // and chk_AutoStartUp_Click then unchecks the box.
                RegistryKey runKey = rk.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                runKey.SetValue(keyName, keyValue);
                rk.Close();
                result = true;
            }
            catch (System.Exception ex)
            {
                Global.log.Error("WriteKey异常：" + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// 4.7.0.0 取消开机自动启动
        /// </summary>
        /// <param name="keyName"></param>
        public void DeleteKey(string keyName)
        {
            RegistryKey rk = Registry.LocalMachine;
            try
            {
                RegistryKey runKey = rk.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                string[] valueNames = runKey.GetValueNames();
                for (int i = 0; i < valueNames.Length; i++)
                {
                    string keys = valueNames[i];
                    // Every value whose name matches case-insensitively is deleted; passing false
                    // to DeleteValue means a value that is already gone raises no error.
                    if (keys.ToUpper() == keyName.ToUpper())
                    {
                        runKey.DeleteValue(keys, false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Global.log.Error("删除开机自动启动异常：" + ex.Message);
            }
        }
        #region 设置项修改
        private void chk_AutoStartUp_Click(object sender, RoutedEventArgs e)
        {
            // The value name is the executing assembly's name, and WriteKey stores the executable
            // path as its data.
            string keyName = Assembly.GetExecutingAssembly().GetName().Name;
            //4.7.0.0 开机自动启动
            bool isExist = this.IsExistKey(keyName);
            if (this.chk_AutoStartUp.IsChecked == true)
            {
                bool status = false;
                // An existing value is not rewritten, so the path it already holds is kept.
                if (!isExist)
                {
                    status = this.WriteKey(keyName, System.Windows.Forms.Application.ExecutablePath);
                }
                else
                {
                    status = true;
                }
                if (status)
                {
                    Global.AutoStartUp = true;
                }
                else
                {
                    // A failed write unchecks the box and leaves Global.AutoStartUp unchanged.
                    this.chk_AutoStartUp.IsChecked = false;
                    MyMessageBox.Show(Application.Current.FindResource("AutoRun").ToString(), "", "");
                }
            }
            else
            {
                // The setting is cleared before the value is deleted; DeleteKey logs any failure
                // without reporting it here.
                Global.AutoStartUp = false;
                this.DeleteKey(keyName);
            }
        }

        private void chk_Enter_Click(object sender, RoutedEventArgs e)
        {
            this.chk_CEnter.IsChecked = !(bool)this.chk_Enter.IsChecked;
            // Shortcuts is true exactly when chk_CEnter is checked; SetSendKey sets AcceptsReturn
            // to its opposite on every open chat page.
            Global.Shortcuts = !this.chk_Enter.IsChecked.Value;
            this.SetSendKey();
        }
        private void chk_CEnter_Click(object sender, RoutedEventArgs e)
        {
            this.chk_Enter.IsChecked = !(bool)this.chk_CEnter.IsChecked;
            Global.Shortcuts = this.chk_CEnter.IsChecked.Value;
            this.SetSendKey();
        }
        /// <summary>
        /// 4.7.0.0 设置发送按键
        /// </summary>
        private void SetSendKey()
        {
            try
            {
                // The Count check only skips the loop for an empty dictionary; an exception is
                // logged without reaching the click handler.
                if (Global.ChatPageDic.Count != 0)
                {
                    foreach (ChatPage chatPage in Global.ChatPageDic.Values)
                    {
                       chatPage.input.AcceptsReturn = !Global.Shortcuts;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Global.log.Error("SetSendKey异常：" + ex.Message); 
            }
        }
        private void chk_CAZ_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.chk_CAA.IsChecked = !(bool)this.chk_CAZ.IsChecked;
                // CutScreen follows chk_CAZ; SetToolTip then updates the current chat page before
                // SetCutScreenShortcuts is called on the main window.
                Global.CutScreen = this.chk_CAZ.IsChecked.Value;
                this.SetToolTip();
                Global.MainWindow.SetCutScreenShortcuts();
            }
            catch (System.Exception ex)
            {
                Global.log.Error("chk_CAZ_Click异常：" + ex.Message);
            }
        }
        private void chk_CAA_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.chk_CAZ.IsChecked = !(bool)this.chk_CAA.IsChecked;
                Global.CutScreen = !this.chk_CAA.IsChecked.Value;
                //4.7.0.0 设置Tip
                this.SetToolTip(); 
                Global.MainWindow.SetCutScreenShortcuts();
            }
            catch (System.Exception ex)
            {
                Global.log.Error("chk_CAA_Click异常：" + ex.Message);
            }

        }

        /// <summary>
        /// 4.7.0.0 设置聊天页面截图Tip
        /// </summary>
        private void SetToolTip()
        {
            // Only the current chat page is updated; with no chat open yet there is none, and the
            // caller still goes on to switch the main window hotkey.
            if (Global.CurChatPage == null) return;
            // The tooltip comes from resource ScreenCapture1 when CutScreen is true and
            // ScreenCapture otherwise; the same text is copied into txt_cutscreen.
            Global.CurChatPage.sectionPicBtn.ToolTip = Global.CutScreen ? Application.Current.FindResource("ScreenCapture1").ToString() : Application.Current.FindResource("ScreenCapture").ToString();
            Global.CurChatPage.txt_cutscreen.Text = Global.CurChatPage.sectionPicBtn.ToolTip.ToString();
        }
        #endregion

        #endregion
    }
}
