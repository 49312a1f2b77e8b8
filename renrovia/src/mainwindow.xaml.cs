/*
 * Hosts the app's single borderless main window and drives its life cycle: on load it starts the
 * global services, a 500 ms timer that pumps the call manager, an update check and the
 * screen-capture hotkeys, then shows the login page. LoadInfo switches the window to the resizable
 * 900×600 main layout after login, and ChangeAccount tears the per-user services down and returns
 * to the 430×330 login layout. The Islogin and IsMaxWin flags set by those paths decide whether
 * WndProc turns mouse positions near the edges into resize hit-test codes. WndProc also receives
 * the registered hotkeys and opens the capture form. StartNotify and StopNotify blink and restore
 * the tray icon through the shared _isNotify flag.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ScreenCapture;
using System.Windows.Interop;
using System.Drawing;
using System.Windows.Threading;
using System.Diagnostics;
using renrovia.BaseClass;
using System.Runtime.InteropServices;

namespace renrovia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 message asking which part of the window lies under the cursor; WndProc answers it
        /// to give the borderless window resize edges.
        /// </summary>
        private const int WM_NCHITTEST = 0x0084;
        /// <summary>
        /// Win32 hit-test codes; WndProc returns only the corner and edge codes, cast to IntPtr.
        /// </summary>
        public enum HitTest
        {
            HTERROR = (-2),
            HTTRANSPARENT = (-1),
            HTNOWHERE = 0,
            HTCLIENT = 1,
            HTCAPTION = 2,
            HTSYSMENU = 3,
            HTGROWBOX = 4,
            HTSIZE = HTGROWBOX,
            HTMENU = 5,
            HTHSCROLL = 6,
            HTVSCROLL = 7,
            HTMINBUTTON = 8,
            HTMAXBUTTON = 9,
            HTLEFT = 10,
            HTRIGHT = 11,
            HTTOP = 12,
            HTTOPLEFT = 13,
            HTTOPRIGHT = 14,
            HTBOTTOM = 15,
            HTBOTTOMLEFT = 16,
            HTBOTTOMRIGHT = 17,
            HTBORDER = 18,
            HTREDUCE = HTMINBUTTON,
            HTZOOM = HTMAXBUTTON,
            HTSIZEFIRST = HTLEFT,
            HTSIZELAST = HTBOTTOMRIGHT,
            HTOBJECT = 19,
            HTCLOSE = 20,
            HTHELP = 21,
        }


        /// <summary>
        /// Win32 FlashWindow: with bInvert true it toggles the caption and taskbar highlight once;
        /// with false it returns it to its normal state.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool FlashWindow(IntPtr hWnd, bool bInvert);

        /// <summary>
        /// True while the window fills the work area. BtnMax flips it, and WndProc ignores edge
        /// resizing while it is set.
        /// </summary>
        public bool IsMaxWin = false;
        /// <summary>
        /// True only between LoadInfo and ChangeAccount. WndProc reports resize edges only in this
        /// state, so the small login window cannot be resized.
        /// </summary>
        private bool Islogin = false;
        private WindowInteropHelper MainWindowHandle;
        /// <summary>
        /// Relative to _path. The constructor replaces it to match the tray icon; StopNotify and
        /// ThreadProc load the blinking icon from _path + this value.
        /// </summary>
        private string _iconPath = "Photo/icon/quadatec.ico";
        
        /// <summary>
        /// Runs on the UI thread, so each tick's Iterator call happens there every 500 ms once
        /// Window_Loaded_1 starts it.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private string _path = AppDomain.CurrentDomain.BaseDirectory; 
        private SetHotKey setform;
        public ChatPage chatPage;
        
        #region 边框阴影
        /// <summary>
        /// Hit-test band sizes, compared directly with Left/Top. Corners are 12 units square,
        /// straight edges are 6 units deep, and each is inset 1 unit from the outer bound.
        /// </summary>
        private readonly int WidthCorner = 12;
        private readonly int ThicknessTransparentBorder = 1;
        private readonly int ThicknessBorder = 6;
        private System.Windows.Point PointMouse = new System.Windows.Point();
        #endregion
        public MainWindow()
        {
            InitializeComponent(); 
            // Picks the window icon and the matching tray-icon file per build variant. With no
            // matching case, the initial path and the icon from markup stay.
            switch(Global.AppVersion)
            {
                case Global.CompanyVersion.CYMERA:
                    this.Icon = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/icon/quadatec.ico"));
                    this._iconPath = "Photo/icon/quadatec.ico";
                    break;
                case Global.CompanyVersion.OBNORIO:
                    this.Icon = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/icon/privafen.ico"));
                    this._iconPath = "Photo/icon/privafen.ico";
                    break;
                case Global.CompanyVersion.CallaZo:
                    this.Icon = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/icon/CallaZo.ico"));
                    this._iconPath = "Photo/icon/CallaZo.ico";
                    break;
                case Global.CompanyVersion.WELLERA:
                    this.Icon = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/icon/midanex.ico"));
                    this._iconPath = "Photo/icon/midanex.ico";
                    break;
            }
            this.Activated += new EventHandler(MainWindow_Activated);
            this.GotFocus += new RoutedEventHandler(MainWindow_GotFocus);           
            this.StateChanged += new EventHandler(MainWindow_StateChanged);
            // Clears the gestures of the static BrowseBack command so keyboard shortcuts cannot
            // navigate pageFrame back, e.g. from the main page to the login page. The collection
            // is process-wide.
            NavigationCommands.BrowseBack.InputGestures.Clear();
        }   
        
        #region 窗体控制
        /// <summary>
        /// Leaving the minimized state counts as the user noticing, so the tray blink stops.
        /// </summary>
        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Minimized)
            {
                StopNotify();
            }
        }

        private void TimerOut(object sender, EventArgs e)
        {
            Global.LinphoneManager.Iterator();
        }

        /// <summary>
        /// Startup order matters. Global.Init runs before the XMPP and call managers are
        /// initialised, and the interop handle must exist before the borderless style and hotkeys
        /// are applied. If any step throws, the rest is skipped and only a log entry remains.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {  
               // Log setup runs off the UI thread so startup does not wait on it. The login
               // operation record is written even if initialisation failed.
               System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        Global.log.InitBaseInfo();
                    }
                    catch (Exception ex)
                    {                        
                        Global.log.Info("初始化日志错误" + ex.StackTrace);
                    }
                    Global.log.OperationInfo(1, "10001", 0, "", "/login", null);
                });
                 
                Global.isIEWbrowser = Global.DefaultWebBrowserFilePath();
                //设置最大连接数
                System.Net.ServicePointManager.DefaultConnectionLimit = 128;  
                Global.MainWindow = this;
                this.MainWindowHandle = new WindowInteropHelper(this);
                // Uses the handle that exists once the window is loaded.
                Global.SetWindowNoBorder(this.MainWindowHandle.Handle);
                Global.Init();
                Global.XMPPClient.Init();
                Global.LinphoneManager.InitManager();
             
                // The update check runs on a pool thread. CheckUpdate marshals back to the
                // dispatcher itself before showing any window.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    CheckUpdate();
                });

                Global.SQLiteClient.InitAvater();
                Global.AvaterManager.Init();
              
                ExpressionManager.Init();
              
                // Drives Global.LinphoneManager.Iterator twice a second for the whole session,
                // login screen included.
                timer.Interval = TimeSpan.FromMilliseconds(500);
                timer.Tick += new EventHandler(TimerOut);
                timer.Start();
              
                pageFrame.Navigate(Global.LoginPage);
              
                SetCutScreenShortcuts();
            }
            catch (System.Exception ex)
            {
                Global.log.Error("window loaded failed,the reason is:" + ex.Message);
            }
        }
        
        //设置截屏快捷键--传统快捷键
        public void SetCutScreenShortcuts()
        {
            try
            {
                IntPtr hWnd = new WindowInteropHelper(this).Handle;
                System.Windows.Interop.HwndSourceHook hook = new System.Windows.Interop.HwndSourceHook(WndProc);

                // Removes the hook before adding it, so a repeated call re-attaches WndProc to
                // this window's message stream.
                System.Windows.Interop.HwndSource.FromHwnd(hWnd).RemoveHook(hook);
                System.Windows.Interop.HwndSource.FromHwnd(hWnd).AddHook(hook);

                uint fsModifiers = 0x0003;

                // Global.CutScreen false selects rectangle capture, true selects full-screen
                // capture.
                if (!Global.CutScreen)
                {//截取矩形                   
                    HotKey.UnregisterHotKey(hWnd, 101);
                    HotKey.RegisterHotKey(hWnd, 100, fsModifiers, Properties.Settings.Default.HotKey);
                }
                else
                {//截取整屏                    
                    HotKey.UnregisterHotKey(hWnd, 100);
                    HotKey.RegisterHotKey(hWnd, 101, fsModifiers, Properties.Settings.Default.ZHotKey);
                }
            }
            catch(System.Exception ex)
            {
                Global.log.Error("截屏快捷键设置异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Only a positive isUpdate opens the update dialog. Zero or less does nothing, and a
        /// failed request is only logged.
        /// </summary>
        private async Task CheckUpdate()
        {
            try
            {
                var arg = await Global.HttpClient.CheckUpdate();
                if (arg.isUpdate > 0)
                {
                    // The check may finish on a pool thread, so the modal dialog is created
                    // through the dispatcher at Send priority.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
                    {
                        new UpdateWindow()
                        {
                            URL = arg.url,
                            Version = arg.UpdateVersion,
                            Desc = arg.UpdateDesc
                        }.ShowDialog();
                    }));
                }
            }
            catch (System.Exception ex)
            {
                Global.log.Error("check update failed, the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// Safe to call from any thread: the FlashWindow call is queued on the UI thread at Input
        /// priority. Pass true to invert the highlight and false to restore it.
        /// </summary>
        public async Task FlashMyWindow(bool flash)
        {           
            try
            {
                // The null-coalescing assignment just stores the lambda in dk, so the delegate
                // type matches what BeginInvoke expects.
                ThreadDelegate dk = null;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, dk ?? (dk = () =>
                {                   
                    FlashWindow(MainWindowHandle.Handle, flash);
                }));               
            }
            catch (System.Exception ex)
            {
                Global.log.Error("FlashMyWindow failed, the reason is:" + ex.Message);
            }
        }
        /// <summary>
        /// Runs after login. It hides the login page, shows the maximize button, and shifts
        /// minimize left by one button width (31 → 62) to make room. It then centers a 900×600
        /// window in the work area, e.g. a 1920×1040 area gives Left 510 and Top 220.
        /// </summary>
        public void LoadInfo()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send,new Action(()=>
            {
                Global.LoginPage.Visibility = System.Windows.Visibility.Hidden;
                // The window starts half transparent before the "start" storyboard runs.
                this.Opacity = 0.5;
                this.btnMax.Visibility = System.Windows.Visibility.Visible;
                this.btnMax.Margin = new Thickness(0, 0, 31, 0);
                this.btnMin.Margin = new Thickness(0, 0, 62, 0);
                this.Top = (System.Windows.SystemParameters.WorkArea.Height - 600) / 2;
                this.Left = (System.Windows.SystemParameters.WorkArea.Width - 900) / 2;
                this.txt_load.Visibility = System.Windows.Visibility.Visible; 
                pageFrame.Navigate(Global.MainPage);

                this.Height = 600;
                this.Width = 900;

                Storyboard storyboard = (Storyboard)this.Resources["start"];
                // The animations name their targets (TargetName): Begin(this) resolves them in this window.
                storyboard.Begin(this);
               
                this.txt_load.Visibility = System.Windows.Visibility.Hidden;
                // Turns on edge resizing in WndProc.
                this.Islogin = true;
            }));
        }

        /// <summary>
        /// Shows a company-directory download message in the main page's wait text; called from
        /// the download task.
        /// </summary>
        public void SetTitle(string text)
        {
            // BeginInvoke lets the download task return at once; the text is set later on the UI
            // thread.
            this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
            {
                Global.MainPage.tipText.Text = text;
            }));
        }

        /// <summary>
        /// Takes an activation URI and joins the video conference room it names, but only while
        /// XMPP is connected. The room is the text after "roomid=" (7 characters) up to the last
        /// '/'. If that slash comes before the room id, the end of the string is used instead. For
        /// example, "…roomid=abc/x" gives "abc", and so does "…roomid=abc".
        /// </summary>
        public void WebProcess(string arg)
        {
            if (arg.StartsWith("quadatec://"))
            {
                int startpos = arg.IndexOf("roomid=");
                int endpos = arg.LastIndexOf("/");
                if (endpos <= startpos)
                {
                    endpos = arg.Length;
                }
                string roomname = arg.Substring(startpos + 7, endpos - startpos - 7);
                if (Global.XMPPClient.IsConnected)
                {
                    string room = roomname;
                    // A bare room name gets the conference domain appended; a name that already
                    // has '@' is used as is.
                    if (room.IndexOf("@") < 0)
                    {
                        room += "@conference.im.chat.example";
                    } 
                    Global.MainPage.AutoAcceptVideoConf(room);
                }
            }
        }

        /// <summary>
        /// Logs the user out without closing the app. Page and client teardown runs first, then the
        /// message handler and local database are shut down in that order. After that the window
        /// returns to the 430×330 login layout, e.g. centered at Left 745 and Top 355 on a
        /// 1920×1040 work area.
        /// </summary>
        public async Task ChangeAccount()
        {
            try
            {
                // Each page may be null if the user never opened it; only existing pages are
                // uninitialised.
                if (Global.ContactPage != null) Global.ContactPage.UnInit();
                if (Global.CurChatPage != null) Global.CurChatPage.UnInit();
                if (Global.MessageCenterPage != null) Global.MessageCenterPage.UnInit();                
                if (Global.AppStorePage != null) Global.AppStorePage.UnInit();
                if (Global.MainPage != null) await Global.MainPage.UnInit();
                if (Global.XMPPClient != null) Global.XMPPClient.Close();

                await Global.MessageHandler.Uninit();
                await Global.SQLiteClient.UnInit();
                this.Height =330;
                this.Width =430;
                this.Left = (System.Windows.SystemParameters.WorkArea.Width - this.Width) / 2;
                this.Top = (System.Windows.SystemParameters.WorkArea.Height - this.Height) / 2;
                this.pageFrame.Navigate(Global.LoginPage);
                Global.Login_state = false;
                // The directory sync state belongs to the user who logged out.
                Global.LastCompanyContactUpdateTime = "0";
                // Also reset so the next login starts its loading from scratch.
                Global.reloadAgain = false;
                // The login size is not resizable from the edges (WndProc).
                this.Islogin = false;
                // Reverses LoadInfo: the maximize button is hidden again and minimize moves back
                // into its slot (62 → 31).
                this.btnMax.Visibility = System.Windows.Visibility.Hidden;
                this.btnMin.Margin = new Thickness(0, 0, 31, 0);
                await Global.LoginPage.UnInit();                
            }
            catch (System.Exception ex)
            {
                Global.log.Error("log out failed,the reason is:" + ex.Message);
            }
        }

        /// <summary>
        /// Every close of the window passes through here, including Close from the tray menu.
        /// Cancelling the prompt sets e.Cancel and keeps the window open; OK closes the local
        /// database before the window goes.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                //弹出信息窗口                    
                string titleText = Application.Current.Resources["Tip_Title"].ToString();
                string exiInfo = Application.Current.Resources["ConfirmExit"].ToString();
                if (MessageBox.Show(exiInfo + Global.APPTitle + "?", titleText, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    Global.SQLiteClient.UnInit();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            catch(System.Exception ex)
            {
                Global.log.Error("退出异常：" + ex.Message);
            }
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Close raises Closing, so the exit prompt in Window_Closing_1 still appears.
            this.Close();
        }

        private void MenuItem2_Click_2(object sender, RoutedEventArgs e)
        {
            this.setform = new SetHotKey();
            this.setform.Show();
        }
        #endregion

        #region  截图功能
        /// <summary>
        /// Kept so a hotkey pressed while a capture is already open reuses it instead of starting a
        /// second one.
        /// </summary>
        private FrmCapture m_frmCapture;
        /// <summary>
        /// Starts a capture whose result goes to SendImg. The main window is minimized first when
        /// the CutHideMainwindow setting reads "true" in any letter case. A new capture form is
        /// created only if none exists or the last one was disposed; otherwise the call does
        /// nothing.
        /// </summary>
        public void NewCutScreen(OnSendScreenImg SendImg)//截图并发送
        {
            if (Global.CutHideMainwindow.ToLower() == "true")
            {
                this.WindowState = WindowState.Minimized;
            }
            if (this.m_frmCapture == null || this.m_frmCapture.IsDisposed)
            {
                m_frmCapture = new FrmCapture();
                //SendImg方法的注册
                this.m_frmCapture.onSendImg += SendImg;
                this.m_frmCapture.Show();
                this.m_frmCapture.Activate();
                Global.log.OperationInfo(1, "252015", 0, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/CutScreen", null);
            }
        }  

        /// <summary>
        /// Hooked to the window's message stream. It handles the Win32 hotkey message (0x0312,
        /// whose wParam is the id registered in SetCutScreenShortcuts) and non-client hit testing.
        /// Every other message is left unhandled and returns zero.
        /// </summary>
        protected IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0312:
                    ProcessHotkey(wParam);
                    break;
                case WM_NCHITTEST:
                    // lParam holds screen coordinates: the low word is X and the high word is Y.
                    // Corners are tested before edges, so a point in both counts as a corner. With
                    // Left 100 and Top 50, the top-left corner covers X in (101, 113] and Y in
                    // (51, 63], and the left edge covers X in (101, 107]. A point matching no band
                    // falls through, so Windows does its own hit testing.
                    if (Islogin && !IsMaxWin)
                    {
                        PointMouse.X = (Int32)lParam & 0xFFFF;
                        PointMouse.Y = (Int32)lParam >> 16;
                        //左上角
                        if (PointMouse.X > Left + ThicknessTransparentBorder && PointMouse.X <= Left + ThicknessTransparentBorder + WidthCorner && PointMouse.Y > Top + ThicknessTransparentBorder && PointMouse.Y <= Top + ThicknessTransparentBorder + WidthCorner)
                        {
                            handled = true;
                            return new IntPtr((int)HitTest.HTTOPLEFT);
                        }
                        //左下角
                        if (PointMouse.X > Left + ThicknessTransparentBorder && PointMouse.X <= Left + ThicknessTransparentBorder + WidthCorner && PointMouse.Y < Top + ActualHeight - ThicknessTransparentBorder && PointMouse.Y >= Top + ActualHeight - ThicknessTransparentBorder - WidthCorner)
                        {
                            handled = true;
                            return new IntPtr((int)HitTest.HTBOTTOMLEFT);
                        }
                        //右上角
                        if (PointMouse.X < Left + ActualWidth - ThicknessTransparentBorder && PointMouse.X >= Left + ActualWidth - ThicknessTransparentBorder - WidthCorner && PointMouse.Y > Top + ThicknessTransparentBorder && PointMouse.Y <= Top + ThicknessTransparentBorder + WidthCorner)
                        {
                            handled = true;
                            return new IntPtr((int)HitTest.HTTOPRIGHT);
                        }
                        //右下角
                        if (PointMouse.X < Left + ActualWidth - ThicknessTransparentBorder && PointMouse.X >= Left + ActualWidth - ThicknessTransparentBorder - WidthCorner && PointMouse.Y < Top + ActualHeight - ThicknessTransparentBorder && PointMouse.Y >= Top + ActualHeight - ThicknessTransparentBorder - WidthCorner)
                        {
                            handled = true;
                            return new IntPtr((int)HitTest.HTBOTTOMRIGHT);
                        }
                        //左边
                        if (PointMouse.X > Left + ThicknessTransparentBorder && PointMouse.X <= Left + ThicknessTransparentBorder + ThicknessBorder && PointMouse.Y > Top + ThicknessTransparentBorder && PointMouse.Y < Top + ActualHeight - ThicknessTransparentBorder)
                        {
                            handled = true;
                            return new IntPtr((int)HitTest.HTLEFT);
                        }
                        //右边
                        if (PointMouse.X < Left + ActualWidth - ThicknessTransparentBorder && PointMouse.X >= Left + ActualWidth - ThicknessTransparentBorder - ThicknessBorder && PointMouse.Y > Top + ThicknessTransparentBorder && PointMouse.Y < Top + ActualHeight - ThicknessTransparentBorder)
                        {
                            handled = true;
                            return new IntPtr((int)HitTest.HTRIGHT);
                        }
                        //上边
                        if (PointMouse.X > Left + ThicknessTransparentBorder && PointMouse.X < Left + ActualWidth - ThicknessTransparentBorder && PointMouse.Y > Top + ThicknessTransparentBorder && PointMouse.Y <= Top + ThicknessTransparentBorder + ThicknessBorder)
                        {
                            handled = true;
                            return new IntPtr((int)HitTest.HTTOP);
                        }
                        //下边
                        if (PointMouse.X > Left + ThicknessTransparentBorder && PointMouse.X < Left + ActualWidth - ThicknessTransparentBorder && PointMouse.Y < Top + ActualHeight - ThicknessTransparentBorder && PointMouse.Y >= Top + ActualHeight - ThicknessTransparentBorder - ThicknessBorder)
                        {
                            handled = true;
                            return new IntPtr((int)HitTest.HTBOTTOM);
                        }
                        // Inside the window but in no resize band: leave handled false so default
                        // processing decides.
                        break;
                    }
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Ids 100 and 101 both start the same capture; the rectangle or full-screen choice only
        /// affects which key was registered. Nothing happens if the current chat page returns no
        /// send function.
        /// </summary>
        private void ProcessHotkey(IntPtr wParam)
        { 
            try
            {
                string wParams = wParam.ToString();
                OnSendScreenImg sendFun = null;
                switch (wParams)
                {
                    case "100":
                    case "101":
                       sendFun = Global.CurChatPage.get_send_img_fun();
                       if (sendFun != null)
                       {
                           this.NewCutScreen(sendFun);
                       }
                        break;
                }                 
            }
            catch (System.Exception ex)
            {
                Global.log.Error("操作快捷键异常：" + ex.Message);
            }
        }
        #endregion
        
        #region 标题栏闪动
        /// <summary>
        /// Activation and focus both mean the user is looking at the window, so the tray blink
        /// stops.
        /// </summary>
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            this.StopNotify();
        }
        private void MainWindow_GotFocus(object sender, EventArgs e)
        {
            this.StopNotify();
        }
        /// <summary>
        /// Restores the normal tray icon and clears _isNotify, which ends the ThreadProc loop
        /// within one 500 ms step. It does nothing when no blink is running.
        /// </summary>
        public void StopNotify()
        {
            if (_isNotify && this.trayIcon != null)
            {
                this.trayIcon.Icon = new System.Drawing.Icon(this._path + this._iconPath);               
                this._isNotify = false;               
            }
        }

        bool _isNotify = false;
        /// <summary>
        /// Blinks only while the window is minimized or inactive. The flag is checked and set on
        /// the UI thread through Invoke, so repeated calls start at most one blinking thread until
        /// StopNotify clears it.
        /// </summary>
        public void StartNotify()
        {
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                if (this.WindowState == System.Windows.WindowState.Minimized || !this.IsActive)
                {
                    if (!_isNotify)
                    {
                        _isNotify = true;
                        System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadProc));
                        t.Start();
                    }
                }
            }));          
        }

        /// <summary>
        /// Swaps the tray icon between the app icon and a blank icon every 500 ms while _isNotify
        /// stays true, so each icon shows for half a second.
        /// </summary>
        public void ThreadProc()
        {
            int flag = 0;
            while (_isNotify == true)
            {
                if (this.trayIcon != null)
                {
                    if (flag == 0)
                    {
                        this.trayIcon.Icon = new System.Drawing.Icon(this._path + this._iconPath);
                        flag = 1;
                    }
                    else
                    {
                        this.trayIcon.Icon = new System.Drawing.Icon(this._path + "Photo//icon//blank.ico");
                        flag = 0;
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Callable from any thread. It restores a minimized window and then activates it;
        /// activation also triggers StopNotify.
        /// </summary>
        public void ShowWindow()
        {
            try
            {
                ThreadDelegate dk = null;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, dk ?? (dk = () =>
                {
                    if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Normal;
                    }
                    this.Activate();
                }));
            }
            catch (System.Exception ex)
            {
                Global.log.Error("主窗体显示异常：" + ex.Message);
            }
        }
        #endregion
        #region 标题栏按钮事件
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// Once logged in, the close button asks for confirmation unless NotExitTip is set, and
        /// Cancel keeps the app running. After confirming, NotShowInTaskBar hides the window to the
        /// tray instead of exiting. Before login it exits directly and logs the operation.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (Global.Login_state)
            {
                if (!Global.NotExitTip && ExitTipWindow.ShowMessageBox() != MessageBoxResult.OK)
                {
                    return;
                }
                else//退出应用
                {
                    if (Global.NotShowInTaskBar)
                    {
                        this.WindowState = System.Windows.WindowState.Minimized;
                        this.ShowInTaskbar = false;
                    }
                    else
                    {
                        this.WindClosed();
                    }
                }
            }
            else
            {
                this.WindClosed();
                Global.log.OperationInfo(1, "10002", 0, "", "/login", null);
            }
        }

        /// <summary>
        /// Shuts down the main page, local database and XMPP connection, disposes the tray icon,
        /// and then ends the application.
        /// </summary>
        public void WindClosed()
        {
            try
            {
                Global.MainPage.UnInit();
                Global.SQLiteClient.UnInit();
                Global.XMPPClient.Close();
                trayIcon.Dispose();
                Application.Current.Shutdown();
            }
            catch (System.Exception ex)
            {
                Global.log.Error("退出异常："+ex.Message);
            }
        }
        private void btnMax_Click(object sender, RoutedEventArgs e)//窗体最大化或窗体还原
        {
            this.BtnMax();
        }
        /// <summary>
        /// Toggles between filling the work area at (0,0) and a centered 900×600 window. The button
        /// style and tooltip change to match, and IsMaxWin flips last, which also switches
        /// WndProc's edge resizing off or back on.
        /// </summary>
        public void BtnMax()//窗体最大化或窗体还原
        {
            if (!IsMaxWin)
            {
                this.Height = System.Windows.SystemParameters.WorkArea.Height;
                this.Width = System.Windows.SystemParameters.WorkArea.Width;
                this.Top = 0;
                this.Left = 0;
                this.btnMax.Style = this.Resources["btnMaxButton"] as Style;
                this.btnMax.ToolTip = "向下还原";
            }
            else
            {
                this.Height = 600;
                this.Width = 900;
                this.Left = (System.Windows.SystemParameters.WorkArea.Width - this.Width) / 2;
                this.Top = (System.Windows.SystemParameters.WorkArea.Height - this.Height) / 2;
                this.btnMax.Style = this.Resources["btnHFButton"] as Style;
                this.btnMax.ToolTip = "最大化";
            }
            IsMaxWin = !IsMaxWin;
        }
        #endregion        
        /// <summary>
        /// Attaches WndProc as soon as the window handle exists, so hit testing works from the
        /// first frame.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(new HwndSourceHook(WndProc));
            }
        }
    }
}
