/*
 * Shows one conversation's messages in a list control bound to an observable collection.
 * InitMessage clears the collection and refills it from the local SQLite store through
 * LoadHistoryMessage. Each message then goes through InsertMessage, which turns some rich message
 * types into system-notice text and posts the list change to the UI dispatcher. On the UI thread,
 * duplicate IDs are skipped and each message is placed by send time or at a given index. After
 * loading, a background task scrolls to and highlights the message whose ID equals the key passed
 * to InitMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace renrovia.MyUserControl
{
    public partial class ContextHistory : UserControl
    {
        /// <summary>
        /// Width limit given to each message: the list's width minus 20, so 600 gives 580. It stays
        /// 0 until the list first reports a size change.
        /// </summary>
        private double _msgMaxWidth;

        private ObservableCollection<MessageData> _messageList = new ObservableCollection<MessageData>();

        public ContextHistory()
        {
            InitializeComponent();
            contentList.SizeChanged += contentList_SizeChanged;
        }

        /// <summary>
        /// Resizes messages already shown; messages inserted later read the stored limit in
        /// InsertMessage.
        /// </summary>
        private void contentList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _msgMaxWidth = contentList.ActualWidth - 20;
            foreach (var msg in MessageList)
            {
                msg.MaxWidth = _msgMaxWidth;
            }
        }

        /// <summary>
        /// The setter swaps the collection without rebinding ItemsSource, and InsertMessage locks
        /// whichever instance this returns at that moment.
        /// </summary>
        public ObservableCollection<MessageData> MessageList
        {
            get { return _messageList; }
            set { _messageList = value; }
        }

        /// <summary>
        /// Stamped onto every inserted message and used as the account key for the database query;
        /// when null or empty, InitMessage shows an empty list.
        /// </summary>
        public string CurrentAccount;

        private int _currentHistoryIndex;

        public int CurrentHistoryIndex
        {
            get
            {
                return _currentHistoryIndex;
            }

            set
            {
                _currentHistoryIndex = value;
            }
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        private async Task<bool> LoadHistoryMessage(string uid)
        {
         
            try
            {
                // A null result loads nothing but still reports success.
                var msgList = Global.SQLiteClient.GetMessageContext(CurrentAccount, uid);
                if (msgList != null)
                {
                    // Walks the result backwards and inserts each item at index 0, so the list
                    // ends in query order: for A,B,C it builds C, then B,C, then A,B,C. History
                    // mode also skips the 50-item trim.
                    for (int i = msgList.Count - 1; i>=0;i-- )
                    {
                        // The awaited task finishes once the insert is posted to the dispatcher,
                        // not once the item is in the list.
                        await InsertMessage(msgList[i], true, 0, false);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Global.log.Error("LoadHistoryMessage异常：" + e.Message);
                return false;
            }
        }
        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isHistory"></param>
        /// <param name="index"></param>
        public async Task<bool> InsertMessage(MessageData data, bool isHistory = false, int index = -1, bool isScroll = false)
        {
            // Returns false only for a voice message without the "opt=0" marker, which is dropped;
            // otherwise it returns true, even when posting failed and was logged.
            try
            {
                data.CurAccount = CurrentAccount;
                // Flash picture, location, music, voice picture and public picture-and-text
                // messages become system notices with text from application resources; other types
                // pass through unchanged.
                switch (data.MessageType)
                {
                    case MessageData.ClientMessageType.FlashPicture:
                        data.MessageContent = Application.Current.Resources["FlashPicTip"].ToString();
                        data.MessageType = MessageData.ClientMessageType.SystemNotify;
                        break;
                    case MessageData.ClientMessageType.Location:
                        data.MessageContent = Application.Current.Resources["LocationTip"].ToString();
                        data.MessageType = MessageData.ClientMessageType.SystemNotify;
                        break;
                    case MessageData.ClientMessageType.Music:
                        data.MessageContent = Application.Current.Resources["MusicTip"].ToString();
                        data.MessageType = MessageData.ClientMessageType.SystemNotify;
                        break;
                    case MessageData.ClientMessageType.P2PVoice:
                        // Kept only when "opt=0" appears after the first character. The user's own
                        // call gets a fixed text, and anyone else's gets the sender's name
                        // followed by a text.
                        if (data.MessageContent.IndexOf("opt=0") > 0)
                        {
                            if (data.SendAccount == Global.CurrentUserName)
                            {
                                data.MessageContent = Application.Current.Resources["VoiceIntercomTip1"].ToString();
                            }
                            else
                            {
                                data.MessageContent = data.SenderName + Application.Current.Resources["VoiceIntercomTip2"].ToString();
                            }
                        }
                        else
                        {
                            return false;
                        }
                        data.MessageType = MessageData.ClientMessageType.SystemNotify;
                        break;
                    case MessageData.ClientMessageType.VoicePicture:
                        data.MessageContent = Application.Current.Resources["VoicePicTip"].ToString();
                        data.MessageType = MessageData.ClientMessageType.SystemNotify;
                        break;
                    case MessageData.ClientMessageType.PubPicAndText:
                        data.MessageContent = Application.Current.Resources["PubPicAndTextTip"].ToString();
                        data.MessageType = MessageData.ClientMessageType.SystemNotify;
                        break;
                    case MessageData.ClientMessageType.CompanyInfo:
                        break;

                }

                // The list change runs later on the UI thread at Send priority; exceptions raised
                // inside it are not caught by the surrounding try.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                {
                    MessageData messageData;
                    lock (MessageList)
                    {

                        messageData = null;
                        try { messageData = MessageList.FirstOrDefault(d => d.ID == data.ID); }
                        catch (Exception)
                        {
                            messageData = null;
                        }
                        // Ignoring known IDs keeps at most one match for the SingleOrDefault
                        // lookup in InitMessage.
                        if (messageData != null) return;
                        // Live messages keep the list at most 51 long: at 51 the oldest is removed
                        // before the new one goes in. History loads skip this and may grow past
                        // it.
                        if (MessageList.Count > 50 && !isHistory)
                        {
                            MessageList.RemoveAt(0);
                        }

                        if (index == -1)
                        {
                            DateTime dt1 = Convert.ToDateTime(data.SenderTime);
                            int listCount = MessageList.Count;
                            if (listCount < 1)
                            {
                                data.MaxWidth = _msgMaxWidth;
                                MessageList.Add(data);

                            }
                            else
                            {
                                // Scans from the newest back and inserts after the first item that
                                // is strictly older. With 10:00,10:05 and a new 10:05, index 1 is
                                // equal and index 0 is older, so the new message goes to index 1,
                                // ahead of the old 10:05. If nothing is older, it goes first.
                                for (int i = listCount - 1; i >= 0; i--)
                                {
                                    DateTime dt2 = Convert.ToDateTime(MessageList[i].SenderTime);

                                    int result = dt1.CompareTo(dt2);
                                    if (result > 0)
                                    {
                                        data.MaxWidth = _msgMaxWidth;
                                        MessageList.Insert(i + 1, data);
                                        break;
                                    }
                                    else
                                    {
                                        if (i == 0)
                                        {
                                            data.MaxWidth = _msgMaxWidth;
                                            MessageList.Insert(0, data);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            data.MaxWidth = _msgMaxWidth;
                            MessageList.Insert(index, data);
                        }
                    }
                    contentList.UpdateLayout();
                    if (isScroll)
                    {

                        contentList.UpdateLayout();

                        // Scrolls to the item just after the insert position; with index -1 that
                        // is the first item.
                        if (index + 1 < contentList.Items.Count)
                        {
                            contentList.ScrollIntoView(contentList.Items[index + 1]);
                        }

                    }

                }), DispatcherPriority.Send);
            }
            catch (Exception e)
            {
                Global.log.Error("InsertMessage：" + e.Message);
            }
            return true;

        }

        /// <summary>
        /// 初始化界面数据
        /// </summary>
        /// <param name="uid"></param>
        public void InitMessage(string uid)
        {
            try
            {
                // Clearing and rebinding happen before the account check, so an empty account
                // leaves an empty list.
                MessageList.Clear();
                contentList.ItemsSource = MessageList;
                if (string.IsNullOrEmpty(CurrentAccount)) return;
                if (MessageList.Count <= 0)
                {
                   // Not awaited; its inserts are posted to the dispatcher and land after this
                   // method returns.
                   LoadHistoryMessage(uid);
                }
                // After a 1 ms pause on a pool thread, this switches to the UI thread, then
                // scrolls to and colours sky blue the message whose ID equals uid. If that message
                // is not in the list yet, nothing happens.
                Action scrollToMessage = new Action(delegate
             {

                 System.Threading.Thread.Sleep(1);
                 this.Dispatcher.Invoke(new Action(delegate
                 {
                     var m = MessageList.SingleOrDefault(i => i.ID == uid);

                     if (m != null)
                     {
                         contentList.ScrollIntoView(m);
                         m.Background=Brushes.SkyBlue;
                     }
                 }));
             });
                Task.Run(scrollToMessage);
                 
            }
            catch (Exception e)
            {
                Global.log.Error("加载数据异常：" + e.Message);
            }
        }
    }
}
