/*
 * Shows all messages of one account for a single day in a list control, using the same insert path
 * as the conversation view. InitMessage clears the bound collection and queries the local SQLite
 * store for the chosen date through LoadHistoryMessage. LoadHistoryMessage feeds each row to
 * InsertMessage, which rewrites special message types into notice text and posts the list change
 * to the UI dispatcher. There the change skips known IDs and places the message by send time or at
 * a fixed index. No message is scrolled to or highlighted after loading.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace renrovia.MyUserControl
{
    public partial class DateHistory : UserControl
    {
        /// <summary>
        /// Limit passed to each message's MaxWidth: the list width minus 20, e.g. 420 gives 400; it
        /// is 0 before the first size change.
        /// </summary>
        private double _msgMaxWidth;

        private ObservableCollection<MessageData> _messageList = new ObservableCollection<MessageData>();

        public DateHistory()
        {
            InitializeComponent();
            contentList.SizeChanged += contentList_SizeChanged;
        }

        /// <summary>
        /// Applies the new limit to messages already listed; later inserts copy the stored value.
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
        /// Replacing the collection here does not rebind the list control, and the lock in
        /// InsertMessage follows the current instance.
        /// </summary>
        public ObservableCollection<MessageData> MessageList
        {
            get { return _messageList; }
            set { _messageList = value; }
        }

        /// <summary>
        /// Account key for the date query and copied into each message's CurAccount; null or empty
        /// means no load.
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
        private async Task<bool> LoadHistoryMessage(DateTime date)
        {
         
            try
            {
                // The date is passed as text in year-month-day form, e.g. 2 March of a year
                // becomes "YYYY-03-02".
                var msgList = Global.SQLiteClient.GetMessageByDate(CurrentAccount, date.ToString("yyyy-MM-dd"));
                if (msgList != null)
                {
                    // Inserting from the last row to the first, each at index 0, leaves the rows
                    // in the order the query returned them; as history, they bypass the 50-item
                    // cap.
                    for (int i = msgList.Count - 1; i >= 0; i--)
                    {
                        // Completes as soon as the insert is queued, so the loop does not wait for
                        // the UI.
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
            // Any exception before or during posting is logged and the method still returns true;
            // false comes only from the dropped voice case.
            try
            {
                data.CurAccount = CurrentAccount;
                // Six types are rewritten into system notices with resource text; a company-info
                // message and all other types keep their content.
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
                        // Without "opt=0" after the first character the voice message is not shown
                        // at all; with it, the notice text depends on whether the current user
                        // sent it.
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

                // Queued to the UI thread at Send priority; this method returns before the
                // delegate runs, and its errors escape the outer try.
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
                        // A message already present by ID is skipped, so repeating a load does not
                        // duplicate rows.
                        if (messageData != null) return;
                        // A non-history insert at 51 or more items first drops the item at index
                        // 0, the oldest by position.
                        if (MessageList.Count > 50 && !isHistory)
                        {
                            MessageList.RemoveAt(0);
                        }

                        // Index -1 asks for time ordering; any other value is used directly as the
                        // insert position.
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
                                // Finds, from the end, the last item sent strictly earlier and
                                // inserts right after it; ties go before existing items with the
                                // same time, and a message older than all goes to index 0.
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

                        // Brings the item following the insert position into view, which is index
                        // 0 for time-ordered inserts.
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
        /// <param name="date"></param>
        public void InitMessage(DateTime date)
        {
            try
            {
                // The old day's messages are removed and the list is rebound even when no account
                // is set.
                MessageList.Clear();
                contentList.ItemsSource = MessageList;
                if (String.IsNullOrEmpty(CurrentAccount)) return;
                 if (MessageList.Count <= 0)
                {
                    // Runs without being awaited; the rows appear as the queued inserts execute on
                    // the UI thread.
                    LoadHistoryMessage(date);
                }          
            }
            catch (Exception e)
            {
                Global.log.Error("加载数据异常：" + e.Message);
            }
        }
    }
}
