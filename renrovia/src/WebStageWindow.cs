/*
 * Opens a window centred on the screen, sized from the two given strings, showing the address in
 * WPF's WebBrowser.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace renrovia
{
    /// <summary>
    /// 打开网页（视频会议室）的窗口
    /// </summary>
    public class WebStageWindow : Window
    {
        public WebStageWindow(string url, string width, string height)
        {
            // A width or height that does not parse as a number in the current culture makes the
            // constructor throw.
            Width = double.Parse(width);
            Height = double.Parse(height);
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            WebBrowser browser = new WebBrowser();
            Content = browser;
            browser.Navigate(new Uri(url));
        }
    }
}
