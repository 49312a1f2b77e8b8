/*
 * Downloads an update package from URL into a folder under the system temp directory, shows its
 * progress, then starts the downloaded file and closes the window. On load, the window subscribes
 * to the progress and finish events of a shared UpdateDownload and starts Update on a thread-pool
 * task. Those events can arrive off the UI thread, so every UI change goes through
 * Dispatcher.BeginInvoke. URL must be set before the window loads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;


namespace Update
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// url
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Single downloader shared by Update, both event handlers and the cancel button.
        /// </summary>
        UpdateDownload download = new UpdateDownload();

        public MainWindow()
        {
            InitializeComponent();
        }


        /// <summary>
        /// 窗体加载完成
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            progress.Minimum = 0;
            // Progress arrives as a fraction from 0 to 1; DownloadProgress multiplies it by 100
            // for the text.
            progress.Maximum = 1;
            // Subscribed before the download starts so no early event is missed.
            download.DownLoadProgressEvent += DownloadProgress;
            download.DownLoadFinishEvent += DownloadFinished;
            // Update catches its own exceptions, so the task is not awaited.
            Task.Run(async () => { Update(); });
        }

        //更新下载完成事件
        private void DownloadFinished(object sender, int status, string err)
        {
            try
            {
                App.WriteFile("status=" + status);
                // Status 0 runs the package. Any status other than 0 or 2 shows err. Status 2 only
                // closes the window.
                if (status == 0)
                {
                    try
                    {
                        Process pro = new Process();
                        pro.StartInfo.FileName = download.FileName;
                        // The base directory is wrapped in quotes so a path containing spaces
                        // reaches the package as one argument.
                        pro.StartInfo.Arguments = "\"" + AppDomain.CurrentDomain.BaseDirectory + "\"";
                        pro.Start();
                    }
                    catch (Exception e)
                    {
                        App.WriteFile("DownloadFinished" + e.Message);
                        App.WriteFile("DownloadFinished" + e.StackTrace);
                        Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                        {
                            MessageBox.Show(err + "\n请重新尝试更新,或者访问www.updates.example手动下载最新版本", "错误", MessageBoxButton.OK);
                        }));
                    }
                }
                else if (status != 2)
                {
                    Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                    {
                        MessageBox.Show(err + "\n请重新尝试更新,或者访问www.updates.example手动下载最新版本", "错误", MessageBoxButton.OK);
                    }));
                }
                // Reached after every status, so the window closes even after the package has
                // started.
                Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    Close();
                }));
            }
            catch (Exception e)
            {
                App.WriteFile("DownloadFinished" + e.Message);
            }
        }
        //更新下载进度
        private void DownloadProgress(object sender, double value)
        {
            try
            {
                Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    this.progress.Value = value;
                    string str = (value * 100).ToString();
                    // Truncates to one decimal place without rounding. For example, 0.4567 gives
                    // "45.67", which becomes "45.6".
                    if (str.IndexOf(".") > 0)
                    {
                        str = str.Substring(0, str.IndexOf(".") + 2);
                    }
                    this.percent.Text = str + "%";

                }));
            }
            catch (Exception e)
            {
                App.WriteFile("DownloadProgress" + e.Message);
            }
        }

        /// <summary>
        /// 下载更新安装包
        /// </summary>
        private async Task Update()
        {
            try
            {

                download.URL = URL;
                // Takes the text after the last '/'. For example, ".../v2/setup.exe" gives
                // "setup.exe". With no '/', the whole URL is used.
                string fileName = URL.Substring(URL.LastIndexOf("/") + 1, URL.Length - URL.LastIndexOf("/") - 1);//获取下载文件名
                string dirPath = Path.GetTempPath() + "QuadatecUpdate";//在临时目录下创建下载目录
                try
                {
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                }
                catch (Exception e)
                {
                    // Reports status 1 through the finish handler, which shows the message and
                    // schedules the close.
                    DownloadFinished(null, 1, "无法创建下载目录");
                    App.WriteFile("Update111" + e.Message);
                }
                string path = dirPath + "\\" + fileName;
                download.FileName = path;
                download.DownloadAsyn();
            }
            catch (Exception e)
            {
                App.WriteFile("Update222" + e.Message);
                // A null URL, for example, throws at the Substring call and ends up here.
                DownloadFinished(null, 1, "下载遇到未知错误");
            }
        }

        //取消更新
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否确认取消更新", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Only runs after the user confirms with OK.
                download.Abort();
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Lets the user move the window by dragging anywhere on it with the left button.
                DragMove();
            }
        }

        /// <summary>
        /// Wraps the lambdas passed to Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void ThreadDelegate();
    }
}
