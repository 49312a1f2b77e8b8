/*
 * Shows one chat image, either read straight from a local path or downloaded into a cache folder,
 * and offers save-as and copy-to-clipboard actions from its context menu. UserControl_Loaded picks
 * the source: a local file is shown at once, a cached file is reused if it is non-empty, and
 * otherwise a loading picture and spinner are shown while BeginToLoad downloads on a pool thread.
 * The download writes to CurrentFilename and hands display back to the Dispatcher. Any failure
 * goes through LoadFail, which shows a failure image, deletes the partial file and sets loadfail,
 * and SaveImg later reads that flag. IsFile, IsMySelf, Uri and Filename must be set before Loaded
 * fires.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
namespace renrovia.MyUserControl
{
    /// <summary>
    /// AddImgUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class AddImgUserControl : UserControl
    {
        private bool _isMySelf = false;
        private bool _isFile = false;
        /// <summary>
        /// Set in UserControl_Loaded. BeginToLoad writes the download here, LoadFail deletes it,
        /// and the clipboard action reads it.
        /// </summary>
        string CurrentFilename = string.Empty;//当前图片文件名

        public AddImgUserControl()
        {
            InitializeComponent();
        }

        public bool IsMySelf
        {
            get { return this._isMySelf; }
            set { this._isMySelf = value; }
        }

        public string CurrentName { get; set; }
        /// <summary>
        /// Either a local path (when IsFile is true) or a download address. Its last segment after
        /// '/' or '\' names the cache file, e.g. "a/b/pic.jpg" gives "pic.jpg".
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// 自己发送的图片在缓存目录中的文件名
        /// </summary>
        public string Filename { get; set; }
        /// <summary>
        /// 是否为本地文件，默认为false，在本地文件打开时设置为True
        /// </summary>
        public bool IsFile
        {
            get { return this._isFile; }
            set { this._isFile = value; }
        }

        /// <summary>
        /// Runs on a pool thread started by UserControl_Loaded. It sends a GET with a 5000 ms
        /// timeout, streams the body into the cache file, then decodes and shows the file on the UI
        /// thread.
        /// </summary>
        private async Task BeginToLoad()
        {
            Stream responseStream = null;
            FileStream fs = null;
            try
            {
                // FileMode.Create truncates any earlier content, so a failed attempt can leave an
                // empty file. LoadFail deletes it, and Loaded's size > 0 check also skips such a
                // file.
                fs = new FileStream(this.CurrentFilename, FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite);
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(this.Uri);
                webRequest.ContentType = "text/plain";
                webRequest.Proxy = new WebProxy();
                webRequest.Accept = "text/plain";
                webRequest.Method = "GET";
                webRequest.Timeout = 5000;
                using (HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse)
                {
                    if (webResponse == null)
                    {
                        fs.Dispose();
                        LoadFail();
                        return;
                    }
                    responseStream = webResponse.GetResponseStream();
                    if (responseStream == null)
                    {
                        fs.Dispose();
                        LoadFail();
                        return;
                    }
                    // Copies in 1024-byte chunks until Read returns 0, which marks the end of the
                    // response body.
                    int r = 0;
                    byte[] buff = new byte[1024];
                    r = responseStream.Read(buff, 0, 1024);
                    while (r > 0)
                    {
                        fs.Write(buff, 0, r);
                        r = responseStream.Read(buff, 0, 1024);
                    }
                }
                // The file is closed before the UI callback so that all written bytes are flushed
                // before Global.GetImageSource reads the same path.
                responseStream.Close();
                responseStream.Dispose();
                fs.Close();
                fs.Dispose();
                webRequest.Abort();
                // Controls can only be touched on their own Dispatcher thread, so the display work
                // is queued there.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                {
                    this.tip.Visibility = System.Windows.Visibility.Collapsed;
                    this.wait.Stop();
                    this.wait.Visibility = System.Windows.Visibility.Hidden;
                    BitmapImage image = Global.GetImageSource(this.CurrentFilename, -1, -1);
                    // Uniform scales down an image that exceeds the control in either dimension;
                    // None keeps smaller images at natural size. For example, 800x600 in a 400x300
                    // control gives Uniform, while 100x80 gives None.
                    this.pic.Stretch = ((image.Height > this.ActualHeight) || (image.Width > this.ActualWidth)) ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.None;
                    this.pic.Source = image;
                }), DispatcherPriority.Input);
            }
            catch (Exception ex)
            {
                Global.log.Error("load message pic failed,the reason is:" + ex.Message);
                if (fs != null)
                    fs.Dispose();
                LoadFail();
            }
        }

        /// <summary>
        /// Set only by LoadFail. SaveImg reads it to decide whether to fetch the image again.
        /// </summary>
        bool loadfail = false;
        /// <summary>
        /// Can be called from the pool thread, so all work is marshalled to the Dispatcher at Send,
        /// its highest priority. Deleting the cache file lets a later load start over.
        /// </summary>
        private void LoadFail()
        {
            this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
            {
                try
                {
                    this.tip.Visibility = Visibility.Collapsed;
                    this.wait.Stop();
                    this.wait.Visibility = Visibility.Hidden;
                    this.loadfail = true;
                    this.pic.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/picFail.png"));
                    if (!string.IsNullOrEmpty(this.CurrentFilename))
                    {
                        File.Delete(this.CurrentFilename);
                    }
                }
                catch (Exception ex)
                {
                    Global.log.Error("图片下载失败：" + ex.Message);
                }
            }), DispatcherPriority.Send);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A local path that does not exist leaves the image empty, with no spinner and no
                // failure image.
                if (this.IsFile == true)//如果为本地文件加载，直接添加进grid。
                {
                    if (System.IO.File.Exists(this.Uri))
                    {
                        this.CurrentFilename = this.Uri;
                        BitmapImage img = Global.InitImage(this.Uri);
                        this.pic.Stretch = ((img.Height > this.ActualHeight) || (img.Width > this.ActualWidth)) ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.None;
                        this.pic.Source = img;
                    }
                }
                else
                {
                    // Configures the spinner only on the download path; the local-file branch
                    // never shows it.
                    this.wait.SetPointSize(7);
                    this.wait.SetRotatePoint((double)-10, (double)-20);
                    //如果是专点图片，则加载本地，如果没有，则创建本地文件，显示正在加载图片提示，后台开始下载，下载完成之后把正在下载提示关掉。
                    string filePath = Global.ResourceDir;
                    string filename = string.Empty;
                    // '/' is checked first, so it wins over '\' when both appear. With neither
                    // separator, filename stays empty and the cache path ends in the folder
                    // itself.
                    if (this.Uri.Contains('/'))
                        filename = this.Uri.Substring(this.Uri.LastIndexOf("/") + 1, (this.Uri.Length - this.Uri.LastIndexOf("/") - 1));
                    else if (this.Uri.Contains("\\"))
                        filename = this.Uri.Substring(this.Uri.LastIndexOf('\\') + 1, (this.Uri.Length - this.Uri.LastIndexOf('\\') - 1));
                    filePath += "ImageCach\\";
                    this.CurrentFilename = filePath + "big\\" + filename;
                    //自己发送的图片，使用Filename。
                    if (this.IsMySelf == true)
                    {
                        this.CurrentFilename = filePath + "big\\" + this.Filename;
                    }
                    // An empty leftover from a failed download counts as missing, so it is
                    // downloaded again.
                    if (System.IO.File.Exists(this.CurrentFilename) && Global.file_size(this.CurrentFilename) > 0)
                    {
                        BitmapImage img = Global.InitImage(this.CurrentFilename);
                        this.pic.Stretch = ((img.Height > this.ActualHeight) || (img.Width > this.ActualWidth)) ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.None;
                        this.pic.Source = img;
                    }
                    else
                    {
                        //显示加载图片
                        BitmapImage image2 = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/Loading.png"));
                        this.pic.Stretch = ((image2.Height > this.ActualHeight) || (image2.Width > this.ActualWidth)) ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.None;
                        this.pic.Source = image2;
                        this.wait.Visibility = System.Windows.Visibility.Visible;
                        this.wait.Active();
                        this.tip.Visibility = Visibility.Visible;
                        // The task is not awaited, so Loaded returns at once and the UI stays
                        // responsive while the download runs.
                        Task.Run(() => { BeginToLoad(); });
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("load photoView window failed,the reason is:" + ex.Message);
                LoadFail();
            }
        }

        /// <summary>
        /// The source path is rebuilt from the Uri's last segment, not from CurrentFilename, and
        /// the dialog suggests that name as the default.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)//另存为
        {
            try
            {
                string sourFile = string.Empty;
                if (string.IsNullOrEmpty(Uri))
                    return;
                string filename = string.Empty;
                if (this.Uri.Contains('/'))
                    filename = Uri.Substring(Uri.LastIndexOf('/') + 1, (Uri.Length - Uri.LastIndexOf('/') - 1));
                else if (this.Uri.Contains("\\"))
                    filename = Uri.Substring(Uri.LastIndexOf('\\') + 1, (Uri.Length - Uri.LastIndexOf('\\') - 1));
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Title = System.Windows.Application.Current.FindResource("Btn_SavaAs").ToString();// "另存为...";
                saveFileDialog.Filter = "image files|*.jpg;*.jpeg;*.png;*.bmp";
                saveFileDialog.FileName = filename;
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    sourFile = Global.ResourceDir + "ImageCach\\big\\" + filename;
                    // For a local Uri that is not yet cached, the file is first copied into the
                    // cache so that SaveImg always copies from the cache path.
                    if (!File.Exists(sourFile) && File.Exists(Uri))
                    {
                        File.Copy(Uri, sourFile, true);
                    }
                    string newFile = saveFileDialog.FileName;
                    SaveImg(sourFile, newFile);
                }
            }
            catch (Exception err)
            {
                Global.log.Error("MenuItem_Click异常1：" + err.Message);
            }
        }
        /// <summary>
        /// If the source is missing after a failed load, it downloads from Uri straight to newPath
        /// in the background. Otherwise it copies with overwrite; a missing source without loadfail
        /// makes File.Copy throw, which is logged.
        /// </summary>
        void SaveImg(string oldPath, string newPath)
        {
            try
            {
                if (!File.Exists(oldPath) && this.loadfail == true)
                {
                    Task.Run(async () =>
                    {
                        Global.LoadFlie(newPath, new Uri(this.Uri));
                    });
                }
                else
                {
                    File.Copy(oldPath, newPath, true);
                }
            }
            catch (Exception err)
            {
                Global.log.Error("SaveImg异常1：" + err.Message);
            }
        }
        /// <summary>
        /// Loads the displayed file through System.Drawing and puts it on the clipboard in Bitmap
        /// format. The false argument means the data is not kept after the application exits.
        /// </summary>
        private void MenuItem_Click_1(object sender, RoutedEventArgs e)//复制到剪贴板
        {
            try
            {
                System.Drawing.Image img = System.Drawing.Image.FromFile(this.CurrentFilename);
                DataObject dataObj = new DataObject(DataFormats.Bitmap, img);
                Clipboard.SetDataObject(dataObj, false);   
            }
            catch(Exception err)
            {
                Global.log.Error("copy view window image error：" + err.Message);
            }
        }
    }
}
