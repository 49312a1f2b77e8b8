/*
 * Shows one file attachment in a chat and drives its transfer. When the control loads, a file the
 * user sent is named from its local path, sized and uploaded on a background task. On success, the
 * returned server path is wrapped in a message string and handed to the chat page of the current
 * account. A received file is looked for under the Files folder of the sending account and shown
 * as downloaded, failed or not yet downloaded. Download and reload stream FileURL into
 * fileSavePath, which Loaded sets and which the open, reveal and reload actions all share.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Timers;
using System.Net;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// SendFileControl.xaml 的交互逻辑
    /// </summary>
    public partial class SendFileControl : UserControl
    {
        /// <summary>
        /// Bindable copy of the displayed file name, holding only the part after the last
        /// backslash; bindings in the XAML reach it because DataContext is this control.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(SendFileControl));
        /// <summary>
        /// Path that is opened and redownloaded: the original local path for a sent file, the copy
        /// under the Files folder of SendAccount for a received one. It stays empty until Loaded
        /// runs.
        /// </summary>
        private string fileSavePath = string.Empty;
        /// <summary>
        /// Name part of Filename for a sent file; the upload and the local copy both use it.
        /// </summary>
        private string fileName = string.Empty;
        private bool _isMySelf;
        public SendFileControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }
        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }
        public string ID { get; set; } 
        /// <summary>
        /// Length in bytes. For a received file the caller must set it before Loaded, because it is
        /// displayed and compared with the length of any local copy.
        /// </summary>
        public double Size { get; set; }
        public string FileURL { get; set; }
        /// <summary>
        /// Raw input: a full local path when IsMySelf is true, otherwise the sender's file name.
        /// </summary>
        public string Filename { get; set; }
        public string CurAccount { get; set; }
        /// <summary>
        /// The status code recognises only "Incoming" and "Outing"; any other value leaves the
        /// status text unchanged.
        /// </summary>
        public string Direction { get; set; }
        public bool IsMySelf
        {
            get
            {
                return _isMySelf;
            }
            set
            {
                _isMySelf = value;
            }
        }
        public string SendAccount { get; set; }
        /// <summary>
        /// IsMySelf chooses between the sent path and the received path, so IsMySelf, Filename,
        /// Size, SendAccount and Direction must be set before the control loads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {

                //如果当前文件为自己发送的
                if (IsMySelf)
                {
                    try
                    {
                        fileSavePath = Filename;
                        // Keeps the text after the last backslash: "C:\a\b.txt" gives LastIndexOf
                        // 4 and Substring(5, 5) = "b.txt". With no backslash, LastIndexOf is -1
                        // and the whole string is kept.
                        fileName = Filename.Substring(Filename.LastIndexOf("\\") + 1, Filename.Length - Filename.LastIndexOf("\\") - 1);
                        filename.Text = fileName;
                        FileName = fileName;
                        AddAvater(fileSavePath);
                        // FileShare.ReadWrite lets the length be read even while another program
                        // has the file open for writing.
                        using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            Size = fs.Length;
                            fs.Close();
                        }
                        openorload.Text = Application.Current.FindResource("Btn_openFile").ToString();
                    }
                    catch (Exception)
                    {
                        // A failure above, such as a missing file, leaves the size at 0, which
                        // shows as "(0 B)", and the upload below is still started.
                        Size = 0;
                    }
                    SetSize(Size);
                    WaitVisible();
                    // The upload is not awaited, so Loaded returns while the spinner turns;
                    // BeginToUpLoad reaches the controls through the Dispatcher.
                    Task.Run(async () =>
                    {
                        await BeginToUpLoad();
                    });
                }
                //如果不是自己发送的文件
                else
                {
                    filename.Text = Filename;
                    FileName = Filename;
                    SetSize(Size);
                    //判断文件是否存在
                    string fileDir = Global.ResourceDir + "Files\\" + SendAccount;
                    // Path.GetFileName drops any directory part of the sender's name, so the copy
                    // lands directly in the account folder.
                    fileSavePath = fileDir + "\\" + Path.GetFileName(Filename);
                    if (!Directory.Exists(fileDir))
                    {
                        Directory.CreateDirectory(fileDir);
                    }
                    // The text after the last dot, lower-cased: "Report.XLSX" gives "xlsx".
                    string fileextension = fileSavePath.Substring(fileSavePath.LastIndexOf(".") + 1).ToLower();
                    if (File.Exists(fileSavePath))
                    {
                        double tmpSize = 0;
                        openorload.Text = Application.Current.FindResource("Btn_openFile").ToString();
                        using (FileStream fs = new FileStream(fileSavePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            tmpSize = fs.Length;
                            fs.Close();
                        }
                        // The file is marked downloaded first, and the size check below may then
                        // overwrite that status for an incoming file.
                        SetState();
                        // An exact byte-length match with Size is the only test of whether an
                        // earlier download finished.
                        if (tmpSize == Size)
                        {
                            AddAvater(fileSavePath);
                        }
                        else
                        {
                            if (this.Direction == "Incoming")
                            {
                                state.Text = Application.Current.Resources["DownloadFailStatus"].ToString();
                                reload.Visibility = Visibility.Visible;
                                avater.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/filefail.png"));
                            }
                            else
                            {
                                AddAvater(fileSavePath);
                            }
                        }
                    }
                    else
                    {
                        //添加Btn可下载，隐藏正在下载
                        state.Text = Application.Current.Resources["NotDownload"].ToString();
                        openorload.Text = Application.Current.Resources["Download"].ToString();
                        // There is no local file yet, so the icon comes from the extension rather
                        // than from the file's contents.
                        Avater(fileextension);
                    }
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Status after a completed transfer: blank for outgoing files, and "Downloaded" with the
        /// reload button hidden for incoming ones.
        /// </summary>
        private void SetState()
        {
            if (this.Direction == "Outing")
            {
                state.Text = "";
            }
            else if (this.Direction == "Incoming")
            {
                state.Text = Application.Current.Resources["Downloaded"].ToString();
                reload.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Uploads the whole file. On success it keeps a copy in the account folder and asks the
        /// chat page to send a message that points at the upload. It runs off the UI thread, so
        /// every access to a control goes through the Dispatcher.
        /// </summary>
        private async Task BeginToUpLoad()
        {
            try
            {
                string url = string.Empty;
                using (FileStream fileToUpload = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] myByteFile = GetBytes(fileToUpload);
                    url = await Global.HttpClient.RequestUploadFile(fileName, myByteFile);
                }
                // Only a non-empty returned path that starts with "group" counts as success; any
                // other result just hides the spinner.
                if (!string.IsNullOrEmpty(url) && url.StartsWith("group"))
                {
                    string dirPath = Global.ResourceDir + @"Files\" + SendAccount;
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    string filePath = dirPath + @"\" + fileName;
                    // The copy is made only if no file of that name is already there. It lets the
                    // reveal action, which looks in this folder, find sent files too.
                    if (!File.Exists(filePath))
                    {
                        File.Copy(Filename, filePath, true);
                    }
                    this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                    {
                        wait.Stop();
                        waitGrid.Visibility = Visibility.Hidden;
                        // The message is the fixed prefix followed by url, name and size fields
                        // separated by "|||"; Size uses default double formatting, such as 2048.
                        var messageText = "m1_extend_msg@@@cymera-quadatec@@@v1.0|||type=8|||url=" + url + "|||name=" + this.fileName + "|||size=" + Size + "";
                        // If no chat page is registered for CurAccount, the upload still completes
                        // but no message is sent.
                        if (Global.ChatPageDic.ContainsKey(this.CurAccount))
                        {
                            Global.ChatPageDic[this.CurAccount].SendMessage(this.ID, messageText);
                        }
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        wait.Stop();
                        waitGrid.Visibility = Visibility.Hidden;
                    }));
                }
            }
            catch (Exception ex)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    wait.Stop();
                    waitGrid.Visibility = Visibility.Hidden;
                }));
                Global.log.Error("上传文件异常：" + ex.Message);
            }
        }
        /// <summary>
        /// 文件上传：重发操作
        /// </summary>
        /// <returns></returns>
        public async Task ReUploadFiles()
        {
            // Shows the spinner and starts the same upload again on a background task. The
            // returned task completes without waiting for the upload.
            try
            {
                WaitVisible();
                Task.Run(async () =>
                {
                    await BeginToUpLoad();
                });
            }
            catch (Exception e)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    wait.Stop();
                    waitGrid.Visibility = Visibility.Hidden;
                }));
                Global.log.Error("重新上传文件异常：" + e.Message);
            }
        }
        /// <summary>
        /// Must run on the UI thread; it shows and starts the white spinner overlay that
        /// BeginToUpLoad later stops.
        /// </summary>
        private void WaitVisible()
        {
            waitGrid.Visibility = Visibility.Visible;
            wait.setForground(Brushes.White);
            wait.SetPointSize(3);
            wait.SetRotatePoint(-5, -10);
            wait.Active();
        }
        /// <summary>
        /// Downloads FileURL into path in chunks of 100 KB and reports progress as a percentage.
        /// Despite async, it blocks on GetResponse and Read, so callers start it on a thread pool
        /// task.
        /// </summary>
        private async Task BeginToLoad(string path)
        {
            string loadPath = path;
            HttpWebRequest _request;
            HttpWebResponse _response;
            try
            {

                _request = (HttpWebRequest)WebRequest.Create(FileURL);
                _request.Proxy = new WebProxy();
                _request.Method = "GET";
                _request.Timeout = 10000;

                double totalRead = 0;
                double totalSize = 0;
                using (_response = _request.GetResponse() as HttpWebResponse)
                {
                    // ContentLength from the response headers is the expected total, used both for
                    // progress and for the completion check.
                    totalSize = _response.ContentLength;
                    //获取下载文件的Stream
                    using (Stream stream = _response.GetResponseStream())
                    {
                        //定义一个byte数组bytes，存储文件流信息
                        //count是每次从文件流中读到的文件个数
                        //totalRead是当前已读取的总大小
                        int count = 0;
                        byte[] bytes = new byte[1024 * 100];

                        //创建下载文件的FileStream
                        using (FileStream fs = new FileStream(loadPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {

                            while (true)
                            {
                                //每次从文件流中读文件
                                count = stream.Read(bytes, 0, bytes.Length);
                                totalRead += count;
                                //如果读到的文件数为0的话，下载完成，跳出
                                if (count == 0) { break; }
                                // Percent of the bytes received: 512000 of 1024000 gives 50, shown
                                // as "50%".
                                double value = (totalRead / totalSize) * 100;
                                // Invoke waits for the UI thread, so each chunk's progress is
                                // displayed before that chunk is written.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    state.Text = ((int)value).ToString() + "%";
                                }));
                                fs.Write(bytes, 0, count);
                            }
                        }
                    }
                }
                _request.Abort();
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                 {
                     // The download counts as complete only when the bytes read equal
                     // ContentLength; otherwise the failure status, reload button and failure icon
                     // are shown.
                     if (totalRead == totalSize)
                     {
                         SetState();
                         AddAvater(loadPath);
                     }
                     else
                     {
                         state.Text = Application.Current.Resources["DownloadFailStatus"].ToString();
                         reload.Visibility = Visibility.Visible;
                         avater.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/filefail.png"));
                     }
                 }), System.Windows.Threading.DispatcherPriority.Input);
            }
            catch (Exception e)
            {
                // Timeouts, network errors and files that cannot be created all end here.
                Global.log.Error("load message pic failed,the reason is:" + e.Message);
                LoadFail();
            }
        }
        /// <summary>
        /// Status for a download that threw: incoming files show the failure text and the reload
        /// button, outgoing ones a blank status, and the icon stays as it was. Send priority runs
        /// this ahead of other pending dispatcher work.
        /// </summary>
        private void LoadFail()
        {
            this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
            {
                if (this.Direction == "Outing")
                {
                    state.Text = "";
                }
                else if (this.Direction == "Incoming")
                {
                    //添加Btn可重新下载
                    state.Text = Application.Current.Resources["DownloadFailStatus"].ToString();
                    reload.Visibility = Visibility.Visible;
                }
            }), System.Windows.Threading.DispatcherPriority.Send);
        }
        /// <summary>
        /// 将文件流转换成byte
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        private byte[] GetBytes(FileStream fileStream)
        {
            // Fills a buffer as long as the stream, reading at most 2048 bytes at a time until
            // Read returns 0. A 5000-byte file is read as 2048, 2048 and 904 bytes, and then a
            // request for 0 bytes returns 0.
            int offset = 0;

            byte[] buffer = new byte[fileStream.Length];
            int count = (int)fileStream.Length - offset;

            if (count > 2048)
            {
                count = 2048;
            }
            int read = fileStream.Read(buffer, offset, count);

            while (read > 0)
            {
                offset = offset + read;
                count = (int)fileStream.Length - offset;
                if (count > 2048)
                {
                    count = 2048;
                }
                read = fileStream.Read(buffer, offset, count);
            }
            return buffer;
        }
        /// <summary>
        /// 设置显示文件大小
        /// </summary>
        /// <param name="tmpSize"></param>
        private void SetSize(double tmpSize)
        {
            // Divides by 1024 at most twice and truncates: 1536000 bytes becomes 1500 KB, then
            // about 1.46 MB, shown as "(1 MB)".
            string unit = " B";
            if (tmpSize / 1024 >= 1)
            {
                tmpSize = tmpSize / 1024;
                unit = " KB";
            }

            if (tmpSize / 1024 >= 1)
            {
                tmpSize = tmpSize / 1024;
                unit = " MB";
            }
            //显示：文件大小
            filesize.Text = "(" + ((long)tmpSize) + unit + ")";
        }
        /// <summary>
        /// 判断文件类型，显示文件头像
        /// </summary>
        /// <param name="path"></param>
        private void AddAvater(string path)
        {
            // Image types preview the file itself through Global.InitImage; every other type gets
            // a fixed icon chosen by extension.
            string fileextension = path.Substring(path.LastIndexOf(".") + 1).ToLower();
            try
            {
                if (fileextension == "jpg" || fileextension == "jpeg" || fileextension == "png" || fileextension == "ico" || fileextension == "bmp")
                {
                    avater.Source = Global.InitImage(path);
                }
                else
                {
                    Avater(fileextension);
                }
            }
            catch (Exception e)
            {
                Global.log.Error("显示图像异常:" + e.Message);
            }
        }

        /// <summary>
        /// 判断文件类型，显示文件头像
        /// </summary>
        /// <param name="type"></param>
        private void Avater(string type)
        {
            // Icons are loaded from Photo/message relative to the application's site of origin;
            // any extension not listed, such as pptx, gets other.png.
            if (type == "xls" || type == "xlsx")
            {
                avater.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/excel.png"));
            }
            else if (type == "doc" || type == "docx")
            {
                avater.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/word.png"));
            }
            else if (type == "exe")
            {
                avater.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/exe.png"));
            }
            else if (type == "ppt")
            {
                avater.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/ppt.png"));
            }
            else if (type == "zip" || type == "rar")
            {
                avater.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/zip.png"));
            }
            else
            {
                avater.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/other.png"));
            }
        }

        private void openfiles_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens Explorer with the file selected, using the account folder and the displayed
            // name; a sent file is found there through the copy that BeginToUpLoad makes.
            System.Diagnostics.Process.Start("Explorer.exe", "/select,\"" + Global.ResourceDir + "Files\\" + SendAccount + "\\" + filename.Text + "\"");
        }
        private void openorload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // While its label is the Download resource, the button downloads; it is relabelled
                // to open before the download starts.
                if (openorload.Text == Application.Current.Resources["Download"].ToString())
                {
                    openorload.Text = Application.Current.FindResource("Btn_openFile").ToString();
                    reload_MouseLeftButtonDown(null, null);
                }
                else
                {
                    // An incoming file opens only once its status reads Downloaded, so a transfer
                    // that is running or has failed is not opened.
                    if (this.Direction == "Incoming" && state.Text != Application.Current.Resources["Downloaded"].ToString())
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(fileSavePath))
                    {
                      
                        System.Diagnostics.Process.Start(fileSavePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("文件打开异常：" + ex.Message);
            }
        }

        private void reload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Any existing copy, complete or partial, is deleted and the type icon restored
                // before the new download.
                if (File.Exists(fileSavePath))
                {
                    File.Delete(fileSavePath);
                }
                string fileextension = fileSavePath.Substring(fileSavePath.LastIndexOf(".") + 1).ToLower();
                Avater(fileextension);
                // The reload button hides at once, and a failed download shows it again.
                Task.Run(async () =>
                {
                    await BeginToLoad(fileSavePath);
                });
                reload.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Global.log.Error("重新下载异常：" + ex.Message);
            }
        }
    }
}
