// Stand-in for CefSharp (CEF 1 API), the embedded Chromium, which no registry here serves and which
// is not rebuilt: only the types and members the client calls. WebView (CefSharp.Wpf) shows its
// address in WPF's own WebBrowser.
using System;

namespace CefSharp
{
    public enum LogSeverity
    {
        Disable
    }

    public class Settings
    {
        public LogSeverity LogSeverity { get; set; }
        public bool PackLoadingDisabled { get; set; }
    }

    public class BrowserSettings
    {
        public bool ApplicationCacheDisabled { get; set; }
        public bool PageCacheDisabled { get; set; }
    }

    public static class CEF
    {
        /// <summary>
        /// WPF's WebBrowser needs no set-up, so there is nothing to initialise.
        /// </summary>
        public static bool Initialize(Settings settings)
        {
            return true;
        }
    }

    public interface IWebBrowser
    {
        string Address { get; set; }
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface IRequestResponse
    {
        IRequest Request { get; }
    }

    public interface IDownloadHandler
    {
    }

    public enum NavigationType
    {
        LinkClicked,
        FormSubmitted,
        BackForward,
        Reload,
        FormResubmitted,
        Other
    }

    public interface IRequestHandler
    {
        bool GetAuthCredentials(IWebBrowser browser, bool isProxy, string host, int port, string realm, string scheme, ref string username, ref string password);
        bool GetDownloadHandler(IWebBrowser browser, string mimeType, string fileName, long contentLength, ref IDownloadHandler handler);
        bool OnBeforeBrowse(IWebBrowser browser, IRequest request, NavigationType naigationvType, bool isRedirect);
        bool OnBeforeResourceLoad(IWebBrowser browser, IRequestResponse requestResponse);
        void OnResourceResponse(IWebBrowser browser, string url, int status, string statusText, string mimeType, System.Net.WebHeaderCollection headers);
    }

    public class LoadCompletedEventArgs : EventArgs
    {
        public LoadCompletedEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, LoadCompletedEventArgs url);
}
