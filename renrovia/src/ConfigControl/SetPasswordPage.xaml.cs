/*
 * Changes the current user's password. Password_Clicked_1 checks that all three fields are filled,
 * that the new password differs from the old one, and that it matches the confirmation. It then
 * asks the server, logs the result with the elapsed time, and reports the outcome in a message
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace renrovia.ConfigControl
{
    /// <summary>
    /// SetPasswordPage.xaml 的交互逻辑
    /// </summary>
    public partial class SetPasswordPage : Page
    {
        public SetPasswordPage()
        {
            InitializeComponent();
        }

        private void Password_Clicked_1(object sender)
        {
            string oldpwd = string.Empty;
            string newpwd = string.Empty;
            string confpwd = string.Empty;
            try
            {
                // Only null or empty passwords are rejected here, so whitespace-only passwords
                // pass this check.
                if (string.IsNullOrEmpty(Qoldpwd.Password) || string.IsNullOrEmpty(Qnewpwd.Password) || string.IsNullOrEmpty(Qconfirmpwd.Password))
                {
                    MyMessageBox.Show(Application.Current.FindResource("Tip_PwdNull").ToString(), "", "");
                    return;
                }
                oldpwd = Qoldpwd.Password;
                newpwd = Qnewpwd.Password;
                confpwd = Qconfirmpwd.Password;
                // Equals compares exactly and is case-sensitive.
                if (oldpwd.Equals(newpwd))
                {
                    MyMessageBox.Show(Application.Current.FindResource("Tip_NewPwdSame").ToString(), "", "");
                    return;
                }
                if (newpwd != confpwd)
                {
                    MyMessageBox.Show(Application.Current.FindResource("Tip_ConfirmPwdError").ToString(), "", "");
                    return;
                }
                // Start time for the elapsed-milliseconds argument of the operation log.
                DateTime start = DateTime.Now;
                bool res = Global.HttpClient.RequestModifyPassword(oldpwd, newpwd);
                if (res)
                {
                    // The stored password is updated first, then the auto-login setting is saved
                    // again with the current user's auto-login flag.
                    Global.CurrentPassword = newpwd;
                    Global.LoginPage.SaveAutoLogin(Global.GetIsAutoLogin(Global.CurrentUserName));
                    // The third argument is 0 here for success and 1 in the failure branch below.
                    // The other arguments are the same in both.
                    Global.log.OperationInfo(4, "256006", 0, "/Setting/Password", "/Setting/Password", (int)DateTime.Now.Subtract(start).TotalMilliseconds);
                    MyMessageBox.Show(Application.Current.FindResource("Pwd_UpdateSucc").ToString(), "", "");
                }
                else
                {
                    Global.log.OperationInfo(4, "256006", 1, "/Setting/Password", "/Setting/Password", (int)DateTime.Now.Subtract(start).TotalMilliseconds);
                    MyMessageBox.Show(Application.Current.FindResource("Pwd_UpdateFail").ToString(), "", "");
                }
            }
            catch(Exception ex)
            {
                // Exceptions are only logged, and no message box is shown.
                Global.log.Error("修改密码异常：" + ex.Message);
            }
        }
    }
}
