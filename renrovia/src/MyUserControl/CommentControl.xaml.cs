/*
 * Renders one comment in a WPF user control. On load it shows the author's avatar, builds a
 * rich-text paragraph from the bound comment entity, and shows either a delete button or a reply
 * toggle. The paragraph is an optional reply prefix followed by the content, where any URL-like
 * matches become clickable hyperlinks. Replies and deletions go through the HTTP client, and on
 * success the control raises AddCommentEvent or DeleteCommentEvent so the host can update its
 * list. CommentEntitys must be set before Loaded fires, because every handler reads it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// CommentControl.xaml 的交互逻辑
    /// </summary>
    public partial class CommentControl : UserControl
    {
        public delegate void AddCommentEventHandler(CommentEntity ce);

        public event AddCommentEventHandler AddCommentEvent;

        /// <summary>
        /// Raises AddCommentEvent only when a handler is attached; with no subscribers the new
        /// comment goes nowhere.
        /// </summary>
        protected void OnAddCommentEvent(CommentEntity ce)
        {
            if (AddCommentEvent != null)
            {
                this.AddCommentEvent(ce);
            }
        }

        public delegate void DeleteCommentEventHandler(CommentEntity ce);

        public event DeleteCommentEventHandler DeleteCommentEvent;

        /// <summary>
        /// Raises DeleteCommentEvent only when a handler is attached, passing the bound entity
        /// itself rather than a server result.
        /// </summary>
        protected void OnDeleteCommentEvent(CommentEntity ce)
        {
            if (DeleteCommentEvent != null)
            {
                this.DeleteCommentEvent(ce);
            }
        }

        //评论
        public CommentEntity CommentEntitys
        {
            get { return (CommentEntity)GetValue(CommentEntitysProperty); }
            set { SetValue(CommentEntitysProperty, value); }
        }

        /// <summary>
        /// Registered without default metadata, so the value is null until the host sets it; the
        /// handlers below dereference it without checking.
        /// </summary>
        public static readonly DependencyProperty CommentEntitysProperty =
            DependencyProperty.Register("CommentEntitys", typeof(CommentEntity), typeof(CommentControl));

        public CommentControl()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.avater.Source = Global.AvaterManager.GetAvaterImage(this.CommentEntitys.Mobile);
            // Type 0 shows the content alone. Type 1 first adds "回复 ", the recipient's name in a
            // highlight colour and a full-width colon. Any other Type leaves the paragraph empty
            // but still sets the buttons.
            if (CommentEntitys.Type == 0)//普通回复
            {
                parse_content();
            }
            else if (CommentEntitys.Type == 1)// 回复xx
            {
                Run run = new Run("回复 ");
                this.CommentParagraph.Inlines.Add(run);
                // The recipient name is looked up by ToMobile, not by the author's Mobile.
                string name = Global.SQLiteClient.QueryCompanyContactName(CommentEntitys.ToMobile);
                Run to_run = new Run(name);
                to_run.Foreground = Global.GetSolidColorBrush("#18b4ed");
                this.CommentParagraph.Inlines.Add(to_run);

                Run ctx_run = new Run("：");
                this.CommentParagraph.Inlines.Add(ctx_run);

                parse_content();
            }
            // Exactly one control is made visible: the delete button when the author is the
            // current user, otherwise the reply toggle.
            if (CommentEntitys.Mobile == Global.CurrentUserName)
            {
                this.btn_del.Visibility = Visibility.Visible;
            }
            else
            {
                this.tb_comment.Visibility = Visibility.Visible;
            }
        }

        private async Task parse_content()
        {
            var content = CommentEntitys.Content;
            if (!string.IsNullOrEmpty(content))
            {
                string pattern = "((www\\.\\w)|((https|http|ftp|rtsp|igmp|file|rtspt|rtspu)://))" +
                                 "([0-9a-zA-Z_!~*'()\\-\\/\\?+=&:@%#$]*\\.?)+";

                var chatRegex = new Regex(pattern);
                //表情处理
                var facesRegex = new Regex(@"\[([^\[\]]*)\]");

                var faceMatchs = facesRegex.Matches(content);
                var fontSize = this.rtb.FontSize;
                var fontFamily = this.rtb.FontFamily.ToString();
                var matchs = chatRegex.Matches(content);

                // With no URL match, the whole content is added as one plain run.
                if (matchs.Count < 1)
                {

                    this.CommentParagraph.Inlines.Add(content);
                    return;
                }
                var lastindex = 0;
                foreach (Match m in matchs)
                {
                    var mt = m.Value;
                    var mindex = m.Index;

                    // lastindex starts at 0 and moves to each match's end, so this takes the text
                    // between the previous match and this one.
                    var startstr = content.Substring(lastindex, mindex - lastindex);
                    this.CommentParagraph.Inlines.Add(startstr);
                    lastindex = mindex + m.Length;
                    UnderlineUrl(mt);

                }
                // Adds any text after the last URL; it is skipped when the content ends with a
                // match.
                if (lastindex < content.Length)
                {
                    var laststr = content.Substring(lastindex);
                    this.CommentParagraph.Inlines.Add(laststr);
                }
            }
        }

        private void UnderlineUrl(string urltxt)
        {
            try
            {
                Hyperlink link = new Hyperlink(new Run(urltxt)
                {
                    Foreground = Brushes.Blue
                });

                link.IsEnabled = true;

                Uri pageUri = null;
                if (urltxt.StartsWith("www"))
                {
                    pageUri = new Uri("http://" + urltxt);
                }
                else
                {
                    pageUri = new Uri(urltxt);
                }

                link.NavigateUri = pageUri;
                link.RequestNavigate += link_RequestNavigate;

                link.Cursor = Cursors.Hand;
                this.CommentParagraph.Inlines.Add(link);

            }
            catch (Exception e) //用Uri的规则检查后不符规则的非 http开头的url
            {
                // Only an exception with this exact message falls back to plain text. Any other
                // exception is logged, and the matched text then does not appear at all.
                if (e.Message == "无效的 URI: 未能分析主机名。")
                {
                    this.CommentParagraph.Inlines.Add(urltxt);
                }
                else
                {
                    Global.log.Error("创建超链接异常：" + e.Message);
                }

            }
        }


        /// <summary>
        /// Opens the link's absolute URI through Global.StartWBrowser and marks the event handled;
        /// a failure is only logged.
        /// </summary>
        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string urltxt = string.Empty;
            try
            {
                urltxt = e.Uri.AbsoluteUri;
                Global.StartWBrowser(urltxt);
                e.Handled = true;
            }
            catch (Exception exp)
            {
                Global.log.Error("超链接异常：" + exp.Message);
            }
        }

        /// <summary>
        /// On the author's own comment the toggle is forced back off. Otherwise the checked state
        /// shows or hides the reply grid, and a null state changes nothing.
        /// </summary>
        private void tb_comment_Click(object sender, RoutedEventArgs e)
        {
            if (CommentEntitys.Mobile == Global.CurrentUserName)//评论自己的评论
            {
                this.tb_comment.IsChecked = false;
                return;

            }
            if (tb_comment.IsChecked == true)
            {
                dynamicGrid.Visibility = Visibility.Visible;
            }
            else if (tb_comment.IsChecked == false)
            {
                dynamicGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Empty text is ignored. Send stays disabled during the request and is re-enabled
        /// afterwards, whatever the result.
        /// </summary>
        private void send_Click(object sender, RoutedEventArgs e)
        {
            var replyText = this.txtComment.Text;
            if (string.IsNullOrEmpty(replyText))
            {
                return;
            }
            send.IsEnabled = false;
            // Reuses this comment's FeedId, ResType and ResId, with this comment's Id as the last
            // argument.
            var ce = Global.HttpClient.AddComment(CommentEntitys.FeedId, CommentEntitys.ResType, CommentEntitys.ResId, replyText, CommentEntitys.Id);
            // A null result shows a failure box and keeps the typed text; success raises the
            // event, then clears and collapses the reply area.
            if (ce != null)
            {
                OnAddCommentEvent(ce);
                this.txtComment.Text = "";
                this.tb_comment.IsChecked = false;
                dynamicGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                MyMessageBox.Show("回复失败！", "", "");

            }
            send.IsEnabled = true;
        }

        private void btn_del_Click(object sender, RoutedEventArgs e)
        {
            // Only an OK result deletes; if the server call returns false, nothing is shown and no
            // event is raised.
            if (MyMessageBox.ShowMessageBox("确定删除吗？", "提示", "取消", "确定") == MessageBoxResult.OK)
            {
                var result = Global.HttpClient.DelComment(CommentEntitys.Id);
                if (result)
                {
                    OnDeleteCommentEvent(CommentEntitys);
                }
            }
        }
    }
}
