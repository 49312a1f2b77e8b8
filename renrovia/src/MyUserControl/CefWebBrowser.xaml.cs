/*
 * Hosts a CefSharp WPF WebView in MainGrid and covers it with a wait animation until a page
 * finishes loading. When a load completes, it updates the title and the back and forward buttons,
 * hides the wait grid and injects a script that defines PrilalixJSBridge on top of the registered
 * PrilalixJS object. The control is its own request handler. _isClear ties the navigation buttons
 * to the load handler: back and forward set it false so that the next load keeps keyboard focus,
 * and that load sets it true again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

using CefSharp;
using CefSharp.Wpf;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// CefWebBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class CefWebBrowser : UserControl,IRequestHandler
    {
        /// <summary>
        /// Created once in the constructor; every later method assumes it is non-null.
        /// </summary>
        private WebView _view = null;
        /// <summary>
        /// True means the next finished load clears keyboard focus; the back and forward handlers
        /// set it false for one load.
        /// </summary>
        bool _isClear = true;

        public CefWebBrowser(string url)
        {
            InitializeComponent();

            //初始化WebBrowser
            CefSharp.Settings settings = new CefSharp.Settings()
            { 
                //desactivo toda clase de mensaje. 
                LogSeverity = LogSeverity.Disable,
                PackLoadingDisabled = true,
            };

            CEF.Initialize(settings); //初始化CefSharp

            // The spinner is started before the view exists and is stopped only in the
            // load-completed handler.
            this.waitGrid.Visibility = Visibility.Visible;
            this.wait.SetPointSize(8);
            this.wait.SetRotatePoint(-20, -40);
            this.wait.Active();
            this.wait.setForground(Brushes.Black);

            CefSharp.BrowserSettings browserSettings = new CefSharp.BrowserSettings() { ApplicationCacheDisabled = true, PageCacheDisabled = true };
            // Setting RequestHandler to this makes CefSharp call the IRequestHandler methods
            // defined further down.
            this._view = new CefSharp.Wpf.WebView(string.Empty, browserSettings)
            {
                Address = url,
                RequestHandler=this,
                Background = Brushes.White,
            };

            // Registered under the name PrilalixJS, which the script injected after each load
            // calls through runWindowJs.
            this._view.RegisterJsObject("PrilalixJS", new renrovia.BaseClass.PrilalixJS());

            this._view.LoadCompleted += new CefSharp.LoadCompletedEventHandler(_view_LoadCompleted);

            //首页浏览器加入
            this.MainGrid.Children.Insert(0, this._view);
        }

        /// <summary>
        /// 输入法问题
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
        }

        void _view_LoadCompleted(object sender, LoadCompletedEventArgs e)
        {
            // All UI work is queued onto the dispatcher, because it touches WPF elements such as
            // title, the buttons and the wait grid.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.title.Text = this._view.Title;
                this.btnl.IsEnabled = this._view.CanGoBack;
                this.btnr.IsEnabled = this._view.CanGoForward;

                this.wait.Stop();
                this.waitGrid.Visibility = Visibility.Collapsed;
                this._view.Visibility = Visibility.Visible;

                //调用JS
                this._view.EvaluateScript("var PrilalixJSBridge = { invoke: function (fname,data,fun) { var e = new Object(); e.err_msg = PrilalixJS.runWindowJs(fname,data); fun(e); }}");

                //重载默认不重置输入框焦点
                if (this._isClear)
                {
                    // Clears focus after an ordinary load; after back or forward the else branch
                    // runs instead and only re-arms the flag for the next load.
                    System.Windows.Input.Keyboard.ClearFocus();
                }
                else
                {
                    this._isClear = true;
                }
            }));
        }

        

        /// <summary>
        /// 供外部调用方法
        /// </summary>
        public void View(string url)
        {
            // Does nothing if called before the browser is initialized, so a URL passed that early
            // is dropped.
            if (this._view.IsBrowserInitialized)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Hidden while loading; the load-completed handler makes the view visible
                    // again.
                    this._view.Visibility = System.Windows.Visibility.Hidden;
                    this._view.Load(url);
                }));
            }
        }


        /// <summary>
        /// Returns false and leaves username and password as they were.
        /// </summary>
        public bool GetAuthCredentials(IWebBrowser browser, bool isProxy, string host, int port, string realm, string scheme, ref string username, ref string password)
        {
            return false;
        }

        public bool GetDownloadHandler(IWebBrowser browser, string mimeType, string fileName, long contentLength, ref IDownloadHandler handler)
        {
            return true;
        }

        public bool OnBeforeBrowse(IWebBrowser browser, IRequest request, NavigationType naigationvType, bool isRedirect)
        {
            return false;
        }

        public bool OnBeforeResourceLoad(IWebBrowser browser, IRequestResponse requestResponse)
        {
            return false;
        }

        public void OnResourceResponse(IWebBrowser browser, string url, int status, string statusText, string mimeType, System.Net.WebHeaderCollection headers)
        {

        }

        /// <summary>
        /// 返回
        /// </summary>
        private void btnl_Click(object sender, RoutedEventArgs e)
        {
            if (this._view.CanGoBack)
            {
                // Must be set before Back so that the load this triggers keeps keyboard focus.
                this._isClear = false;
                this._view.Back();
            }
        }

        /// <summary>
        /// 前进
        /// </summary>
        private void btnr_Click(object sender, RoutedEventArgs e)
        {
            if (this._view.CanGoForward)
            {
                this._isClear = false;
                this._view.Forward();
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            //关闭
            this._view.Dispose();

            // Disposes the view first and then empties the shared web grid on the main page that
            // holds this control.
            Global.MainPage.webGrid.Children.Clear();
        }

        
    }
}
