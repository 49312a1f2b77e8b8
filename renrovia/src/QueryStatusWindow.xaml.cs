using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using renrovia.MyUserControl;
using System.Collections.ObjectModel;

namespace renrovia
{
    /// <summary>
    /// QueryStatusWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QueryStatusWindow : Window
    {
        private String _roomId;
        private MessageData _message;
        /// <summary>
        /// "1" means one chosen member (UserReadMessageStatusControl_UrgeClick), "2" means all
        /// unread members (autoUrgeBtn_Click). The value is sent unchanged to UrgedReadMessage.
        /// </summary>
        private String _urgenttype = "1";
        private String _mobilelist;
        private bool _showUrgedGrid;
        private MyHttpClient.QueryChatroomReadStatusArgs _args;
        /// <summary>
        /// Number of entries already added to ReadList and UnReadList. Both are paged 20 at a time
        /// and reset by UpdateStatus.
        /// </summary>
        private int _readIndex;
        private int _unReadIndex;

        /// <summary>
        /// Holds every unread member for the batch urge. UnReadList and ReadList hold only the
        /// pages bound to the lists.
        /// </summary>
        private List<ChatroomMemberInfo> allUnReadList = new List<ChatroomMemberInfo>();
        private ObservableCollection<ChatroomMemberInfo> UnReadList = new ObservableCollection<ChatroomMemberInfo>();
        private ObservableCollection<ChatroomMemberInfo> ReadList = new ObservableCollection<ChatroomMemberInfo>();

        public QueryStatusWindow(bool showUrgedGrid = false)
        {
        
            _showUrgedGrid = showUrgedGrid;
            InitializeComponent();
            // Owned by the main window, so it stays above it and closes with it.
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.Closed += QueryStatusWindow_Closed;
        }
        private void QueryStatusWindow_Closed(object sender, EventArgs e)
        {
            UnReadList.Clear();
            ReadList.Clear();
            allUnReadList.Clear();
            UnReadList = null;
            ReadList = null;
            allUnReadList = null;
        }
        ~QueryStatusWindow()
        {
            GC.Collect();
        }

        /// <summary>
        /// With args the read and unread lists are shown. Without args roomId is treated as one
        /// user's JID, and that user alone becomes the urge target.
        /// </summary>
        public void LoadStatus(MessageData message, string roomId, MyHttpClient.QueryChatroomReadStatusArgs args = null)
        {
            _message = message;
            _roomId = roomId;
            if (args != null)
            {
                _args = args;
                ShowList();
                return;
            }
            String userJid = _roomId;
            // Name lookup order: local contact database, then the server, then the raw JID when
            // both give nothing. The loaders below repeat this.
            string nicken = Global.SQLiteClient.QueryCompanyContactName(userJid);
            if (string.IsNullOrEmpty(nicken))
            {
                MyHttpClient.RequestNicknameEventArgs arg = Global.HttpClient.RequestQueryNicknameAsyn(userJid);
                if (arg.status == 0)
                {
                    nicken = arg.nickname;
                }
            }
            if (string.IsNullOrEmpty(nicken))
            {
                nicken = userJid;
            }
            tb_Name.Text = nicken;
            _mobilelist = _roomId;
            tb_count.Text = string.Format("1{0}", Application.Current.Resources["Person"].ToString());

        }

        private void ShowList()
        {
            try
            {
                UnReadList.Clear();
                allUnReadList.Clear();
                ReadList.Clear();
                // Height 0 hides an empty unread panel; NaN restores automatic sizing.
                if (_args.unReadList.Count == 0)
                {
                    this.unReadPanel.Height = 0;
                }
                else
                {
                    this.unReadPanel.Height = Double.NaN;
                }
                // The current user is moved from unread to read in _args itself, before the counts
                // are shown, so both titles include the move.
                if (_args.unReadList.Contains(Global.CurrentUserName))
                {
                    _args.unReadList.Remove(Global.CurrentUserName);
                    _args.readList.Add(Global.CurrentUserName);
                }
                this.unReadTitle.Text = string.Format("{0}({1})", Application.Current.Resources["UnReadNUm"], _args.unReadList.Count);
                this.ReadTitle.Text = string.Format("{0}({1})", Application.Current.Resources["ReadNum"], _args.readList.Count);

                // Stays disabled until the background load enables it, so a batch urge never reads
                // a half-filled allUnReadList.
                this.autoUrgeBtn.IsEnabled = false;

                // The full unread list loads on the thread pool. The first page of each bound list
                // loads on the calling thread.
                LoadAllUnReadList();
                LoadReadList();
                LoadUnReadList();

            }
            catch (Exception ex)
            {
                Global.log.Error("QueryStatusWindows ShowList Error:" +ex.Message);
            }
        }

        private void LoadAllUnReadList()
        {
            // Lookups may call the server, so this runs off the UI thread. allUnReadList is read
            // on the UI thread only after the button is enabled.
            Task.Run(() =>
            {
                foreach (String userJid in _args.unReadList)
                {
                    try
                    {
                        ChatroomMemberInfo member = new ChatroomMemberInfo();
                        member.UserJID = userJid;
                        string nicken = Global.SQLiteClient.QueryCompanyContactName(userJid);
                        if (string.IsNullOrEmpty(nicken))
                        {
                            MyHttpClient.RequestNicknameEventArgs arg = Global.HttpClient.RequestQueryNicknameAsyn(userJid);
                            if (arg.status == 0)
                            {
                                nicken = arg.nickname;
                            }
                        }
                        if (string.IsNullOrEmpty(nicken))
                        {
                            nicken = userJid;
                        }
                        member.Nick = nicken;
                        // UrgentList takes precedence: a member in both lists shows HasUrged.
                        if (_args.UrgentList.Contains(userJid))
                        {
                            member.MsgReadState = MsgReadStatus.HasUrged;
                        }
                        else if (_args.SendList.Contains(userJid))
                        {
                            member.MsgReadState = MsgReadStatus.UrgedSended;
                        }
                        else
                        {
                            member.MsgReadState = MsgReadStatus.UrgeRead;
                        }
                        allUnReadList.Add(member);
                    }
                    catch (Exception)
                    { }
                }
                // The button belongs to the UI thread, so it is enabled through its dispatcher.
                autoUrgeBtn.Dispatcher.Invoke(() =>
                {
                    this.autoUrgeBtn.IsEnabled = true;

                });
            });
        }


        private void LoadUnReadList()
        {
            // Example: with 45 entries, calls load 0–19, 20–39 and 40–44; a fourth call returns
            // here.
            if (_unReadIndex == _args.unReadList.Count)
            {
                return;
            }
            int endIndex = _unReadIndex + 20;
            if (_args.unReadList.Count < endIndex)
            {
                endIndex = _args.unReadList.Count;
            }
            for (int i = _unReadIndex; i < endIndex; i++)
            {
                try
                {
                    // Incremented before the lookup, so an entry that throws is skipped rather
                    // than retried on the next page.
                    _unReadIndex++;
                    String userJid = _args.unReadList[i];
                    ChatroomMemberInfo member = new ChatroomMemberInfo();
                    member.UserJID = userJid;
                    string nicken = Global.SQLiteClient.QueryCompanyContactName(userJid);
                    if (string.IsNullOrEmpty(nicken))
                    {
                        MyHttpClient.RequestNicknameEventArgs arg = Global.HttpClient.RequestQueryNicknameAsyn(userJid);
                        if (arg.status == 0)
                        {
                            nicken = arg.nickname;
                        }
                    }
                    if (string.IsNullOrEmpty(nicken))
                    {
                        nicken = userJid;
                    }
                    member.Nick = nicken;
                    if (_args.UrgentList.Contains(userJid))
                    {
                        member.MsgReadState = MsgReadStatus.HasUrged;
                    }
                    else if (_args.SendList.Contains(userJid))
                    {
                        member.MsgReadState = MsgReadStatus.UrgedSended;
                    }
                    else
                    {
                        member.MsgReadState = MsgReadStatus.UrgeRead;
                    }
                    UnReadList.Add(member);
                }
                catch (Exception)
                { }
            }
        }
        private void LoadReadList()
        {
            if (_readIndex == _args.readList.Count)
            {
                return;
            }
            int endIndex = _readIndex + 20;
            if (_args.readList.Count < endIndex)
            {
                endIndex = _args.readList.Count;
            }
            for (int i = _readIndex; i < endIndex; i++)
            {
                try
                {
                    _readIndex++;
                    String userJid = _args.readList[i];
                    ChatroomMemberInfo member = new ChatroomMemberInfo();
                    member.UserJID = userJid;
                    string nicken = Global.SQLiteClient.QueryCompanyContactName(userJid);
                    if (string.IsNullOrEmpty(nicken))
                    {
                        MyHttpClient.RequestNicknameEventArgs arg = Global.HttpClient.RequestQueryNicknameAsyn(userJid);
                        if (arg.status == 0)
                        {
                            nicken = arg.nickname;
                        }
                    }
                    if (string.IsNullOrEmpty(nicken))
                    {
                        nicken = userJid;
                    }
                    member.Nick = nicken;
                    member.MsgReadState = MsgReadStatus.Readed;
                    // Queued to the dispatcher, so read entries appear after the current call
                    // returns. Unread entries are added directly.
                    this.Dispatcher.BeginInvoke(new ThreadDelegate(delegate
                    {
                        ReadList.Add(member);
                    }), new object[0]);
                }
                catch (Exception)
                { }
            }
        }

        private async void UpdateStatus()
        {
            MyHttpClient.QueryChatroomReadStatusArgs arg = await Global.HttpClient.RequestQueryChatroomMessageSendStatus(_roomId, _message.ID);
            if (arg.status != 0)
            {
                MyMessageBox.Show(Application.Current.Resources["QueryFail"].ToString(), "", "");
                return;
            }
            _args = arg;
            // Paging restarts from the first page because ShowList clears both bound lists.
            _readIndex = 0;
            _unReadIndex = 0;
            ShowList();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (_showUrgedGrid)
            {
                this.backBtn.Visibility = System.Windows.Visibility.Collapsed;
                tb_title.Text = Application.Current.Resources["UrgeRead"].ToString();
                urgedGrid.Visibility = System.Windows.Visibility.Visible;
                stateGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                this.backBtn.Visibility = System.Windows.Visibility.Collapsed;
                tb_title.Text = Application.Current.Resources["RecipientListTitle"].ToString();
                urgedGrid.Visibility = System.Windows.Visibility.Hidden;
                stateGrid.Visibility = System.Windows.Visibility.Visible;
                this.urList.ItemsSource = UnReadList;
                this.rList.ItemsSource = ReadList;
                ScrollBar rScrollBar = Global.GetVerticalScrollBar(rList);
                // The scroll handlers are attached only in the status view. The urge view has no
                // paged lists.
                rScrollBar.ValueChanged += rScrollBar_ValueChanged;
                ScrollBar urScrollBar = Global.GetVerticalScrollBar(urList);
                urScrollBar.ValueChanged += urScrollBar_ValueChanged;
            }

            // Centers the window on the main window.
            this.Left = Global.MainWindow.Left + Global.MainWindow.Width / 2 - this.Width / 2;
            this.Top = Global.MainWindow.Top + Global.MainWindow.Height / 2 - this.Height / 2;

        }

        private void urScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            ScrollBar scrollbar = (ScrollBar)sender;
            object value = scrollbar.GetValue(ScrollBar.ValueProperty);
            object maximum = scrollbar.GetValue(ScrollBar.MaximumProperty);
            if (value != null && maximum != null)
            {
                double curValue = (double)value;
                double maxValue = (double)maximum;
                // Reaching the bottom loads the next page, which raises Maximum and waits for the
                // next scroll to the end.
                if (curValue >= maxValue)
                {
                    LoadUnReadList();
                }
            }
        }

