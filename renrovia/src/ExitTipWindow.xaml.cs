/*
 * A WPF dialog that asks what closing should do. Window_Loaded sets the radio buttons from
 * Global.NotShowInTaskBar. OK writes the radio choice back to that flag and the checkbox state to
 * Global.NotExitTip, then returns true. Cancel and close return false. ShowMessageBox shows the
 * dialog modally and turns its result into OK or Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia
{
    /// <summary>
    /// ExitTipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ExitTipWindow : Window
    {
        public ExitTipWindow()
        {
            InitializeComponent();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
           Close();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the window be dragged by pressing on the grid, and it throws unless
            // the left mouse button is down.
            this.DragMove();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool bShow = false;
            bool bTip = false;
            if (rbtnNotExit.IsChecked == true)
                bShow = true;
            else
                bShow = false;

            // The flag is written only when the choice differs from the stored value.
            if (Global.NotShowInTaskBar != bShow)
                Global.NotShowInTaskBar = bShow;

            // Both unchecked and indeterminate (null) leave bTip false.
            if (cboxTip.IsChecked == true)
                bTip = true;

            if (Global.NotExitTip != bTip)
                Global.NotExitTip = bTip;

            this.DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
           Close();
        }

        // 显示对话框
        public static MessageBoxResult ShowMessageBox()
        {
            ExitTipWindow myMsgBox = null;
            try
            {
                myMsgBox = new ExitTipWindow();
                // Value unwraps the nullable result. Each button sets DialogResult before Close,
                // and closing any other way yields false, so Value has a result.
                bool b = myMsgBox.ShowDialog().Value;

                if (b == true)
                    return MessageBoxResult.OK;
                else
                    return MessageBoxResult.Cancel;
            }
            catch (Exception ex)
            {
                // If construction or ShowDialog throws, any dialog already created is closed and
                // the failure counts as Cancel.
                if (null != myMsgBox) myMsgBox.Close();
                Global.log.Error("show my message box failed,the reason is:" + ex.Message);
                return MessageBoxResult.Cancel;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The checkbox is not set here, so it opens in its XAML default state.
            if (Global.NotShowInTaskBar == true)
            {
                rbtnNotExit.IsChecked = true;
                rbtnExit.IsChecked = false;
            }
            else
            {
                rbtnNotExit.IsChecked = false;
                rbtnExit.IsChecked = true;
            }
        }
    }
}
