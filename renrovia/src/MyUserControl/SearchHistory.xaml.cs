/*
 * Lists messages for one account that match a keyword search, read from the local SQLite store.
 * SetMessageCount sets the result label and the start time; InitMessage then clears the list,
 * binds it and loads a page of results. Each record passes through InsertMessage, which replaces
 * the content of some non-text types with a resource tip and posts the insert to the UI thread.
 * There, messages with a duplicate ID are skipped and dated inserts keep the list ordered by
 * sender time. Resizing the list updates every message's maximum width, and ContextClick passes a
 * clicked user id to the owner.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// SearchHistory.xaml 的交互逻辑
    /// </summary>
    public partial class SearchHistory : UserControl
    {
        /// <summary>
        /// Raised through OnContextClick with the uid of the clicked context; nothing happens
        /// without subscribers.
        /// </summary>
        public event ContextClickHandler ContextClick;
        /// <summary>
        /// 内容最大宽度
        /// </summary>
        private double _msgMaxWidth;
        public string Keyword;
        /// <summary>
        /// 查询开始时间
        /// </summary>
        private string _startTime = "0";//默认查全部
        public string CurrentAccount;

        private ObservableCollection<MessageData> _messageList = new ObservableCollection<MessageData>();

        private int _currentHistoryIndex = 0;
        public SearchHistory()
        {
            InitializeComponent();
            contentList.SizeChanged += contentList_SizeChanged;
        }
        protected void OnContextClick(string uid)
        {
            if (ContextClick != null)
            {
                ContextClick(uid);
            }
        }

        void contentList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: a list 620 wide gives 600. Existing messages are updated here; new ones
            // take the current value in InsertMessage.
            _msgMaxWidth = contentList.ActualWidth - 20;
            foreach (MessageData data in this.MessageList)
            {
                data.MaxWidth = _msgMaxWidth; //数据绑定
            }

        }

        /// <summary>
        /// 消息队列
        /// </summary>
        public ObservableCollection<MessageData> MessageList
        {
            get { return _messageList; }
            set { _messageList = value; }
        }

        public int CurrentHistoryIndex
        {
            get { return _currentHistoryIndex; }
            set { _currentHistoryIndex = value; }
        }

        /// <summary>
        /// 加载查询的历史记录
        /// </summary>
        /// <returns></returns>
        private async Task<bool> LoadHistoryMessage(int start, int count)
        {
            try
            {
                // _startTime comes from SetMessageCount, with a default of "0". The result is a
                // page given by start and count.
                var msgTop = Global.SQLiteClient.SearchMessageRecord(CurrentAccount, Keyword, start, count, _startTime);
                if (msgTop != null)
                {
                    // Iterating backwards and inserting each record at index 0 keeps the query
                    // order: for A, B, C, C goes in first, then B before it, then A, giving A, B,
                    // C. History inserts also skip the 50-item cap.
                    for (int i = msgTop.Count - 1; i >= 0; i--)
                    {
                        // Each result carries the searched keyword on its own MessageData.
                        msgTop[i].Keyword = Keyword;
                        InsertMessage(msgTop[i], true, 0);
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                Global.log.Error("LoadHistoryMessage异常：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 插入消息类
        /// </summary>
        public async Task<bool> InsertMessage(MessageData data, bool isHistory = false, int index = -1, bool isScroll = false)
        {
            try
            {
                data.CurAccount = CurrentAccount;
                // Some types are shown as a system notice whose text comes from application
                // resources. CompanyInfo, and any type not listed here, keeps its content and
                // type.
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
                        // Only call records whose content contains "opt=0" after its first
                        // character become a notice. The user's own calls get one tip; others get
                        // the sender name in front of the tip. Any other P2PVoice record returns
                        // false and nothing is added.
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

                // The list change runs on the UI thread that owns the bound ObservableCollection,
                // and Send priority puts it ahead of other queued work. The method returns true
                // before this runs, so true does not confirm the insert.
                this.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    lock (MessageList)
                    {
                        MessageData tempdata = null;
                        try
                        {
                            tempdata = MessageList.FirstOrDefault(d => d.ID == data.ID);
                        }
                        catch (Exception ex)
                        {
                            tempdata = null;
                        }

                        // A message already listed with the same ID is left as is, so loading the
                        // same page again adds no duplicates. Live inserts (not history) remove
                        // the oldest entry once the count exceeds 50.
                        if (tempdata != null)
                        {
                            return;
                        }
                        //保持缓存数据最大值
                        if (MessageList.Count > 50 && !isHistory)
                            MessageList.RemoveAt(0);

                        // With index -1 the message is placed by sender time: scanning from the
                        // end, it goes right after the last entry older than it. Example: for
                        // 10:00 and 10:05, a new 10:03 gives 10:00, 10:03, 10:05. A message
                        // earlier than all entries, or equal to the first, goes to the front.
                        if (index == -1)
                        {
                            DateTime dt = Convert.ToDateTime(data.SenderTime);
                            int count = MessageList.Count;
                            if (count < 1)
                            {
                                data.MaxWidth = _msgMaxWidth;
                                MessageList.Add(data);
                            }
                            else
                            {
                                for (int i = count - 1; i >= 0; i--)
                                {
                                    DateTime before = Convert.ToDateTime(MessageList[i].SenderTime);
                                    int result = dt.CompareTo(before);
                                    if (result > 0)
                                    {
                                        data.MaxWidth = _msgMaxWidth;
                                        MessageList.Insert(i + 1, data);
                                        break;
                                    }
                                    else if (i == 0)
                                    {
                                        data.MaxWidth = _msgMaxWidth;
                                        MessageList.Insert(0, data);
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
                    //用数组索引查看
                    if (isScroll)
                    {
                        contentList.UpdateLayout();
                        // Scrolls to the entry after index; with index -1 that is the first entry.
                        // The bounds check prevents indexing past the end.
                        if (index + 1 < contentList.Items.Count)
                        {
                            contentList.ScrollIntoView(contentList.Items[index + 1]);
                        }
                    }

                }
                ), DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                Global.log.Error("InsertMessage：" + ex.Message);
            }
            return true;
        }
        /// <summary>
        /// 设置消息条数
        /// </summary>
        /// <param name="totalCount">总数</param>
        /// <param name="startTime">起始时间</param>
        public void SetMessageCount(long totalCount, string startTime)
        {
            // The total comes from the caller. The start time saved here applies to the next
            // searches, so call this before InitMessage.
            countTxt.Text = string.Format("已搜索到{0}条消息记录", totalCount);
            _startTime = startTime;
        }
        public void InitMessage(int start, int count, bool isscroll = false)
        {
            try
            {
                // Clearing the list and assigning ItemsSource again starts each search from an
                // empty list bound to the control.
                MessageList.Clear();
                contentList.ItemsSource = MessageList;
                if (!string.IsNullOrEmpty(CurrentAccount))
                {
                    LoadHistoryMessage(start, count);

                    if (MessageList.Count < 1)
                    {
                        return;
                    }

                    if (isscroll)
                    {
                        // Waits 1 ms on a pool thread, then scrolls to the last message on the UI
                        // thread. The Invoke is queued behind the inserts already posted by
                        // LoadHistoryMessage.
                        Action readAction = new Action(() =>
                        {
                            Thread.Sleep(1);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                contentList.ScrollIntoView(MessageList[MessageList.Count - 1]);
                            }));
                        });

                        Task.Run(readAction);
                    }
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("加载数据异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Passes the uid from a message item's context click on to ContextClick subscribers.
        /// </summary>
        private void Context_Click(string uid)
        {
            OnContextClick(uid);
        }
    }
}
