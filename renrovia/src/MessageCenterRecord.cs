using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using renrovia.MyUserControl;

namespace renrovia
{
    /// <summary>
    /// One row of the conversation list. Only Name, UnReadCount, IsVideoConf, AvaterSource and
    /// DeleteVisibity raise PropertyChanged, so bound views see changes to these and not to the
    /// rest.
    /// </summary>
    public class MessageCenterRecord : INotifyPropertyChanged
    {
        /// <summary>
        /// This is a public field, not a property, so WPF binding cannot reach it.
        /// </summary>
        public MessageCenterRecordUIControl MessageRecordControl;
        private int _unreadCount;
        private bool _isVideoConf;
        private System.Windows.Media.ImageSource _avaterSource;
        private Visibility _deleteVisibity;
        private bool _isVisibileAt;
        public event PropertyChangedEventHandler PropertyChanged;

       
        public MessageCenterRecord()
        {
            this.Account = "";
            this.Type = 0;
            // The setters run here before anyone subscribes, so construction raises no events.
            this.UnReadCount = 0;
            Name = "";
            lastMessage = "";
            lastTime = "";
            EnterCode = "";
            IsVideoConf = false;
        }

        public int ID { get; set; }
        public string Account { get; set; }

        /// <summary>
        /// 0:单聊 1:群聊 2:自己的Pc  3:自己的手机 4:会话消息
        /// </summary>
        public int Type { get; set; }

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            // The event fires on every set, even when the value is unchanged.
            set
            {
                _name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public string lastMessage { get; set; }
        public string lastTime { get; set; }

        public string EnterCode { get; set; }

        public int UnReadCount
        {
            get { return _unreadCount; }
            set
            {
                _unreadCount = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("UnReadCount"));
                }
            }
        }

        /// <summary>
        /// 群聊用于标示是否邀请参加视屏会议
        /// </summary>
        public bool IsVideoConf
        {
            get { return _isVideoConf; }
            set
            {
                _isVideoConf = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsVideoConf"));
                }
            }
        }

        /// <summary>
        /// 用于提示显示头像
        /// </summary>
        public ImageSource AvaterSource
        {
            get { return _avaterSource; }
            set
            {
                _avaterSource = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AvaterSource"));
                }
            }
        }

        /// <summary>
        /// Not set in the constructor, so it starts as Visibility.Visible, the enum's zero value.
        /// </summary>
        public Visibility DeleteVisibity
        {
            get { return _deleteVisibity; }
            set
            {
                _deleteVisibity = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DeleteVisibity"));
                }
            }
        }


        public bool IsVisibileAt
        {
            get
            {
                return _isVisibileAt;
            }
            set
            {
                _isVisibileAt = value;
            }
        }

        /// <summary>
        /// Not initialized, so it stays null until assigned.
        /// </summary>
        public string SenderName { get; set; }

        // 旧版消息中心表的字段（MySQLiteClient.MessageCenterAndHistory）
        public string MCID { get; set; }
        public string MessageContent { get; set; }
        public string MsgId { get; set; }
        public string SenderTime { get; set; }
        public string DeviceType { get; set; }
        public string Sender { get; set; }
        public string Ext { get; set; }
        public int ConversationType { get; set; }

        /// <summary>
        /// Type 的取值：单聊 0，群聊 1
        /// </summary>
        public enum LastMessageType
        {
            Normal = 0,
            Chatroom = 1
        }
    }
}
