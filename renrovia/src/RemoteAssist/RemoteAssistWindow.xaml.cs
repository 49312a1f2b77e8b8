/*
 * Hosts a borderless remote-assist window. The constructor stores host, port, sender and
 * recipient, and Window_Loaded passes them to rd and calls Connect. The outcome goes to
 * subscribers through the VncClientDevice event as "success" or "clientlost". The close button
 * goes through Global.MainPage.DisConncet, while VNCClose calls Disconnect on rd and closes the
 * window even if that fails. The other handlers drag, minimize, or switch between a size that
 * fills the work area and a centered 900 by 600 size.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using YXRemoteAssistServer;
using System.Diagnostics;
using System.Windows.Interop;

namespace renrovia.RemoteAssist
{
    /// <summary>
    /// RemoteAssistWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteAssistWindow : Window
    {
        /// <summary>
        /// Subscribers receive a status string; the shown code passes only "success" or
        /// "clientlost".
        /// </summary>
        public delegate void VncClientDeviceEventHandler(string type);

        public event VncClientDeviceEventHandler VncClientDevice;

        protected void OnVncClientDevice(string type)
        {
            if (VncClientDevice != null)
                VncClientDevice(type);
        }

        /// <summary>
        /// Set by the constructor and read only in Window_Loaded; a null or empty host means no
        /// connection is attempted.
        /// </summary>
        private String _host;
        private int _port;
        private String _sender;
        private String _recipient;

        /// <summary>
        /// Created in Window_Loaded, so it is null until the window has loaded.
        /// </summary>
        private WindowInteropHelper WindowHandleHelper;

        /// <summary>
        /// 是否是最大化窗口
        /// </summary>
        private bool IsMaxWin = false;

        public RemoteAssistWindow(String host, int port, String sender, String recipient)
        {
            this.InitializeComponent();

            _host = host;
            _port = port;
            _sender = sender;
            _recipient = recipient;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Global.log.Info("VNC Client Windows Loaded");

            // The native handle exists once Loaded fires, and SetWindowNoBorder needs it.
            WindowHandleHelper = new WindowInteropHelper(this);

            Global.SetWindowNoBorder(WindowHandleHelper.Handle);

            // Returns without raising VncClientDevice, so subscribers get no status at all here.
            if (string.IsNullOrEmpty(_host))
            {
                Global.log.Info("VNC Client Host is null or empty");
                return;
            }

            // The task immediately hands its work back to the UI thread with Dispatcher.Invoke, so
            // rd is set up and Connect is called on the dispatcher thread, queued rather than run
            // inside this handler.
            Task.Run(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        Global.log.Info(String.Format("VNC Client Start, sender：{0}，recipient：{1}，Host：{2}，Port：{3}",
                            _sender, _recipient, _host, _port));

                        rd.VncPort = _port;
                        rd.Sender = _sender;
                        rd.Recipient = _recipient;

                        Global.log.Info(String.Format("VNC Client Connect Server, Host：{0}",
                           _host));

                        rd.Connect(_host, false, false);

                        Global.log.Info("VNC Client Connect Server, Host success");

                        // Raised only when Connect returns without throwing.
                        OnVncClientDevice("success");

                    }
                    catch (Exception ex)
                    {
                        // Any exception during setup or Connect is logged and reported as
                        // "clientlost", and the window stays open.
                        OnVncClientDevice("clientlost");

                        Global.log.Error("VNC Client远程连接异常" + ex.Message);
                        Global.log.Error("VNC Client远程连接异常" + ex.StackTrace);
                    }
                });
            });


        }

        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing is left to Global.MainPage instead of calling VNCClose here.
            Global.MainPage.DisConncet();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        public void VNCClose()
        {
            try
            {
                // A failing Disconnect is logged and swallowed so that Close still runs.
                rd.Disconnect();
            }
            catch (Exception ex)
            {
                Global.log.Error("VNC disconnent error:" + ex.Message);
            }

            this.Close();
        }

        /// <summary>
        /// 最大化与最小化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            if (!IsMaxWin)
            {
                this.Height = SystemParameters.WorkArea.Height;
                this.Width = SystemParameters.WorkArea.Width;
                this.Top = 0;
                this.Left = 0;
                btnMax.Style = this.Resources["btnMaxButton"] as Style;
            }
            else
            {
                // Restores a centered 900 by 600 size; for a 1920 by 1040 work area, Left = (1920
                // - 900) / 2 = 510 and Top = (1040 - 600) / 2 = 220.
                this.Height = 600;
                this.Width = 900;
                this.Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
                this.Top = (SystemParameters.WorkArea.Height - this.Height) / 2;

                btnMax.Style = this.Resources["btnHFButton"] as Style;
            }
            // Flipped after either branch so the next click takes the other one.
            IsMaxWin = !IsMaxWin;
        }

        /// <summary>
        /// 最小化窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            // Uses WindowState, while the maximize toggle resizes by hand and leaves WindowState
            // unchanged.
            WindowState = WindowState.Minimized;
        }
    }
}
