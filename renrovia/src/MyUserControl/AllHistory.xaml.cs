/*
 * Shows one account's chat history from the local SQLite client as a scrolling WPF list, filtered
 * by list type (all chat, pictures or file sends). On Loaded the list is bound to MessageList, the
 * newest 10 records are fetched if the list is empty, and the view is scrolled to the bottom.
 * Reaching the top while more records remain pulls 10 older records through LoadMore, which puts
 * them at the front. InsertMessage rewrites some message types into notice text and queues the
 * insert on the dispatcher, where duplicate IDs are skipped and CanLoadMore is reset against
 * TotalCount. The flags TotalCount, CanLoadMore, LoadMoreVisible and unLoad are shared between the
 * scroll handler, the click handler and both loaders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// 历史消息列表的种类
    /// </summary>
    public enum MessageListType
    {
        AllChat = 0,
        Picture,
        File,
        All,
        Search,
        Context,
        Date
    }

    /// <summary>
    /// AllHistory.xaml 的交互逻辑
    /// </summary>
    public partial class AllHistory : UserControl
    {
        /// <summary>
        /// Key for every query; while empty, Loaded fetches nothing.
        /// </summary>
        private string _currentAccount = string.Empty;
        private ObservableCollection<MessageData> _messageList = new ObservableCollection<MessageData>();
        /// <summary>
        /// Width handed to each message; it stays 0 until the first SizeChanged.
        /// </summary>
        private double _msgMaxWidth = 0;
        public MessageListType ListType;

        private int _currentHistoryIndex = 0;
        /// <summary>
        /// Stored record count for the current account and type, set by LoadHistoryMessage and
        /// compared with MessageList.Count after each insert.
        /// </summary>
        private long TotalCount=0;
        /// <summary>
        /// True while MessageList holds fewer items than TotalCount.
        /// </summary>
        private bool CanLoadMore;//是否加载历史消息
        /// <summary>
        /// Set false after a load is armed and true again only once the view leaves the top, so
        /// each arrival at the top triggers at most one LoadMore.
        /// </summary>
        private bool LoadMoreVisible;//加载历史消息
        /// <summary>
        /// While true, reaching the top shows loadingGrid; it is cleared once a load has been
        /// started by scroll or click.
        /// </summary>
        private bool unLoad = true;//每次滚动仅加载一次历史
        public AllHistory()
        {
            InitializeComponent();
            // Keeps message widths in step with the list's width.
            this.contentList.SizeChanged +=new SizeChangedEventHandler(contentList_SizeChanged);
        }

        private void contentList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A 400-pixel-wide list gives 380 here; items already shown are updated below, and
            // later ones take this value in InsertMessage.
            this._msgMaxWidth = contentList.ActualWidth - 20;
            foreach (MessageData msg in this.MessageList)
            {
                msg.MaxWidth = this._msgMaxWidth;
            }
        }
        #region 加载更多记录

        /// <summary>
        /// Clicking the loading tip fetches 10 older records straight away; LoadMore is not
        /// awaited, so the tip is hidden before the records arrive.
        /// </summary>
        private void TextBlock_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            this.unLoad = false;
            this.LoadMore();
            loadingGrid.Visibility = System.Windows.Visibility.Collapsed;
        }
        
        #endregion

        #region 属性
        public string CurrentAccount
        {
            get
            {
                return _currentAccount;
            }
            set
            {
                _currentAccount = value;
            }
        }
        public ObservableCollection<MessageData> MessageList
        {
            get
            {
                return _messageList;
            }
            set
            {
                _messageList = value;
            }
        }
        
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
        #endregion

        #region ScrollChanged
        /// <summary>
        /// Drives paging: at the top it may show the tip and load older records, and anywhere else
        /// it hides the tip and re-arms the next load.
        /// </summary>
        private void contentList_ScrollChanged_1(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                // The ScrollViewer is found by following each element's first visual child down
                // from the list.
                ScrollViewer viewer = FindSimpleVisualChild<ScrollViewer>(contentList);

                if (viewer != null)
                {
                    // An offset below 1 counts as being at the very top.
                    if (viewer.VerticalOffset < 1)
                    {
                        if (this.CanLoadMore)
                        {
                            if (unLoad && this.contentList.Items.Count > 0)
                            {
                                loadingGrid.Visibility = System.Windows.Visibility.Visible;
                            }

                            // LoadHistoryMessage leaves this false, so the first arrival at the
                            // top only shows the tip; the view has to move down and come back
                            // before LoadMore runs.
                            if (this.LoadMoreVisible)
                            {
                                this.LoadMoreVisible = false;
                                this.unLoad = false;
                                this.LoadMore();
                            }

                        }
                    }
                    else
                    {
                        // Leaving the top re-arms LoadMoreVisible for the next trip back up.
                        loadingGrid.Visibility = System.Windows.Visibility.Collapsed;
                        this.LoadMoreVisible = true;
                    }
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("contentList_ScrollChanged_1异常：" + ex.Message);
            }
        }
        #endregion



        /// <summary>
        /// Fetches the newest `count` records for the current type; the all-chat queries are
        /// awaited, while the picture and file overloads return directly.
        /// </summary>
        private async Task<bool> LoadHistoryMessage(int count)
        {
            try
            {
                if (this.ListType == MessageListType.AllChat)
                {
                    this.TotalCount = await Global.SQLiteClient.GetMessageCount(this.CurrentAccount);
                }
                else
                {
                    if (this.ListType == MessageListType.Picture)
                    {
                        this.TotalCount = Global.SQLiteClient.GetMessageCount(this.CurrentAccount, (int)MessageData.ClientMessageType.Picture);
                    }
                    else if (this.ListType == MessageListType.File)
                    {
                        this.TotalCount = Global.SQLiteClient.GetMessageCount(this.CurrentAccount, (int)MessageData.ClientMessageType.SendFile);
                    }
                }

                // With 25 stored records and count 10, paging is armed and the tip is shown; with
                // 10 or fewer nothing is armed here.
                if (this.TotalCount > count)
                {
                    this.CanLoadMore = true;
                    this.LoadMoreVisible = false;
                    loadingGrid.Visibility = System.Windows.Visibility.Visible;
                    this.unLoad = true;
                }
                List<MessageData> list = null;
                if (this.ListType == MessageListType.AllChat)
                {
                    list = await Global.SQLiteClient.GetMessageRecord(this.CurrentAccount, -1, count);
                }
                else
                {
                    if (this.ListType == MessageListType.Picture)
                    {
                        list = Global.SQLiteClient.GetMessageRecord(this.CurrentAccount, -1, count, (int)MessageData.ClientMessageType.Picture);
                    }
                    else if (this.ListType == MessageListType.File)
                    {
                        list = Global.SQLiteClient.GetMessageRecord(this.CurrentAccount, -1, count, (int)MessageData.ClientMessageType.SendFile);
                    }
                }
                if (list != null)
                {
                    // Walking the list backwards and inserting each item at index 0 keeps the
                    // returned order: for [A, B, C], C goes in, then B in front of it, then A,
                    // giving A, B, C.
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        this.InsertMessage(list[i], true, 0);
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

        #region 插入消息
        /// <summary>
        /// 插入一条消息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="isHistory">是否加载的历史消息</param>
        public async Task<bool> InsertMessage(MessageData data, bool isHistory = false, int index = -1,bool isScroll=false)
        {
            try
            {
                // Stamps the message with the account this list shows.
                data.CurAccount = this.CurrentAccount;
                // Types that are not drawn directly are replaced by a resource tip text and become
                // SystemNotify.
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
                        // IndexOf must be above 0, so a match at the very start counts as missing
                        // and the message is dropped. The tip depends on whether the current user
                        // sent it.
                        if (data.MessageContent.IndexOf("opt=0") > 0)
                        {
                            if (data.SendAccount == Global.CurrentUserName)
                                data.MessageContent = Application.Current.Resources["VoiceIntercomTip1"].ToString();
                            else
                                data.MessageContent = data.SenderName + Application.Current.Resources["VoiceIntercomTip2"].ToString();
                            data.MessageType = MessageData.ClientMessageType.SystemNotify;
                        }
                        else
                        {
                            return false;
                        }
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
                    default:
                        break;
                }

                // The collection is changed on the UI thread at Send priority; BeginInvoke only
                // queues the work, so this method returns first.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                {
                    lock (this.MessageList)
                    {
                        MessageData find = null;
                        try
                        {
                            // A message whose ID is already shown is ignored; an exception during
                            // the search is treated as no match.
                            find = MessageList.FirstOrDefault(d =>
                                {
                                    return d.ID == data.ID;
                                }

                            );
                        }
                        catch (Exception)
                        {
                            find = null;
                        }

                        if (find != null)
                        {
                            return;
                        }

                        // Live inserts (isHistory false) remove the first item when the list
                        // already holds more than 50, which keeps the list from growing; history
                        // loads never trim.
                        if (this.MessageList.Count > 50 && isHistory == false)
                        {
                            this.MessageList.RemoveAt(0);
                        }

                        if (index == -1)
                        {
                            DateTime senderTime = Convert.ToDateTime(data.SenderTime);
                            int count = this.MessageList.Count;
                            if (count < 1)
                            {
                                data.MaxWidth = _msgMaxWidth;
                                this.MessageList.Add(data);
                            }
                            else
                            {
                                // The scan runs from the newest item back and inserts after the
                                // first item with an earlier time: with 10:00, 10:05 and 10:10
                                // shown, 10:07 lands at index 2. If nothing is earlier, or the
                                // time ties with every item down to index 0, it goes first.
                                for (int i = count - 1; i >= 0; i--)
                                {
                                    DateTime time = Convert.ToDateTime(MessageList[i].SenderTime);
                                    int result = senderTime.CompareTo(time);
                                    if (result > 0)
                                    {
                                        data.MaxWidth = _msgMaxWidth;
                                        this.MessageList.Insert(i + 1, data);
                                        break;
                                    }
                                    else if (i == 0)
                                    {
                                        data.MaxWidth = _msgMaxWidth;
                                        this.MessageList.Insert(0, data);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            data.MaxWidth = _msgMaxWidth;
                            // Explicit positions come from the loaders; LoadMore passes 0, 1, 2
                            // and so on.
                            this.MessageList.Insert(index, data);
                        }
                    }

                    this.contentList.UpdateLayout();

                    // After inserting at index k, item k+1 is the one that was first before this
                    // batch, so the view stays on the message the user was reading.
                    if (isScroll)
                    {
                        //滚动到刚加载历史消息之前的消息
                        this.contentList.UpdateLayout();
                        if(index+1<contentList.Items.Count)
                        this.contentList.ScrollIntoView(this.contentList.Items[index+1]);
                    }

                    // Once every stored record is shown, paging stops and the tip is hidden; live
                    // inserts also count toward this.
                    if (this.MessageList.Count >= this.TotalCount)
                    {
                        this.CanLoadMore = false;
                        loadingGrid.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        this.CanLoadMore = true;
                    }
                }), System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (Exception ex)
            {
                Global.log.Error("InsertMessage：" + ex.Message);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Fetches 10 records starting at offset MessageList.Count (10 shown means offset 10) and
        /// inserts them at 0, 1, 2, so their returned order is kept at the top.
        /// </summary>
        private async Task LoadMore()
        {
            try
            {
                List<MessageData> list = null;
                if (this.ListType == MessageListType.AllChat)
                {
                    list = await Global.SQLiteClient.GetMessageRecord(this.CurrentAccount, this.MessageList.Count, 10);
                }
                else
                {
                    if (this.ListType == MessageListType.Picture)
                    {
                        list = Global.SQLiteClient.GetMessageRecord(this.CurrentAccount, this.MessageList.Count, 10, (int)MessageData.ClientMessageType.Picture);
                    }
                    else if (this.ListType == MessageListType.File)
                    {
                        list = Global.SQLiteClient.GetMessageRecord(this.CurrentAccount, this.MessageList.Count, 10, (int)MessageData.ClientMessageType.SendFile);
                    }
                }
                if (list != null)
                {
                    int index = 0;
                    foreach (MessageData data in list)
                    {
                        // Awaiting InsertMessage waits only for its synchronous part; the insert
                        // itself is queued on the dispatcher.
                        await this.InsertMessage(data, true, index++, true);
                    }
                    list.Clear();
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("LoadMore异常：" + ex.Message);
            }
        }


        /// <summary>
        /// Follows only the first child at each level and returns the first element of type T, or
        /// null if the chain ends or GetChild throws on an element with no children.
        /// </summary>
        private T FindSimpleVisualChild<T>(DependencyObject element) where T : class
        {
            try
            {
                while (element != null)
                {
                    if (element is T)
                    {
                        return (element as T);
                    }
                    else
                    {
                        element = VisualTreeHelper.GetChild(element, 0);
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Does nothing before the control is loaded, because the list's ScrollViewer is not yet in
        /// the visual tree.
        /// </summary>
        public void scrolltoEnd()
        {

            try
            {
                if (!this.IsLoaded)
                {
                    return;
                }

                ScrollViewer viewer = FindSimpleVisualChild<ScrollViewer>(contentList);

                if (viewer != null)
                {
                    viewer.ScrollToBottom();
                }

            }
            catch (Exception ex)
            {
                Global.log.Error("显示最后一条：" + ex.Message);
            }
        }



        /// <summary>
        /// Clears the shown messages and the account; with no await inside, it finishes
        /// synchronously.
        /// </summary>
        public async Task UnInit()
        {
            try
            {
                this.MessageList.Clear();
                this.CurrentAccount = string.Empty;
            }
            catch (Exception ex)
            {
                Global.log.Error("UnInit异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Binds the list, starts the first load when an account is set and the list is empty, then
        /// schedules a scroll to the end.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                contentList.ItemsSource = this.MessageList;

                if (!string.IsNullOrEmpty(CurrentAccount))
                {
                    if (MessageList.Count <= 0)
                    {
                        // Not awaited, so the scroll below may be queued before the fetched
                        // records are inserted.
                        LoadHistoryMessage(10);
                    }

                    // A worker waits 10 ms and then runs scrolltoEnd on the UI thread; Invoke
                    // blocks the worker until the scroll is done.
                    Task.Run(delegate
                    {
                        System.Threading.Thread.Sleep(10);

                        this.Dispatcher.Invoke(new Action(() =>
                            {
                                scrolltoEnd();
                            }));

                    });


                }

            }
            catch (Exception ex)
            {
                Global.log.Error("加载数据异常：" + ex.Message);
            }
        }

    }
}
