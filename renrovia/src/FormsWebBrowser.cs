/*
 * Wraps a Windows Forms WebBrowser, set as the child of the given WindowsFormsHost, with script
 * error dialogs turned off.
 */
using System.Windows.Forms.Integration;

namespace renrovia
{
    /// <summary>
    /// 在 WindowsFormsHost 中承载 Windows Forms 的 WebBrowser
    /// </summary>
    public class FormsWebBrowser
    {
        private WindowsFormsHost host;

        public System.Windows.Forms.WebBrowser WebBrowser { get; private set; }

        public FormsWebBrowser(WindowsFormsHost host)
        {
            this.host = host;
            WebBrowser = new System.Windows.Forms.WebBrowser();
            WebBrowser.ScriptErrorsSuppressed = true;
            host.Child = WebBrowser;
        }

        public void SetVisible(bool visible)
        {
            WebBrowser.Visible = visible;
            // Collapsing the host, not only hiding the control, also frees its layout space in the
            // WPF tree.
            host.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}
