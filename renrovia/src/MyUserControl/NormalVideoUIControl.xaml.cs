/*
 * Shows a video's preview image with a download percentage, and opens the video in a dialog when
 * clicked. On load, it builds a cache path from the last segment of SmallField_Url and rejects any
 * path outside the cache's small folder. If the file is cached, it is shown at once; otherwise a
 * loading image appears and a background download starts. The download streams the image to the
 * cache file, posts percentages to the UI thread and then shows the saved file; on failure
 * LoadFail shows a fail image. The fields smallFilename, totalSize and totalRead are shared by the
 * load handler and the download.
 */
using Microsoft.VisualBasic.Devices;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// NormalVideoUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class NormalVideoUIControl : UserControl
    {
        /// <summary>
        /// Bytes written so far; it is only added to here, and the progress text divides it by
        /// totalSize.
        /// </summary>
        private double totalRead;
        private double totalSize;
        /// <summary>
        /// Local cache path of the preview image; set in UserControl_Loaded_1 before BeginToLoad
        /// runs.
        /// </summary>
        private string smallFilename = "";
        public NormalVideoUIControl()
        {
            InitializeComponent();
        }
        public double Size { get; set; }
        // 视频文件
        public string file_url { get; set; }
        // 视频展示图片
        public string SmallField_Url { get; set; }
        /// <summary>
        /// 点击播放视频控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ViewWindow PicViewWindow = new ViewWindow();
                PicViewWindow.Width = 1024;
                PicViewWindow.Height = 600;
                PicViewWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Passes the video address rather than the preview image; ShowDialog blocks until
                // the viewer closes.
                PicViewWindow.Init("video", file_url);
                PicViewWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Global.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// 开始加载图片
        /// </summary>
        private async Task BeginToLoad()
        {
            Stream responseStream = null;
            FileStream writeStream = null;
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(SmallField_Url);//创建下载请求
                webRequest.Proxy = new WebProxy();
                webRequest.Method = "GET";//以GET方式发送请求
                webRequest.Timeout = 10000;//设置超时时间10秒 
                // The request is sent synchronously inside the task started from
                // UserControl_Loaded_1, so the UI thread does not wait on it.
                using (HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse)//获得响应
                {
                    if (webResponse == null)
                    {
                        LoadFail();
                        return;
                    }
                    totalSize = webResponse.ContentLength;//文件总大小
                    // When the length is unknown (-1) or zero, it returns without calling
                    // LoadFail, so the loading image and "0%" stay on screen.
                    if (totalSize <= 0)
                    {
                        return;
                    }
                    responseStream = webResponse.GetResponseStream();//创建响应流
                    if (responseStream == null)
                    {
                        LoadFail();
                        return;
                    }
                    int readSize = 0;
                    byte[] buffer = new byte[1024];//根据缓冲区大小每次从响应流里面读取它的大小，我出1024可以自己设置大小
                    // FileMode.Create truncates any earlier partial or empty file at the same
                    // path.
                    writeStream = new FileStream(smallFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);//创建本地写文件的写文件流
                    readSize = responseStream.Read(buffer, 0, 1024);
                    while (readSize > 0)
                    {
                        totalRead += readSize;//当前已下载的文件大小
                        // The UI cannot be touched from this background thread, so the update is
                        // queued. The delegate reads the fields when it runs, not when it is
                        // queued; for example, 512 of 2048 bytes gives 25%, and the int cast turns
                        // 99.6 into 99.
                        this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate()
                        {
                            double result = (totalRead / totalSize) * 100.0;//下载总大小和文件总大小进行对比，获得当前下载的百分比
                            percent.Text = ((int)result).ToString() + "%";
                        }), System.Windows.Threading.DispatcherPriority.Input);
                        writeStream.Write(buffer, 0, readSize);//将缓存的文件写到本地 （网络上的数据量从响应路 1 接受到了，保存在缓存里面，一个往外面移送数据，就放在云端，或者本机的磁盘中）
                        readSize = responseStream.Read(buffer, 0, 1024);
                    }
                }
                // The streams are closed before the image is shown, so the file is fully written
                // when GetImageSource opens it.
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream.Dispose();
                }
                if (writeStream != null)
                {
                    writeStream.Flush();
                    writeStream.Close();
                    writeStream.Dispose();
                }
                webRequest.Abort();
                //写入完毕后在进度条上显示已完成
                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate()
                {
                    percent.Text = "";
                    percent.Visibility = Visibility.Hidden;
                    img.Source = Global.GetImageSource(smallFilename, -1, -1);
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
            catch (Exception ex)
            {
                Global.log.Error("load message pic failed,the reason is:" + ex.Message);
                LoadFail();
            }
        }
        /// <summary>
        /// 显示图片文件下载失败界面
        /// </summary>
        private void LoadFail()
        {
            // Uses Send priority, above the Input priority of the progress updates, so the fail
            // image is applied ahead of any progress text still queued.
            this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate()
            {
                percent.Text = "";
                percent.Visibility = Visibility.Hidden;
                img.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,./Photo/message/Loadfail.png"));
            }), System.Windows.Threading.DispatcherPriority.Send);
        }
        /// <summary>
        /// 控件加载时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                string fileName = SmallField_Url.Substring(SmallField_Url.LastIndexOf("/") + 1, SmallField_Url.Length - SmallField_Url.LastIndexOf("/") - 1);
                string cacheDir = Global.ResourceDir + @"ImageCach\";
                smallFilename = cacheDir + "small\\" + fileName;
                if (!IsInsideFolder(smallFilename, cacheDir + "small\\"))
                {
                    Global.log.Error("视频展示图片路径无效:" + fileName);
                    LoadFail();
                    return;
                }
                // An empty cached file counts as missing and is downloaded again.
                if (File.Exists(smallFilename) && Global.file_size(smallFilename) > 0)
                {
                    img.Source = Global.GetImageSource(smallFilename, -1, -1);
                    percent.Visibility = Visibility.Hidden;
                }
                else
                {
                    img.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,./Photo/message/Loading.png"));
                    percent.Text = "0%";
                    //在加载图片的时候
                    Task.Run(async delegate
                    {
                        await BeginToLoad();
                    });
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("视频展示图片加载异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 判断文件路径是否位于指定目录之下
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string fullPath = Path.GetFullPath(path);
            string baseDir = Path.GetFullPath(folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves "..", so the name "..\x.jpg" lands outside the small folder and
            // is rejected. The length check also rejects an empty name, whose path equals the
            // folder itself. The match ignores case.
            return fullPath.Length > baseDir.Length && fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
