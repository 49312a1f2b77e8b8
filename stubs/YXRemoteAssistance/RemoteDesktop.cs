// Stands in for YXRemoteAssistance's RemoteDesktop, the VNC viewer control of remote assistance.
// Viewing and controlling another machine is not rebuilt: the control only shows where it would connect.
using System.Windows;
using System.Windows.Controls;

namespace YXRemoteAssistance
{
    public class RemoteDesktop : UserControl
    {
        public int VncPort { get; set; }
        public string Sender { get; set; }
        public string Recipient { get; set; }

        public void Connect(string host, bool viewOnly, bool scaled)
        {
            Content = new TextBlock
            {
                Text = string.Format("远程桌面 {0}:{1} ({2} -> {3})", host, VncPort, Sender, Recipient),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        public void Disconnect()
        {
            Content = null;
        }
    }
}
