/*
 * Displays one chat image as a thumbnail and either uploads it (when IsMySelf is true, from the
 * local file in Filename) or downloads its thumbnail from SmallImageURL into a local cache. On
 * Loaded, the own-image path computes a display size, shows the file, and starts a background
 * upload that compresses a thumbnail, uploads the thumbnail and then the original, and posts a
 * file message to the chat page for CurAccount. The received-image path reuses a cached thumbnail
 * or downloads it with a percentage label. Background work runs on thread-pool tasks and reaches
 * the UI only through Dispatcher.BeginInvoke. Menu handlers save or copy the image using the
 * small\ and big\ cache folders under dir.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Windows.Media.Imaging;

namespace renrovia.MyUserControl
{
    public partial class NormalImageUIControl : UserControl
    {
        /// <summary>
        /// Bytes downloaded so far and the response Content-Length; BeginToLoad divides one by the
        /// other for the percentage label.
        /// </summary>
        private double totalRead;
        private double totalSize;
        /// <summary>
        /// Display size computed by GetImgInfo; PressImg also passes it to Global.CompressImage as
        /// the thumbnail's target size.
        /// </summary>
        private double dstHeight;
        private double dstWidth;
        /// <summary>
        /// Cache root: thumbnails go under small\ and originals under big\, both named by file name
        /// only.
        /// </summary>
        private string dir = Global.ResourceDir + @"ImageCach\";
        private string smallFilename = string.Empty;
        private string bigFilename = string.Empty;
        /// <summary>
        /// Full local path of the image being sent, copied from Filename before GetImgInfo cuts
        /// Filename down to a bare name.
        /// </summary>
        private string sendFilename = string.Empty;
        /// <summary>
        /// Divisor from the original pixel width to a 100-pixel display width; stays 1 unless a
        /// wider image sets it. GetRate also scales its size threshold by it.
        /// </summary>
        private double sizeRate = 1d;

        public string ID { get; set; }
        public double Size { get; set; }
        public string SmallImageURL { get; set; }
        public string BigImageURL { get; set; }
        public string Filename { get; set; }
        public string CurAccount { get; set; }

        private bool _isMySelf;
        /// <summary>
        /// True when the control shows an image the user is sending from a local file; false when
        /// it shows a received image known only by URLs.
        /// </summary>
        public bool IsMySelf 
        {
            get { return _isMySelf; }
            set { _isMySelf = value; }
        }

        public NormalImageUIControl()
        {
            InitializeComponent();
        }

        //放大
        private void UserControl_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opened modally, so ShowDialog blocks until the viewer closes. For own images
                // BigImageURL holds a local cache path set in UserControl_Loaded_1.
                ViewWindow vw = new ViewWindow();
                vw.Width = 1024;
                vw.Height = 600;
                vw.IsMySelf = this.IsMySelf;
                vw.Filename = this.Filename;
                vw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                vw.Init("image", BigImageURL);
                vw.ShowDialog();
            }
            catch (Exception ex)
            {
                Global.log.Error("展示图片异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Downloads the thumbnail at SmallImageURL into smallFilename in 1024-byte chunks on a
        /// thread-pool task started by LoadPic, updating the percentage label as it goes and
        /// showing the saved file when done; any error ends in LoadFail.
        /// </summary>
        private async System.Threading.Tasks.Task BeginToLoad()
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(SmallImageURL);
                // Assigns a WebProxy with no address, so the request does not go through the
                // default system proxy.
                req.Proxy = new WebProxy();
                req.Method = "GET";
                req.Timeout = 10000;
                using (HttpWebResponse res = req.GetResponse() as HttpWebResponse)
                {
                    if (res == null)
                    {
                        LoadFail();
                        return;
                    }
                    totalSize = res.ContentLength;
                    using (Stream stream = res.GetResponseStream())
                    {
                        if (stream == null)
                        {
                            LoadFail();
                            return;
                        }
                        int read = 0;
                        byte[] chunk = new byte[1024];

                        // The first chunk is read before the cache file is created; an empty body
                        // still leaves an empty file behind.
                        read = stream.Read(chunk, 0, 1024);
                        using (FileStream fs = new FileStream(smallFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            while (read > 0)
                            {
                                totalRead = totalRead + read;
                                // One progress update is queued per chunk at Input priority. The
                                // delegate reads the shared fields when it runs, so it can show a
                                // later total. Example: 10240 of 51200 bytes gives 20%.
                                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                                {
                                    double percentage = (totalRead / totalSize) * 100;
                                    percent.Text = ((int)percentage).ToString() + "%";
                                }), System.Windows.Threading.DispatcherPriority.Input, null);
                                fs.Write(chunk, 0, read);
                                read = stream.Read(chunk, 0, 1024);
                            }
                        }
                    }
                }
                req.Abort();
                // Queued only after every stream is closed, so the image is decoded from the
                // complete file.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                {
                    percent.Text = "";
                    percent.Visibility = System.Windows.Visibility.Hidden;
                    img.Source = Global.GetImageSource(smallFilename, -1, -1);
                }), System.Windows.Threading.DispatcherPriority.Input, null);                
            }
            catch (Exception ex)
            {
                Global.log.Error("NormalImageUI pic failed,the reason is:" + ex.Message);
                // Timeouts (10000 ms), HTTP errors and file errors all end here with the failure
                // image.
                LoadFail();
            }
        }

        private void LoadFail()
        {
            // Send priority is above the Input priority of the progress updates, so this runs
            // ahead of any still queued.
            this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
            {
                percent.Text = "";
                percent.Visibility = System.Windows.Visibility.Hidden;
                img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/Loadfail.png"));
            }), System.Windows.Threading.DispatcherPriority.Send, null);
        }

        private void UploadFail()
        {
            // Undoes what UpLoadImg set up (spinner and overlay) and tells the user the upload
            // failed.
            this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
            {
                wait.Stop();
                waitGrid.Visibility = System.Windows.Visibility.Hidden;
                MyMessageBox.Show("上传图片异常，请检测网络！", "", "");
            }));
        }

        //里面是线程，如果在这里调用UI控件，要用dispatch否则就报错
        private async System.Threading.Tasks.Task BeginToUpLoad()
        {
            try
            {
                string smallid = null;
                string bigid = null;
                long filesize = 0;
                FileStream fileStream = new FileStream(sendFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                
                try
                {
                    filesize = fileStream.Length;
                    // PressImg only reads the stream's Length, so the position is still 0 when
                    // GetBytes reads it later.
                    bool rs = PressImg(fileStream);
                    if (!rs)
                    {
                        fileStream.Close();
                        fileStream.Dispose();
                        UploadFail();
                        return;
                    }
                    // The thumbnail is uploaded first, then the original, both under the same
                    // Filename.
                    FileStream smallStream = new FileStream(smallFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    try
                    {
                        smallStream.Seek(0, SeekOrigin.Begin);
                        byte[] smallInfo = GetBytes(smallStream); 
                        smallid = await Global.HttpClient.RequestUploadFile(Filename, smallInfo);                       
                    }
                    finally
                    {
                        if (smallStream != null)
                        {
                            smallStream.Dispose();
                        }
                    }
                    byte[] info = GetBytes(fileStream);
                    bigid = await Global.HttpClient.RequestUploadFile(Filename, info);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                    }
                }
                // Posted after both uploads finish; UI controls are touched only inside this
                // delegate.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                {
                    wait.Stop();
                    waitGrid.Visibility = System.Windows.Visibility.Hidden;
                    // Only a double failure stops the send; if just one id is empty, the message
                    // still goes out with that field empty.
                    if (string.IsNullOrEmpty(smallid) && string.IsNullOrEmpty(bigid))
                    {
                        MyMessageBox.Show("上传图片异常，请检测网络！", "", "");
                        return;
                    }
                    // filesize is the byte length of the original file, not of the thumbnail.
                    string text = "m1_file_msg@@@cymera-quadatec@@@v1.0|||fileid=" + bigid + "|||smallfileid=" + smallid + "|||filename=iphone_image_file|||filesize=" + filesize.ToString() + "|||filetype=pic";
                    if (Global.ChatPageDic.ContainsKey(CurAccount))
                    {
                        Global.ChatPageDic[CurAccount].SendMessage(ID, text);
                    }
                }));
                // Removing the thumbnail makes PressImg compress again on the next upload. After
                // an exception the file stays, and ReUpload reuses it.
                if (File.Exists(smallFilename))
                {
                    File.Delete(smallFilename);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("上传图像异常：" + ex.Message);
                UploadFail();
            }
        }

        /// <summary>
        /// 读取一个文件
        /// </summary>
        /// <param name="fileStream"></param>
        /// <returns></returns>
        private byte[] GetBytes(FileStream fileStream)
        {
            // Fills a buffer sized to the whole stream in reads of at most 2048 bytes, writing
            // from index 0, until Read returns 0.
            int offset = 0;//偏移量
            byte[] buffer = new byte[fileStream.Length];
            //计算一个读取大小,每次读取2048
            int count = (int)fileStream.Length - offset;
            if (count > 2048)
            {
                count = 2048;
            }
            // Example: 5000 bytes are read as 2048, 2048 and 904; the next count is 0, Read
            // returns 0 and the loop ends.
            int read = fileStream.Read(buffer, offset, count);
            while (read > 0)
            {
                offset += read;
                //改变读取大小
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
        /// 重新上传图片
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task ReUpload()
        {
            try
            {
                // Repeats the own-image steps of UserControl_Loaded_1 and depends on sendFilename
                // having been set there.
                GetImgInfo();
                NormalImage();
                UpLoadImg();
            }
            catch (Exception ex)
            {
                Global.log.Error("重新上传图片异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 显示图片
        /// </summary>
        private void NormalImage()
        {
            // Width and height were divided by the same sizeRate, so Fill keeps the image's aspect
            // ratio.
            img.Width = dstWidth;
            img.Height = dstHeight;
            img.Stretch = Stretch.Fill;
            img.Source = Global.InitImage(sendFilename);
        }

        /// <summary>
        /// 获取图片信息
        /// </summary>
        private void GetImgInfo()
        {
            // After this Filename is a bare name, so later calls and the menu handlers build cache
            // paths from it directly.
            if (Filename.LastIndexOf("\\") >= 0)
            {
                Filename = Filename.Substring(Filename.LastIndexOf("\\") + 1);
            }
            smallFilename = dir + @"small\" + Filename;
            bigFilename = dir + @"big\" + Filename;
            // Overwrites any earlier cache copy with the same name.
            File.Copy(sendFilename, bigFilename, true);//把原图复制到dir
            BitmapImage tmpImage = Global.GetImageSource(sendFilename, -1, -1);
            // Example: 400×300 pixels gives sizeRate 4 and a 100×75 display; 80×60 keeps sizeRate
            // 1 and shows 80×60.
            if (tmpImage.PixelWidth > 100)
            {
                sizeRate = tmpImage.PixelWidth / 100d;
            }
            dstWidth = tmpImage.PixelWidth / sizeRate;
            dstHeight = tmpImage.PixelHeight;
            dstHeight = dstHeight / sizeRate;
        }

        /// <summary>
        /// 进行图片上传
        /// </summary>
        private void UpLoadImg()
        {
            // Shows the spinner overlay, then starts the upload without awaiting it, so this
            // method returns at once.
            waitGrid.Visibility = System.Windows.Visibility.Visible;
            wait.setForground(Brushes.White);
            wait.SetPointSize(3);
            wait.SetRotatePoint(-5, -10);
            wait.Active();
            System.Threading.Tasks.Task.Run(async () =>
            {
                await BeginToUpLoad();
            });
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsMySelf)
                {
                    // Must run before GetImgInfo, which replaces Filename with its last path
                    // segment.
                    sendFilename = Filename;
                    GetImgInfo();
                    NormalImage();
                    try
                    {
                        // The byte length feeds the size label; if the file can't be opened the
                        // label shows 0.
                        using (FileStream fsTest = new FileStream(sendFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            Size = fsTest.Length;
                            fsTest.Close();
                            fsTest.Dispose();
                        }
                    }
                    catch
                    {
                        Size = 0;
                    }
                    SetSize(Size);
                    UpLoadImg();
                    // From here on the enlarge view opens the local copy in the big cache folder.
                    BigImageURL = bigFilename;
                }
                else
                {
                    // Received images are cached under the last segment of each URL.
                    string smallName = GetNameFromUrl(SmallImageURL);
                    string bigName = GetNameFromUrl(BigImageURL);
                    smallFilename = dir + @"small\" + smallName;
                    bigFilename = dir + @"big\" + bigName;
                    SetSize(Size);
                    // A cached thumbnail is reused only if it is non-empty and decodes; one that
                    // yields null is deleted and downloaded again.
                    if (File.Exists(smallFilename) && Global.file_size(smallFilename) > 0)
                    {
                        var image = Global.GetImageSource(smallFilename, -1, -1);
                        if (image == null)
                        {
                            File.Delete(smallFilename);
                            LoadPic();
                            return;
                        }
                        img.Source = Global.GetImageSource(smallFilename, -1, -1);
                        percent.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        LoadPic();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("聊天框显示图片异常：" + ex.Message);
            }
        }

        private void LoadPic()
        {
            // Shows a placeholder and 0% until BeginToLoad replaces them.
            img.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/Loading.png"));
            percent.Text = "0%";
            System.Threading.Tasks.Task.Run(async () =>
            {
                await BeginToLoad();
            }); 
        }
        #region private method

        /// <summary>
        /// 取地址中最后一段作为文件名
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string GetNameFromUrl(string url)
        {
            // Keeps the text after the last '/' or '\': "a/b/c.jpg" gives "c.jpg". With neither,
            // the index is -1 and the whole string comes back.
            return url.Substring(url.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// 设置文件大小
        /// </summary>
        /// <param name="tmpSize"></param>
        private void SetSize(double tmpSize)
        {
            // Divides by 1024 at most twice. Example: 1536000 gives 1500 KB, then 1.46, shown as
            // "1 MB". Below 1024 bytes the unit comes from the ImageSize resource.
            string unit = Application.Current.FindResource("ImageSize").ToString();
            if ((tmpSize / 1024) >= 1)
            {
                tmpSize = tmpSize / 1024;
                unit = " KB";
            }
            if ((tmpSize / 1024) >= 1)
            {
                tmpSize = tmpSize / 1024;
                unit = " MB";
            }
            size.Text = ((long)tmpSize).ToString() + unit;
        }

        /// <summary>
        /// 压缩图片
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private bool PressImg(FileStream stream)
        {
            // Compresses the cached original into smallFilename only when no thumbnail exists; an
            // existing one counts as success.
            bool tmpFlag = false;
            double tmpQlt = GetRate(stream);
            string picType = GetImgType();
            if (!File.Exists(smallFilename))
            {
                tmpFlag = Global.CompressImage(bigFilename, smallFilename, dstHeight, dstWidth, picType, (int)tmpQlt);
            }
            else
            {
                tmpFlag = true;
            }
            return tmpFlag;
        }

        /// <summary>
        /// 获取质量的比率
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private double GetRate(FileStream stream)
        {
            // Quality is 100 up to 10×sizeRate KB, then shrinks in inverse proportion. Example:
            // 200 KB with sizeRate 4 gives 200/40 = 5, so quality 20.
            double imgSize = stream.Length / 1024d;
            double tmpQlt = 100;
            if (imgSize > 10 * sizeRate)
            {
                tmpQlt = imgSize / (10 * sizeRate);
                tmpQlt = (1 / tmpQlt) * 100;
            }
            return tmpQlt;
        }

        /// <summary>
        /// 获取图片类型
        /// </summary>
        /// <returns></returns>
        private string GetImgType()
        {
            // "photo.jpg" gives "JPEG" and "a.png" gives "PNG"; a name with no dot comes back
            // whole in upper case.
            string type = Filename.Substring(Filename.LastIndexOf(".") + 1).ToUpper();
            if (type == "JPG")
            {
                type = "JPEG";
            }
            return type;
        }

        #endregion

        /// <summary>
        /// 图片另存为
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works out the big-cache path from Filename for own images or from BigImageURL
                // for received ones, then asks where to save.
                string tmpFilename = string.Empty;
                if (IsMySelf)
                {
                    tmpFilename = Filename;
                    // The original is copied into the big subfolder below if it is missing.
                    bigFilename = dir + @"big\" + tmpFilename;
                }
                else
                {
                    tmpFilename = GetNameFromUrl(BigImageURL);
                    bigFilename = dir + @"big\" + tmpFilename;
                }
                System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog();
                save.Title = Application.Current.FindResource("Btn_SavaAs").ToString();
                save.Filter = "image files|*.jpg;*jpeg;*.png;*.bmp";
                save.FileName = tmpFilename;
                if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (IsMySelf && !File.Exists(bigFilename))
                    {
                        File.Copy(sendFilename, bigFilename, true);
                    }
                    string newPath = save.FileName;                  
                    SaveImg(bigFilename, newPath);
                }
            }
            catch(Exception ex)
            {
                Global.log.Error("MenuItem_Click异常：" + ex.Message);
            }
        }

        private void SaveImg(string oldPath, string newPath)
        {
            try
            {
                // With no cached original, Global.LoadFlie is given the target path and
                // BigImageURL on a thread-pool task that is not awaited; otherwise the cached file
                // is copied, overwriting the target.
                if (!File.Exists(oldPath))
                {
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        Global.LoadFlie(newPath, new Uri(BigImageURL));
                    });
                }
                else
                {
                    File.Copy(oldPath, newPath, true);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("SaveImg异常" + ex.Message);
            }
        }

        /// <summary>
        /// 点击复制图片菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string tmpFilename = string.Empty;
                if (IsMySelf)
                {
                    tmpFilename = Filename;
                    bigFilename = dir + @"big\" + tmpFilename;
                }
                else
                {
                    tmpFilename = GetNameFromUrl(BigImageURL);
                    bigFilename = dir + @"big\" + tmpFilename;
                }
                // The clipboard bitmap is built from the thumbnail file, or from the original when
                // the thumbnail is gone. The big image is only passed along as a path and URL.
                System.Drawing.Image originalImage = System.Drawing.Image.FromFile(File.Exists(smallFilename) ? smallFilename : sendFilename);
                // The bitmap is wrapped in a shared DataObject; the cache paths and URLs are kept
                // beside it on Global.CurClipImage.
                Global.CurClipImage.ImageObject = new DataObject(DataFormats.Bitmap, originalImage);
                Global.CurClipImage.SmallImagePath = smallFilename;
                Global.CurClipImage.SmallImageUrl = SmallImageURL;
                Global.CurClipImage.BigImagePath = bigFilename;
                Global.CurClipImage.BigImageUrl = BigImageURL;
                // Passing false leaves the data on the clipboard only while the application is
                // running.
                Clipboard.SetDataObject(Global.CurClipImage.ImageObject, false);
            }
            catch (Exception ex)
            {
                Global.log.Error("copy normal image error：" + ex.Message);
            }
        }
    }
}
