/*
 * Describes one chat room member for WPF binding: account, nick, role, avatar image and read
 * state. Only IsReMoving raises PropertyChanged, so a bound view refreshes for that flag alone.
 * Changes to the other properties after binding are not pushed to the UI.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace renrovia
{
    public class ChatroomMemberInfo : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ChatroomMemberInfo()
        {
            Nick = "";
            UserJID = "";
            UserRole = "";
            IsReMoving = false;
        }

        public int ID { get; set; }

        /// <summary>
        /// 域内帐号
        /// </summary>
        public string UserJID { get; set; }

        public string Nick { get; set; }

        /// <summary>
        /// 成员在会议中的角色： chairman（主席）或者 participant（观众）
        /// </summary>
        public string UserRole { get; set; }

        public System.Windows.Media.ImageSource AvaterSource { get; set; }

        /// <summary>
        /// Returns the object itself, so a binding can target the whole member through a property
        /// path.
        /// </summary>
        public ChatroomMemberInfo Member
        {
            get { return this; }
        }

        public string MsgReadState { get; set; }

        private bool _isReMoving;

        public bool IsReMoving
        {
            get
            {
                return _isReMoving;
            }
            set
            {
                _isReMoving = value;
                OnPropertyChanged("IsReMoving");
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler to a local keeps a listener that unsubscribes between the null
            // check and the call from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public string NoteId { get; set; }

        public string Mobile { get; set; }
    }
}
