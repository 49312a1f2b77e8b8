/*
 * Shows one feed record as a card: the poster's avatar, plus either the record's text with its web
 * addresses turned into clickable links or a "like" image, depending on the record type. The
 * DynamicRecords dependency property must be set before the Loaded handler runs, because every
 * step reads it. Clicking the card raises ShowUpdateDynamicEvent with the record's FeedId so a
 * subscriber can open the details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Threading.Tasks;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// updateTeamControl.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateTeamControl : UserControl
    {
        /// <summary>
        /// 动态信息
        /// </summary>
        public static readonly DependencyProperty DynamicRecordsProperty = DependencyProperty.Register("DynamicRecords", typeof(DynamicRecord), typeof(UpdateTeamControl), null);

        public UpdateTeamControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 自定义委托,显示一条动态
        /// </summary>
        /// <param name="id"></param>
        public delegate void ShowUpdateDynamicEventHandler(string id);

        #region 显示一条动态事件

        /// <summary>
        /// Backing delegate for ShowUpdateDynamicEvent. It is null while nobody is subscribed.
        /// </summary>
        private ShowUpdateDynamicEventHandler ShowUpdateDynamic;

        public event ShowUpdateDynamicEventHandler ShowUpdateDynamicEvent
        {
            // Lock-free subscribe. It combines the handler into a snapshot and swaps the result in
            // only if the field still holds that snapshot. If another thread changed the field in
            // between, CompareExchange returns the newer value, so the loop retries from it.
            add
            {
                ShowUpdateDynamicEventHandler showUpdateDynamic;
                ShowUpdateDynamicEventHandler target = this.ShowUpdateDynamic;
                do
                {
                    showUpdateDynamic = target;
                    ShowUpdateDynamicEventHandler showUpdateDynamicEventHandler = (ShowUpdateDynamicEventHandler)Delegate.Combine(showUpdateDynamic, value);
                    target = System.Threading.Interlocked.CompareExchange<ShowUpdateDynamicEventHandler>(ref this.ShowUpdateDynamic, showUpdateDynamicEventHandler, showUpdateDynamic);
                }
                while (target != showUpdateDynamic);
            }
            // Same retry loop as add. Removing a handler that was never added leaves the list
            // unchanged.
            remove
            {
                ShowUpdateDynamicEventHandler showUpdateDynamic;
                ShowUpdateDynamicEventHandler target = this.ShowUpdateDynamic;
                do
                {
                    showUpdateDynamic = target;
                    ShowUpdateDynamicEventHandler showUpdateDynamicEventHandler = (ShowUpdateDynamicEventHandler)Delegate.Remove(showUpdateDynamic, value);
                    target = System.Threading.Interlocked.CompareExchange<ShowUpdateDynamicEventHandler>(ref this.ShowUpdateDynamic, showUpdateDynamicEventHandler, showUpdateDynamic);
                }
                while (target != showUpdateDynamic);
            }
        }

        /// <summary>
        /// Invokes every subscribed handler with the given id. Nothing happens when there are no
        /// subscribers.
        /// </summary>
        protected void OnShowUpdateDynamicEvent(string id)
        {
            if (ShowUpdateDynamic != null)
            {
                ShowUpdateDynamic(id);
            }
        }
        #endregion

        /// <summary>
        /// 动态信息
        /// </summary>
        public DynamicRecord DynamicRecords
        {
            get { return (DynamicRecord)GetValue(DynamicRecordsProperty); }
            set { SetValue(DynamicRecordsProperty, value); }
        }

        //On Loaded:
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DynamicRecords is dereferenced here without a null check, so a control loaded
            // without a record throws.
            avater.Source = Global.AvaterManager.GetAvaterImage(DynamicRecords.Mobile);//显示头像
            // Types 2 and 5 get their text content and types 3 and 4 get the like icon. Any other
            // type shows only the avatar.
            if (DynamicRecords.Type == 2 || DynamicRecords.Type == 5)//DynamicRecords.Type == 2有新原创文章， DynamicRecords.Type == 5转发文章
            {
                // parse_content contains no await, so it runs to completion before this call
                // returns.
                parse_content();//加载内容
            }
            else if (DynamicRecords.Type == 3 || DynamicRecords.Type == 4)//赞
            {
                // A siteoforigin pack URI is resolved relative to the folder the application was
                // launched from.
                BitmapImage bitmap1 = new BitmapImage(new System.Uri("pack://siteoforigin:,,,./Photo/message/feedlikeH.png"));
                Image img1 = new Image();
                img1.Source = bitmap1; 
                DynamicParas.Inlines.Add(img1);
            }
        }

        /// <summary>
        /// 解析并加载内容
        /// </summary>
        private async Task parse_content()
        {
            string textblock = DynamicRecords.Content;
            // Null or empty content adds nothing to the paragraph.
            if (textblock != null && textblock != "")
            {
                
                string URLPattern =@"((www\.\w)|((https|http|ftp|rtsp|igmp|file|rtspt|rtspu)://))([0-9a-zA-Z_!~*'()\-\/\?+=&:@%#$]*\.?)+";
                Regex ContentRegex = new Regex(URLPattern);

                //找到含有网址的内容
                MatchCollection matches = ContentRegex.Matches(textblock);
                // With no URL, the whole text is added as a single run.
                if (matches.Count < 1)
                {
                    DynamicParas.Inlines.Add(textblock);
                }
                else
                {
                    int looplast = 0;//循环用到的最后一个索引。上一次循环中的m+strMatch.length  
                    foreach (Match m in matches)
                    {
                        //第一步：获取创建链接需要的文本
                        string strMatch = m.Value;
                        int index = m.Index;

                        //第二步：创建链接之前的文本
                        string strBeforeThisMatch = textblock.Substring(looplast, index - looplast);
                        DynamicParas.Inlines.Add(strBeforeThisMatch);

                        //第三步(重要)：修改循环索引       
                        //为了访问每个字符
                        looplast = index + m.Length;

                        //第四步：创建链接      
                        UnderlineUrl(strMatch);

                    }

                    //第五步：加在最后一个链接后面的字符串
                    if (looplast < textblock.Length)
                    {
                        // Continuing the example, the tail is Substring(11) = " cd". Without this
                        // step, the text after the last link would be lost.
                        string strEndMatch = textblock.Substring(looplast);
                        DynamicParas.Inlines.Add(strEndMatch);
                    }
                }
            }
        }

        /// <summary>
        /// 创建链接地址
        /// </summary>
        /// <param name="urltxt">传入超链接字符串</param>
        private void UnderlineUrl(string urltxt)
        {
            // The Uri constructor throws when the matched text cannot be parsed as an absolute
            // URI.
            try
            {
                //创建Hyperlink.
                Hyperlink link = new Hyperlink(new Run(urltxt) { Foreground = Brushes.Blue });
                link.IsEnabled = true;
                {
                    Uri uri = null;
                    if (urltxt.StartsWith("www"))
                    {
                        uri = new Uri("http://" + urltxt);
                    }
                    else
                    {
                        uri = new Uri(urltxt);
                    }
                    link.NavigateUri = uri;
                    //添加点击跳转事件
                    link.RequestNavigate += new RequestNavigateEventHandler(link_RequestNavigate);
                    //设置超链接的鼠标样式使之更像网页中的超链接，HandCursor应该是指向的一个小手样式。
                    link.Cursor = Cursors.Hand;
                    // The link is appended after the text added just before this call, which keeps
                    // the original order.
                    DynamicParas.Inlines.Add(link);
                }
            }
            catch (Exception ex)
            {
                // Only a failure with exactly this message falls back to the raw text as plain,
                // unlinked content. Any other failure is only logged, and the matched text is left
                // out of the paragraph.
                if (ex.Message == "无效的 URI: 未能分析主机名。")
                {
                    DynamicParas.Inlines.Add(urltxt);
                }
                else
                {
                    Global.log.Error("创建超链接异常：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 超链接跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string itemSource = string.Empty;
            try
            {
                itemSource = e.Uri.AbsoluteUri;

                Global.StartWBrowser(itemSource);//启动
                // Set only after the browser start returns without throwing.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Global.log.Error("超链接异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 鼠标点击时显示详情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Passes this record's FeedId to every subscriber.
            OnShowUpdateDynamicEvent(DynamicRecords.FeedId);
        }
    }
}
