/*
 * Shows one message from a search result: when first loaded, it reads the bound Message's type and
 * builds a matching child control inside contentGrid, taking the fields that control needs from
 * the raw content string. Most types carry "key=value" segments joined by "|||", which each branch
 * splits and scans; links are read as an XML fragment, and conference invites are filled in from
 * an HTTP request that finishes later. Each branch logs and swallows its own exceptions, so a bad
 * message leaves an empty row instead of breaking the list. Mouse enter and leave show or hide the
 * context link when the message has a keyword, and clicking that link raises ContextClick with the
 * message ID.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// Receives the ID of the message whose context link was clicked.
    /// </summary>
    public delegate void ContextClickHandler(string uid);

    /// <summary>
    /// SearchMessageUI.xaml 的交互逻辑
    /// </summary>
    public partial class SearchMessageUI : UserControl
    {
        /// <summary>
        /// Set on the first Loaded event; WPF can raise Loaded again, for example when the control
        /// is taken out of the visual tree and put back, and without this flag a second child
        /// control would be added to contentGrid.
        /// </summary>
        private bool is_load = false;

        public SearchMessageUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with no default value or change callback, so Message is null until set, and a
        /// value set after the first load does not rebuild the content, which is only built in
        /// UserControl_Loaded_1.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(MessageData), typeof(SearchMessageUI));
        public MessageData Message
        {
            set
            {
                this.SetValue(MessageProperty, value);
            }
            get
            {
                return (MessageData)this.GetValue(MessageProperty);
            }
        }

        /// <summary>
        /// 上下文点击
        /// </summary>
        public event ContextClickHandler ContextClick;

        //上下文点击事件
        protected void OnContextClick(String uid)
        {
            // The event is null while nobody is subscribed, so this check avoids a
            // NullReferenceException when the link is clicked with no listener.
            if (ContextClick != null)
            {
                ContextClick(uid);
            }
        }

        /// <summary>
        /// Builds the content once per control from Message. A null Message, or one of the listed
        /// types with null content, throws in the first steps and is only logged by the catch at
        /// the end, leaving the grid empty.
        /// </summary>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (is_load)
                {
                    return;
                }
                is_load = true;
                // Each case adds at most one child to contentGrid; a case that fails part way adds
                // nothing, because every Add comes after all parsing.
                MessageData.ClientMessageType type = this.Message.MessageType;
                switch (type)
                {
                    case MessageData.ClientMessageType.NormalText:
                        {
                            try
                            {
                                NormalTextUIControl normalMsg = new NormalTextUIControl();
                                normalMsg.Message = Message;
                                normalMsg.msg_content = this.Message.MessageContent;
                                contentGrid.Children.Add(normalMsg);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("文本加载异常：" + ex.Message);
                                break;
                            }
                        }
                    case MessageData.ClientMessageType.DynamicPicture:
                        {
                            try
                            {
                                GifImage dynamicImg = new GifImage();
                                string[] splitStr = new string[1] { "|||" };
                                // Example: "name=smile" splits into one segment, and the loop
                                // takes "smile" as the expression name.
                                string[] allContent = Message.MessageContent.Split(splitStr, StringSplitOptions.None);
                                String name = String.Empty;
                                foreach (String single in allContent)
                                {
                                    // Only a segment that begins with "name=" counts; if none
                                    // does, name stays empty and the lookup below gets an empty
                                    // name.
                                    if (single.IndexOf("name=") == 0)
                                    {
                                        name = single.Substring(5, single.Length - 5);
                                        break;
                                    }
                                }
                                string imagePath = ExpressionManager.GetExpressionPath(ExpressionType.GifImage, name);
                                // An empty path means no image was found for the name, and then no
                                // child is added at all.
                                if (!String.IsNullOrEmpty(imagePath))
                                {
                                    dynamicImg.Source = imagePath;
                                    contentGrid.Children.Add(dynamicImg);
                                }
                                break;
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("动态表情加载异常：" + ex.Message);
                                break;
                            }
                        }
                    case MessageData.ClientMessageType.Picture:
                        {
                            try
                            {
                                String[] splitStr = new string[1] { "|||" };
                                // Example:
                                // "fileid=group1/a.jpg|||smallfileid=group1/a_s.jpg|||filename=a.jpg|||filesize=2048"
                                // gives four segments, one per branch below.
                                string[] allContent = Message.MessageContent.Split(splitStr, StringSplitOptions.None);
                                String origin_pic_url = String.Empty;
                                String smallfileid = String.Empty;
                                String filename = String.Empty;
                                String filesize = String.Empty;
                                foreach (String single in allContent)
                                {
                                    if (single.IndexOf("fileid=") == 0)
                                    {
                                        origin_pic_url = single.Substring(7, single.Length - 7);
                                        // Replaces the "group1" prefix with a fixed http base
                                        // address, so a file id becomes a full download URL; every
                                        // occurrence of "group1" in the value is replaced, not
                                        // only the first.
                                        origin_pic_url = origin_pic_url.Replace("group1", "http://files.example:8090");
                                    }
                                    else if (single.IndexOf("smallfileid=") == 0)
                                    {
                                        smallfileid = single.Substring(12, single.Length - 12);
                                        smallfileid = smallfileid.Replace("group1", "http://files.example:8090");
                                    }
                                    else if (single.IndexOf("filename=") >= 0)
                                    {
                                        filename = single.Substring(9, single.Length - 9);
                                    }
                                    else if (single.IndexOf("filesize=") >= 0)
                                    {
                                        filesize = single.Substring(9, single.Length - 9);
                                    }
                                }

                                NormalImageUIControl img = new NormalImageUIControl();

                                //我自己发送的文件资料
                                if (this.Message.Direction == MessageData.SendDirection.Outing && allContent.Count() < 2)
                                {
                                    img.IsMySelf = true;
                                    if (string.IsNullOrEmpty(filename))
                                    {
                                        filename = this.Message.MessageContent;
                                    }
                                }

                                img.CurAccount = this.Message.CurAccount;
                                img.ID = this.Message.ID;
                                img.SmallImageURL = smallfileid;
                                img.BigImageURL = origin_pic_url;
                                img.Filename = filename;
                                if (!String.IsNullOrEmpty(filesize))
                                {
                                    // double.Parse follows the current culture; text that is not a
                                    // number throws FormatException, which the catch logs, and the
                                    // image control is then never added.
                                    img.Size = double.Parse(filesize);
                                }
                                contentGrid.Children.Add(img);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("图片加载异常：" + ex.Message);
                                break;
                            }
                        }
                    case MessageData.ClientMessageType.LinkText:
                        {
                            try
                            {
                                LinkTextUIControl linkMsg = new LinkTextUIControl();
                                linkMsg.Message = Message;
                                String content_mes = String.Empty;
                                String Origin_str = Message.MessageContent;
                                // Text in front of the first '<' is kept as plain text and the
                                // rest is read as XML. Example: "see <a href=\"u\">here</a>" gives
                                // Url "u" and Content "see here". With no '<' at all, start_pos is
                                // -1 and Substring throws, which the catch logs.
                                int start_pos = Message.MessageContent.IndexOf('<');
                                if (start_pos != 0)
                                {
                                    content_mes = Message.MessageContent.Substring(0, start_pos);
                                    Origin_str = Message.MessageContent.Substring(start_pos);
                                }
                                // Prohibit makes a document type declaration throw, a null
                                // resolver fetches nothing outside the string, and whitespace-only
                                // nodes are skipped.
                                System.Xml.XmlReaderSettings xmlSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
                                System.Xml.Linq.XDocument xml;
                                // A bare '&' (one that starts no entity) is not valid XML, so it is
                                // written as "&amp;", which the parser turns back into '&'.
                                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(new System.IO.StringReader(Global.EscapeBareAmpersands(Origin_str)), xmlSettings))
                                {
                                    xml = System.Xml.Linq.XDocument.Load(xmlReader);
                                }
                                System.Xml.Linq.XElement root = xml.Root;
                                // A root element without an href attribute makes Attribute return
                                // null, so .Value throws and the catch logs it; root.Value joins
                                // the text of all nested elements.
                                String sec_url = root.Attribute("href").Value.ToString();
                                content_mes += root.Value.ToString();
                                linkMsg.Url = sec_url;
                                linkMsg.Content = content_mes;
                                contentGrid.Children.Add(linkMsg);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("链接加载异常：" + ex.Message);
                                break;
                            }
                        }
                    case MessageData.ClientMessageType.CompanyInfo:
                        {
                            try
                            {
                                NewsMessageUIControl appContent = new NewsMessageUIControl();
                                appContent.Message = Message.MessageContent;
                                contentGrid.Children.Add(appContent);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("CompanyInfo加载异常：" + ex.Message);
                                break;
                            }
                        }
                    case MessageData.ClientMessageType.ConfInvite:
                        {
                            try
                            {
                                string allStr = Message.MessageContent;
                                // Takes everything after the first '='; example "roomjid=abc"
                                // gives "abc". With no '=', IndexOf gives -1, so the start is 0
                                // and the whole string is used.
                                string roomjid = allStr.Substring(allStr.IndexOf("=") + 1);
                                // The call returns once the request is under way; the invite
                                // control is added to contentGrid later, when the reply arrives.
                                ConfInivte(roomjid);
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("ConfInvite加载异常：" + ex.Message);
                            }
                            break;
                        }
                    case MessageData.ClientMessageType.Voice:
                        {
                            try
                            {
                                string[] splitStr = new string[1] { "|||" };
                                string[] allContent = Message.MessageContent.Split(splitStr, StringSplitOptions.None);
                                String originVoicefile = String.Empty;
                                String voiceFileid = String.Empty;
                                foreach (String single in allContent)
                                {
                                    if (single.IndexOf("fileid=") == 0)
                                    {
                                        voiceFileid = single.Substring(7, single.Length - 7);
                                        voiceFileid = voiceFileid.Replace("group1", "http://files.example:8090");
                                        // Takes the part after the last '/' of the whole segment
                                        // as the local file name; example "fileid=group1/v/x.amr"
                                        // gives "x.amr". With no '/', the whole segment, "fileid="
                                        // included, is used.
                                        originVoicefile = single.Substring(single.LastIndexOf("/") + 1);
                                    }
                                    else if (single.IndexOf("filesize=") == 0)
                                    {
                                        String fileSize = single.Substring(9, single.Length - 9);
                                    }
                                }
                                NormalVoiceUIControl voice = new NormalVoiceUIControl();
                                // The local file goes under the "voicefile" folder of
                                // Global.ResourceDir, while file_url keeps the remote address.
                                voice.Filename = Global.ResourceDir + "voicefile\\" + originVoicefile;
                                voice.file_url = voiceFileid;
                                contentGrid.Children.Add(voice);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("语音加载异常：" + ex.Message);
                                break;
                            }
                        }
                    case MessageData.ClientMessageType.Video:
                        {
                            try
                            {
                                String[] splitStr = new string[1] { "|||" };
                                // Only the fileid and smallfileid segments reach the video
                                // control; the full and thumbnail URLs get the same "group1"
                                // replacement as pictures.
                                string[] allContent = Message.MessageContent.Split(splitStr, StringSplitOptions.None);
                                String origin_file_id = String.Empty;
                                String smallfileid = String.Empty;
                                foreach (String single in allContent)
                                {
                                    if (single.IndexOf("fileid=") == 0)
                                    {
                                        origin_file_id = single.Substring(7, single.Length - 7);
                                        origin_file_id = origin_file_id.Replace("group1", "http://files.example:8090");
                                    }
                                    else if (single.IndexOf("smallfileid=") == 0)
                                    {
                                        smallfileid = single.Substring(12, single.Length - 12);
                                        smallfileid = smallfileid.Replace("group1", "http://files.example:8090");
                                    }
                                    else if (single.IndexOf("filename=") >= 0)
                                    {
                                        String filename = single.Substring(9, single.Length - 9);
                                    }
                                    else if (single.IndexOf("filesize=") >= 0)
                                    {
                                        String filesize = single.Substring(9, single.Length - 9);
                                    }
                                }
                                NormalVideoUIControl video = new NormalVideoUIControl();
                                video.SmallField_Url = smallfileid;
                                video.file_url = origin_file_id;
                                contentGrid.Children.Add(video);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("视频加载异常：" + ex.Message);
                                break;
                            }
                        }
                    case MessageData.ClientMessageType.SendFile:
                        {
                            try
                            {
                                String[] splitStr = new string[1] { "|||" };
                                // Example: "url=group1/f.doc|||name=f.doc|||size=512" gives a URL,
                                // file name "f.doc" and size 512.
                                string[] allContent = Message.MessageContent.Split(splitStr, StringSplitOptions.None);
                                String urlStr = String.Empty;
                                String filename = String.Empty;
                                String filesize = String.Empty;
                                foreach (String single in allContent)
                                {
                                    if (single.IndexOf("url=") == 0)
                                    {
                                        urlStr = single.Substring(4, single.Length - 4);
                                        urlStr = urlStr.Replace("group1", "http://files.example:8090");
                                    }
                                    else if (single.IndexOf("name=") >= 0)
                                    {
                                        filename = single.Substring(5, single.Length - 5);
                                    }
                                    else if (single.IndexOf("size=") >= 0)
                                    {
                                        filesize = single.Substring(5, single.Length - 5);
                                    }
                                }
                                SendFileControl fileMsg = new SendFileControl();

                                //我自己发送的文件资料
                                if (Message.Direction == MessageData.SendDirection.Outing && allContent.Count() < 2)
                                {
                                    fileMsg.IsMySelf = true;
                                    if (string.IsNullOrEmpty(filename))
                                    {
                                        filename = Message.MessageContent;
                                    }
                                }

                                fileMsg.CurAccount = Message.CurAccount;
                                fileMsg.ID = Message.ID;
                                fileMsg.FileURL = urlStr;
                                fileMsg.Filename = filename;
                                // Passes the enum member's name, for example "Outing", as a
                                // string.
                                fileMsg.Direction = Message.Direction.ToString();
                                // Keeps only the part before the first '@'; example
                                // "user1@host/res" gives "user1". An account without '@' is passed
                                // on whole, and a null SendAccount throws and is logged.
                                if (Message.SendAccount.Contains('@'))
                                {
                                    fileMsg.SendAccount = Message.SendAccount.Substring(0, Message.SendAccount.IndexOf('@'));
                                }
                                else
                                {
                                    fileMsg.SendAccount = Message.SendAccount;
                                }
                                if (!String.IsNullOrEmpty(filesize))
                                {
                                    fileMsg.Size = double.Parse(filesize);
                                }
                                contentGrid.Children.Add(fileMsg);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Global.log.Error("文件加载异常：" + ex.Message);
                                break;
                            }
                        }
                    default:
                        // Any other message type gets no content, and the border around the
                        // content is collapsed so no empty frame is shown.
                        this.contentBorder.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("UserControl_Loaded_1异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Asks the HTTP client for the invite details of the room; the control is added only when
        /// the reply's status is 0, and any other status adds nothing. Its own try/catch logs a
        /// failed request.
        /// </summary>
        private async Task ConfInivte(string roomjid)
        {
            try
            {
                MyHttpClient.VideoConfInviteArgs m = await Global.HttpClient.RequestGetVideoConfInviteInfo(roomjid, "default", "zh-cn");
                if (m.status == 0)
                {
                    // Copies the room ID, image URL, text and title from the reply into a new
                    // invite control before adding it to contentGrid.
                    videoConfInvite c = new videoConfInvite();
                    c.roomjid = roomjid;
                    c.imageUrl = m.imageUrl;
                    c.contentStr = m.content;
                    c.titleStr = m.title;
                    this.contentGrid.Children.Add(c);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("ConfInvite加载异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 上下文点击
        /// </summary>
        private void ContextTxt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Raises ContextClick with the message ID, so a subscriber can open the conversation
            // around this message.
            OnContextClick(Message.ID);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // The context link is shown only for messages that carry a search keyword; messages
            // without one never show it.
            if (!string.IsNullOrEmpty(Message.Keyword))
            {
                ContextTxt.Visibility = Visibility.Visible;
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Returns at once while no Message is bound, so leaving the control before data
            // arrives does nothing.
            if (Message == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(Message.Keyword))
            {
                // Hides the link again on leave, matching the rule used on enter.
                ContextTxt.Visibility = Visibility.Collapsed;
            }
        }
    }
}
