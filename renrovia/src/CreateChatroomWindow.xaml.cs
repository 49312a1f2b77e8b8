/*
 * Backs a floating window that creates a circle on the server and then offers to invite members or
 * open its chat. Loading centres the window on the main window and fills the province list and the
 * type and size choices. The create button checks the name and hands the inputs to
 * CreateChatroomAsyn. On success, that method stores the room locally, joins it over XMPP, records
 * its JID in _roomJid and slides in the finished panel. The invite and finish handlers read
 * _roomJid, so they only have a room to act on after a successful creation.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Newtonsoft.Json;

namespace renrovia
{
    /// <summary>
    /// 创建圈子浮动窗口。
    /// 关闭、取消、中断由父窗口控制。
    /// </summary>
    public partial class CreateChatroomWindow : System.Windows.Window
    {
        /// <summary>
        /// Stays empty until CreateChatroomAsyn succeeds; invite_Click_1 and finish_Click_1 both
        /// pass this value on.
        /// </summary>
        private string _roomJid = string.Empty; //初始化新创建的圈子的ID

        public CreateChatroomWindow()
        {
            this.InitializeComponent();
            //必须添加 load 函数外，否则退后无法拖动
            this.Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Runs once the window is shown, so Width and Height hold their laid-out values for the
        /// centring maths.
        /// </summary>
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Centres on the main window: with main Left 100 and Width 800 and this Width 400,
                // Left becomes 100 + 400 - 200 = 300.
                this.Left = Global.MainWindow.Left + Global.MainWindow.Width / 2 - this.Width / 2;
                this.Top = Global.MainWindow.Top + Global.MainWindow.Height / 2 - this.Height / 2;
                this.Topmost = true;
                // list1_Selected_1 relies on list1 showing exactly this list, because it uses the
                // selected index to look up provinceList.
                list1.ItemsSource = Global.provinceList;

                //圈子类型
                string circle_Cumm = Application.Current.Resources["Circle_Cumm"].ToString();
                string circle_ClntSrvc = Application.Current.Resources["Circle_ClntSrvc"].ToString();

                // The displayed resource text itself is what Button_Click_1 later sends as the
                // circle type.
                type.Items.Add(circle_Cumm);
                type.Items.Add(circle_ClntSrvc);

                // Selecting index 0 here lets Button_Click_1 read SelectedItem without a null
                // check.
                type.SelectedIndex = 0;

                //size默认200
                number.Items.Add("200");
                number.Items.Add("500");
                number.Items.Add("1000");
                number.Items.Add("2000");
                number.SelectedIndex = 0;

                //置顶一下，然后取消
                Task.Run(() =>
                {
                    // Task.Run runs off the UI thread, so the Topmost reset must be queued through
                    // the Dispatcher; it then runs after this handler returns, leaving the window
                    // brought to the front but not pinned above other windows.
                    this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                    {
                        this.Topmost = false;
                    }));
                });
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Sends the create request and waits for its result. A non-zero Status shows the server's
        /// Desc and logs result flag 1. Otherwise it logs flag 0 and carries on with the local
        /// setup and the panel switch.
        /// </summary>
        private async Task CreateChatroomAsyn(string sname, string stype, string ssize, string slocation)
        {
            try
            {
                //创建圈子
                MyHttpClient.RequestCreateChatroomEventArgs args = await Global.HttpClient.RequestCreateChatroom(Global.CurrentUserName, sname, ssize, stype, slocation);
                // Any non-zero Status counts as failure.
                if (args.Status != 0)
                {
                    string tipstring = this.createTip.Text = string.Empty;
                    // Fills the server's Desc into the localized failure text.
                    tipstring = string.Format(Application.Current.Resources["Tip_CreateFail"].ToString(), args.Desc);
                    MessageBox.Show(tipstring);

                    //客户端日志
                    Global.log.OperationInfo(LogLib.Module.CircleCreateStep2, "250017", 1, "/Chatroom", "/Chatroom");

                    //出错返回
                    return;
                }

                //客户端日志
                Global.log.OperationInfo(LogLib.Module.CircleCreateStep2, "250017", 0, "/Chatroom", "/Chatroom");

                // A bare id such as "abc" gets the fixed conference domain appended, so the stored
                // and joined JID is always fully qualified.
                if (args.RoomJid.IndexOf("@") < 0)
                {
                    args.RoomJid = args.RoomJid + "@conference.im.chat.example";
                }

                ChatroomInfo ri = new ChatroomInfo();
                ri.RoomJID = args.RoomJid;
                ri.RoomName = sname;

                //存储圈子
                Global.SQLiteClient.AddChatroom(ri);

                //加入自己创建的圈子
                Global.XMPPClient.RequestJoinChatroom(ri.RoomJID, Global.CurrentUserName + "@im.chat.example");

                // Keeps the full JID for the invite and finish steps; only the displayed text
                // drops the domain.
                this._roomJid = args.RoomJid;
                string tmpJidString = this._roomJid;
                // "abc@domain" is shown as "abc"; because the test is > 0, a JID that starts with
                // "@" is shown unchanged.
                if (tmpJidString.IndexOf("@") > 0)
                {
                    tmpJidString = tmpJidString.Substring(0, tmpJidString.IndexOf("@"));
                }
                this.roomjid.Text = tmpJidString;
                this.createTip.Text = string.Empty;

                //前滑动窗口
                this.createGrid.Width = 0;
                // Collapsing createGrid to 0 and growing finishedGrid from 0 to the window's
                // ActualWidth over 200 ms makes the result panel slide in.
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.From = 0;
                doubleAnimation.To = this.ActualWidth;
                doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
                // The target is set by name, so Begin(this) must resolve finishedGrid in this
                // window's name scope.
                Storyboard.SetTargetName(doubleAnimation, finishedGrid.Name);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(FrameworkElement.WidthProperty));
                Storyboard storyboard = new Storyboard();
                storyboard.Children.Add(doubleAnimation);
                storyboard.Begin(this);
            }
            catch (Exception ex) { Global.log.Error("modifyDescAsyn" + ex.Message); }
        }

        /// <summary>
        /// Handles the create button by checking the name, gathering the other inputs and starting
        /// CreateChatroomAsyn.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The "creating" tip is shown before validation and is cleared again if the name is
            // empty.
            createTip.Text = Application.Current.Resources["Tip_Creating"].ToString();
            if (popup.IsOpen)
            {
                popup.IsOpen = false;
            }

            string sname = name.Text;
            if (string.IsNullOrEmpty(sname))
            {
                createTip.Text = "";
                MessageBox.Show(Application.Current.Resources["Tip_CircleName"].ToString());
                return;
            }
            string stype = type.SelectedItem.ToString();
            string ssize = number.SelectedItem.ToString();
            string slocation = location.Text;
            try
            {
                // The call is not awaited, so the handler returns at once while the request runs;
                // errors after the request starts are handled by CreateChatroomAsyn's own catch.
                CreateChatroomAsyn(sname, stype, ssize, slocation);
            }
            catch (Exception ex)
            {
                Global.log.Error("创建圈子异常：" + ex.Message);
            }
        }

        private void localBtn_Click(object sender, RoutedEventArgs e)
        {
            popup.IsOpen = true;
        }

        private void closePopup_Clicked_1(object sender)
        {
            popup.IsOpen = false;
        }

        /// <summary>
        /// On a new province selection, shows its name, clears the city and loads that province's
        /// cities into list2.
        /// </summary>
        private void list1_Selected_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // When the selection is cleared the index is -1, the lookup throws, and the catch
                // leaves the fields unchanged.
                int index = list1.SelectedIndex;
                Provice.Text = Global.provinceList[index].Name;
                city.Text = "";
                // Cities are looked up by province ID, and location becomes the province alone
                // until a city is picked.
                list2.ItemsSource = Global.cityList[Global.provinceList[index].ID];
                location.Text = Provice.Text + city.Text;
            }
            catch (Exception ex) { }
        }

        private void list2_Selected_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedValue is null when list2 loses its selection (for example when its
                // source is replaced), so the cast-and-read throws and location stays as it was.
                city.Text = (list2.SelectedValue as LocationInfo).Name;
                location.Text = Provice.Text + city.Text;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the invite dialog for the new room; ShowDialog blocks until it closes, and only
        /// then are the log entry and window close reached.
        /// </summary>
        private void invite_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                InviteChatroomWindow iw = new InviteChatroomWindow();
                iw.RoomJid = this._roomJid;
                iw.ShowDialog();
                iw.Activate();

                //客户端日志
                Global.log.OperationInfo(LogLib.Module.CircleCreateStep1, "250018", 0, "/Chatroom", "/Chatroom");

                //关闭创建圈子窗口
                this.Close();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the chat for the newly created room in the main page, logs the step and closes
        /// this window.
        /// </summary>
        private void finish_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Global.MainPage.ChatWithBody(this._roomJid,true,string.Empty,true,true);
                //客户端日志
                Global.log.OperationInfo(LogLib.Module.CircleCreateStep1, "250020", 0, "/Chatroom", "/Chatroom");

                //关闭创建圈子窗口
                this.Close();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Lets the borderless window be dragged by pressing the left mouse button on this grid.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Logs closing without creating, then closes.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Global.log.OperationInfo(LogLib.Module.CircleCreateStep1, "250015", 0, "/Chatroom", "/Chatroom");
            this.Close();
        }
    }
}
