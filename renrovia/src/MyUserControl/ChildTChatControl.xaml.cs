/*
 * Renders one feed post as a WPF card: its text with hyperlinks and bracketed expression images,
 * photo thumbnails, likers, comments, and a share panel for external shares. The post arrives
 * through the FeedFollowers dependency property and is read once in the Loaded handler, which
 * picks the content path (LoadContent, then parse_content or the share panel), fills the like
 * list, thumbnails and the comment collection, and binds that collection to the list control.
 * Like, comment and delete actions call Global.HttpClient on the calling thread and update the
 * visuals only when the server reports success. Deletion is passed to the host through
 * DeleteFeedFollowerEvent, so the host removes the card.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace renrovia.MyUserControl
{
    public partial class ChildTChatControl : UserControl
    {
        /// <summary>
        /// Signature for the deletion notification; the payload is the same FeedFollower object
        /// this control was showing.
        /// </summary>
        public delegate void DeleteFeedFollowerEventHandler(FeedFollower feed);

        /// <summary>
        /// Registered with no metadata, so the value stays null until a binding or the host sets
        /// it; UserControl_Loaded and MessageRichTextBox_SizeChanged check for null before reading
        /// it.
        /// </summary>
        public static readonly DependencyProperty FeedFollowersProperty =
                         DependencyProperty.Register("FeedFollowers",
                         typeof(FeedFollower), typeof(ChildTChatControl));

        /// <summary>
        /// Backing delegate for DeleteFeedFollowerEvent; null while nobody is subscribed, which is
        /// why OnDeleteFeedFollower tests it before invoking.
        /// </summary>
        private DeleteFeedFollowerEventHandler deleteFeedFollowerHandler;
        /// <summary>
        /// Comment items shown in commentList; null until UserControl_Loaded creates it, and the
        /// add, delete and send paths all work on this same instance so the bound list updates in
        /// place.
        /// </summary>
        private ObservableCollection<CommentEntity> list = null;

        /// <summary>
        /// True while the text row is capped at 100 and the toggle offers expansion; false while
        /// expanded. Content_MouseLeftButtonUp flips it on each click.
        /// </summary>
        private bool showall = true;

        public ChildTChatControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Custom accessors combine and remove handlers on the backing field, and Synchronized
        /// locks the instance so concurrent subscribe and unsubscribe calls cannot lose a handler.
        /// </summary>
        public event ChildTChatControl.DeleteFeedFollowerEventHandler DeleteFeedFollowerEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.deleteFeedFollowerHandler = (ChildTChatControl.DeleteFeedFollowerEventHandler)
                    Delegate.Combine((Delegate)this.deleteFeedFollowerHandler,
                    (Delegate)value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.deleteFeedFollowerHandler = (ChildTChatControl.DeleteFeedFollowerEventHandler)
                    Delegate.Remove((
                    Delegate)this.deleteFeedFollowerHandler, (Delegate)value);
            }
        }

        /// <summary>
        /// Raises the event only after the server delete succeeded (see btn_del_Click); every
        /// subscribed handler gets the same post object, and nothing happens when there are no
        /// subscribers.
        /// </summary>
        private void OnDeleteFeedFollower(FeedFollower feed)
        {
            if (this.deleteFeedFollowerHandler != null)
                this.deleteFeedFollowerHandler(feed);
        }

        public FeedFollower FeedFollowers
        {
            get { return (FeedFollower)GetValue(FeedFollowersProperty); }
            set { SetValue(FeedFollowersProperty, value); }
        }

        /// <summary>
        /// Toggles the long-text view: when expanding, the row's MaxHeight becomes the rich text
        /// box's rendered height and Height becomes Auto, so the row grows to fit the whole text;
        /// collapsing clamps MaxHeight back to 100. The link text swaps between its two labels each
        /// time.
        /// </summary>
        private void Content_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
            if (showall)
            {
                allGrid.RowDefinitions[1].MaxHeight = MessageRichTextBox.ActualHeight;
                allGrid.RowDefinitions[1].Height = GridLength.Auto;
                Content.Text = "收起";
                showall = false;
            }
            else
            {
                allGrid.RowDefinitions[1].MaxHeight = 100;
                Content.Text = "全文";
                showall = true;
            }
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Recreated on every Loaded, so if the control is unloaded and loaded again the
            // comments are rebuilt from FeedFollowers rather than appended twice.
            list = new ObservableCollection<CommentEntity>();
            if (FeedFollowers != null)
            {
                LoadContent();
                avater.Source = Global.AvaterManager.GetAvaterImage(FeedFollowers.Mobile);
                string content = FeedFollowers.Detail;
                // Posts longer than 400 characters start collapsed: the toggle is shown and the
                // text row is capped at 100 pixels; MessageRichTextBox_SizeChanged later hides the
                // toggle again if the rendered text is shorter than that.
                if (content.Length > 400)
                {
                    Content.Visibility = Visibility.Visible;
                    allGrid.RowDefinitions[1].MaxHeight = 100;
                }
                else
                {
                    Content.Visibility = Visibility.Collapsed;
                }
                
                
                // Each section below is built only when its list exists and has at least one
                // entry, so posts without likes, photos or comments leave those areas in their
                // XAML default state.
                if (FeedFollowers.FeedLikeUserList != null && FeedFollowers.FeedLikeUserList.Count > 0)
                {
                    ShowFeeds();
                }
                if (FeedFollowers.PhotoList != null && FeedFollowers.PhotoList.Count > 0)
                {
                    ShowImg();
                }
                if (FeedFollowers.CommentList != null && FeedFollowers.CommentList.Count > 0)
                {
                    int count = FeedFollowers.CommentList.Count;
                    // Copies the server list in reverse, so the comment at the last index is shown
                    // first; for a list [A, B, C] the view shows C, B, A.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        list.Add(FeedFollowers.CommentList[i]);
                    }
                }
                // The delete button appears only when the post's Mobile matches the logged-in user
                // name exactly.
                if (FeedFollowers.Mobile == Global.CurrentUserName)
                {
                    btn_del.Visibility = Visibility.Visible;
                }

            }
            // Bound even when FeedFollowers is null, so the list control then shows an empty
            // collection rather than nothing bound.
            commentList.ItemsSource = list;
        }

        /// <summary>
        /// Chooses how the post body is built: PostType "2" with ShareType "1" shows the share
        /// panel (optional commentary text, share caption and remote icon); PostType "2" with any
        /// other ShareType builds no body here; every other post type runs parse_content, with line
        /// height set to 1 first when the text is empty so the empty box takes almost no height.
        /// </summary>
        private void LoadContent()
        { 
            if(FeedFollowers.PostType=="2")
            {
                if(FeedFollowers.ShareType=="1")//外部分享
                {
                    sharePanel.Visibility = Visibility.Visible;
                    if (!string.IsNullOrEmpty(FeedFollowers.Detail))
                    {
                        parse_content();
                    }
                    else
                    {
                        MessageRichTextBox.Visibility = Visibility.Collapsed;
                    }
                    run.Text = FeedFollowers.ShareContent;
                    if(!string.IsNullOrEmpty(FeedFollowers.Icon))
                    {
                        // The returned Task is not awaited, so LoadContent continues while the
                        // icon request runs; the icon reaches img through the dispatcher either
                        // way.
                        BeginToLoad(FeedFollowers.Icon);
                    }
                
                }

            }
            else
            {
                if (string.IsNullOrEmpty(FeedFollowers.Detail))
                {
                    MessageRichTextBox.Document.LineHeight = 1;
                }
                parse_content();
                
              
            }
        }

        /// <summary>
        /// Downloads the share icon with a 10 second timeout and no proxy. There is no await in the
        /// body, so the request, read and decode all finish on the calling thread before the Task
        /// is returned. On any failure img gets the fallback picture and the message is logged.
        /// </summary>
        private async Task BeginToLoad(string url)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
                req.Proxy = new WebProxy();
                req.Method = "GET";
                req.Timeout = 10000;
                BitmapImage bmp = new BitmapImage();
                using (HttpWebResponse httpres = req.GetResponse() as HttpWebResponse)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        httpres.GetResponseStream().CopyTo(ms);
                        byte[] bPhotoBytes = ms.ToArray();
                        // The bytes are wrapped in a second stream kept outside the using block,
                        // so the BitmapImage still has a readable StreamSource after ms is
                        // disposed.
                        MemoryStream msNew = new MemoryStream(bPhotoBytes);
                        bmp.BeginInit();
                        bmp.StreamSource = msNew;
                        bmp.EndInit(); 
                    }
                }
                req.Abort();
                // Assigning img.Source is posted to the control's dispatcher at Input priority
                // rather than done directly, so the assignment happens on the UI thread's queue.
                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                    {
                        
                        img.Source = bmp;
                    }), System.Windows.Threading.DispatcherPriority.Input);

            }
            catch (Exception e)
            {
                this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                {
                    img.Source = new BitmapImage(new Uri(@"pack://siteoforigin:,,,./Photo/message/Loadfail.png"));
                }), System.Windows.Threading.DispatcherPriority.Send);

                Global.log.Error("NormalImageUI pic failed,the reason is:" + e.Message);
            }
        }


        /// <summary>
        /// Insert at list.Count appends, so a new comment lands at the end of the displayed list.
        /// </summary>
        private void AddComment_Click(CommentEntity e)
        {
            list.Insert(list.Count, e);
        }

        /// <summary>
        /// Matches by Id, not by reference, so a copy of the entity received elsewhere still finds
        /// the shown item; only the first match is removed, and an unknown Id is ignored.
        /// </summary>
        private void DeleteComment_Click(CommentEntity e)
        {
            CommentEntity comment = list.FirstOrDefault(d => d.Id == e.Id);
            if (comment != null)
            {
                list.Remove(comment);
            }
        }
        /// <summary>
        /// All thumbnails share one Paragraph; LoadSmallImg resolves each photo's small and
        /// full-size paths, and ImgWidth adds the image to pg and pg to the document.
        /// </summary>
        private async Task ShowImg()
        {
            Paragraph pg = new Paragraph();
            foreach (Photo p in FeedFollowers.PhotoList)
            {
                LoadSmallImg(p.Small, p.Src, pg);
            }

        }
        private async Task ShowFeeds()
        {
            // The like toggle starts checked when any liker's Phone contains the current user name
            // as a substring.
            FeedLikeUser user = FeedFollowers.FeedLikeUserList.FirstOrDefault(d => d.Phone.Contains(Global.CurrentUserName));
            if (user != null)
            {
                tb_feedlike.IsChecked = true;
            }
            feedlikeUsersGrid.Visibility = Visibility.Visible;
            // Each liker is appended as a space plus the contact name from the local SQLite
            // lookup; two likers named A and B give the text " A B".
            foreach (FeedLikeUser feedUser in FeedFollowers.FeedLikeUserList)
            {
                string flikeuser = Global.SQLiteClient.QueryCompanyContactName(feedUser.Phone);
                txt_feedlikes.Text += " " + flikeuser;
            }
        }

        private void UnderlineUrl(string urltxt)
        {
            try
            {
                Run run = new Run(urltxt);
                Hyperlink link = new Hyperlink(run);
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
                    SendMessageParas.Inlines.Add(urltxt);
                    return;
                }
                if (uri.IsFile)
                {
                    SendMessageParas.Inlines.Add(urltxt);
                    return;
                }
                link.NavigateUri = uri;
                link.RequestNavigate += new RequestNavigateEventHandler(link_RequestNavigate);
                SendMessageParas.Inlines.Add(link);
            }
            catch (Exception e)
            {
                Global.log.Error("创建超链接异常：" + e.Message);
            }
        }

        /// <summary>
        /// Opens only absolute, non-file URIs through Global.StartWBrowser; null, relative and file
        /// URIs are just marked handled so nothing navigates. Handled is set so the hyperlink does
        /// not try to navigate on its own.
        /// </summary>
        private void link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            //调用默认浏览器打开超链接
            string oldpath = string.Empty;
            try
            {
                if (e.Uri == null || !e.Uri.IsAbsoluteUri || e.Uri.IsFile)
                {
                    e.Handled = true;
                    return;
                }
                oldpath = e.Uri.AbsoluteUri;
                Global.StartWBrowser(oldpath);
                e.Handled = true;
            }
            catch (Exception exc)
            {
                Global.log.Error("超链接异常：" + exc.Message);
            }
        }

        /// <summary>
        /// Copy handler: the Tag holds the ClipImage built in ImgWidth. The small image file is
        /// loaded through System.Drawing, wrapped as a Bitmap DataObject, and recorded with all
        /// four paths in Global.CurClipImage before being placed on the clipboard. Passing false
        /// means the clipboard does not keep the data after the application exits. Any failure,
        /// such as a missing file, is logged.
        /// </summary>
        private void menuitem2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClipImage img = (sender as MenuItem).Tag as ClipImage;
                System.Drawing.Image im = System.Drawing.Image.FromFile(img.SmallImagePath);
                Global.CurClipImage.ImageObject = new DataObject(DataFormats.Bitmap, im);
                Global.CurClipImage.SmallImagePath = img.SmallImagePath;
                Global.CurClipImage.SmallImageUrl = img.SmallImageUrl;
                Global.CurClipImage.BigImagePath = img.BigImagePath;
                Global.CurClipImage.BigImageUrl = img.BigImageUrl;
                Clipboard.SetDataObject(Global.CurClipImage.ImageObject, false);
            }
            catch (Exception exc)
            {
                Global.log.Error("copy normal text image error：" + exc.Message);
            }

        }
        private void menuitem_Click(object sender, RoutedEventArgs e)
        {
            string srcpath = string.Empty;
            MenuItem parentMenu = sender as MenuItem;
            // The Tag is the full-size image URL set in ImgWidth.
            string bigImageUrl = parentMenu.Tag.ToString();
            if (string.IsNullOrEmpty(bigImageUrl))
            {
                MyMessageBox.Show(Application.Current.FindResource("Tip_PicFail").ToString(), "", "");
                return;
            }
            // The file name is the text after the last '/', for example "a/b/pic.jpg" gives
            // "pic.jpg"; the same name is used to look in the local big-image cache.
            string fileName = bigImageUrl.Substring(bigImageUrl.LastIndexOf('/') + 1, bigImageUrl.Length - bigImageUrl.LastIndexOf('/') - 1);
            System.Windows.Forms.SaveFileDialog sf = new System.Windows.Forms.SaveFileDialog();
            sf.Title = Application.Current.FindResource("Btn_SavaAs").ToString();
            sf.Filter = "image files|*.jpg;*jpeg;*.png;*.bmp";
            sf.FileName = fileName;
            if (sf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                srcpath = Global.ResourceDir + @"ImageCach\big\" + fileName;
                string filePath = sf.FileName;
                SaveImg(srcpath, filePath, bigImageUrl);
            }
            
        }

        /// <summary>
        /// Copies the cached full-size file to the chosen path, overwriting it, when the cache has
        /// it; otherwise starts Global.LoadFlie on a thread-pool task to fetch the URL into
        /// newPath. The method returns without waiting, and errors inside that task stay on the
        /// task instead of reaching this catch.
        /// </summary>
        private void SaveImg(string oldPath, string newPath, string BigImageURL)
        {
            try
            {
                if (!File.Exists(oldPath))
                {
                    Task.Run(async () =>
                    {
                        Global.LoadFlie(newPath, new Uri(BigImageURL));
                    });
                }
                else
                {
                    File.Copy(oldPath, newPath, true);
                }
            }
            catch (Exception e)
            {
                Global.log.Error("NormalTextUIControl.xmal-SaveImg异常：" + e.Message);
            }
        }

        /// <summary>
        /// Opens a modal 1024 by 600 preview of the full-size image. The Tag holds either a local
        /// cached path or a URL (see ImgWidth); a value containing the media server prefix is
        /// treated as remote, anything else as a file.
        /// </summary>
        private void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image img = sender as Image;
                string fileName = img.Tag.ToString();

                ViewWindow viewWin = new ViewWindow();
                viewWin.Width = 1024;
                viewWin.Height = 600;
                if (fileName.Contains("http://media.example/"))
                {
                    viewWin.IsFile = false;
                }
                else
                {
                    viewWin.IsFile = true;
                }
                viewWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                viewWin.Init("image", fileName);
                viewWin.ShowDialog();
            }
            catch (Exception exc)
            {
                Global.log.Error("NormalTextUIControl.xmal-img_MouseLeftButtonDown异常：" + exc.Message);
            }
        }

        /// <summary>
        /// Builds one 130 by 130 thumbnail (stretched to fill) with a context menu for Save As (Tag
        /// = full-size URL) and Copy (Tag = a ClipImage with all four paths). Clicking opens the
        /// preview with the cached full-size file if it exists, or else its URL. Errors are logged
        /// and that thumbnail is skipped.
        /// </summary>
        private void ImgWidth(string smallFilename, string bigFilename, string smallUrl, string bigUrl, Paragraph pg)
        {
            try
            {
                ContextMenu menu = new ContextMenu();
                menu.Width = 100;
                MenuItem parentMenu = new MenuItem();
                parentMenu.Header = Application.Current.FindResource("Btn_SavaAs").ToString();
                parentMenu.Click += new RoutedEventHandler(menuitem_Click);
                parentMenu.Tag = bigUrl;
                menu.Items.Add(parentMenu);
                MenuItem childMenu = new MenuItem();
                childMenu.Header = Application.Current.FindResource("Btn_Copy").ToString();
                childMenu.Click += new RoutedEventHandler(menuitem2_Click);
                ClipImage clipImage = new ClipImage();
                clipImage.SmallImagePath = smallFilename;
                clipImage.SmallImageUrl = smallUrl;
                clipImage.BigImagePath = bigFilename;
                clipImage.BigImageUrl = bigUrl;
                childMenu.Tag = clipImage;
                menu.Items.Add(childMenu);
                // The Uri constructor needs an absolute path or URL here; a relative path throws
                // and ends in the catch below.
                BitmapImage newbit = new BitmapImage(new Uri(smallFilename));
                Image img = new Image();
                img.Width = 130;
                img.Height = 130;
                img.Stretch = Stretch.Fill;
                img.Cursor = Cursors.Hand;
                img.Source = newbit;
                if (File.Exists(bigFilename))
                {
                    img.Tag = bigFilename;
                }
                else
                {
                    img.Tag = bigUrl;
                }
                img.MouseLeftButtonDown += new MouseButtonEventHandler(img_MouseLeftButtonDown);
                img.ContextMenu = menu;
                pg.Inlines.Add(img);

                MessageRichTextBox.Document.Blocks.Add(pg);
            }
            catch (Exception e)
            {
                Global.log.Error("显示图片异常：" + e.Message);
            }
        }


        /// <summary>  
        /// 下载图片  
        /// </summary>  
        private bool BeginToLoad(string smallFilename, string SmallImageURL)
        {
            // Streams the small image into smallFilename in 1024-byte chunks; FileMode.Create
            // truncates any existing file first. Returns true only when the request, every read
            // and every write completed; any exception is logged and gives false.
            bool flag = false;
            try
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(SmallImageURL);
                req.Proxy = new WebProxy();
                req.Method = "GET";
                req.Timeout = 10000;
                using (HttpWebResponse res = req.GetResponse() as HttpWebResponse)
                {
                    using (Stream stream = res.GetResponseStream())
                    {
                        using (Stream stream2 = new FileStream(smallFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                        {
                            byte[] buffer = new byte[1024];
                            int num = stream.Read(buffer, 0, buffer.Length);
                            while (num > 0)
                            {
                                stream2.Write(buffer, 0, num);
                                num = stream.Read(buffer, 0, buffer.Length);
                            }
                        }
                    }
                }

                flag = true;
            }
            catch (Exception e)
            {
                Global.log.Error("load message pic failed,the reason is:" + e.Message);
            }
            return flag;
        }

        /// <summary>
        /// Resolves one photo's small and full-size locations. A value starting with "group" is a
        /// server-relative path: the cache file is the last segment under ImageCach\small or
        /// ImageCach\big, and the URL is the server prefix plus the value, so "group1/x/p.jpg"
        /// caches as "p.jpg". Other values serve as both path and URL.
        /// </summary>
        private void LoadSmallImg(string small, string src, Paragraph pg)
        {
            string serverPath = "http://media.example/";
            string smallfilePath = string.Empty;
            string bigfilePath = string.Empty;
            string smallImgUrl = string.Empty;
            if (small.StartsWith("group"))
            {
                smallfilePath = Global.ResourceDir + @"ImageCach\small\" + small.Substring(small.LastIndexOf('/') + 1, small.Length - small.LastIndexOf('/') - 1);
                smallImgUrl = serverPath + small;
            }
            else
            {
                smallImgUrl = small;
                smallfilePath = small;
            }

            string bigImgUrl = string.Empty;
            if (src.StartsWith("group"))
            {
                bigfilePath = Global.ResourceDir + @"ImageCach\big\" + src.Substring(src.LastIndexOf('/') + 1, src.Length - src.LastIndexOf('/') - 1);
                bigImgUrl = serverPath + src;
            }
            else
            {
                bigfilePath = src;
                bigImgUrl = src;
            }
            // A cached file counts only when it exists and is larger than zero bytes; otherwise it
            // is downloaded, and a failed download shows the Loadfail picture while still passing
            // the full-size paths so preview and Save As keep working.
            if (File.Exists(smallfilePath) && Global.file_size(smallfilePath) > 0)
            {
                ImgWidth(smallfilePath, bigfilePath, smallImgUrl, bigImgUrl, pg);
            }
            else
            {
                if (BeginToLoad(smallfilePath, smallImgUrl))
                {
                    ImgWidth(smallfilePath, bigfilePath, smallImgUrl, bigImgUrl, pg);
                }
                else
                {
                    string path = System.AppDomain.CurrentDomain.BaseDirectory + @"\Photo\message\Loadfail.png";
                    ImgWidth(path, bigfilePath, smallImgUrl, bigImgUrl, pg);
                }
            }
        }

        /// <summary>
        /// Rebuilds SendMessageParas from Detail. With no bracket tokens, the text is split around
        /// URL matches into plain runs and hyperlinks. With bracket tokens, each token's preceding
        /// text is split the same way, then the token becomes an expression image or stays literal
        /// text, and the text after the last token is split last. The method contains no await and
        /// runs synchronously.
        /// </summary>
        private async Task parse_content()
        {
            string content = FeedFollowers.Detail;
            SendMessageParas.Inlines.Clear();
            if (!string.IsNullOrEmpty(content))
            {

                string pattern = @"((www\.\w)|((https|http|ftp|rtsp|igmp|file|rtspt|rtspu)://))([0-9a-zA-Z_!~*'()\-\/\?+=&:@%#$]*\.?)+";
                Regex reg = new Regex(pattern);

                // Matches a bracketed token containing no inner brackets, such as "[smile]"; for
                // "hi [smile] there" the pieces become "hi ", the token, and " there".
                Regex reg1 = new Regex("\\[([^\\[\\]]*)\\]");
                MatchCollection mc1 = reg1.Matches(content);
                if (mc1.Count < 1)
                {
                    MatchCollection mc = reg.Matches(content);
                    if (mc.Count < 1)
                    {
                        SendMessageParas.Inlines.Add(content);
                        return;
                    }

                    int last = 0;
                    foreach (Match m in mc)
                    {
                        string urltxt = m.Value;//需要写超链接的文本
                        int index = m.Index;//超链接文本的位置
                        string beforeTxt = content.Substring(last, index - last);
                        SendMessageParas.Inlines.Add(beforeTxt);
                        last = index + m.Length;

                        UnderlineUrl(urltxt);

                    }
                    if (last < content.Length)
                    {
                        string str2 = content.Substring(last);
                        SendMessageParas.Inlines.Add(str2);
                    }
                }
                else
                {
                    int lastIndex = 0;
                    foreach (Match m in mc1)
                    {
                        string value = m.Value;
                        string desc = value.Substring(1, value.Length - 2);
                        int index = m.Index;
                        string beforeStr1 = content.Substring(lastIndex, index - lastIndex);
                        // Stays null when two tokens are adjacent or the text starts with a token,
                        // so nothing is added before the token.
                        MatchCollection mc11 = null;
                        if (!string.IsNullOrEmpty(beforeStr1))
                        {
                            mc11 = reg.Matches(beforeStr1);
                        }
                        if (mc11 != null)
                        {
                            if (mc11.Count < 1)
                            {
                                SendMessageParas.Inlines.Add(beforeStr1);
                            }
                            else
                            {
                                int last1 = 0;
                                foreach (Match m1 in mc11)
                                {
                                    string urltxt = m1.Value;
                                    int index1 = m1.Index;
                                    string beforeTxt1 = beforeStr1.Substring(last1, index1 - last1);
                                    SendMessageParas.Inlines.Add(beforeTxt1);
                                    last1 = index1 + m1.Length;

                                    UnderlineUrl(urltxt);

                                }
                                if (last1 < beforeStr1.Length)
                                {
                                    string s = beforeStr1.Substring(last1);
                                    SendMessageParas.Inlines.Add(s);
                                }
                                lastIndex += last1;
                            }

                        }
                        // lastIndex moves past the current token, so the next token's preceding
                        // text starts right after it.
                        lastIndex = index + m.Length;
                        // desc is the token without its brackets; a desc with no static-image path
                        // keeps the original bracketed text in the message.
                        string path = ExpressionManager.GetExpressionPathbyDesc(ExpressionType.SatticImage, desc);
                        if (!string.IsNullOrEmpty(path))
                        {
                            // Expression images are fixed at 30 pixels wide, with the path kept in
                            // Tag.
                            Image image = new Image()
                            {
                                Source = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute)),
                                Width = 30,
                                Tag = path,
                            };
                            SendMessageParas.Inlines.Add(image);
                        }
                        else
                        {
                            SendMessageParas.Inlines.Add(m.Value);
                        }
                    }
                    // Text after the last token gets the same URL splitting as the text between
                    // tokens.
                    if (lastIndex < content.Length)
                    {
                        string str1 = content.Substring(lastIndex);
                        MatchCollection mc1i = reg.Matches(str1);
                        if (mc1i.Count < 1)
                        {
                            SendMessageParas.Inlines.Add(str1);
                        }
                        else
                        {
                            int last2 = 0;
                            foreach (Match m1 in mc1i)
                            {
                                string urltxt = m1.Value;
                                int index1 = m1.Index;
                                string beforeTxt1 = str1.Substring(last2, index1 - last2);
                                SendMessageParas.Inlines.Add(beforeTxt1);
                                last2 = index1 + m1.Length;

                                UnderlineUrl(urltxt);

                            }
                            if (last2 < str1.Length)
                            {
                                string s = str1.Substring(last2);
                                SendMessageParas.Inlines.Add(s);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the comment entry area from the toggle's new state; an indeterminate
        /// (null) state leaves the area unchanged.
        /// </summary>
        private void tb_comment_Click(object sender, RoutedEventArgs e)
        {
                if(tb_comment.IsChecked==true)
                {
                   
                    commentGrid.Visibility = Visibility.Visible;
                }
                if(tb_comment.IsChecked==false)
                {
                  
                    commentGrid.Visibility = Visibility.Collapsed;
                }
        }

        /// <summary>
        /// IsChecked already holds the new state when Click fires. Checking calls FeedLike and, on
        /// success, shows the likers area and appends the current nickname; unchecking calls
        /// CancelFeedLike and, on success, removes every occurrence of the space-prefixed nickname.
        /// A false result from the server puts the toggle back to its previous state.
        /// </summary>
        private void tb_feedlike_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tb_feedlike.IsChecked == true)
                {
                    bool flag = Global.HttpClient.FeedLike(FeedFollowers.Id);
                    if (flag)
                    {
                        if (feedlikeUsersGrid.Visibility == Visibility.Collapsed)
                        {
                            feedlikeUsersGrid.Visibility = Visibility.Visible;
                        }
                        txt_feedlikes.Text += " " + Global.CurrentNickName;
                    }
                    else
                    {
                        tb_feedlike.IsChecked = false;
                    }
                }
                else if (tb_feedlike.IsChecked == false)
                {
                    bool flag = Global.HttpClient.CancelFeedLike(FeedFollowers.Id);
                    if (flag)
                    {
                        // The likers area is hidden only when the post's loaded like list was
                        // empty or held just the current user; the list itself is never updated
                        // here.
                        if (FeedFollowers.FeedLikeUserList != null)
                        {
                            if (FeedFollowers.FeedLikeUserList.Count == 1 && FeedFollowers.FeedLikeUserList[0].Phone == Global.CurrentUserName)
                            {
                                feedlikeUsersGrid.Visibility = Visibility.Collapsed;
                            }
                            else if (FeedFollowers.FeedLikeUserList.Count < 1)
                            {
                                feedlikeUsersGrid.Visibility = Visibility.Collapsed;
                            }
                        }

                        txt_feedlikes.Text = txt_feedlikes.Text.Replace(" " + Global.CurrentNickName, "");
                    }
                    else
                    {
                        tb_feedlike.IsChecked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("点赞异常：" + ex.Message);
            }
        }

        /// <summary>
        /// Ignores empty input. The send button is disabled during the server call; on success the
        /// text box is cleared, the comment area is collapsed, and the returned comment is appended
        /// to the bound list; a null result shows an error box.
        /// </summary>
        private void send_Click(object sender, RoutedEventArgs e)
        {
            string comment = txtComment.Text;
            if (string.IsNullOrEmpty(comment))
            {
                return;
            }
            send.IsEnabled = false;
            CommentEntity newComment = Global.HttpClient.AddComment(FeedFollowers.Id, FeedFollowers.ResType, FeedFollowers.ResId, comment, "");
            if (newComment != null)
            {
                txtComment.Text = "";
                tb_comment.IsChecked = false;
                commentGrid.Visibility = Visibility.Collapsed;
                list.Insert(list.Count, newComment);
            }
            else
            {
                MyMessageBox.Show("评论失败！", "", "");
            }
            send.IsEnabled = true;
        }

        /// <summary>
        /// Applies only to posts over 400 characters: when the rendered text is under 100 pixels
        /// there is nothing to expand, so the toggle is hidden; otherwise it is shown.
        /// </summary>
        private void MessageRichTextBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (FeedFollowers == null)
                return;
            if (FeedFollowers.Detail.Length > 400)
            {
                double textHeight = MessageRichTextBox.ActualHeight;
                if (textHeight < 100)
                {
                    Content.Visibility = Visibility.Collapsed;
                }
                else
                {
                    Content.Visibility = Visibility.Visible;
                }
            }
            
        }

        /// <summary>
        /// After confirmation and a successful server delete, the event is raised; the control does
        /// not remove itself, so removal is up to the host's handler.
        /// </summary>
        private void btn_del_Click(object sender, RoutedEventArgs e)
        {
            if (MyMessageBox.ShowMessageBox("确定删除吗？", "提示", "取消", "确定") == MessageBoxResult.OK)
            {
                bool flag = Global.HttpClient.DelFeedFollowers(FeedFollowers.Id);
                if (flag)
                {
                    OnDeleteFeedFollower(FeedFollowers);
                }
            }
        }

        /// <summary>
        /// Clicking the share caption opens FeedFollowers.Link in the browser only when IsWebLink
        /// accepts it.
        /// </summary>
        private void txt_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string link = FeedFollowers.Link;
            if (!IsWebLink(link))
            {
                return;
            }
            Global.StartWBrowser(link);
        }

        private static bool IsWebLink(string link)
        {
            if (string.IsNullOrEmpty(link))
            {
                return false;
            }
            if (link.StartsWith("www"))
            {
                return true;
            }
            Uri uri;
            return Uri.TryCreate(link, UriKind.Absolute, out uri) && !uri.IsFile;
        }
    }
}
