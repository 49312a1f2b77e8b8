/*
 * Lets the user choose a local image, previews it, and uploads a shrunk copy at most 100 pixels
 * wide as Base64. On success, it records the new avatar path for the current user in the avatar
 * dictionary and the SQLite store, and refreshes the main page's avatar. The flow is
 * localPhoto_Click, then init_avater, which sets the paths, the scaled size and flag.
 * submitBtn_Click acts only while flag is true: it compresses the image and passes the copy to
 * BeginToUpLoad. A successful upload and the cancel button both clear flag.
 */
#region namespace

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Interop;
using System.Drawing.Drawing2D;

using System.Windows.Forms;
using System.IO;
#endregion
namespace renrovia.ConfigControl
{
    public partial class UpdateAvaterPage : Page
    {
        public UpdateAvaterPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Full path of the image picked in the dialog; it is both the compression source and the
        /// file copied into the avatar folder.
        /// </summary>
        private string avaterFilename = string.Empty;
        /// <summary>
        /// Destination of the compressed copy; this file, not the original, is what gets uploaded.
        /// </summary>
        private string smallFilename = string.Empty;
        /// <summary>
        /// Path under avaterImage that is stored for the user after a successful upload.
        /// </summary>
        private string databaseFilename = string.Empty;
        private double dstHeight;
        private double dstWidth;
        /// <summary>
        /// Divisor applied to both dimensions so the aspect ratio is kept; it stays 1 for images
        /// 100 pixels wide or less.
        /// </summary>
        private double sizeRate = 1;
        /// <summary>
        /// True once an image has been loaded into the preview; submit refuses to upload while it
        /// is false.
        /// </summary>
        private bool flag = false;
        private void localPhoto_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog imagefileDialog = new OpenFileDialog();
                imagefileDialog.RestoreDirectory = false;
                imagefileDialog.Title = App.Current.Resources["WindTitle"].ToString();
                imagefileDialog.Filter = "image files|*.jpg;*.jpeg;*.png;*.bmp";
                // Cleared before the dialog opens, so a cancelled dialog leaves no path from an
                // earlier choice.
                avaterFilename = string.Empty;
                if (imagefileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    avaterFilename = imagefileDialog.FileName;
                    if (string.IsNullOrEmpty(avaterFilename))
                    {
                        MyMessageBox.Show(App.Current.Resources["Tip_SelectAvater"].ToString());
                        return;
                    }
                    init_avater();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the user sees no message.
                Global.log.Error("头像更新异常：" + ex.Message);
            }
        }
        /// <summary>
        /// Builds the local copy path under ResourceDir\avaterImage and the shrunk upload copy's path
        /// under ResourceDir\ImageCach\small from the chosen file's name and shows the image in the
        /// preview. For a 250x200 image, sizeRate is 2.5, which gives a
        /// scaled size of 100x80.
        /// </summary>
        private void init_avater()
        {
            try
            {
                string strLocalPath = Global.ResourceDir;
                string strFileName = string.Empty;
                // Keeps only the part after the last backslash, so "C:\pics\me.png" gives
                // "me.png". With no backslash the name stays empty and both targets end at the
                // folder.
                if (avaterFilename.LastIndexOf("\\") >= 0)
                    strFileName = avaterFilename.Substring(avaterFilename.LastIndexOf("\\") + 1);
                databaseFilename = strLocalPath + "avaterImage\\" + strFileName;
                smallFilename = strLocalPath + "ImageCach\\small\\" + strFileName;
                BitmapImage imgSource = Global.GetImageSource(avaterFilename, -1, -1);
                // Images no wider than 100 pixels keep rate 1 and are not enlarged, so an 80x60
                // image stays 80x60.
                if (imgSource.PixelWidth > 100)
                    sizeRate = imgSource.PixelWidth / 100.0;
                else
                    sizeRate = 1;
                dstWidth = imgSource.PixelWidth / sizeRate;
                dstHeight = imgSource.PixelHeight;
                dstHeight /= sizeRate;
                avater.ImageSource = imgSource;
                // Set only after the preview succeeded; an exception above leaves flag as it was.
                flag = true;
            }
            catch (Exception ex)
            {
                Global.log.Error("头像上传异常：" + ex.Message);
            }
        }
        /// <summary>
        /// Reads the compressed file whole, refuses it above the size limit, sends its extension
        /// and Base64 content to the server, and on success updates the dictionary, the SQLite
        /// store, the avatar folder and the main page.
        /// </summary>
        private void BeginToUpLoad(string sendFilename)
        {
            try
            {
                double dblFileLen;
                using (FileStream fs = new FileStream(sendFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    dblFileLen = fs.Length;
                    // Integer division truncates, so 21,503 bytes gives 20 and passes, while
                    // 21,504 gives 21 and is refused.
                    int fileSizeKB = (int)dblFileLen / 1024; //获取文件大小（KB）
                    if (fileSizeKB > 20)
                    {
                        MyMessageBox.Show(App.Current.Resources["Tip_upload"].ToString());
                        return;
                    }
                    
                    // Text after the last dot, lowercased, is sent as the file type, so "me.PNG"
                    // gives "png".
                    string fileType = sendFilename.Substring(sendFilename.LastIndexOf(".") + 1);
                    fileType = fileType.ToLower();

                    Byte[] bufByte = new Byte[fs.Length];
                    int iRead = 0;
                    fs.Seek(0, SeekOrigin.Begin);
                    // Reads in chunks of at most 2048 bytes until Read returns 0. Once the buffer
                    // is full, the requested length is 0 and that ends the loop. A 5000-byte file
                    // reads 2048, 2048, 904, then 0.
                    int iLength = (int)fs.Length - iRead;
                    if (iLength > 2048)
                        iLength = 2048;
                    int bytesRead = fs.Read(bufByte, iRead, iLength);
                    while (bytesRead > 0)
                    {
                        iRead += bytesRead;
                        iLength = (int)fs.Length - iRead;
                        if (iLength > 2048)
                            iLength = 2048;
                        bytesRead = fs.Read(bufByte, iRead, iLength);
                    }
                    fs.Close();

                    string data = System.Convert.ToBase64String(bufByte);
                    // Start time for the duration passed to OperationInfo; the third argument is 1
                    // on failure and 0 on success.
                    DateTime st = DateTime.Now;
                    bool bret = Global.HttpClient.RequestUploadAvater(fileType,data);
                    if (!bret)
                    {
                        Global.log.OperationInfo(1, "256008", 1, "/Setting/Photo", "/Setting/Photo", (int)(DateTime.Now - st).TotalMilliseconds);
                        MyMessageBox.Show(App.Current.Resources["Avater_updateFail"].ToString());
                        return;
                    }
                    Global.log.OperationInfo(1, "256008", 0, "/Setting/Photo", "/Setting/Photo", (int)(DateTime.Now - st).TotalMilliseconds);
                    // Cleared so another submit needs a fresh selection.
                    flag = false;
                    MyMessageBox.Show(App.Current.Resources["Avater_updateSucc"].ToString());

                    //更新头像字典
                    if (Global.AvaterManager.LocalAvaterDic.ContainsKey(Global.CurrentUserName))
                        Global.AvaterManager.LocalAvaterDic[Global.CurrentUserName].Path = databaseFilename;
                    else
                        Global.AvaterManager.LocalAvaterDic.Add(Global.CurrentUserName, new AvaterInfo() { Account = Global.CurrentUserName, Path = databaseFilename });
                    //本地数据库更新
                    Global.SQLiteClient.InsertAvater(Global.CurrentUserName, databaseFilename);
                    // Copies the original, not the compressed file, and leaves an existing file of
                    // the same name in place.
                    if (!File.Exists(databaseFilename))
                        File.Copy(avaterFilename, databaseFilename, false);
                    Global.MainPage.UpdateAvater();
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("头像压缩上传异常：" + ex.Message);
            }
        }

        void LoadPhoto()
        {
            avater.ImageSource = Global.AvaterManager.GetAvaterImage(Global.CurrentUserName);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher rather than called directly, so it runs after the Loaded
            // handler has returned.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                LoadPhoto();
            }));
        }

        private void submitBtn_Click(object sender, RoutedEventArgs e)
        {
            if (flag)
            {
                // BeginToUpLoad refuses more than 20 KB, so the picture goes up shrunk to the size
                // init_avater worked out, in its own format.
                string type = avaterFilename.Substring(avaterFilename.LastIndexOf(".") + 1).ToUpper();
                // Height is passed before width. Nothing is uploaded unless CompressImage returns
                // true.
                if (Global.CompressImage(avaterFilename, smallFilename, dstHeight, dstWidth, type, 100))
                {
                    BeginToUpLoad(smallFilename);
                }
            }
            else
            {
                MyMessageBox.Show(App.Current.Resources["SeletAvater"].ToString());
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Also closes the shared settings window that hosts this page and drops the global
            // reference to it.
            flag = false;
            Global.configWindow.Close();
            Global.configWindow = null;
        }
    }
}
