using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace renrovia
{
    /// <summary>
    /// View model for one chat message. Only some setters raise PropertyChanged. DeviceType,
    /// MessageType, MessageContent, Direction, the account fields, ID, EnterCode, HasRead,
    /// IsChatroom and Keyword do not, so bindings will not see later changes to them.
    /// </summary>
    public class MessageData : System.ComponentModel.INotifyPropertyChanged
    {

        #region 变量及属性
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private string _deviceType = string.Empty;
        public string DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                _deviceType = value;
            }
        }

        private ClientMessageType _messageType = ClientMessageType.Unknown;
        public ClientMessageType MessageType
        {
            get
            {
                return _messageType;
            }
            set
            {
                _messageType = value;
            }
        }

        private string _messageContent = string.Empty;
        public string MessageContent
        {
            get
            {
                return _messageContent;
            }
            set
            {
                _messageContent = value;
            }
        }

        private string _statusDescribe = string.Empty;
        public string StatusDescribe
        {
            get
            {
                return _statusDescribe;
            }
            set
            {
                _statusDescribe = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("StatusDescribe"));
            }
        }

        /// <summary>
        /// The default background is light grey, RGB 241,241,241. Each message gets its own brush
        /// instance.
        /// </summary>
        private SolidColorBrush _background = new SolidColorBrush(Color.FromRgb(241, 241, 241));
        public SolidColorBrush Background
        {
            get
            {
                return _background;
            }
            set
            {
                _background = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Background"));
            }
        }

        /// <summary>
        /// Setting Width does not recompute ShowWidth. Only the MaxWidth setter does that, so Width
        /// must be set before MaxWidth.
        /// </summary>
        private double _width;
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Width"));
            }
        }

        private double _maxWidth = 0.0;
        public double MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                _maxWidth = value;
                // When Width is 0 or less, ShowWidth keeps its previous value. Width 500 with
                // MaxWidth 320 gives ShowWidth 320. Width 200 with MaxWidth 320 gives 200.
                if (_width > 0)
                {
                    // Goes through the property, so the ShowWidth notification fires before the
                    // MaxWidth one.
                    ShowWidth = Math.Min(Width, _maxWidth);
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MaxWidth"));
            }
        }

        private double _showWidth = 0.0;
        public double ShowWidth
        {
            get
            {
                return _showWidth;
            }
            set
            {
                _showWidth = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ShowWidth"));
            }
        }

        /// <summary>
        /// UrgeStatusDescribe stays empty until UrgeStatus is assigned, although
        /// GetUrgeStatusDescribe(Unkown) would return the Urge text.
        /// </summary>
        private UrgeReadStatus _urgeStatus = MessageData.UrgeReadStatus.Unkown;
        public UrgeReadStatus UrgeStatus
        {
            get
            {
                return _urgeStatus;
            }
            set
            {
                _urgeStatus = value;
                // The description is set, and raises its own notification, before UrgeStatus does,
                // so a handler reacting to UrgeStatus reads the new text.
                UrgeStatusDescribe = GetUrgeStatusDescribe(_urgeStatus);
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UrgeStatus"));
            }
        }

        private string _urgeStatusDescribe = string.Empty;
        public string UrgeStatusDescribe
        {
            get
            {
                return _urgeStatusDescribe;
            }
            set
            {
                _urgeStatusDescribe = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("UrgeStatusDescribe"));
            }
        }

        /// <summary>
        /// StatusDescribe starts empty, which matches what GetStatusDescribe returns for Unknown.
        /// </summary>
        private SendStatus _sendStatus = SendStatus.Unknown;
        public SendStatus Status
        {
            get
            {
                return _sendStatus;
            }
            set
            {
                _sendStatus = value;
                // StatusDescribe is updated and notified before Status, so a handler reacting to
                // Status reads the new text.
                StatusDescribe = GetStatusDescribe(Status);
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Status"));
            }
        }

        private SendDirection _direction;
        public SendDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }

        private string _sendAccount = string.Empty;
        public string SendAccount
        {
            get
            {
                return _sendAccount;
            }
            set
            {
                _sendAccount = value;
            }
        }

        private string _memberAccount = string.Empty;
        public string MemberAccount
        {
            get
            {
                return _memberAccount;
            }
            set
            {
                _memberAccount = value;
            }
        }

        private string _senderName = string.Empty;
        public string SenderName
        {
            get
            {
                return _senderName;
            }
            set
            {
                _senderName = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SenderName"));
            }
        }

        private string _curAccount = string.Empty;
        public string CurAccount
        {
            get
            {
                return _curAccount;
            }
            set
            {
                _curAccount = value;
            }
        }

        private string _senderTime = string.Empty;
        public string SenderTime
        {
            get
            {
                return _senderTime;
            }
            set
            {
                _senderTime = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SenderTime"));
            }
        }

        private string _id = string.Empty;
        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        private string _enterCode = string.Empty;
        public string EnterCode
        {
            get
            {
                return _enterCode;
            }
            set
            {
                _enterCode = value;
            }
        }

        /// <summary>
        /// Starts as 1, read.
        /// </summary>
        private int hasRead = 1;

        /// <summary>
        /// 阅读状态，0为未读，1为已读
        /// </summary>
        public int HasRead
        {
            get
            {
                return hasRead;
            }
            set
            {
                hasRead = value;
            }
        }

        private bool isChatroom = false;
        /// <summary>
        /// 用于判断是否会话记录中的
        /// </summary>
        public bool IsChatroom
        {
            get
            {
                return isChatroom;
            }
            set
            {
                isChatroom = value;
            }
        }

        private string _keyword;

        public string Keyword
        {
            get
            {
                return _keyword;
            }
            set
            {
                _keyword = value;
            }
        }

        /// <summary>
        /// Returns the object itself, so a template can bind to the whole message through a
        /// property path.
        /// </summary>
        public MessageData Data
        {
            get
            {
                return this;
            }
        }

        public string QuadatecAt { get; set; }

        /// <summary>
        /// 视频会议邀请的会议室地址
        /// </summary>
        public string VideoRoomUrl { get; set; }
        /// <summary>
        /// GetMsgTypeDescribe maps every value except Unknown to a resource key with the same name
        /// as the member.
        /// </summary>
        public enum ClientMessageType
        {
            NormalText = 0,
            LinkText = 1,
            Picture = 2,
            VoicePicture = 3,
            Location = 4,
            P2PVoice = 5,
            CompanyInfo = 6,
            FlashPicture = 7,
            SendFile = 8,
            DynamicPicture = 9,
            ChatroomNotify = 10,
            FocuseNotify = 11,
            StatusNotify = 12,
            SystemNotify = 13,
            Music = 14,
            PublicAccountNotify = 15,
            AppNotify = 16,
            Voice = 17,
            PubPicAndText = 18,
            ConfInvite = 19,
            Video=20,
            VideoInvite = 21,
            Unknown = 255
        }

        /// <summary>
        /// Unknown is 0, which is also the value of an unset _direction.
        /// </summary>
        public enum SendDirection
        {
            Unknown = 0,    //未知
            Outing,
            Incoming
        }

        /// <summary>
        /// Only HasSended, HasReceived and UnSuccessed get a description. Unknown and HasRead show
        /// empty text.
        /// </summary>
        public enum SendStatus
        {
            Unknown = 0,
            HasSended = 1,
            HasReceived = 2,
            UnSuccessed = 3,
            HasRead = 4,
            None = 5,
            CanNotSend = 6
        }

        /// <summary>
        /// 催阅状态标识
        /// </summary>
        public enum UrgeReadStatus
        {
            Unkown = 0,     //未知
            HasUrged,       //可以催阅
            UrgedSended     //已经催过阅
        }

        /// <summary>
        /// HasUrged and UrgedSended get their own text. Any other value, including Unkown, gets
        /// MsgReadStatus.Urge.
        /// </summary>
        public static string GetUrgeStatusDescribe(UrgeReadStatus status)
        {
            if (status == UrgeReadStatus.HasUrged)
            {
                return MsgReadStatus.HasUrged;
            }
            if (status == UrgeReadStatus.UrgedSended)
            {
                return MsgReadStatus.UrgedSended;
            }
            return MsgReadStatus.Urge;
        }

        /// <summary>
        /// FindResource throws when a key is missing from the application resources. Unknown and
        /// any unlisted value return null instead.
        /// </summary>
        public static string GetMsgTypeDescribe(ClientMessageType msgType)
        {
            switch (msgType)
            {
                case ClientMessageType.NormalText:
                    {
                        return Application.Current.FindResource("NormalText").ToString();
                    }
                case ClientMessageType.LinkText:
                    {
                        return Application.Current.FindResource("LinkText").ToString();
                    }
                case ClientMessageType.Picture:
                    {
                        return Application.Current.FindResource("Picture").ToString();
                    }
                case ClientMessageType.VoicePicture:
                    {
                        return Application.Current.FindResource("VoicePicture").ToString();
                    }
                case ClientMessageType.Location:
                    {
                        return Application.Current.FindResource("Location").ToString();
                    }
                case ClientMessageType.P2PVoice:
                    {
                        return Application.Current.FindResource("P2PVoice").ToString();
                    }
                case ClientMessageType.CompanyInfo:
                    {
                        return Application.Current.FindResource("CompanyInfo").ToString();
                    }
                case ClientMessageType.FlashPicture:
                    {
                        return Application.Current.FindResource("FlashPicture").ToString();
                    }
                case ClientMessageType.SendFile:
                    {
                        return Application.Current.FindResource("SendFile").ToString();
                    }
                case ClientMessageType.DynamicPicture:
                    {
                        return Application.Current.FindResource("DynamicPicture").ToString();
                    }
                case ClientMessageType.ChatroomNotify:
                    {
                        return Application.Current.FindResource("ChatroomNotify").ToString();
                    }
                case ClientMessageType.FocuseNotify:
                    {
                        return Application.Current.FindResource("FocuseNotify").ToString();
                    }
                case ClientMessageType.StatusNotify:
                    {
                        return Application.Current.FindResource("StatusNotify").ToString();
                    }
                case ClientMessageType.SystemNotify:
                    {
                        return Application.Current.FindResource("SystemNotify").ToString();
                    }
                case ClientMessageType.Music:
                    {
                        return Application.Current.FindResource("Music").ToString();
                    }
                case ClientMessageType.PublicAccountNotify:
                    {
                        return Application.Current.FindResource("PublicAccountNotify").ToString();
                    }
                case ClientMessageType.AppNotify:
                    {
                        return Application.Current.FindResource("AppNotify").ToString();
                    }
                case ClientMessageType.Voice:
                    {
                        return Application.Current.FindResource("Voice").ToString();
                    }
                case ClientMessageType.PubPicAndText:
                    {
                        return Application.Current.FindResource("PubPicAndText").ToString();
                    }
                case ClientMessageType.ConfInvite:
                    {
                        return Application.Current.FindResource("ConfInvite").ToString();
                    }
                case ClientMessageType.Video:
                    {
                        return Application.Current.FindResource("Video").ToString();
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unknown and HasRead return an empty string, which clears StatusDescribe when Status is
        /// set to them.
        /// </summary>
        private string GetStatusDescribe(SendStatus status)
        {
            string msg = string.Empty;
            switch (status)
            {
                case SendStatus.HasSended:
                    msg = Application.Current.FindResource("Msg_HasSend").ToString();
                    break;
                case SendStatus.HasReceived:
                    msg = Application.Current.FindResource("Msg_Arrive").ToString();
                    break;
                case SendStatus.UnSuccessed:
                    msg = Application.Current.FindResource("Msg_UnArrive").ToString();
                    break;
                default:
                    break;
            }
            return msg;
        }

        #endregion

    }


}
