/*
 * Wraps MyMessageBoxWindows in modal prompts. An instance keeps its window, so one caller can show
 * it with ShowMessage and another can later close it through Close, optionally with an auto-close
 * timer. The static Show and ShowMessageBox build, show and drop a window in one call. ShowMessage
 * and ShowMessageBox map a true dialog result to OK and false to Cancel; exceptions are logged and
 * give Cancel.
 */
using log4net;
using System;
using System.Media;
using System.Windows;

namespace renrovia
{
    public class MyMessageBox
    {
        private MyMessageBoxWindows boxWindow;
        /// <summary>
        /// intervals goes to the window's System.Timers.Timer, whose Interval is in milliseconds,
        /// and is used only when useTimer is true.
        /// </summary>
        public MyMessageBox(string message, string caption, bool useTimer = false, double intervals = 0)
        {
            this.boxWindow = new MyMessageBoxWindows();
            this.boxWindow.Topmost = true;
            this.boxWindow.Title = caption;
            this.boxWindow.Message = message;
            this.boxWindow.UserTimer = useTimer;
            this.boxWindow.Interval = intervals;
        }
        /// <summary>
        /// Can be called from a thread other than the dialog's, since CloseByValue dispatches the
        /// close; the field is cleared so later calls do nothing, and exceptions are swallowed.
        /// </summary>
        public void Close(bool value)
        {
            try
            {
                if (this.boxWindow != null)
                {
                    this.boxWindow.CloseByValue(value);
                    this.boxWindow = null;
                }

            }
            catch (Exception)
            {
            }


        }

        public MessageBoxResult ShowMessage(string buttonText1, string buttonText2)
        {
            try
            {
                this.boxWindow.ButtonText1 = buttonText1;
                // An empty second text leaves ButtonText2 unset, and the window then shows its
                // single OK button instead of the pair.
                if (!string.IsNullOrEmpty(buttonText2))
                {
                    this.boxWindow.ButtonText2 = buttonText2;
                }
                // Blocks until the window closes; if DialogResult is null, .Value throws and the
                // catch returns Cancel.
                if (this.boxWindow.ShowDialog().Value)
                {
                    return MessageBoxResult.OK;
                }
                else
                {
                    return MessageBoxResult.Cancel;
                }
            }
            catch (Exception ex)
            {
                if (this.boxWindow != null)
                {
                    this.boxWindow.Close();
                }
                Global.log.Error("show my message box failed,the reason is:" + ex.Message);
                return MessageBoxResult.Cancel;
            }
        }

        /// <summary>
        /// Single-button prompt: an empty caption or button text falls back to the Tip_Title and
        /// Btn_Yes application resources, and a missing resource makes the lookup fail into the
        /// catch.
        /// </summary>
        public static MessageBoxResult Show(string message, string caption = "", string buttonText1="")
        {
            MyMessageBoxWindows boxWindow=null;
            try
            {
                if (string.IsNullOrEmpty(caption))
                {
                    caption = Application.Current.Resources["Tip_Title"].ToString();
                }
                boxWindow = new MyMessageBoxWindows();
                boxWindow.Topmost = true;
                boxWindow.Title = caption;
                boxWindow.Message = message;
                boxWindow.UserTimer = false;
                if (string.IsNullOrEmpty(buttonText1))
                {
                    buttonText1 = Application.Current.Resources["Btn_Yes"].ToString();
                }
                boxWindow.ButtonText1 = buttonText1;
                bool ret = boxWindow.ShowDialog().Value;
                return MessageBoxResult.Cancel;
            }
            catch (Exception ex)
            {
                if (boxWindow != null)
                {
                    boxWindow.Close();
                }
                Global.log.Error("show my message box failed,the reason is:" + ex.Message);
                return MessageBoxResult.Cancel;
            }
        }

        /// <summary>
        /// Two-button prompt with texts from the caller; an empty buttonText2 puts the window in
        /// its single-button layout.
        /// </summary>
        public static MessageBoxResult ShowMessageBox(string message, string caption, string buttonText1, string buttonText2)
        {
            MyMessageBoxWindows boxWindow = null;
            try
            {
                boxWindow = new MyMessageBoxWindows();
                boxWindow.Topmost = true;
                boxWindow.Title = caption;
                boxWindow.Message = message;
                boxWindow.UserTimer = false;
                boxWindow.ButtonText1 = buttonText1;
                boxWindow.ButtonText2 = buttonText2;
                if (boxWindow.ShowDialog().Value)
                {
                    return MessageBoxResult.OK;
                }
                else
                {
                    return MessageBoxResult.Cancel;
                }
            }
            catch (Exception ex)
            {
                if (boxWindow != null)
                {
                    boxWindow.Close();
                }
                Global.log.Error("show my message box failed,the reason is:" + ex.Message);
                return MessageBoxResult.Cancel;
            }
        }


    }
}
