/*
 * Hosts a message-history panel that switches one grid, listGrid, among an all-messages list, a
 * keyword-search list, a per-day list and a context list, with picture and file lists kept in
 * separate grids. The all list is added on load and stays as the first child. The other views are
 * created on demand, added to listGrid, and tracked in fields that are nulled when removed. Each
 * switch collapses every other child, records the mode in _listType and sets the paging buttons,
 * which act only in search mode through the shared _searchPage. The return button steps back from
 * a day view to the context, search or all view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace renrovia
{
    using renrovia.MyUserControl;

    /// <summary>
    /// MessageHistory.xaml 的交互逻辑
    /// </summary>
    public partial class MessageHistory : UserControl
    {
        /// <summary>
        /// Each view field is non-null only while its control sits in listGrid: the handlers create
        /// it on first use, reuse it afterwards and null it when they remove it, so a null check
        /// tells whether that view exists.
        /// </summary>
        private SearchHistory _searchHistory;
        private DateHistory _dateHistory;
        private ContextHistory _contextHistory;
        ~MessageHistory()
        {
            GC.Collect();
        }
        /// <summary>
        /// Paging state of the current keyword search, rebuilt by each search; the paging handlers
        /// read it only while _listType is Search.
        /// </summary>
        private PageData _searchPage;
        /// <summary>
        /// Tracks which listGrid view is showing; the paging handlers and the return handler branch
        /// on it.
        /// </summary>
        private MessageListType _listType = MessageListType.All;  // 界面类型

        /// <summary>
        /// The picture and file lists are built on first selection; nothing in this class sets
        /// these back to true, so each is built once per control instance.
        /// </summary>
        private bool _isLoadPic = true;
        private bool _isLoadFile = true;
        #region 属性
        /// <summary>
        /// 得到当前登录的帐号
        /// </summary>
        private string _currentAccount = string.Empty;
        /// <summary>
        /// Copied into each child view when that view is created, so it must be set before Loaded
        /// runs; changing it later does not update views that already exist.
        /// </summary>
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
        #endregion

        /// <summary>
        /// Empties the message list of every view, drops the optional views, then removes all
        /// children of listGrid, including the all list added on load.
        /// </summary>
        public void Clear()
        {
            AllHistory history = listGrid.Children[0] as AllHistory;
            history.MessageList.Clear();
            if (_contextHistory != null)
            {
                _contextHistory.MessageList.Clear();
                _contextHistory = null;
            }
            if (_dateHistory != null)
            {
                _dateHistory.MessageList.Clear();
                _dateHistory = null;
            }
            if (_searchHistory != null)
            {
                _searchHistory.MessageList.Clear();
                _searchHistory = null;
            }
            this.listGrid.Children.Clear();
            GC.Collect();
        }



        public MessageHistory()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Greys out calendar days without messages by turning the gaps around the message days
        /// read from SQLite into blackout ranges, and relies on the dates arriving in ascending
        /// order. For message days D and D+3 the loop adds a range from D+1 to D+2. Days before the
        /// first message day and after the last are blocked by ranges open at one end. An empty
        /// list adds no ranges, and a single day gets both the leading and the trailing range.
        /// </summary>
        private void SetBlackoutDate() // 设置无消息日期
        {
            List<string> date_list = Global.SQLiteClient.GetMessageDate(CurrentAccount);
            // Only read from the second pass on, by which point it holds the previous message day.
            DateTime pre = DateTime.Now;
            for (int i = 0; i < date_list.Count; i++)
            {
                DateTime temp = DateTime.Parse(date_list[i]);
                if (i == 0)  //小于第一个有消息的日期
                {
                    // Only End is set; Start keeps the parameterless constructor's default, so the
                    // range covers every day before the first message day.
                    CalendarDateRange start = new CalendarDateRange();
                    start.End = temp.AddDays(-1);
                    this.datePicker.BlackoutDates.Add(start);
                }
                else //两个有消息日期之间
                {
                    DateTime nextDay = pre.AddDays(1);
                    // Consecutive days leave no gap, so a range is added only when at least one
                    // day lies between the two message days.
                    if (nextDay.CompareTo(temp) < 0) //两个有消息日期之间
                    {
                        CalendarDateRange center = new CalendarDateRange();
                        center.Start = nextDay;
                        center.End = temp.AddDays(-1);
                        this.datePicker.BlackoutDates.Add(center);
                    }
                }
                if (i == (date_list.Count - 1)) //大于最后个有消息的日期
                {
                    // Only Start is set, so the range runs on from the day after the last message
                    // day.
                    CalendarDateRange end = new CalendarDateRange();
                    end.Start = temp.AddDays(1);
                    this.datePicker.BlackoutDates.Add(end); ;
                }
                pre = temp;
            }
        }



        /// <summary>
        /// 上一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void previousBtn_Click(object sender, RoutedEventArgs e)
        {
            // This handler raises CurrentPage by one and the next handler lowers it;
            // InitPageControl enables the buttons to match that direction. The offset is (page -
            // 1) * PageSize, so page 3 at 50 rows per page loads from row 100. The third
            // InitMessage argument is true for the two handlers that raise the page and false for
            // the two that lower it.
            if (_listType == MessageListType.Search)
            {
                _searchPage.CurrentPage += 1;
                _searchHistory.InitMessage((_searchPage.CurrentPage - 1) * _searchPage.PageSize, _searchPage.PageSize, true);
                InitPageControl(_searchPage);
            }
        }
        /// <summary>
        /// 第一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void firstBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_listType == MessageListType.Search)
            {
                // Jumps to the highest page number, the same end that the previous handler moves
                // toward.
                _searchPage.CurrentPage = _searchPage.PageCount;
                _searchHistory.InitMessage((_searchPage.CurrentPage - 1) * _searchPage.PageSize, _searchPage.PageSize, true);
                InitPageControl(_searchPage);
            }
        }
        /// <summary>
        /// 后一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_listType == MessageListType.Search)
            {
                _searchPage.CurrentPage -= 1;
                _searchHistory.InitMessage((_searchPage.CurrentPage - 1) * _searchPage.PageSize, _searchPage.PageSize, false);
                InitPageControl(_searchPage);
            }
        }
        /// <summary>
        /// 最后一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lastBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_listType == MessageListType.Search)
            {
                // Jumps back to page 1, which loads from offset 0.
                _searchPage.CurrentPage = 1;
                _searchHistory.InitMessage((_searchPage.CurrentPage - 1) * _searchPage.PageSize, _searchPage.PageSize, false);
                InitPageControl(_searchPage);
            }
        }
        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void searchBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only toggles the search panel; the search itself runs in okBtn_Click.
            if (this.searchBorder.Visibility == Visibility.Visible)
            {
                this.searchBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.searchBorder.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 关键字搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            string keyWord = this.keyTxt.Text.Trim();
            // A keyword that is blank after trimming does nothing, leaving the current view and
            // paging as they were.
            if (string.IsNullOrEmpty(keyWord)) return;
            DateTime now = DateTime.Now;
            // Combobox indexes 1 to 4 set a start date one week, one month, three months or one
            // year back, formatted yyyy-MM-dd. Any other index leaves this value as "0", and it is
            // passed unchanged to the count query and to the search view.
            string startDate = "0";
            if (this.combobox.SelectedIndex == 1)  // 最近一周
            {
                DateTime pre = now.AddDays(-7);
                startDate = pre.ToString("yyyy-MM-dd");
            }
            else if (this.combobox.SelectedIndex == 2)//最近一月
            {
                DateTime pre = now.AddMonths(-1);
                startDate = pre.ToString("yyyy-MM-dd");
            }
            else if (this.combobox.SelectedIndex == 3)//最近三月
            {
                DateTime pre = now.AddMonths(-3);
                startDate = pre.ToString("yyyy-MM-dd");
            }
            else if (this.combobox.SelectedIndex == 4) //最近一年
            {
                DateTime pre = now.AddYears(-1);
                startDate = pre.ToString("yyyy-MM-dd");
            }
            // The total count drives the page math before any rows load: 120 matches give 3 pages
            // of 50.
            long messageCount = Global.SQLiteClient.SearchMessageCount(CurrentAccount, keyWord, startDate);
            _searchPage = InitPageData(messageCount);
            InitPageControl(_searchPage);
            // The search view is created and hooked to ContextClick only here, so a view that is
            // reused for later searches, which only replace the keyword, never gets the handler
            // twice.
            if (_searchHistory == null)
            {
                _searchHistory = new SearchHistory();
                _searchHistory.ContextClick += new ContextClickHandler(_searchHistory_ContextClick);
                _searchHistory.Keyword = keyWord;
                _searchHistory.CurrentAccount = CurrentAccount;
                this.listGrid.Children.Add(_searchHistory);
            }
            else
            {
                _searchHistory.Keyword = keyWord;
            }
            _searchHistory.SetMessageCount(messageCount, startDate);
            _listType = MessageListType.Search;
            // Shows only the search view; every other child of listGrid, including the all list,
            // is collapsed.
            foreach (UIElement child in listGrid.Children)
            {
                if (child is SearchHistory)
                {
                    child.Visibility = Visibility.Visible;
                }
                else
                {
                    child.Visibility = Visibility.Collapsed;
                }
            }
            // Loads the first page at offset 0 once the count and keyword are in place.
            _searchHistory.InitMessage(0, _searchPage.PageSize, true);
            returnBtn.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// 关键字上下文
        /// </summary>
        /// <param name="uid"></param>
        private void _searchHistory_ContextClick(string uid)
        {
            // Raised by the search view for a clicked result; the context view is created once and
            // reused for each uid.
            if (_contextHistory == null)
            {
                _contextHistory = new ContextHistory();

                _contextHistory.CurrentAccount = CurrentAccount;
                this.listGrid.Children.Add(_contextHistory);
            }
            foreach (UIElement child in listGrid.Children)
            {
                if (child is ContextHistory)
                {
                    child.Visibility = Visibility.Visible;
                }
                else
                {
                    child.Visibility = Visibility.Collapsed;
                }
            }
            _contextHistory.InitMessage(uid);
            _listType = MessageListType.Context;
            // The context list is not paged here, so all four paging buttons are disabled; the
            // return button leads back to the search view.
            firstBtn.IsEnabled = false;
            previousBtn.IsEnabled = false;
            nextBtn.IsEnabled = false;
            lastBtn.IsEnabled = false;
            returnBtn.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// 时间选项（适合消息）
        /// </summary>
        /// <param name="sender">发送者</param>
        /// <param name="e">事件</param>
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            DateTime? date = this.datePicker.SelectedDate;
            // A cleared selection returns early, for example when the return handler sets
            // SelectedDate to null.
            if (!date.HasValue)
            {
                return;
            }
            DateTime selectedDate = this.datePicker.SelectedDate.Value;
            // Like the other views, the day view is created once and reused for each picked day.
            if (_dateHistory == null)
            {
                _dateHistory = new DateHistory();

                _dateHistory.CurrentAccount = CurrentAccount;
                this.listGrid.Children.Add(_dateHistory);
            }
            foreach (UIElement child in listGrid.Children)
            {
                if (child is DateHistory)
                {
                    child.Visibility = Visibility.Visible;
                }
                else
                {
                    child.Visibility = Visibility.Collapsed;
                }
            }
            _dateHistory.InitMessage(selectedDate);
            _listType = MessageListType.Date;
            // Day lists are not paged, so the paging buttons are turned off.
            firstBtn.IsEnabled = false;
            previousBtn.IsEnabled = false;
            nextBtn.IsEnabled = false;
            lastBtn.IsEnabled = false;
            returnBtn.Visibility = Visibility.Visible;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The all list is added first, so it sits at index 0 of listGrid, where Clear and the
            // return handler reach it.
            AllHistory allHistory = new AllHistory();
            allHistory.CurrentAccount = CurrentAccount;
            this.listGrid.Children.Add(allHistory);
            _listType = MessageListType.All;
            // Blackout dates are queried with CurrentAccount, which is one reason it must be set
            // before the control loads.
            SetBlackoutDate();
        }



        /// <summary>
        /// 根据搜索结果计算分页
        /// </summary>
        /// <param name="totalCount">总数</param>
        /// <returns>分页数据</returns>
        private PageData InitPageData(long totalCount)
        {
            // Pages hold 50 rows and start at page 1. Up to 50 results, including zero, give one
            // page. Above that the page count is the quotient rounded up, so 101 results give 2 +
            // 1 = 3 pages.
            PageData pageData = new PageData();
            pageData.CurrentPage = 1;
            pageData.PageSize = 50;
            pageData.TotalCount = totalCount;
            pageData.PageCount = 0;
            if (pageData.TotalCount <= pageData.PageSize)
            {
                pageData.PageCount = 1;
            }
            else
            {
                pageData.PageCount = (int)(pageData.TotalCount / pageData.PageSize);
                if (pageData.TotalCount % pageData.PageSize > 0)
                {
                    pageData.PageCount += 1;
                }
            }
            return pageData;
        }

        /// <summary>
        /// 根据分页数据显示界面
        /// </summary>
        /// <param name="page">分页数据</param>
        private void InitPageControl(PageData page)
        {
            // With one page or none, every button is off. Previous and first raise the page number
            // while next and last lower it, so on page 1 only previous and first are enabled, on
            // the top page only next and last, and in between all four.
            if (page.PageCount <= 1)
            {
                firstBtn.IsEnabled = false;
                previousBtn.IsEnabled = false;
                nextBtn.IsEnabled = false;
                lastBtn.IsEnabled = false;
            }
            else if (page.CurrentPage <= 1)
            {
                firstBtn.IsEnabled = true;
                previousBtn.IsEnabled = true;
                nextBtn.IsEnabled = false;
                lastBtn.IsEnabled = false;
            }
            else if (page.CurrentPage < page.PageCount)
            {
                firstBtn.IsEnabled = true;
                previousBtn.IsEnabled = true;
                nextBtn.IsEnabled = true;
                lastBtn.IsEnabled = true;
            }
            else
            {
                firstBtn.IsEnabled = false;
                previousBtn.IsEnabled = false;
                nextBtn.IsEnabled = true;
                lastBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// Return button: removes the view on screen and falls back one level. Leaving a day view
        /// shows the context view if there is one, else the search view, else the all list. Leaving
        /// the context view shows the search view, which exists then because the context view is
        /// only opened from a search result. Leaving the search view also drops any context view
        /// and falls back to the day view or the all list.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_listType == MessageListType.Date)
            {
                this.listGrid.Children.Remove(_dateHistory);
                // Clearing the date lets the same day be picked again later; the change handler
                // returns early on the null.
                datePicker.SelectedDate = null;
                _dateHistory = null;
                if (_contextHistory != null)
                {
                    _contextHistory.Visibility = Visibility.Visible;
                    _listType = MessageListType.Context;
                }
                else if (_searchHistory != null)
                {
                    _searchHistory.Visibility = Visibility.Visible;
                    _listType = MessageListType.Search;
                }
                else
                {
                    // Index 0 is the all list added on load; the return button hides once this
                    // base view is back.
                    this.listGrid.Children[0].Visibility = Visibility.Visible;
                    _listType = MessageListType.All;
                    returnBtn.Visibility = Visibility.Collapsed;
                }
            }
            else if (_listType == MessageListType.Context)
            {
                this.listGrid.Children.Remove(_contextHistory);
                _contextHistory = null;
                _searchHistory.Visibility = Visibility.Visible;
                _listType = MessageListType.Search;
            }
            else if (_listType == MessageListType.Search)
            {
                this.listGrid.Children.Remove(_searchHistory);
                _searchHistory = null;
                if (_contextHistory != null)
                {
                    this.listGrid.Children.Remove(_contextHistory);
                    _contextHistory = null;
                }
                if (_dateHistory != null)
                {
                    _dateHistory.Visibility = Visibility.Visible;
                    _listType = MessageListType.Date;
                }
                else
                {
                    this.listGrid.Children[0].Visibility = Visibility.Visible;
                    _listType = MessageListType.All;
                    returnBtn.Visibility = Visibility.Collapsed;
                }
            }
            // The paging buttons are restored from the saved search page only in search mode, and
            // switched off in every other mode.
            if (_listType == MessageListType.Search)
            {
                InitPageControl(_searchPage);
            }
            else
            {
                firstBtn.IsEnabled = false;
                previousBtn.IsEnabled = false;
                nextBtn.IsEnabled = false;
                lastBtn.IsEnabled = false;
            }
        }
        /// <summary>
        /// 全部
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void All_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running before allGrid is assigned; the picture and file
            // handlers have no such check.
            if (allGrid == null) return;
            allGrid.Visibility = Visibility.Visible;
            picGrid.Visibility = Visibility.Collapsed;
            fileGrid.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// 图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pic_Checked(object sender, RoutedEventArgs e)
        {
            allGrid.Visibility = Visibility.Collapsed;
            picGrid.Visibility = Visibility.Visible;
            fileGrid.Visibility = Visibility.Collapsed;
            // The picture list is created on first selection only and then kept in picGrid.
            if (_isLoadPic)
            {
                AllHistory history = new AllHistory();
                history.CurrentAccount = CurrentAccount;
                history.ListType = MessageListType.Picture;
                picGrid.Children.Add(history);
                _isLoadPic = false;
            }
        }
        /// <summary>
        /// 文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void File_Checked(object sender, RoutedEventArgs e)
        {
            allGrid.Visibility = Visibility.Collapsed;
            picGrid.Visibility = Visibility.Collapsed;
            fileGrid.Visibility = Visibility.Visible;
            // Same one-time build as the picture list, with the File list type.
            if (_isLoadFile)
            {
                AllHistory history = new AllHistory();
                history.CurrentAccount = CurrentAccount;
                history.ListType = MessageListType.File;
                fileGrid.Children.Add(history);
                _isLoadFile = false;
            }
        }
    }
    /// <summary>
    /// 分页数据
    /// </summary>
    public class PageData
    {
        /// <summary>
        /// 搜索结果记录总数
        /// </summary>
        public long TotalCount { get; set; }
        /// <summary>
        /// 搜索结果页总数
        /// </summary>
        public int PageCount { get; set; }
        /// <summary>
        /// 每页显示记录数
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 当前所在页数 
        /// </summary>
        public int CurrentPage { get; set; }
    }
}
