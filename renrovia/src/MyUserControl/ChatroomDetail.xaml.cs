/*
 * Shows details for one chatroom: its name, a member count, the member grid and the owner-only
 * buttons. The grid is filled in pages of 20 from the list given to Init: the first page loads in
 * Init, and each later page loads when the vertical scroll bar reaches its maximum. index records
 * how far into _members that paging has gone. Renaming calls the HTTP client and updates the chat
 * page on success; every other action is passed on to the ChatPage given to Init, so Init must run
 * before any button is used.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// 操作日志的操作类型
    /// </summary>
    public enum OperateType
    {
        /// <summary>
        /// Cast to int and passed as the first argument of each operation log call below.
        /// </summary>
        Click = 1
    }

    /// <summary>
    /// ChatroomDetail.xaml 的交互逻辑
    /// </summary>
    public partial class ChatroomDetail : UserControl
    {
        public ChatroomDetail()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ChatroomDetail_Loaded);
        }

        void ChatroomDetail_Loaded(object sender, RoutedEventArgs e)
        {
            // The scroll bar comes from memberList, and its handler is attached once per Loaded
            // event.
            ScrollBar scrollBar = Global.GetVerticalScrollBar(memberList);
            scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(scrollBar_ValueChanged);
        }

        /// <summary>
        /// 设置滚动条滚动到底部的事件
        /// </summary>
        private void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ScrollBar scrollBar = (ScrollBar)sender;

            object value = scrollBar.GetValue(ScrollBar.ValueProperty);
            object maximum = scrollBar.GetValue(ScrollBar.MaximumProperty);

            if (value != null && maximum != null)
            {
                double nowValue = (double)value;
                double max = (double)maximum;

                // Loads the next page only when the thumb is at or past Maximum, for example Value
                // 300 with Maximum 300, that is, at the very bottom.
                if (nowValue >= max)
                {
                    this.LoadMembers();
                }
            }
        }

        /// <summary>
        /// Detaches the grid only; _members, MemberInfos and index are left as they are.
        /// </summary>
        public void Clear()
        {
            memberList.ItemsSource = null;
        }

        ObservableCollection<ChatroomMemberInfo> _members = new ObservableCollection<ChatroomMemberInfo>();
        /// <summary>
        /// Position of the next entry in _members to move into MemberInfos, which also equals the
        /// number moved so far.
        /// </summary>
        int index = 0;
        ChatPage _chatPage = null;//页面跳转
        bool _isOwner = false;//当前用户是否为群主

        /// <summary>
        /// The collection actually bound to memberList; entries are added to it a page at a time.
        /// </summary>
        ObservableCollection<ChatroomMemberInfo> MemberInfos = new ObservableCollection<ChatroomMemberInfo>();

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init(string nick, bool isOwner, ObservableCollection<ChatroomMemberInfo> members, ChatPage chatPage)
        {
            this.index = 0;
            this._chatPage = chatPage;
            this._isOwner = isOwner;

            chatroomName.Text = nick;
            chatroomName.ToolTip = nick;

            if (isOwner)
            {
                quitChatroom.Content = (Application.Current.Resources["DelQuiteGroup"].ToString());
            }
            else
            {
                chatroomEdit.Visibility = Visibility.Collapsed;
                memberManager.Visibility = Visibility.Collapsed;
                quitChatroom.Content = (Application.Current.Resources["QuiteGroup"].ToString());
            }
            // Two entries are left out of the displayed count; for example, 12 entries show as
            // 10人.
            chatroomNumber.Text = (members.Count - 2).ToString() + "人";

            this._members = members;
            index = 0;
            // Loads the first page before the grid is bound, so the grid starts with up to 20
            // entries.
            LoadMembers();//第一次加载

            memberList.ItemsSource = MemberInfos;
        }

        /// <summary>
        /// 加载头像
        /// </summary>
        private void LoadMembers()
        {
            if (this.index >= this._members.Count)
            {
                return;
            }

            // Caps each call at 20 entries and at the end of the list; with 45 members, successive
            // calls load 0–19, 20–39 and then 40–44, after which the early return stops further
            // loading.
            int length = this.index + 20;

            if (length >= this._members.Count)
            {
                length = this._members.Count;
            }

            for (int i = this.index; i < length; i++)
            {
                // Builds an avatar only when none is set yet, so entries that already carry an
                // image keep it.
                if (this._members[i].AvaterSource == null)
                {
                    string barejid = _members[i].UserJID;
                    // Cuts everything from @ onwards, for example "123@host" becomes "123". The
                    // test is > 0, so "@Add" and "@Remove" (@ at position 0) stay whole and match
                    // the branches below.
                    if (barejid.IndexOf("@") > 0)
                        barejid = barejid.Substring(0, barejid.IndexOf("@"));

                    if (barejid == "800")//如果是小助手
                    {
                        this._members[i].AvaterSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://siteoforigin:,,,./Photo/avater/assist.png"));
                    }
                    else if (barejid == "@Add")
                    {
                        this._members[i].AvaterSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://siteoforigin:,,,./Photo/IM/room_set_add.png"));
                    }
                    else if (barejid == "@Remove")
                    {
                        this._members[i].AvaterSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://siteoforigin:,,,./Photo/IM/room_set_reduce.png"));
                    }
                    else 
                    {
                        this._members[i].AvaterSource = Global.AvaterManager.GetAvaterImage(barejid);
                    }
                }
                // Resets the removing flag on each entry as it is added to the displayed
                // collection.
                this._members[i].IsReMoving = false;
                this.MemberInfos.Add(this._members[i]);
                this.index++;
            }
        }

        private void ChatroomMemberInfoUIControl_Removed_1(object sender, object args)
        {
            // The args are passed on as a string; a non-string argument becomes null.
            this._chatPage.ChatroomMemberRemoved(args as string);
        }

        private void ChatroomMemberInfoUIControl_AvaterClicked_1(object sender, object args)
        {
            this._chatPage.ChatroomMemberAvaterClicked(args);
        }

        /// <summary>
        /// 编辑群昵称
        /// </summary>
        private void chatroomEdit_Clicked_1(object sender, RoutedEventArgs e)
        {
            // Switches the name box into edit mode and swaps the edit button for the save button;
            // a successful save reverses each of these steps.
            this.chatroomName.IsReadOnly = false;
            this.chatroomName.Focus();
            this.chatroomName.BorderThickness = new Thickness(0, 0, 0, 1);
            this.chatroomEdit.Visibility = Visibility.Collapsed;
            this.saveEdit.Visibility = Visibility.Visible;
        }

        private void saveEdit_Click(object sender, RoutedEventArgs e)
        {
            UpdatechatroomName();
        }

        /// <summary>
        /// 修改群聊组名
        /// </summary>
        async void UpdatechatroomName()
        {
            try
            {
                // Sends the room's account and the new name. On failure the box stays editable, so
                // the user can retry, and a fail code of 1 is logged instead of 0.
                bool result = await Global.HttpClient.UpdateChatroomName(this._chatPage.CurrentAccount, this.chatroomName.Text);

                if (result)
                {
                    this._chatPage.name.Text = this.chatroomName.Text;
                    this.saveEdit.Visibility = Visibility.Collapsed;
                    this.chatroomEdit.Visibility = Visibility.Visible;
                    this.chatroomName.IsReadOnly = true;
                    this.chatroomName.BorderThickness = new Thickness(0);

                    //log
                    Global.log.OperationInfo((int)OperateType.Click, "252006", 0, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/ModifyGroupName", null);
                }
                else
                {
                    MyMessageBox.Show(Application.Current.FindResource("Tip_EditGroupFail").ToString());

                    //log
                    Global.log.OperationInfo((int)OperateType.Click, "252006", 1, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/ModifyGroupName", null);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the edit controls remain in edit mode.
                Global.log.Error("UpdatechatroomName faile：" + ex.Message);
            }
        }

        /// <summary>
        /// 管理成员
        /// </summary>
        public void memberManager_Clicked_1(object sender, RoutedEventArgs e)
        {
            // Member management, quitting, cleanup and history are all handled by the chat page
            // set in Init.
            this._chatPage.MemberManager();
        }

        /// <summary>
        /// 退出群聊
        /// </summary>
        private void quitChatroom_Clicked_1(object sender, RoutedEventArgs e)
        {
            this._chatPage.QuitChatroom();
        }


        private void cleanupBtn_Clicked_1(object sender, RoutedEventArgs e)
        {
            this._chatPage.cleanupBtn_Clicked_1(sender, e);
        }

        private void getHistory_Clicked_1(object sender, RoutedEventArgs e)
        {
            this._chatPage.getHistory_Clicked_1(sender, e);
        }


    }
}
