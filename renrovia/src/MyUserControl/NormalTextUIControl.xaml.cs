/*
 * Renders one chat text message into a rich-text paragraph and works out how wide its bubble
 * should be. On first load, parse_content splits msg_content into plain text, clickable links and
 * bracketed tags. A tag naming an image pair becomes a thumbnail, taken from the cache,
 * downloaded, or replaced by a failure image. Any other tag becomes an emoticon image or stays as
 * literal text. The measured width of every piece is summed into Message.Width and capped into
 * ShowWidth, and occurrences of Message.Keyword are then highlighted yellow; thumbnails get Save
 * As and Copy menus, and clicking one opens a viewer.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Text.RegularExpressions;
using System.Net;
using Microsoft.Win32;
using Hardcodet.Wpf.TaskbarNotification;
using renrovia;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace renrovia.MyUserControl
{
    /// <summary>
    /// NormalTextUIControl.xaml 的交互逻辑
    /// </summary>
    public partial class NormalTextUIControl : UserControl
    {
        /// <summary>
        /// Message being rendered: parse_content writes its Width and ShowWidth, and the Loaded
        /// handler reads Keyword, so it must be set before the control loads.
        /// </summary>
        MessageData _message = null;

        /// <summary>
        /// Becomes true after the first successful parse, so later Loaded events (WPF raises Loaded
        /// again when the control re-enters the visual tree) don't add the inlines or the
        /// highlights a second time.
        /// </summary>
        bool is_load = false;

        public NormalTextUIControl()
        {
            InitializeComponent();
        }

        public MessageData Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        /// <summary>
        /// Raw text parsed on load: bracketed pieces are image or emoticon tags, and URL-like
        /// substrings become links.
        /// </summary>
        public string msg_content
        {
            get;
            set;
        }     

        /// <summary>
        /// 获取文本重绘占用宽度
        /// </summary>
        /// <param name="text"></param>
        /// <param name="fontSize"></param>
        /// <param name="fontFamily"></param>
        /// <returns></returns>
        private double MeasureTextWidth(String text, double fontSize, String fontFamily)
        {
            // Lays the text out as a single line in the box's font. Trailing whitespace is
            // counted, so "a " includes its space and the summed widths match what the paragraph
            // shows.
            var formattedText = new FormattedText(text,
                System.Globalization.CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, new Typeface(fontFamily.ToString()),
                fontSize,System.Windows.Media.Brushes.Black);
            return formattedText.WidthIncludingTrailingWhitespace;
        }

        private void parse_content()
        {
            // Cleared first so that a parse replaces the paragraph's content rather than appending
            // to it.
            SendMessageParas.Inlines.Clear();

            if (!string.IsNullOrEmpty(msg_content))
            {
                string pattern = @"((www\.\w)|((https|http|ftp|rtsp|igmp|file|rtspt|rtspu)://))([0-9a-zA-Z_!~*'()\-\/\?+=&:@%#$]*\.?)+";
                Regex r = new Regex(pattern);
                // Matches an innermost bracket pair that has no brackets inside. In "[[smile]]"
                // only "[smile]" is a tag, and the outer brackets stay as text.
                Regex re_pic = new Regex(@"\[([^\[\]]*)\]");
                MatchCollection mc = re_pic.Matches(msg_content);
                double w = 0;
                w += 20;//余边
                double fontSize = MessageRichTextBox.FontSize;
                string fontFamily = MessageRichTextBox.FontFamily.ToString();
                // With no tags, the text holds only plain runs and links, and the early return
                // below skips the tag path entirely.
                if (mc.Count < 1)
                {
                    MatchCollection ms = r.Matches(msg_content);
                    if (ms.Count < 1)//没有匹配到url
                    {
                        SendMessageParas.Inlines.Add(msg_content);
                        w += MeasureTextWidth(msg_content, fontSize, fontFamily);
                        // Example: measured text 100 plus the 20 margin gives Width 120. ShowWidth
                        // is then 120 when MaxWidth is 300, or 80 when MaxWidth is 80.
                        Message.Width = w;
                        Message.ShowWidth = Math.Min(Message.Width, Message.MaxWidth);
                        return;
                    }
                    else//正则匹配到url 
                    {
                        int indexNew = 0;
                        foreach (Match m in ms)
                        {
                            string url = m.Value;
                            int index = m.Index;
                            string s2 = msg_content.Substring(indexNew, index - indexNew);
                            SendMessageParas.Inlines.Add(s2);
                            w += MeasureTextWidth(s2, fontSize, fontFamily);
                            indexNew = index + m.Length;

                            UnderlineUrl(url);//高亮显示超链接以及响应事件
                            w += MeasureTextWidth(url, fontSize, fontFamily);
                        }
                        if (indexNew < msg_content.Length)
                        {
                            string sEnd = msg_content.Substring(indexNew);
                            SendMessageParas.Inlines.Add(sEnd);
                            w += MeasureTextWidth(sEnd, fontSize, fontFamily);
                        }
                        Message.Width = w;
                        Message.ShowWidth = Math.Min(Message.Width, Message.MaxWidth);

                    }
                }
                else
                {
                    // indexStart marks the end of the previous tag. The gap before each tag is
                    // scanned for URLs in the same way as untagged text.
                    int indexStart = 0;
                    foreach (Match m1 in mc)
                    {
                        string emBlock = m1.Value;
                        string emTag = emBlock.Substring(1, emBlock.Length - 2);
                        int index = m1.Index;
                        string s2 = msg_content.Substring(indexStart, index - indexStart);
                        MatchCollection ms = null;
                        // An empty gap between adjacent tags, as in "[a][b]", leaves ms null, so
                        // nothing is added for it.
                        if (!string.IsNullOrEmpty(s2))
                        {
                            ms = r.Matches(s2);
                        }
                        if (ms != null)
                        {
                            if (ms.Count < 1)//没有匹配到url
                            {
                                SendMessageParas.Inlines.Add(s2);
                                w += MeasureTextWidth(s2, fontSize, fontFamily);
                            }
                            else//正则匹配到url
                            {
                                int indexNew = 0;
                                foreach (Match m in ms)
                                {
                                    string url = m.Value;
                                    int index2 = m.Index;
                                    string s3 = s2.Substring(indexNew, index2 - indexNew);
                                    SendMessageParas.Inlines.Add(s3);
                                    w += MeasureTextWidth(s3, fontSize, fontFamily);
                                    indexNew = index2 + m.Length;

                                    UnderlineUrl(url);//高亮显示超链接以及响应事件
                                    w += MeasureTextWidth(url, fontSize, fontFamily);
                                }
                                if (indexNew < s2.Length)
                                {
                                    string sEnd = s2.Substring(indexNew);
                                    SendMessageParas.Inlines.Add(sEnd);
                                    w += MeasureTextWidth(sEnd, fontSize, fontFamily);
                                }
                                indexStart += indexNew;
                            }
                        }
                        // The next gap starts right after this tag, whatever the URL scan above
                        // did.
                        indexStart = index + m1.Length;

                        // Image tag test: the inner text must contain one of these exact spellings
                        // directly followed by '$'. The match is case-sensitive, so ".Png$" falls
                        // through to the emoticon lookup. Because a '$' is required, the split
                        // below always yields at least two parts.
                        if (emTag.Contains(".bmp$") || emTag.Contains(".jpg$") || emTag.Contains(".png$") || emTag.Contains(".jpeg$")
                             || emTag.Contains(".ico$") || emTag.Contains(".ICO$") || emTag.Contains(".PNG$") || emTag.Contains(".JPEG$") || emTag.Contains(".JPG$") || emTag.Contains(".BMP$"))//Image
                        {
                            // The first part is the full-size image and the second is the
                            // thumbnail. For example, "[group1/M00/a.jpg$group1/M00/a_s.jpg]"
                            // yields those two paths.
                            string[] path = emTag.Split('$');

                            string BigImageURL = null;
                            string SmallImageURL = null;

                            // Paths starting with "group1" are server-relative, so that text is
                            // swapped for the image server address to build download URLs. Other
                            // paths are used as URLs unchanged.
                            if (path[0].StartsWith("group1"))
                            {
                                BigImageURL = path[0].Replace("group1", "http://img-server.example:8090");
                                SmallImageURL = path[1].Replace("group1", "http://img-server.example:8090");
                            }
                            else
                            {
                                BigImageURL = path[0];
                                SmallImageURL = path[1];
                            }

                            // Cache files are named by the last path segment. "group1/M00/a.jpg"
                            // and its rewritten URL therefore share the name "a.jpg", which lets
                            // the Save As handler find the cached full image from the URL alone.
                            string filenameBig = Global.ResourceDir + "ImageCach\\big\\" + CacheFileName(path[0]);
                            string filenameSmall = Global.ResourceDir + "ImageCach\\small\\" + CacheFileName(path[1]);
                            // A zero-length cached thumbnail is treated as missing and is
                            // downloaded again.
                            if (File.Exists(filenameSmall) && Global.file_size(filenameSmall) > 0)
                            {
                                w += ImgWidth(filenameSmall, filenameBig, SmallImageURL, BigImageURL);
                            }
                            else
                            {
                                // The download runs inside this parse, which is called from the
                                // Loaded handler, so rendering waits for it, up to the request
                                // timeout.
                                if (BeginToLoad(filenameSmall, SmallImageURL))
                                {
                                    w += ImgWidth(filenameSmall, filenameBig, SmallImageURL, BigImageURL);
                                }
                                else
                                {
                                    // When the download fails, the failure image is shown, but the
                                    // menu and click still point at the real image paths and URLs.
                                    string fileFailPath = System.AppDomain.CurrentDomain.BaseDirectory + @"\Photo\message\Loadfail.png";
                                    w += ImgWidth(fileFailPath, filenameBig, SmallImageURL, BigImageURL);
                                }
                            }
                        }
                        else
                        {
                            // Any other tag is looked up as an emoticon description. A match is
                            // shown 30 wide, and exactly 30 is added to the width.
                            string imgPath = ExpressionManager.GetExpressionPathbyDesc(ExpressionType.SatticImage, emTag);
                            if (!string.IsNullOrEmpty(imgPath))
                            {
                                Image img = new Image()
                                {
                                    Source = new BitmapImage(new Uri(imgPath, UriKind.RelativeOrAbsolute)),
                                    Width = 30,
                                    Tag = imgPath
                                };

                                SendMessageParas.Inlines.Add(img);
                                w += img.Width;
                            }
                            else
                            {
                                // Unknown tags stay as literal bracketed text and are measured
                                // like text.
                                SendMessageParas.Inlines.Add(m1.Value);
                                w += MeasureTextWidth(m1.Value, fontSize, fontFamily);
                            }
                        }
                    }

                    // Text after the last tag is split into plain runs and links the same way as
                    // the gaps.
                    if (indexStart < msg_content.Length)
                    {
                        string ss = msg_content.Substring(indexStart);

                        MatchCollection msEnd = r.Matches(ss);
                        if (msEnd.Count < 1)//没有匹配到url
                        {
                            SendMessageParas.Inlines.Add(ss);
                            w += MeasureTextWidth(ss, fontSize, fontFamily);
                        }
                        else//正则匹配到url
                        {
                            indexStart = 0;
                            foreach (Match m in msEnd)
                            {
                                string url = m.Value;
                                int indexEnd = m.Index;
                                string sEnd = ss.Substring(indexStart, indexEnd - indexStart);
                                SendMessageParas.Inlines.Add(sEnd);
                                w += MeasureTextWidth(sEnd, fontSize, fontFamily);
                                indexStart = indexEnd + m.Length;

                                UnderlineUrl(url);
                                w += MeasureTextWidth(url, fontSize, fontFamily);
                            }
                            if (indexStart < ss.Length)
                            {
                                string sLast = ss.Substring(indexStart);
                                SendMessageParas.Inlines.Add(sLast);
                                w += MeasureTextWidth(sLast, fontSize, fontFamily);
                            }
                        }
                    }
                    Message.Width = w;
                    Message.ShowWidth = Math.Min(Message.Width, Message.MaxWidth);
                }
            }


        }

        //取url最后一段作为缓存文件名
        private static string CacheFileName(string url)
        {
            // With no '/', LastIndexOf returns -1, so the whole string is kept. A trailing '/'
            // gives an empty name.
            string name = url.Substring(url.LastIndexOf('/') + 1);
            // Characters that are invalid in file names, including '\' and ':', become '_'. For
            // example, "a:b?.png" becomes "a_b_.png".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            // "." and ".." would refer to directories, so they become "_" and "__".
            if (name == "." || name == "..")
            {
                name = name.Replace('.', '_');
            }
            return name;
        }

        //塑造Image,指定大小
        private double ImgWidth(string smallFilename, string bigFilename, string smallUrl, string bigUrl)
        {
            try
            {
                // The Save As item carries the full-size URL. The Copy item carries a ClipImage
                // with both cache paths and both URLs for menuitem2_Click.
                ContextMenu contextmenu = new ContextMenu();
                contextmenu.Width = 100;
                MenuItem item = new MenuItem();
                item.Header = Application.Current.FindResource("Btn_SavaAs").ToString();
                item.Click += menuitem_Click;
                item.Tag = bigUrl;
                contextmenu.Items.Add(item);

                MenuItem item2 = new MenuItem();
                item2.Header = Application.Current.FindResource("Btn_Copy").ToString();
                item2.Click += menuitem2_Click;
                ClipImage ImgObj = new ClipImage();
                ImgObj.SmallImagePath = smallFilename;
                ImgObj.SmallImageUrl = smallUrl;
                ImgObj.BigImagePath = bigFilename;
                ImgObj.BigImageUrl = bigUrl;
                item2.Tag = ImgObj;
                contextmenu.Items.Add(item2);

                // new Uri needs an absolute path here. The image is shown at the thumbnail's pixel
                // size, and that pixel width is returned for the bubble width.
                BitmapImage bit = new BitmapImage(new Uri(smallFilename));
                Image img = new Image();
                img.Width = bit.PixelWidth;
                img.Height = bit.PixelHeight;
                img.Source = bit;

                // Clicking opens the cached full image if it exists, otherwise its URL;
                // img_MouseLeftButtonDown tells these apart by looking for "http".
                if (File.Exists(bigFilename))
                {
                    img.Tag = bigFilename;
                }
                else
                {
                    img.Tag = bigUrl;
                }

                img.MouseLeftButtonDown += new MouseButtonEventHandler(img_MouseLeftButtonDown);
                img.ContextMenu = contextmenu;
                SendMessageParas.Inlines.Add(img);
                return img.Width;
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreadable file, is logged and adds 0 to the width. If
                // it happens before the Add, no image is shown.
                Global.log.Error("显示图片异常：" + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// 复制图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuitem2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuitem = (sender as MenuItem);
                ClipImage ImgObj = (menuitem.Tag as ClipImage);
                // The thumbnail file is copied, not the full image. Its paths and URLs are also
                // recorded in Global.CurClipImage next to the clipboard object.
                System.Drawing.Image Img = System.Drawing.Image.FromFile(ImgObj.SmallImagePath);
                Global.CurClipImage.ImageObject = new DataObject(DataFormats.Bitmap, Img);
                Global.CurClipImage.SmallImagePath = ImgObj.SmallImagePath;
                Global.CurClipImage.SmallImageUrl = ImgObj.SmallImageUrl;
                Global.CurClipImage.BigImagePath = ImgObj.BigImagePath;
                Global.CurClipImage.BigImageUrl = ImgObj.BigImageUrl;
                // Passing false means the data is not kept on the clipboard after the application
                // exits.
                Clipboard.SetDataObject(Global.CurClipImage.ImageObject, false);
            }
            catch (Exception ex)
            {
                Global.log.Error("copy normal text image error：" + ex.Message);
            }
        }

        /// <summary>
        /// 富文本加载消息超链接
        /// </summary>
        private void UnderlineUrl(string urltxt)
        {
            try
            {
                Run text = new Run(urltxt);
                Hyperlink link = new Hyperlink(text);
                link.IsEnabled = true;
                Uri uri = null;
                try
                {
                    if (urltxt.StartsWith("www"))
                    {
                        uri = new Uri("http://" + urltxt);
                    }
                    else
                    {
                        uri = new Uri(urltxt);
                    }
                }
                catch
                {
                    // Text that Uri rejects is added as a plain run instead. The caller counts its
                    // width either way.
                    SendMessageParas.Inlines.Add(urltxt);
                    return;
                }
                link.NavigateUri = uri;
                link.RequestNavigate += link_RequestNavigate;
                SendMessageParas.Inlines.Add(link);
            }
            catch (Exception ce)
            {
                Global.log.Error("创建超链接异常：" + ce.Message);
            }
        }

        //超链接响应事件
        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string uri = string.Empty;
            try
            {
                uri = e.Uri.AbsoluteUri;
                Global.StartWBrowser(uri);
                e.Handled = true;
            }
            catch (Exception ce)
            {
                Global.log.Error("超链接异常：" + ce.Message);
            }
        }

        //保存图片
        void menuitem_Click(object sender, RoutedEventArgs e)
        {
            string oldPath = string.Empty;

            MenuItem cMenu = sender as MenuItem;
            string bigImageUrl = cMenu.Tag.ToString();
            // An empty URL shows the failure tip instead of the save dialog.
            if (string.IsNullOrEmpty(bigImageUrl))
            {
                MyMessageBox.Show(Application.Current.FindResource("Tip_PicFail").ToString(), "", "");
            }
            else
            {
                //url汉字被进行url编码转换，直接截取编码后的字符串
                string saveFileNmae = CacheFileName(bigImageUrl);
                System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.Title = Application.Current.FindResource("Btn_SavaAs").ToString();
                dialog.Filter = "image files|*.jpg;*jpeg;*.png;*.bmp";
                dialog.FileName = saveFileNmae;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The cached full-size path is rebuilt from the URL's last segment, which is
                    // the same name parse_content used for path[0].
                    oldPath = Global.ResourceDir + "ImageCach\\big\\" + saveFileNmae;
                    string newPath = dialog.FileName;

                    SaveImg(oldPath, newPath, bigImageUrl);
                }
            }
        }

        //本地有缓存大图则复制，否则下载大图到指定路径
        private void SaveImg(string oldPath, string newPath, string BigImageURL)
        {
            try
            {
                // With no cached full image, the image is downloaded straight to the chosen path
                // on a background task. The task is not awaited, so this method returns before the
                // file is written.
                if (!File.Exists(oldPath))
                {
                    Task.Run(async () =>
                    {
                        Global.LoadFlie(newPath, new Uri(BigImageURL));
                    });
                }
                else
                {
                    // Any existing file at the chosen path is replaced.
                    File.Copy(oldPath, newPath, true);
                }
            }
            catch (Exception ee)
            {
                Global.log.Error("NormalTextUIControl.xmal-SaveImg异常：" + ee.Message);
            }
        }

        //放大显示图片
        void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewWindow view = null;
            try
            {
                Image img = sender as Image;
                string path = img.Tag.ToString();
                view = new ViewWindow();
                view.Width = 1024;
                view.Height = 600;
                // Any path containing "http" anywhere is treated as a remote URL, and any other
                // path is opened as a local file. The viewer is shown modally at 1024×600, centred
                // on the screen.
                if (path.Contains("http"))
                {
                    view.IsFile = false;
                }
                else
                {
                    view.IsFile = true;
                }
                view.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                view.Init("image", path);
                view.ShowDialog();
            }
            catch (Exception ee)
            {
                Global.log.Error("NormalTextUIControl.xmal-img_MouseLeftButtonDown异常：" + ee.Message);
            }
        }

        private bool BeginToLoad(string smallFilename, string SmallImageURL)
        {
            bool rs = false;
            try
            {
                // Fetches the thumbnail with a GET and a 10-second timeout, streaming the body
                // into the cache file in 1 KB chunks. FileMode.Create overwrites an earlier empty
                // file.
                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(SmallImageURL);
                webrequest.Proxy = new WebProxy();
                webrequest.Method = "GET";
                webrequest.Timeout = 10000;
                using (HttpWebResponse webresponse = webrequest.GetResponse() as HttpWebResponse)
                {
                    using (Stream stream = webresponse.GetResponseStream())
                    {
                        using (Stream fs = new FileStream(smallFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            byte[] bArr = new byte[1024];
                            int size = stream.Read(bArr, 0, bArr.Length);
                            while (size > 0)
                            {
                                fs.Write(bArr, 0, size);
                                size = stream.Read(bArr, 0, bArr.Length);
                            }
                        }
                    }
                }
                // Returns true only if the whole body was copied without an exception. Otherwise
                // the error is logged and false makes the caller show the failure image.
                rs = true;
            }
            catch (Exception ex)
            {
                Global.log.Error("load message pic failed,the reason is:" + ex.Message);
            }
            return rs;
        }

        private void control_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!is_load)
                {
                    // is_load is set only after parsing succeeds. If parse_content throws, the
                    // flag stays false and the next Loaded event tries again.
                    parse_content();
                    is_load = true;

                    // Highlighting must come after parsing, because it walks the inlines that
                    // parse_content created.
                    if (!string.IsNullOrEmpty(Message.Keyword))
                    {
                        ChangeColor();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("nomal text control load error：" + ex.Message);
            }
        }

        private void ChangeColor()
        {

            // Walks every position in the document and checks each text run for the first
            // case-sensitive occurrence of Keyword.
            for (TextPointer pointer = MessageRichTextBox.Document.ContentStart; pointer != null; pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    string text = pointer.GetTextInRun(LogicalDirection.Forward);

                    int index = 0;

                    index = text.IndexOf(Message.Keyword, 0);

                    if (index != -1)
                    {
                        // Example: in the run "abc key" with keyword "key", index is 4, so the
                        // start is 4 symbols into the run and the end is 3 symbols later.
                        TextPointer pointerStart = pointer.GetPositionAtOffset(index);

                        TextPointer pointerEnd = pointerStart.GetPositionAtOffset(Message.Keyword.Length);

                        // Scanning resumes after the highlighted text rather than inside it.
                        pointer = HighlightRange(Message.Keyword.Length, pointerStart, pointerEnd);
                    }
                }
            }

        }

        private TextPointer HighlightRange(int selectLength, TextPointer tpStart, TextPointer tpEnd)
        {
            // Uses the box's own Selection, so the last match highlighted is also left selected.
            // Applying the background splits the run around the match.
            TextRange tr = MessageRichTextBox.Selection;
            tr.Select(tpStart, tpEnd);
            tr.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Yellow));
            // Returns the first position after the match, for ChangeColor's loop to continue from.
            return tpEnd.GetNextContextPosition(LogicalDirection.Forward);
        }

    }
}