        private void rScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            ScrollBar scrollbar = (ScrollBar)sender;
            object value = scrollbar.GetValue(ScrollBar.ValueProperty);
            object maximum = scrollbar.GetValue(ScrollBar.MaximumProperty);
            if (value != null && maximum != null)
            {
                double curValue = (double)value;
                double maxValue = (double)maximum;
                if (curValue >= maxValue)
                {
                    LoadReadList();
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void backBtn_Clicked(object sender)
        {
            tb_title.Text = Application.Current.Resources["RecipientListTitle"].ToString();
            urgedGrid.Visibility = System.Windows.Visibility.Hidden;
            stateGrid.Visibility = System.Windows.Visibility.Visible;
            this.backBtn.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void autoUrgeBtn_Click(object sender, RoutedEventArgs e)
        {
            _urgenttype = "2";
            String nickNames = string.Empty;
            _mobilelist = string.Empty;
            int number = 0;
            foreach (ChatroomMemberInfo member in allUnReadList)
            {
                // The sender is never included in a batch urge.
                if (member.UserJID == Global.CurrentUserName)
                {
                    continue;
                }
                // Members in UrgedSended are left out; only HasUrged and UrgeRead members are
                // urged.
                if (member.MsgReadState == MsgReadStatus.HasUrged || member.MsgReadState == MsgReadStatus.UrgeRead)
                {
                    nickNames += member.Nick;
                    nickNames += "，";
                    _mobilelist += member.UserJID;
                    _mobilelist += ",";
                    number++;
                }
            }
            if (!string.IsNullOrEmpty(nickNames))
            {
                // Drops the trailing separator. Example: "n1，n2，" becomes "n1，n2", and "j1,j2,"
                // becomes "j1,j2".
                tb_Name.Text = nickNames.Remove(nickNames.Length - 1, 1);
                _mobilelist = _mobilelist.Remove(_mobilelist.Length - 1, 1);
                tb_count.Text = number.ToString() + Application.Current.Resources["Person"].ToString();
                this.backBtn.Visibility = System.Windows.Visibility.Visible;
                tb_title.Text = Application.Current.Resources["UrgeRead"].ToString();
                urgedGrid.Visibility = System.Windows.Visibility.Visible;
                stateGrid.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                // Nothing to urge, so the view stays on the status list and _mobilelist stays
                // empty.
                MyMessageBox.Show("已经催送达所有人员！", "", "");
                return;
            }
        }

        private void urgeSendBtn_Click(object sender, RoutedEventArgs e)
        {
            UrgeReadMessage();
        }
        private async void UrgeReadMessage()
        {
            bool result = false;
            // Phone is the default unless the SMS option is checked.
            String urgeType = "PHONE";
            if (smsRbtn.IsChecked == true)
            {
                urgeType = "SMS";
            }
            String content = _message.MessageContent;
            // Non-text messages send their type description when one exists, instead of the raw
            // content.
            if (_message.MessageType != 0)
            {
                String describe = MessageData.GetMsgTypeDescribe(_message.MessageType);
                if (!string.IsNullOrEmpty(describe))
                {
                    content = describe;
                }
            }
            result = await Global.HttpClient.UrgedReadMessage(_message.ID, content, urgeType, _mobilelist, _urgenttype);
            if (result == true)
            {
                try
                {
                    // In the urge-only view the window closes, and the message's urge state is
                    // saved in memory and in the local database. Otherwise the view returns to the
                    // status list and the status is queried again.
                    if (_showUrgedGrid)
                    {
                        this.Close();
                        _message.UrgeStatus = MessageData.UrgeReadStatus.HasUrged;
                        Global.SQLiteClient.updateMessageRecordUrgeStatus(_mobilelist, MessageData.UrgeReadStatus.HasUrged, _message.ID);
                    }
                    else
                    {
                        backBtn_Clicked(null);
                        this.UpdateStatus();
                    }
                    PrintOperate(0);
                }
                catch (Exception)
                {

                }
            }
            else
            {
                PrintOperate(1);
                MyMessageBox.Show(Application.Current.Resources["UrgeFail"].ToString(), "", "");
            }
        }

        /// <summary>
        /// state 0 logs a successful urge and 1 a failed one, under the SMS or phone operation
        /// code.
        /// </summary>
        private void PrintOperate(int state)
        {
            if (smsRbtn.IsChecked == true)
            {
                Global.log.OperationInfo(1, "252013", state, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/SMSurge", null);
            }
            else
            {
                Global.log.OperationInfo(1, "252014", state, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/PhoneUrge", null);
            }
        }

        /// <summary>
        /// Urges a single member picked from the list; this replaces any earlier target list.
        /// </summary>
        private void UserReadMessageStatusControl_UrgeClick(ChatroomMemberInfo member)
        {
            _urgenttype = "1";
            this.backBtn.Visibility = System.Windows.Visibility.Visible;
            tb_title.Text = Application.Current.Resources["UrgeRead"].ToString();
            urgedGrid.Visibility = System.Windows.Visibility.Visible;
            stateGrid.Visibility = System.Windows.Visibility.Hidden;
            tb_Name.Text = member.Nick;
            _mobilelist = member.UserJID;
            tb_count.Text = string.Format("1{0}", Application.Current.Resources["Person"].ToString());
        }
    }
}
