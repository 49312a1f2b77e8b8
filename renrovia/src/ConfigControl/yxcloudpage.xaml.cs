/*
 * Shows the user name and two server-side message switches, and downloads the server's
 * message-record archive. The constructor reads both switch states synchronously over HTTP, using
 * switch id 1 for messages and 2 for contacts. Each click handler sends the box's new state and
 * flips the box back if the server refuses. The download runs on a worker task: it fetches the
 * archive URL, saves the zip under MessageRecord in the application base directory, unzips, parses
 * and deletes it. UI changes are marshalled back through the Dispatcher.
 */
#region namespace
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Threading.Tasks;
using renrovia.MyUserControl;
using System.IO;
using System.Windows.Threading;
#endregion
namespace renrovia.ConfigControl
{
    /// <summary>
    /// YxCloudPage.xaml 的交互逻辑
    /// </summary>
    public partial class YxCloudPage : Page
    {
        public YxCloudPage()
        {
            InitializeComponent();
            userName.Text = Global.CurrentUserName;
            try
            {
                rbtn_contact.IsChecked = Global.HttpClient.QueryMessageSwitch(Global.CurrentUserName, 2);
                rbtn_msg.IsChecked = Global.HttpClient.QueryMessageSwitch(Global.CurrentUserName, 1);
            }
            catch
            {
                // A single failure message covers both switches, since either query may throw.
                MyMessageBox.Show("获取开关状态失败！");
            }
        }

        private void MsgSwitch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int switcher = 0;
                // IsChecked is nullable, and null counts as off (0).
                if (rbtn_msg.IsChecked != null && (bool) rbtn_msg.IsChecked)
                {
                    switcher = 1;
                }
                if(! Global.HttpClient.SetMessageSwitch(Global.CurrentUserName,1,switcher))
                {
                    // Reverts the click so the box keeps matching the server state when the server
                    // rejects the change.
                    rbtn_msg.IsChecked = !rbtn_msg.IsChecked;
                }
            }
            catch (Exception)
            {
                MyMessageBox.Show("设置失败！");
            }
        }

        private void ContactSwitch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int switcher = 0;
                if (rbtn_contact.IsChecked != null && (bool) rbtn_contact.IsChecked)
                {
                    switcher = 1;
                }
                if (!Global.HttpClient.SetMessageSwitch(Global.CurrentUserName, 2, switcher))
                {
                    rbtn_contact.IsChecked = !rbtn_contact.IsChecked;
                }
            }
            catch
            {
                MyMessageBox.Show("设置失败！");
            }
        }

        private void btn_download_Click(object sender, RoutedEventArgs e)
        {
            // The wait overlay is shown on the UI thread before the task starts, and both the
            // success and failure paths hide it again.
            waitGrid.Visibility = Visibility.Visible;
            wait.Active();
            Task.Run(() =>
            {
                DateTime st = DateTime.Now;
                try
                {
                    //服务器查询回溯消息zip包的服务器超链接
                    string recordUrl = Global.HttpClient.GetMessageRecordUrl();
                    //压缩包的本地路径
                    string curBasePath = AppDomain.CurrentDomain.BaseDirectory;
                    string zipPath = System.IO.Path.Combine(curBasePath, "MessageRecord\\day7.zip");
                    string unZipPath = System.IO.Path.Combine(curBasePath, "MessageRecord\\day7");
                    string recordDir = System.IO.Path.Combine(curBasePath, "MessageRecord");
                    // MessageRecord is created if missing, before the zip is written into it.
                    if (!Directory.Exists(recordDir))
                    {
                        Directory.CreateDirectory(recordDir);
                    }
                    //下载zip包
                    Global.HttpClient.DwonLoadMessageRecordZip(recordUrl, zipPath);
                    //解压文件
                    Global.UnZipFile(zipPath, unZipPath);
                    //解析文件
                    Global.ParseRecordFile(unZipPath);
                    //解析后删除
                    Global.DeleteRecordFile(unZipPath,zipPath);
                    // The task runs off the UI thread, so the overlay and message box go through
                    // the Dispatcher. Invoke blocks until the message box is dismissed, so the
                    // logged time includes that wait.
                    this.Dispatcher.Invoke((Action) (() =>
                    {
                        wait.Stop();
                        waitGrid.Visibility = Visibility.Hidden;
                        MessageBox.Show(Application.Current.Resources["Tip_DnldCmplt"].ToString());
                    }));
                    Global.log.OperationInfo(1, "256010", 0, "/Setting/Cloud", "/Setting/Cloud", (int)(DateTime.Now - st).TotalMilliseconds);
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke((Action) (() =>
                    {
                        wait.Stop();
                        waitGrid.Visibility = Visibility.Hidden;
                    }));
                    Global.log.Error("下载失败：" + ex.Message);
                    Global.log.OperationInfo(1, "256010", 1, "/Setting/Cloud", "/Setting/Cloud", (int)(DateTime.Now - st).TotalMilliseconds);
                    // Shown from the worker thread after the overlay has been hidden.
                    MessageBox.Show(Application.Current.Resources["DownloadFail"].ToString());
                }
                
            });
        }
    }
}
