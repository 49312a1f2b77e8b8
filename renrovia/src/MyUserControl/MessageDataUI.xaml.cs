/*
 * Renders one chat message, taken from the Message dependency property, as a WPF control. On the
 * first Loaded event it sets the avatar and the resend button images, and shows or hides the
 * sender name, read-status and urge elements by chatroom and sender. It then parses the
 * "|||"-separated key=value content and adds a control for the message type to contentGrid. For
 * outgoing messages that are not system notices, CheckSendStatus and SendAgain call each other,
 * using sendCount to count rounds. They poll the status, retry up to twice, then mark the message
 * undelivered and store it through Global.SQLiteClient. Clicking the read-status or urge element
 * opens a QueryStatusWindow.
 */
#region

using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

#endregion

namespace renrovia.MyUserControl
{
    /// <summary>
    ///     MessageDataUI.xaml 的交互逻辑
    /// </summary>
    public partial class MessageDataUI
    {
        #region Properties

        /// <summary>
        /// Registered with null metadata, so there is no default value and no change callback. The
        /// Loaded handler reads Message once, so assigning another message after loading does not
        /// rebuild the content.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message",
            typeof (MessageData), typeof (MessageDataUI), null);
        /// <summary>
        /// Counts the polling rounds that ended with the status still Unknown. It decides whether
        /// CheckSendStatus retries, waits for the connection, or marks the message undelivered. It
        /// is reset to 0 only on the failure, third-round and exception paths.
        /// </summary>
        private int sendCount;
        /// <summary>
        /// Guards UserControl_Loaded_1, because WPF raises Loaded again each time the element is
        /// put back into the visual tree. Without it, avatar, visibility and content setup would
        /// run again and add a second content control.
        /// </summary>
        private bool is_load; //初始化判断
        public MessageData Message
        {
            get { return (MessageData)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }        
        #endregion

        #region Constructor

        public MessageDataUI()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true on every path. Callers use it for its side effects: retrying through
        /// SendAgain, or marking the message UnSuccessed with the localized Msg_UnArrive text and
        /// saving it.
        /// </summary>
        private async Task<Boolean> CheckSendStatus()
        {
            try
            {

                // A status other than UnSuccessed or Unknown (for example already sent or read)
                // needs no watching, so the method leaves without touching sendCount.
                if (Message.Status != MessageData.SendStatus.UnSuccessed&&Message.Status != MessageData.SendStatus.Unknown)
                    return true;
                // The counter advances only while the status stays Unknown, so this waits at most
                // 20 one-second steps, about 20 s. An UnSuccessed status is not Unknown, so it
                // leaves after the first second. Any change away from Unknown also returns without
                // resetting sendCount.
                for (var i = 0; i < 20;)
                {
                    await Task.Delay(1000);
                    // Message can be cleared while the method is waiting, and nothing remains to
                    // check then.
                    if (Message == null) return true;
                    if (Message.Status == MessageData.SendStatus.Unknown)
                        i++;
                    else
                        return true;
                }
                // Reached only when the status was still Unknown after all 20 checks. Example:
                // first timeout gives sendCount 1 and a retry, second gives 2, third gives 3.
                sendCount++;

                if (sendCount == 1)
                {
                    // After the loop the status can only be Unknown here, so the first timed-out
                    // round always calls SendAgain. SendAgain sets Unknown and calls this method
                    // again, starting a new polling round with sendCount at 1.
                    if (Message.Status == MessageData.SendStatus.UnSuccessed || Message.Status == MessageData.SendStatus.Unknown)
                    {
                        SendAgain();
                        return true;
                    }
                    return true;
                }
                if (sendCount == 2)
                {
                    // On the second timeout it waits up to 20 s for the XMPP client to reconnect,
                    // checking once per second and stopping as soon as it is connected.
                    for (var i = 0; i < 20; i++)
                    {
                        await Task.Delay(1000);
                        if (Global.XMPPClient.IsConnected)
                            break;
                    }
                    // One last retry is made only if XMPP is connected and the OS reports a
                    // network; that retry leads to round three if it also times out.
                    if (Global.XMPPClient.IsConnected && NetworkInterface.GetIsNetworkAvailable())
                    {
                        SendAgain();
                        return true;
                    }
                    // With no connection, the message is marked undelivered through the control's
                    // Dispatcher. The Message null check is repeated because the control may have
                    // dropped its message by the time the queued delegate runs.
                    Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                    {
                        if (Message == null) return;
                        if (Message.Status == MessageData.SendStatus.UnSuccessed || Message.Status == MessageData.SendStatus.Unknown)
                        {
                            Message.Status = MessageData.SendStatus.UnSuccessed;
                            Message.StatusDescribe = Application.Current.FindResource("Msg_UnArrive").ToString();
                            // Writes the UnSuccessed status and description to the local message
                            // store for the message's account, so the failure shows again when the
                            // chat is reopened.
                            Global.SQLiteClient.updateMessageRecord(Message.CurAccount, Message, false, false);
                        }
                        // Resetting inside the delegate means a later manual resend starts again
                        // from the first round.
                        sendCount = 0;
                    }));
                    return true;
                }
                // Third timeout, after the second retry also got no answer. The message is marked
                // undelivered, then execution falls through to the reset below.
                if (sendCount == 3)
                {
                    Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                    {
                        if (Message == null) return;
                        if (Message.Status == MessageData.SendStatus.UnSuccessed || Message.Status == MessageData.SendStatus.Unknown)
                        {
                            Message.Status = MessageData.SendStatus.UnSuccessed;
                            Message.StatusDescribe = Application.Current.FindResource("Msg_UnArrive").ToString();
                            Global.SQLiteClient.updateMessageRecord(Message.CurAccount, Message, false, false);
                        }
                        sendCount = 0;
                    }));
                }
            }
            catch (Exception ex)
            {
                // Logs only the stack trace and then falls through, so sendCount is reset after an
                // exception too.
                Global.log.Error("发送消息CheckSendStatus失败" + ex.StackTrace);
            }
            sendCount = 0;
            return true;
        }

        /// <summary>
        /// Runs synchronously because it contains no await. It returns false if the avatar lookup
        /// for MemberAccount or the assignment throws, and true otherwise.
        /// </summary>
        private async Task<Boolean> LoadPhoto()
        {
            try
            {
                ImageSource image = null;
                image = Global.AvaterManager.GetAvaterImage(Message.MemberAccount);
                avater.Source = image;
            }
            catch (Exception ex)
            {
                Global.log.Error("加载头像异常：" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds everything once per control instance (see is_load). Each message-type case has
        /// its own try/catch, so bad content hides only the content part, while the avatar and
        /// status elements stay set up.
        /// </summary>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (is_load) return;
                is_load = true;
                LoadPhoto();
                // siteoforigin pack URIs load the normal and pressed images of the resend button
                // from files next to the application's launch location, not from embedded
                // resources.
                unsend.ImageSource =
                    new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/unsend.png"));
                unsend.PressImageSource =
                    new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/unsends.png"));
                if (Message.Direction == MessageData.SendDirection.Outing &&
                    Message.MessageType != MessageData.ClientMessageType.SystemNotify)
                {
                    // Not awaited: send-status watching keeps running in the background while the
                    // rest of the layout is built.
                    CheckSendStatus();
                }
                if (Message.IsChatroom)
                {
                    urgeBtn.Visibility = Visibility.Collapsed;
                }

                // The sender name shows only for other members' messages in a chatroom. In a
                // one-to-one chat both this and the read-status element are hidden. For your own
                // chatroom message only the read-status element stays.
                if (!Message.IsChatroom || Message.MemberAccount == Global.CurrentUserName)
                {
                    nameText.Visibility = Visibility.Collapsed;
                    nameText.Width = 0;

                    notifyText.Margin = new Thickness(0);
                }
                // The read-status element is kept only for your own messages in a chatroom, the
                // only case where QueryStatus is reached from a click.
                if (!Message.IsChatroom || Message.MemberAccount != Global.CurrentUserName)
                {
                    quertStatus.Visibility = Visibility.Collapsed;
                    quertStatus.Width = 0;
                    quertStatus.Height = 0;
                }

                switch (Message.MessageType)
                {
                    case MessageData.ClientMessageType.NormalText:
                        try
                        {

                            NormalTextUIControl normal_textUI = new NormalTextUIControl();
                            normal_textUI.Message = Message;
                            normal_textUI.msg_content = Message.MessageContent;
                            contentGrid.Children.Add(normal_textUI);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("文本加载异常：" + ex.Message);
                        }
                        break;
                    case MessageData.ClientMessageType.DynamicPicture:
                        try
                        {
                            var gifImage = new GifImage();
                            // Content is a list of segments split on "|||". For a dynamic picture
                            // only the first segment starting with "name=" is used, with the
                            // five-character key removed.
                            var splitStrings = new[] { "|||" };
                            var tempMessageContent = Message.MessageContent.Split(splitStrings,
                                        StringSplitOptions.None);
                            var fileNameS = String.Empty;
                            var fileNameL = String.Empty;

                            foreach (var tempstr in tempMessageContent)
                            {
                                if (tempstr.IndexOf("name=") == 0)
                                {
                                    fileNameS = tempstr.Substring(5, tempstr.Length - 5);
                                    break;
                                }
                            }
                            // If no expression path is found for the name, no control is added and
                            // the content area stays empty.
                            var expressionPath = ExpressionManager.GetExpressionPath(ExpressionType.GifImage, fileNameS);
                            if (!String.IsNullOrEmpty(expressionPath))
                            {
                                gifImage.Source = expressionPath;
                                contentGrid.Children.Add(gifImage);
                            }
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("动态表情加载异常：" + ex.Message);
                        }
                        break;

                    case MessageData.ClientMessageType.Picture:
                        try
                        {
                            var splitStrings = new[] { "|||" };
                            var tempMessageContent = Message.MessageContent.Split(splitStrings,
                                        StringSplitOptions.None);
                            var fileIDS = string.Empty;
                            var fileIDL = string.Empty;
                            var filename = string.Empty;
                            var fileSize = string.Empty;

                            // "fileid=" and "smallfileid=" must start the segment. A segment
                            // "smallfileid=x" has "fileid=" at index 5, not 0, so it reaches the
                            // second branch. The "group1" prefix is replaced by a fixed HTTP
                            // server prefix to make a download URL.
                            foreach (var tempstr in tempMessageContent)
                            {
                                if (tempstr.IndexOf("fileid=") == 0)
                                {
                                    fileIDL = tempstr.Substring(7, tempstr.Length - 7);
                                    fileIDL = fileIDL.Replace("group1", "http://files.example:8090");
                                }
                                else if (tempstr.IndexOf("smallfileid=") == 0)
                                {
                                    fileIDS = tempstr.Substring(12, tempstr.Length - 12);
                                    fileIDS = fileIDS.Replace("group1", "http://files.example:8090");
                                }
                                else if (tempstr.IndexOf("filename=") >= 0)
                                {
                                    // The filename and filesize checks accept the key anywhere in
                                    // the segment but always drop the first nine characters.
                                    filename = tempstr.Substring(9, tempstr.Length - 9);
                                }
                                else if (tempstr.IndexOf("filesize=") >= 0)
                                {
                                    fileSize = tempstr.Substring(9, tempstr.Length - 9);
                                }
                            }
                            var normal_imageUI = new NormalImageUIControl();
                            // An outgoing picture whose content has no "|||" separator is treated
                            // as your own, and if no filename= key was found the whole content is
                            // used as the file name. SendAgain uses the same single-segment test
                            // to choose re-upload.
                            if (Message.Direction == MessageData.SendDirection.Outing && tempMessageContent.Count() < 2)
                            {
                                normal_imageUI.IsMySelf = true;
                                if (string.IsNullOrEmpty(filename))
                                    filename = Message.MessageContent;
                            }

                            normal_imageUI.CurAccount = Message.CurAccount;
                            normal_imageUI.ID = Message.ID;
                            normal_imageUI.SmallImageURL = fileIDS;
                            normal_imageUI.BigImageURL = fileIDL;
                            normal_imageUI.Filename = filename;
                            // Double.Parse uses the current culture and throws on non-numeric
                            // text. The catch below then logs it and the image control is not
                            // added.
                            if (!string.IsNullOrEmpty(fileSize))
                                normal_imageUI.Size = Double.Parse(fileSize);
                            
                            contentGrid.Children.Add(normal_imageUI);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("图片加载异常：" + ex.Message);
                        }

                        break;
                    case MessageData.ClientMessageType.LinkText:
                        try
                        {

                            var linkContentUI = new LinkTextUIControl();
                            linkContentUI.Message = Message;
                            var content = Message.MessageContent;
                            var notLink = string.Empty;
                            // Content with "|||" carries the link markup in the first segment and
                            // an image URL in the second. Without a second segment, temp[1] throws
                            // and is logged.
                            if (content.Contains("|||"))
                            {
                                var temp = content.Split(new[] { "|||" }, StringSplitOptions.None);
                                linkContentUI.ImgUrl = temp[1];
                                notLink = temp[0];
                            }
                            else
                                notLink = content;
                            var linkHeader = string.Empty;
                            var tempLinkStart = notLink.IndexOf('<');
                            // Example: "see <a href='u'>site</a>" gives prefix "see ", Url "u" and
                            // shown text "see site". If there is no '<', IndexOf returns -1,
                            // Substring throws and the case is logged.
                            if (tempLinkStart != 0)
                            {
                                linkHeader = notLink.Substring(0, tempLinkStart);
                                notLink = notLink.Substring(tempLinkStart);
                            }
                            // The part from the first '<' must be a single well-formed element
                            // with an href attribute. Otherwise the exception is logged and no
                            // link is shown. Text before '<' becomes a prefix of the shown text.
                            // A bare "&" (one that starts no entity) would make XDocument.Parse
                            // fail, so it is written as "&amp;", which the parser turns back into
                            // "&" in the URL and the shown text.
                            var document = XDocument.Parse(Global.EscapeBareAmpersands(notLink));
                            var hrefElement = document.Root;
                            var url = hrefElement.Attribute("href").Value.ToString();
                            linkHeader += hrefElement.Value.ToString();
                            linkContentUI.Url = url;
                            linkContentUI.Content = linkHeader;
                            contentGrid.Children.Add(linkContentUI);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("链接加载异常：" + ex.Message);
                        }
                        break;
                    case MessageData.ClientMessageType.CompanyInfo:
                        try
                        {
                            var newsUI = new NewsMessageUIControl();
                            newsUI.Message = Message.MessageContent;
                            contentGrid.Children.Add(newsUI);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("CompanyInfo加载异常：" + ex.Message);
                        }
                        break;
                    case MessageData.ClientMessageType.ConfInvite:
                        try
                        {
                            var content = Message.MessageContent;
                            // The room JID is everything after the first '='. With no '=' present,
                            // IndexOf gives -1, and the whole content is used.
                            var roomjid = content.Substring(content.IndexOf("=") + 1);
                            // Not awaited, so the invite view is added to contentGrid only after
                            // the HTTP request returns, later than the rest of the layout.
                            ConfInivte(roomjid);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("ConfInvite加载异常：" + ex.Message);
                        }
                        break;
                    case MessageData.ClientMessageType.Voice:
                        try
                        {

                            var splitStrings = new[] { "|||" };
                            var tempMessageContent = Message.MessageContent.Split(splitStrings,
                                        StringSplitOptions.None);
                            var filename = string.Empty;
                            var fileSize = string.Empty;
                            var fileID = string.Empty;

                            // Only "fileid=" is used: its value becomes the download URL, and the
                            // text after the last '/' becomes the local name. Example:
                            // "fileid=group1/M00/ab.amr" gives "ab.amr", stored under
                            // ResourceDir\voicefile\.
                            foreach (var tempstr in tempMessageContent)
                            {
                                if (tempstr.IndexOf("fileid=") == 0)
                                {
                                    fileID = tempstr.Substring(7, tempstr.Length - 7);
                                    fileID = fileID.Replace("group1", "http://files.example:8090");
                                    filename = tempstr.Substring(tempstr.LastIndexOf("/") + 1);
                                }
                                else if (tempstr.IndexOf("filesize=") == 0)
                                {
                                    string tempfileSize = tempstr.Substring(9, tempstr.Length - 9);
                                }
                            }
                            var normal_voiceUI = new NormalVoiceUIControl();
                            normal_voiceUI.Filename = Global.ResourceDir + "voicefile\\" + filename;
                            normal_voiceUI.file_url = fileID;
                            contentGrid.Children.Add(normal_voiceUI);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("语音加载异常：" + ex.Message);
                        }
                        break;
                    case MessageData.ClientMessageType.Video:
                        try
                        {

                            var splitStrings = new[] { "|||" };
                            var tempMessageContent = Message.MessageContent.Split(splitStrings,
                                        StringSplitOptions.None);
                            var fileIDS = string.Empty;
                            var fileIDL = string.Empty;
                            var filename = string.Empty;
                            var fileSize = string.Empty;

                            // Parsed like the picture case, but only the small and large URLs are
                            // passed to the video control.
                            foreach (var tempstr in tempMessageContent)
                            {
                                if (tempstr.IndexOf("fileid=") == 0)
                                {
                                    fileIDL = tempstr.Substring(7, tempstr.Length - 7);
                                    fileIDL = fileIDL.Replace("group1", "http://files.example:8090");
                                }
                                else if (tempstr.IndexOf("smallfileid=") == 0)
                                {
                                    fileIDS = tempstr.Substring(12, tempstr.Length - 12);
                                    fileIDS = fileIDS.Replace("group1", "http://files.example:8090");
                                }
                                else if (tempstr.IndexOf("filename=") >= 0)
                                {
                                    filename = tempstr.Substring(9, tempstr.Length - 9);
                                }
                                else if (tempstr.IndexOf("filesize=") >= 0)
                                {
                                    fileSize = tempstr.Substring(9, tempstr.Length - 9);
                                }
                            }
                            var normal_videoUI = new NormalVideoUIControl();
                            normal_videoUI.SmallField_Url = fileIDS;
                            normal_videoUI.file_url = fileIDL;
                            contentGrid.Children.Add(normal_videoUI);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("视频加载异常：" + ex.Message);
                        }
                        break;
                    case MessageData.ClientMessageType.SendFile:
                        try
                        {
                            var splitStrings = new[] { "|||" };
                            var tempMessageContent = Message.MessageContent.Split(splitStrings,
                                        StringSplitOptions.None);
                            var fileURL = string.Empty;
                            var fileName = string.Empty;
                            var fileSize = string.Empty;

                            foreach (var tempstr in tempMessageContent)
                            {
                                // "url=" must start the segment and is checked first. The name and
                                // size keys are then matched anywhere in a segment, with their
                                // first five characters dropped.
                                if (tempstr.IndexOf("url=") == 0)
                                {
                                    fileURL = tempstr.Substring(4, tempstr.Length - 4);
                                    fileURL = fileURL.Replace("group1", "http://files.example:8090");
                                }
                                else if (tempstr.IndexOf("name=") >= 0)
                                {
                                    fileName = tempstr.Substring(5, tempstr.Length - 5);
                                }
                                else if (tempstr.IndexOf("size=") >= 0)
                                {
                                    fileSize = tempstr.Substring(5, tempstr.Length - 5);
                                }
                            }
                            var sendFileControl = new SendFileControl();
                            if (Message.Direction == MessageData.SendDirection.Outing && tempMessageContent.Count() < 2)
                            {
                                sendFileControl.IsMySelf = true;
                                if (string.IsNullOrEmpty(fileName))
                                    fileName = Message.MessageContent;
                            }
                            sendFileControl.CurAccount = Message.CurAccount;
                            sendFileControl.ID = Message.ID;
                            sendFileControl.FileURL = fileURL;
                            sendFileControl.Filename = fileName;
                            sendFileControl.Direction = Message.Direction.ToString();
                            // Only the part of the sender account before '@' is passed. Example:
                            // "bob@host" gives "bob", while an account without '@' is passed
                            // unchanged.
                            if (Message.SendAccount.Contains('@'))
                            {
                                sendFileControl.SendAccount = Message.SendAccount.Substring(0, Message.SendAccount.IndexOf('@'));
                            }
                            else
                            {
                                sendFileControl.SendAccount = Message.SendAccount;
                            }
                            if (!string.IsNullOrEmpty(fileSize))
                                sendFileControl.Size = Double.Parse(fileSize);
                            contentGrid.Children.Add(sendFileControl);
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("文件加载异常：" + ex.Message);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("UserControl_Loaded_1异常：" + ex.Message);
            }
        }
        /// <summary>
        /// 视频会议
        /// </summary>
        private async Task ConfInivte(string roomjid)
        {
            try
            {
                // The room JID is sent with the fixed values "default" and "zh-cn". Any status
                // other than 0 leaves the content area empty and shows no error.
                var args = await Global.HttpClient.RequestGetVideoConfInviteInfo(roomjid, "default", "zh-cn");
                if (args.status == 0)
                {
                    var view = new videoConfInvite();
                    view.roomjid = roomjid;
                    view.imageUrl = args.imageUrl;
                    view.contentStr = args.content;
                    view.titleStr = args.title;
                    contentGrid.Children.Add(view);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("ConfInvite加载异常：" + ex.Message);
            }
        }
        /// <summary>
        /// A manual resend goes through the same SendAgain path as the automatic retries and does
        /// not change sendCount.
        /// </summary>
        private void unsend_Clicked_1(object sender)
        {
            SendAgain();
        }

        /// <summary>
        /// Sets the status to Unknown first so the CheckSendStatus started at the end polls again
        /// instead of returning at once.
        /// </summary>
        private void SendAgain()
        {
            try
            {
                Message.Status = MessageData.SendStatus.Unknown;
                if (Message.MessageType == MessageData.ClientMessageType.Picture)
                {
                    var splitStrings = new[] { "|||" };

                    // RemoveEmptyEntries is used here while the Loaded handler splits with None.
                    // Both count content with no "|||" as a single segment, which means the file
                    // itself was not uploaded.
                    var tempMessageContent = Message.MessageContent.Split(splitStrings,
                        StringSplitOptions.RemoveEmptyEntries);

                    if (tempMessageContent.Length <= 1)
                    {
                        // Relies on the control built by the Loaded handler being the first child
                        // of contentGrid. If it is missing or of another type, the cast gives null
                        // and the call throws, which is logged below.
                        var imageUI = contentGrid.Children[0] as NormalImageUIControl;
                        imageUI.ReUpload();

                        CheckSendStatus();
                        return;
                    }
                }
                else if (Message.MessageType == MessageData.ClientMessageType.SendFile)
                {
                    var splitStrings = new[] { "|||" };

                    var tempMessageContent = Message.MessageContent.Split(splitStrings,
                        StringSplitOptions.RemoveEmptyEntries);

                    if (tempMessageContent.Length <= 1)
                    {
                        var fileUI = contentGrid.Children[0] as SendFileControl;
                        fileUI.ReUploadFiles();

                        CheckSendStatus();
                        return;
                    }
                }

                // Other messages are resent through the chat page registered for the message's
                // account. If none is open, nothing is resent, but the status is still watched and
                // can time out into a retry or a failure.
                if (Global.ChatPageDic.ContainsKey(Message.CurAccount))
                {
                    Global.ChatPageDic[Message.CurAccount].RetrySend(Message.ID, Message.MessageContent, Message.QuadatecAt);
                }

                CheckSendStatus();
            }
            catch (Exception ex)
            {
                Global.log.Error("unsend_Clicked_1异常：" + ex.Message);
            }
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Opens a chat with the member whose avatar was clicked, passing fixed option values.
            Global.MainPage.ChatWithBody(Message.MemberAccount, false, "", false, true);
        }

        private async Task QueryStatus(string roomjid, string msgjid)
        {
            try
            {
                var tempjid = roomjid;
                if (tempjid.IndexOf("@") >= 0)
                    tempjid = tempjid.Substring(0, tempjid.IndexOf("@"));
                var unreadReceiveMemberList = await Global.HttpClient.RequestQueryChatroomMessageSendStatus(tempjid, msgjid);
                // A non-zero status shows the localized QueryFail text and opens no window.
                if (unreadReceiveMemberList.status != 0)
                {

                    MyMessageBox.Show(Application.Current.Resources["QueryFail"].ToString(), "", "");
                    return;
                }
                // When no member is left unread, the read-status element is hidden, and the
                // message is set to HasRead and saved. The window is still shown with the empty
                // list.
                if (unreadReceiveMemberList.unReadList.Count <= 0)
                {
                    quertStatus.Visibility = Visibility.Collapsed;
                    quertStatus.Width = 0;
                    Message.Status = MessageData.SendStatus.HasRead;
                    await Global.SQLiteClient.updateMessageRecord(roomjid, Message, false, false);
                }
                var qm = new QueryStatusWindow(false);
                qm.LoadStatus(Message, tempjid, unreadReceiveMemberList);
                qm.Show();
            }
            catch (Exception ex)
            {
                Global.log.Error("QueryStatus异常：" + ex.Message);
            }
        }

        private void quertStatus_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored unless the element is visible; the Loaded handler and QueryStatus
            // can both collapse it.
            if (quertStatus.Visibility == Visibility.Visible)
            {
                QueryStatus(Message.CurAccount, Message.ID);
            }
        }

        private void MsgUrgeFireButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the status window with the flag set to true and no unread list. It is passed
            // the full account, not the shortened JID QueryStatus uses.
            var qm = new QueryStatusWindow(true);
            qm.LoadStatus(Message, Message.CurAccount, null);
            qm.Show();
        }

        #endregion
    }
}
