/*
 * Shows unread team-feed notices above a paged list of feed posts. Both lists are observable
 * collections that are changed only on the UI thread, through Dispatcher.BeginInvoke. Network
 * calls run on the thread pool, and pageNo records the last page that was actually appended, so
 * More asks for the page after it. Live updates are subscribed from load until unload.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace renrovia
{
    /// <summary>
    /// TeamChatPage.xaml 的交互逻辑：同事圈，未读提醒在上，动态按页在下；由消息中心的新动态一栏在主页面的 webGrid 中打开
    /// </summary>
    public partial class TeamChatPage : UserControl
    {
        private ObservableCollection<DynamicRecord> notices;
        private ObservableCollection<FeedFollower> feeds = new ObservableCollection<FeedFollower>();
        /// <summary>
        /// 0 means either that no page has been appended yet or that the list shows a single post
        /// opened from a notice; in both cases the next More fetches page 1.
        /// </summary>
        private int pageNo = 0;

        public TeamChatPage()
        {
            InitializeComponent();
            feedList.ItemsSource = feeds;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Notices are read before they are marked as read, so this visit still lists them. A
            // null result becomes an empty list so that later Insert calls work.
            notices = Global.SQLiteClient.GetUnReadDynamicRecord() ?? new ObservableCollection<DynamicRecord>();
            noticeList.ItemsSource = notices;
            Global.SQLiteClient.SetDynamicRecordHasRead();
            LoadFeeds(1);
            // The handler is subscribed only after notices exists, because the handler inserts
            // into it.
            Global.MessageHandler.UpdateTeamChatEvent += MessageHandler_UpdateTeamChatEvent;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Global.MessageHandler.UpdateTeamChatEvent -= MessageHandler_UpdateTeamChatEvent;
        }

        /// <summary>
        /// 取第 page 页动态加到列表后面
        /// </summary>
        private void LoadFeeds(int page)
        {
            Task.Run(() =>
            {
                ObservableCollection<FeedFollower> list = Global.HttpClient.GetFriendsCircleList(page);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A failed fetch leaves pageNo unchanged, so the next More retries the same
                    // page.
                    if (list == null)
                    {
                        return;
                    }
                    pageNo = page;
                    foreach (FeedFollower feed in list)
                    {
                        feeds.Add(feed);
                    }
                }));
            });
        }

        private void btnMore_Click(object sender, RoutedEventArgs e)
        {
            LoadFeeds(pageNo + 1);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Global.MainPage.webGrid.Children.Clear();
        }

        private void ChildTChatControl_DeleteFeedFollowerEvent(FeedFollower feed)
        {
            feeds.Remove(feed);
        }

        /// <summary>
        /// 点击提醒：只显示这一条动态，“更多”再从第 1 页取
        /// </summary>
        private void UpdateTeamControl_ShowUpdateDynamicEvent(string id)
        {
            Task.Run(() =>
            {
                FeedFollower feed = Global.HttpClient.GetFeedFollower(id);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (feed == null)
                    {
                        return;
                    }
                    // The list is replaced by the one post and pageNo is reset to 0, so More then
                    // appends page 1 after this post.
                    feeds.Clear();
                    feeds.Add(feed);
                    pageNo = 0;
                }));
            });
        }

        /// <summary>
        /// 新提醒和它的动态放到最前；新原创动态（subtype=1）只带动态 id，按 id 取
        /// </summary>
        private void MessageHandler_UpdateTeamChatEvent(DynamicRecord record, FeedFollower feed)
        {
            // A null post id marks a notice that carries only the post id. The post is then
            // fetched here, on the thread that raised the event, before the work moves to the UI
            // thread.
            if (feed.Id == null)
            {
                feed = Global.HttpClient.GetFeedFollower(record.Id);
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                notices.Insert(0, record);
                if (feed == null)
                {
                    return;
                }
                // Any listed copy of the same post is removed first, so an updated post moves to
                // the top instead of appearing twice. When there is no match, Remove gets null and
                // does nothing.
                feeds.Remove(feeds.FirstOrDefault(f => f.Id == feed.Id));
                feeds.Insert(0, feed);
            }));
        }
    }
}
