/*
 * Shows one chatroom member's avatar in a WPF control whose account comes from the UserJid
 * dependency property. When the control loads, it cuts the JID down to the part before "@" and
 * picks an image: fixed files for "800", "@Add" and "@Remove", and Global.AvaterManager for any
 * other account. Two image click handlers raise Removed or AvaterClicked, and both events pass the
 * full UserJid as their args.
 */
using log4net;
using System;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using renrovia;
using System.Windows.Threading;

namespace renrovia.MyUserControl
{
    public delegate void ImagePressedEventHanlder(object sender, object args);

    /// <summary>
    /// ChatroomMemberInfoUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class ChatroomMemberInfoUIControl : UserControl
    {
        public ChatroomMemberInfoUIControl()
        {
            InitializeComponent();
        }

        public string UserJid
        {
            get { return (string)GetValue(UserJidProperty); }
            set { SetValue(UserJidProperty, value); }
        }

        public event ImagePressedEventHanlder AvaterClicked;

        /// <summary>
        /// Handlers run only when at least one is attached, and any exception a handler throws is
        /// caught and discarded, so the click never fails.
        /// </summary>
        protected void OnAvaterClicked()
        {
            try
            {
                if (AvaterClicked != null)
                {
                    this.AvaterClicked(this, UserJid);
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        public event ImagePressedEventHanlder Removed;
        /// <summary>
        /// Raises Removed in the same way, also swallowing handler exceptions.
        /// </summary>
        protected void OnRemoved()
        {
            try
            {
                if (Removed != null)
                {
                    this.Removed(this, UserJid);
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void Image_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            OnRemoved();
        }

        private void Image_MouseLeftButtonUp_2(object sender, MouseButtonEventArgs e)
        {
            OnAvaterClicked();
        }
        /// <summary>
        /// The default value is null, so UserJid stays null until a binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty UserJidProperty = DependencyProperty.Register(
          "UserJid", typeof(string), typeof(ChatroomMemberInfoUIControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Every path returns true, including after a logged exception, so the result never signals
        /// failure.
        /// </summary>
        private async Task<bool> LoadPersonalInfo(string account)
        {
            try
            {
                BitmapImage bitmapImage;
                if (account == "800")
                {
                    // Site-of-origin pack URIs resolve against the application's launch folder, so
                    // these images are loose files and not embedded resources.
                    bitmapImage = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/avater/assist.png", UriKind.Absolute));
                    this.avater.Source = bitmapImage;
                    return true;
                }
                else if (account == "@Add")
                {
                    bitmapImage = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/room_set_add.png", UriKind.Absolute));
                    this.avater.Source = bitmapImage;
                    // The add and remove tiles are action buttons, so op is shrunk to zero size
                    // for them.
                    this.op.Width = 0;
                    this.op.Height = 0;
                    return true;
                }
                else if (account == "@Remove")
                {
                    bitmapImage = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/IM/room_set_reduce.png", UriKind.Absolute));
                    this.avater.Source = bitmapImage;
                    this.op.Width = 0;
                    this.op.Height = 0;
                    return true;
                }
                else
                {
                    this.avater.Source = Global.AvaterManager.GetAvaterImage(account);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("LoadPersonalInfo异常" + ex.Message);
            }
            return true;
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            string account = UserJid;
            // The "> 0" test leaves marker values such as "@Add" (index 0) whole so they match the
            // special cases, while "alice@host" becomes "alice". A null or empty JID skips
            // trimming and goes on to the avatar lookup.
            if (!string.IsNullOrEmpty(account) && account.IndexOf("@") > 0)
            {
                account = account.Substring(0, account.IndexOf("@"));
            }
            LoadPersonalInfo(account);
        }
    }
}
