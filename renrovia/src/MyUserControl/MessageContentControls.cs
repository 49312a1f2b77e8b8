/*
 * Builds the parts of chat messages: a link with an optional image, a news card parsed from a
 * delimited string, and a button labelled for urging a read. The two content controls build their
 * visual tree on Loaded, so they show the property values set after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// 链接消息：可选的图片和可点击的链接文字
    /// </summary>
    public class LinkTextUIControl : UserControl
    {
        public MessageData Message { get; set; }
        public string ImgUrl { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// This hides UserControl.Content, so it holds the link text, and the built panel has to be
        /// assigned through base.Content.
        /// </summary>
        public new string Content { get; set; }

        public LinkTextUIControl()
        {
            Loaded += new RoutedEventHandler(LinkTextUIControl_Loaded);
        }

        void LinkTextUIControl_Loaded(object sender, RoutedEventArgs e)
        {
            StackPanel panel = new StackPanel();
            if (!string.IsNullOrEmpty(ImgUrl))
            {
                // A malformed image address makes the Uri or the image throw; the error is logged
                // and the link text is still shown.
                try
                {
                    Image image = new Image();
                    image.MaxWidth = 200;
                    // The "group1" part of ImgUrl is replaced with a fixed server prefix to form
                    // an absolute address.
                    image.Source = new BitmapImage(new Uri(ImgUrl.Replace("group1", "http://img-server.example:8090")));
                    panel.Children.Add(image);
                }
                catch (Exception ex)
                {
                    Global.log.Error("链接图片加载异常：" + ex.Message);
                }
            }
            TextBlock text = new TextBlock();
            text.TextWrapping = TextWrapping.Wrap;
            Hyperlink link = new Hyperlink(new Run(Content));
            link.Click += (s, args) => Global.StartWBrowser(Url);
            text.Inlines.Add(link);
            panel.Children.Add(text);
            base.Content = panel;
        }
    }

    /// <summary>
    /// 企业资讯消息：title、content 字段，点击打开 url 字段
    /// </summary>
    public class NewsMessageUIControl : UserControl
    {
        public string Message { get; set; }

        public NewsMessageUIControl()
        {
            Loaded += new RoutedEventHandler(NewsMessageUIControl_Loaded);
        }

        void NewsMessageUIControl_Loaded(object sender, RoutedEventArgs e)
        {
            string title = string.Empty;
            string content = string.Empty;
            string url = string.Empty;
            // Message holds fields joined by "|||". For example, "title=A|||content=B|||url=C"
            // gives title A, content B and url C. Unknown fields are skipped, and a repeated field
            // keeps its last value.
            foreach (string field in Message.Split(new[] { "|||" }, StringSplitOptions.None))
            {
                if (field.StartsWith("title="))
                {
                    title = field.Substring("title=".Length);
                }
                else if (field.StartsWith("content="))
                {
                    content = field.Substring("content=".Length);
                }
                else if (field.StartsWith("url="))
                {
                    url = field.Substring("url=".Length);
                }
            }
            // If there is neither a title nor a content field, the whole raw string is shown as
            // the content.
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(content))
            {
                content = Message;
            }
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock() { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(new TextBlock() { Text = content, TextWrapping = TextWrapping.Wrap });
            // Only a news item that has a url becomes clickable.
            if (!string.IsNullOrEmpty(url))
            {
                panel.Cursor = System.Windows.Input.Cursors.Hand;
                panel.MouseLeftButtonUp += (s, args) => Global.StartWBrowser(url);
            }
            base.Content = panel;
        }
    }

    /// <summary>
    /// 催阅按钮
    /// </summary>
    public class MsgUrgeFireButton : Button
    {
        public MsgUrgeFireButton()
        {
            Content = MsgReadStatus.Urge;
        }
    }
}
