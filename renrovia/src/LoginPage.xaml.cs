/*
 * Runs the login form. It checks the input and uses isLogining to block overlapping attempts, and
 * it finishes only when the XMPP login event reports success after the HTTP answer. Both handlers
 * are posted to the Dispatcher and ignored once isLogining is false, so a late answer after an
 * error or UnInit does nothing. On success the account, the auto-login flag and, when checked, the
 * DPAPI-protected password are saved; Page_Loaded uses them once to log in automatically.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace renrovia
{
    /// <summary>
    /// LoginPage.xaml 的交互逻辑
    /// Login: HttpClient.RequestLogin -> session values in Global -> SQLiteClient.Init ->
    /// LinphoneManager.Register -> XMPPClient.Connect -> Login_state -> MainWindow.LoadInfo.
    /// </summary>
    public partial class LoginPage : Page
    {
        /// <summary>
        /// The last account and its password (protected for the Windows user) are kept in the
        /// config file so an auto-login user can be logged in at start.
        /// </summary>
        private readonly MyConfig config = new MyConfig();
        /// <summary>
        /// Set by a valid Login and cleared by ShowError, by XMPP success or by UnInit.
        /// </summary>
        private bool isLogining = false;
        /// <summary>
        /// Loaded can fire each time the page enters the visual tree, so auto-login is tried only
        /// on the first load.
        /// </summary>
        private bool autoLoginTried = false;
        /// <summary>
        /// The values actually sent; the handlers use them even if the boxes change while the
        /// request is pending.
        /// </summary>
        private string loginAccount;
        private string loginPassword;

        public LoginPage()
        {
            InitializeComponent();
            // Global.Init creates XMPPClient before LoginPage, which this subscription needs.
            Global.HttpClient.RequestLoginEvent += new MyHttpClient.RequestLoginEventHandler(HttpClient_RequestLoginEvent);
            Global.XMPPClient.XMPPLoginEvent += new XMPPClinet.XMPPLoginEventHandler(XMPPClient_XMPPLoginEvent);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (autoLoginTried) return;
            autoLoginTried = true;
            string lastUser = config.GetValue("LastUser");
            if (string.IsNullOrEmpty(lastUser)) return;
            account.Text = lastUser;
            autoLogin.IsChecked = Global.GetIsAutoLogin(lastUser);
            string savedPassword = LoadPassword(lastUser);
            // Logs in automatically only when the saved flag is on and a saved password could be
            // read back.
            if (autoLogin.IsChecked == true && !string.IsNullOrEmpty(savedPassword))
            {
                password.Password = savedPassword;
                Login();
            }
        }

        private void loginBtn_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void Login()
        {
            if (isLogining) return;
            // The account is trimmed but the password is used exactly as typed.
            loginAccount = account.Text.Trim();
            loginPassword = password.Password;
            if (string.IsNullOrEmpty(loginAccount) || string.IsNullOrEmpty(loginPassword))
            {
                errorText.Text = "请输入账号和密码";
                return;
            }
            isLogining = true;
            loginBtn.IsEnabled = false;
            errorText.Text = "正在登录...";
            try
            {
                // The answer comes back through RequestLoginEvent; this catch covers only an error
                // thrown while the request is being sent.
                Global.HttpClient.RequestLogin(loginAccount, loginPassword, DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            catch (Exception ex)
            {
                Global.log.Error("login request failed,the reason is:" + ex.Message);
                ShowError("登录失败，请检查网络");
            }
        }

        /// <summary>
        /// The server's answer to RequestLogin; arrives off the UI thread.
        /// </summary>
        private void HttpClient_RequestLoginEvent(object sender, MyHttpClient.RequestLoginEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new ThreadDelegate(async () =>
            {
                // Drops an answer that arrives after the attempt has already ended.
                if (!isLogining) return;
                try
                {
                    // Any nonzero status is shown as a wrong account or password.
                    if (e.Status != 0)
                    {
                        ShowError("登录失败，账号或密码错误");
                        return;
                    }
                    Global.CurrentUserName = loginAccount;
                    Global.CurrentPassword = loginPassword;
                    Global.CurrentNickName = string.IsNullOrEmpty(e.nickname) ? loginAccount : e.nickname;
                    Global.IMAccount = e.IMAccount;
                    Global.IMPassword = e.IMPassword;

                    // The database is ready before SIP registration and the XMPP connect start; an
                    // exception from any of the three ends the attempt through ShowError.
                    await Global.SQLiteClient.Init();
                    Global.LinphoneManager.Register(e.SIPAccount, e.SIPPassword);
                    errorText.Text = "正在连接消息服务器...";
                    // isLogining stays true here, so the page keeps waiting for XMPPLoginEvent.
                    Global.XMPPClient.Connect(Global.IMAccount, Global.IMPassword, Global.ResourceKey);
                }
                catch (Exception ex)
                {
                    Global.log.Error("login failed,the reason is:" + ex.Message);
                    ShowError("登录失败：" + ex.Message);
                }
            }));
        }

        /// <summary>
        /// XMPP login result: 0 is connected, (1, true) an authentication error. Only the login
        /// this page started is handled; MainPage handles reconnects.
        /// </summary>
        private void XMPPClient_XMPPLoginEvent(object sender, int status, bool error)
        {
            this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
            {
                if (!isLogining) return;
                if (status != 0)
                {
                    ShowError(error ? "消息服务器认证失败" : "连接消息服务器失败");
                    return;
                }
                isLogining = false;
                errorText.Text = string.Empty;
                // Settings are written only after XMPP succeeds, so a failed login never changes
                // LastUser.
                config.SetValue("LastUser", loginAccount);
                // An empty value clears any saved password when auto-login is off.
                config.SetSubValue(loginAccount, "Password", autoLogin.IsChecked == true ? ProtectPassword(loginPassword) : string.Empty);
                Global.SetIsAutoLogin(loginAccount, autoLogin.IsChecked == true);
                Global.Login_state = true;
                Global.MainWindow.LoadInfo();
            }));
        }

        /// <summary>
        /// Ends the attempt and re-enables the button, so later events for it are ignored.
        /// </summary>
        private void ShowError(string text)
        {
            isLogining = false;
            loginBtn.IsEnabled = true;
            errorText.Text = text;
        }

        /// <summary>
        /// Shows the page again after logging out or changing account.
        /// </summary>
        public async Task UnInit()
        {
            // Clearing the flag makes any pending login answer be ignored.
            isLogining = false;
            password.Password = string.Empty;
            errorText.Text = string.Empty;
            loginBtn.IsEnabled = true;
            this.Visibility = Visibility.Visible;
        }

        private static string ProtectPassword(string text)
        {
            // CurrentUser scope means only the same Windows user can unprotect it; Base64 makes
            // the bytes storable as config text.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }

        private string LoadPassword(string user)
        {
            try
            {
                string value = config.GetSubValue(user, "Password");
                // An empty entry returns null, so Page_Loaded skips auto-login.
                if (string.IsNullOrEmpty(value)) return null;
                // Unprotect throws for another Windows user or corrupt data; the catch returns
                // null and the user must log in by hand.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception ex)
            {
                Global.log.Error("read saved password failed,the reason is:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Auto-login switched in the settings (or the password changed there): the saved password
        /// follows, so the next start can log in.
        /// </summary>
        public void SaveAutoLogin(bool isAutoLogin)
        {
            autoLogin.IsChecked = isAutoLogin;
            // Reads Global.CurrentPassword, so this is meaningful only after a login has set it.
            config.SetSubValue(Global.CurrentUserName, "Password", isAutoLogin ? ProtectPassword(Global.CurrentPassword) : string.Empty);
        }
    }
}
