using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using renrovia.MyUserControl;

namespace renrovia
{
    /// <summary>
    /// The UI half of Global: pages, windows, the services typed with classes that use pages,
    /// Init() and the window and image helpers. The non-UI half is Global.cs.
    /// </summary>
    public partial class Global
    {
        #region 服务
        public static XMPPClinet XMPPClient;
        public static MyMessageHandler MessageHandler;
        public static LinphoneLibrary.LinphoneManager LinphoneManager;
        public static AvaterManager AvaterManager;
        public static RemoteManager RemoteManager;
        public static ConfManager ConfManager;
        #endregion

        #region 页面和窗口
        public static MainWindow MainWindow;
        public static MainPage MainPage;
        public static LoginPage LoginPage;
        public static ContactPage ContactPage;
        public static DialPage DialPage;
        public static AppStorePage AppStorePage;
        public static MessageCenterPage MessageCenterPage;
        public static ChatPage CurChatPage;
        /// <summary>
        /// One-to-one chats are keyed by bare account, rooms by full room JID.
        /// </summary>
        public static Dictionary<string, ChatPage> ChatPageDic;
        public static ConfigWindow configWindow;
        public static AppShowListWindow appShowWindow;
        public static WebStageWindow WebStage;
        /// <summary>
        /// The pages AppShowListWindow has navigated through and their titles; the last one is shown.
        /// </summary>
        public static Dictionary<Page, string> controls;
        public static CompanyContactUI CurrentContactData;
        public static ClipImage CurClipImage;
        public static ImageSource gbitmap;
        /// <summary>
        /// Where the company-directory download reports a failed sync (SetTitle).
        /// </summary>
        public static MainWindow DownLoadForm;
        #endregion

        /// <summary>
        /// MainWindow calls this first: creates the services, the pages and the resource folders.
        /// </summary>
        public static void Init()
        {
            foreach (string dir in new string[] { "avaterImage", "ImageCach\\small", "ImageCach\\big" })
            {
                try
                {
                    Directory.CreateDirectory(ResourceDir + dir);
                }
                catch (Exception ex)
                {
                    log.Error("create resource dir failed,the reason is:" + ex.Message);
                }
            }

            XMPPClient = new XMPPClinet();
            MessageHandler = new MyMessageHandler();
            MessageHandler.init();
            LinphoneManager = new LinphoneLibrary.LinphoneManager();
            AvaterManager = new AvaterManager();
            RemoteManager = new RemoteManager();
            ConfManager = new ConfManager();

            ChatPageDic = new Dictionary<string, ChatPage>();
            controls = new Dictionary<Page, string>();
            CurClipImage = new ClipImage();
            gbitmap = AvaterManager.GetDefaultAvater();

            LoginPage = new LoginPage();
            ContactPage = new ContactPage();
            DialPage = new DialPage();
            AppStorePage = new AppStorePage();
            MessageCenterPage = new MessageCenterPage();
            MainPage = new MainPage();
            DownLoadForm = MainWindow;
        }

        #region Win32
        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16;
        private const int WS_CAPTION = 0x00C00000;
        private const int WS_MINIMIZEBOX = 0x00020000;
        private const int WS_SYSMENU = 0x00080000;
        #endregion

        #region 窗口
        /// <summary>
        /// Takes the caption off a WindowStyle=None window while keeping the system menu and the
        /// minimise box, so the taskbar button still minimises and restores it.
        /// </summary>
        public static void SetWindowNoBorder(IntPtr hwnd)
        {
            int style = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, (style & ~WS_CAPTION) | WS_SYSMENU | WS_MINIMIZEBOX);
        }

        public static void FlashMyWindow(bool flash)
        {
            if (MainWindow != null)
            {
                MainWindow.FlashMyWindow(flash);
            }
        }

        /// <summary>
        /// Opens the address in the default browser, or through the shell when none is found.
        /// </summary>
        public static void StartWBrowser(string url)
        {
            try
            {
                string browser = DefaultWebBrowserFilePath();
                if (!string.IsNullOrEmpty(browser) && File.Exists(browser))
                {
                    Process.Start(browser, url);
                }
                else
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                log.Error("StartWBrowser failed:" + ex.Message);
            }
        }

        /// <summary>
        /// Opens a web app as AppStorePage does: the account placeholder is replaced, then "in"
        /// shows it in the main page's web area and anything else in the browser.
        /// </summary>
        public static void OpenApp(string url, string browser)
        {
            if (string.IsNullOrEmpty(url)) return;
            if (url.IndexOf(replaceKey) >= 0)
            {
                string str = "{\"mobile\":\"" + CurrentUserName + "\",\"password\":\"" + CurrentPassword + "\",\"entercode\":\"" + CurrentEnterCode + "\"}";
                url = url.Replace(replaceKey, AESEncode(str));
            }
            if (browser == "in")
            {
                CefWebBrowser web = new CefWebBrowser(url);
                MainPage.webGrid.Visibility = Visibility.Visible;
                MainPage.webGrid.Children.Clear();
                MainPage.webGrid.Children.Add(web);
            }
            else
            {
                StartWBrowser(url);
            }
        }
        #endregion

        #region 图片和画刷
        /// <summary>
        /// Loads a picture file fully into memory (the file stays free) and freezes it, so it can
        /// be used from any thread. A width or height of -1 keeps the picture's own size.
        /// </summary>
        public static BitmapImage GetImageSource(string path, int width, int height)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(File.ReadAllBytes(path));
                if (width > 0) image.DecodePixelWidth = width;
                if (height > 0) image.DecodePixelHeight = height;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                log.Error("GetImageSource failed:" + ex.Message);
                return null;
            }
        }

        public static BitmapImage GetImageSource(string path)
        {
            return GetImageSource(path, -1, -1);
        }

        public static BitmapImage InitImage(string path)
        {
            return GetImageSource(path, -1, -1);
        }

        /// <summary>
        /// Writes src scaled to w x h into dst. type is the upper-case format name ("JPEG",
        /// "PNG", ...); quality (0-100) applies to formats that take it.
        /// </summary>
        public static bool CompressImage(string src, string dst, double h, double w, string type, int quality)
        {
            try
            {
                using (System.Drawing.Image source = System.Drawing.Image.FromFile(src))
                using (System.Drawing.Bitmap target = new System.Drawing.Bitmap(source, Math.Max(1, (int)w), Math.Max(1, (int)h)))
                {
                    ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                    ImageCodecInfo codec = codecs.FirstOrDefault(c => string.Equals(c.FormatDescription, type, StringComparison.OrdinalIgnoreCase))
                        ?? codecs.First(c => c.FormatDescription == "JPEG");
                    EncoderParameters parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                    target.Save(dst, codec, parameters);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("CompressImage failed:" + ex.Message);
                return false;
            }
        }

        public static SolidColorBrush GetSolidColorBrush(string color)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        }

        /// <summary>
        /// The vertical scroll bar inside a list's template (null before the list is laid out).
        /// </summary>
        public static ScrollBar GetVerticalScrollBar(DependencyObject element)
        {
            ScrollBar bar = element as ScrollBar;
            if (bar != null && bar.Orientation == Orientation.Vertical) return bar;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                bar = GetVerticalScrollBar(VisualTreeHelper.GetChild(element, i));
                if (bar != null) return bar;
            }
            return null;
        }
        #endregion
    }
}
