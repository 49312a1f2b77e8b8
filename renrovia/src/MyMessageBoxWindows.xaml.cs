/*
 * Borderless modal window behind MyMessageBox. The message and button texts are dependency
 * properties for the XAML to bind. The Loaded handler strips the frame, chooses between the
 * one-button and two-button layout, and starts the optional auto-close timer. Every close path
 * here stops the timer and sets DialogResult: button1 and the close button give false, button2 and
 * the timer give true, and CloseByValue gives the caller's value.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace renrovia
{
    /// <summary>
    /// MyMessageBoxWindows.xaml 的交互逻辑
    /// </summary>
    public partial class MyMessageBoxWindows : Window
    {
        #region Dependency property

        public static readonly DependencyProperty MessageProperty
           = DependencyProperty.Register("Message", typeof(string), typeof(MyMessageBoxWindows));

        public static readonly DependencyProperty ButtonText1Property
          = DependencyProperty.Register("ButtonText1", typeof(string), typeof(MyMessageBoxWindows));


        public static readonly DependencyProperty ButtonText2Property
          = DependencyProperty.Register("ButtonText2", typeof(string), typeof(MyMessageBoxWindows));
        #endregion

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a pool thread, so TimerOut must marshal back to
        /// the dispatcher before it touches the window.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer();

        public MyMessageBoxWindows()
        {
            this.InitializeComponent();
            // Owned by the application's main window, which keeps the dialog above it.
            this.Owner = Application.Current.MainWindow;
        }

        #region props
        /// <summary>
        /// Set before the window loads and read only in window_Loaded_1, together with Interval.
        /// </summary>
        public bool UserTimer { get; set; }

        public double Interval { get; set; }

        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        public string ButtonText1
        {
            get { return (string)GetValue(ButtonText1Property); }
            set { SetValue(ButtonText1Property, value); }
        }

        public string ButtonText2
        {
            get { return (string)GetValue(ButtonText2Property); }
            set { SetValue(ButtonText2Property, value); }
        }
        #endregion

        #region event
        private void button1_MouseLeftButtonDown_1(object sender, RoutedEventArgs e)
        {
            // Stopping the timer first keeps it from firing after the user has already closed the
            // window.
            timer.Stop();
            DialogResult = false;
            Close();
        }
        private void button2_MouseLeftButtonDown_1(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            DialogResult = true;
            Close();
        }

        private void TimerOut(object sender, System.Timers.ElapsedEventArgs arg)
        {
            try
            {
                // Stopped at once so that a repeating timer handles the tick a single time.
                timer.Stop();
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    // The window may already have been closed by a button or by CloseByValue; the
                    // IsLoaded check skips a second close.
                    if (this.IsLoaded)
                    {
                        DialogResult = true;
                        Close();
                    }
                }), System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                Global.log.Error("messagebox close exceptioned,the reason is:" + ex.Message);
            }
        }
        private void window_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The native handle exists once the window has loaded, which is why the frame is
                // removed here rather than in the constructor.
                int hwnd = new WindowInteropHelper(this).Handle.ToInt32();  // 隐藏标题栏必须设置这个
                IntPtr p = new System.IntPtr(hwnd);
                Global.SetWindowNoBorder(p);
                // With no second text, the two-button pair is hidden and okBtn is shown instead.
                if (string.IsNullOrEmpty(ButtonText2))
                {
                    okBtn.Visibility = Visibility.Visible;
                    button2.Visibility = Visibility.Hidden;
                    button1.Visibility = Visibility.Hidden;
                }
                if (UserTimer)
                {
                    // Interval is in milliseconds; setting a zero or negative value throws, and
                    // the empty catch swallows it, so no timer runs.
                    timer.Interval = Interval;
                    timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerOut);
                    timer.Start();
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region public method
        public void CloseByValue(bool value)
        {
            try
            {
                // Dispatched at Send priority so it can be called from any thread; the IsLoaded
                // check makes a call on a window that is not shown, or already closed, do nothing.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    timer.Stop();
                    if (this.IsLoaded)
                    {
                        DialogResult = value;
                        Close();
                    }
                }), System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                Global.log.Error("messagebox close by value failed:" + ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            DialogResult = false;
            Close();
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
        #endregion
    }
}
