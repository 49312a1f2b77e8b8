/*
 * Shows a chat room member's avatar next to a read-status button. When the control loads, it
 * fetches the avatar for the bound Member from the global avatar manager. A button click raises
 * UrgeClick with that member, unless the button already shows the urged-sent status, in which case
 * a tip is shown instead. Member must be set before Loaded fires, because the photo is read only
 * then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using log4net;
using System.Windows.Interop;
using Newtonsoft.Json.Linq;


namespace renrovia.MyUserControl
{
    public delegate void UrgeClickHandler(ChatroomMemberInfo member);

    /// <summary>UserReadMessageStatusControl.xaml 的交互逻辑</summary>
    public partial class UserReadMessageStatusControl : UserControl
    {
        public UserReadMessageStatusControl()
        {
            this.InitializeComponent();
        }

        #region 催促事件处理
        /// <summary>
        /// Private backing delegate for UrgeClick; the explicit add and remove accessors combine
        /// handlers into it.
        /// </summary>
        UrgeClickHandler urgeClick;
        public event UrgeClickHandler UrgeClick
        {
            add { urgeClick += value; }
            remove { urgeClick -= value; }
        }
        protected void OnUrgeClick(ChatroomMemberInfo member)
        {
            // With no subscribers the delegate is null, so the check skips the call instead of
            // throwing.
            if (urgeClick != null)
            {
                urgeClick(member);
            }
        }
        #endregion
        /// <summary>
        /// No metadata is given, so there is no default value and no change callback; changing
        /// Member after load does not reload the avatar.
        /// </summary>
        public static readonly DependencyProperty MemberProperty = DependencyProperty.Register("Member", typeof(ChatroomMemberInfo), typeof(UserReadMessageStatusControl), null);
        public ChatroomMemberInfo Member
        {
            get { return (ChatroomMemberInfo)GetValue(MemberProperty); }
            set { SetValue(MemberProperty, value); }
        }

        async Task<bool> LoadPhoto()
        {
            try
            {
                ImageSource avatarImage = null;
                // A null Member throws here, and the catch turns that into a false result instead
                // of an error.
                avatarImage = Global.AvaterManager.GetAvaterImage(Member.UserJID);

                this.avater.ImageSource = avatarImage;

            }
            catch (Exception)
            {
                return false;
            }
            return true;

        }

        private   void control_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadPhoto();
            }
            catch (Exception)
            {
                return;
            }
        }

        private void MsgReadStatusButton_Click(object sender, RoutedEventArgs e)
        {
          
            // A member already shown as urged gets a tip message and is not urged again from this
            // button.
            if ((sender as Button).Content == MsgReadStatus.UrgedSended)
            {
                MyMessageBox.Show(Application.Current.Resources["UrgeSendTip"].ToString(), "", "");
                return;
            }
            OnUrgeClick(Member);
        }
    }
}
