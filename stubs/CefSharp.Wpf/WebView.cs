// Stand-in for CefSharp.Wpf.WebView (CEF 1 API): shows its address in WPF's own WebBrowser.
// RegisterJsObject hands the object to the page as window.external and under its own name.
using System;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class WebView : ContentControl, IWebBrowser, IDisposable
    {
        private WebBrowser browser = new WebBrowser();
        private string address;
        private string jsObjectName;

        public WebView(string address, BrowserSettings settings)
        {
            Content = browser;
            browser.LoadCompleted += (sender, e) =>
            {
                Visibility = System.Windows.Visibility.Visible;
                if (jsObjectName != null)
                {
                    EvaluateScript("window." + jsObjectName + " = window.external;");
                }
                if (LoadCompleted != null)
                {
                    LoadCompleted(this, new LoadCompletedEventArgs(e.Uri == null ? address : e.Uri.ToString()));
                }
            };
            if (!string.IsNullOrEmpty(address))
            {
                Address = address;
            }
        }

        public event LoadCompletedEventHandler LoadCompleted;

        /// <summary>
        /// This stub stores RequestHandler but never calls it, whereas CefSharp calls it before
        /// navigations and resource loads.
        /// </summary>
        public IRequestHandler RequestHandler { get; set; }

        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                Load(value);
            }
        }

        /// <summary>
        /// This stub always returns true, whereas in CefSharp this stays false until the browser
        /// has been created.
        /// </summary>
        public bool IsBrowserInitialized
        {
            get { return true; }
        }

        public string Title
        {
            get
            {
                try
                {
                    dynamic document = browser.Document;
                    return document.title;
                }
                catch (Exception)
                {
                    return address;
                }
            }
        }

        public bool CanGoBack
        {
            get { return browser.CanGoBack; }
        }

        public bool CanGoForward
        {
            get { return browser.CanGoForward; }
        }

        public void Load(string url)
        {
            address = url;
            browser.Navigate(url);
        }

        public void Back()
        {
            browser.GoBack();
        }

        public void Forward()
        {
            browser.GoForward();
        }

        /// <summary>
        /// The page's script objects see the registered object as window.external; WPF's WebBrowser
        /// takes one such object.
        /// </summary>
        public void RegisterJsObject(string name, object objectToBind)
        {
            jsObjectName = name;
            browser.ObjectForScripting = objectToBind;
        }

        public object EvaluateScript(string script)
        {
            try
            {
                return browser.InvokeScript("eval", script);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            browser.Dispose();
        }
    }
}
