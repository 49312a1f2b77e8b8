/*
 * Lets the user pick company contacts and either invite them to a chatroom or hand them back to
 * the caller. The left list shows company groups from SQLite or search results. Double-clicking a
 * result copies it into the selected list, and double-clicking there removes it. OK in chatroom
 * mode sends the selected mobiles to the HTTP add-member request and, on success, updates or opens
 * the room chat. Otherwise it raises SelectedResult with the selection. The isCanSearch flag lets
 * only one load or search fill the shared result list at a time.
 */
using renrovia.MyUserControl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace renrovia
{
    /// <summary>
    /// Handlers receive selectedList itself, so later changes to the window's selection are visible
    /// through it.
    /// </summary>
    public delegate void SelectedResultHandler(ObservableCollection<ContactData> list);

    /// <summary>
    /// 邀请会场联系窗口
    /// </summary>
    public partial class InviteChatroomWindow
    {
        /// <summary>
        /// True by default; picks between the HTTP invite path and the SelectedResult path in
        /// okBtn_Click and turns on the member and self checks in SelectItmeDoubleClick.
        /// </summary>
        public bool IsChatroom = true;
        public InviteChatroomWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        /// <summary>
        /// Room id sent with the add-member request and compared with the open chat page's account
        /// to decide whether to add members in place.
        /// </summary>
        private string _roomJid = string.Empty;
        public string RoomJid
        {
            get
            {
                return _roomJid;
            }
            set
            {
                _roomJid = value;
            }
        }
        /// <summary>
        /// Existing room members; in chatroom mode a contact whose mobile, bare or with the chat
        /// domain appended, equals a member's UserJID cannot be selected.
        /// </summary>
        private List<ChatroomMemberInfo> _currentMembers = new List<ChatroomMemberInfo>();
        public List<ChatroomMemberInfo> CurretnMembers
        {
            get
            {
                return _currentMembers;
            }
            set
            {
                _currentMembers = value;
            }
        }
        // 定义委托事件
        public event SelectedResultHandler SelectedResult;

        // 激发事件
        protected void OnSelectedResult(ObservableCollection<ContactData> list)
        {
            // With no subscribers raising the event does nothing.
            if (SelectedResult != null)
            {
                SelectedResult(list);
            }
        }
        /// <summary>
        /// Bound to contactList and refilled in place: search and reload both clear it, then add
        /// rows to it.
        /// </summary>
        ObservableCollection<ContactData> rootList = new ObservableCollection<ContactData>();

        /// <summary>
        /// Bound to inviteList when the window loads; holds copies made in SelectItmeDoubleClick.
        /// </summary>
        ObservableCollection<ContactData> selectedList = new ObservableCollection<ContactData>();
        /// <summary>
        /// Cleared when a search or reload starts and set again when it ends, so text typed in
        /// between is ignored.
        /// </summary>
        bool isCanSearch = true;//是否可以搜索联系人

        /// <summary> 
        /// 加载联系人列表
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task<bool> loadContact()
        {
            try
            {
                // Each company becomes a group row whose ID is its EnterCode; these rows are not
                // selectable, since selection accepts only CompanyContact rows.
                List<CompanyInfo> Companylist = Global.SQLiteClient.QueryCompanyList();
                if (Companylist != null)
                {
                    foreach (CompanyInfo cpt in Companylist)
                    {
                        ContactData contact = new ContactData();
                        contact.Name = cpt.EnterName;
                        contact.EnterCode = cpt.EnterCode;
                        contact.ID = cpt.EnterCode;
                        contact.Type = ContactData.ContactType.CompanyInfo;

                        // Avatar is chosen by comparing the name with localized resource strings;
                        // any other name falls back to the team image.
                        if (contact.Name == Application.Current.FindResource("MyTeam").ToString())
                        {
                            contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + @"Photo/Avater/myTeam.png";
                        }
                        else if (contact.Name == Application.Current.FindResource("MyClient").ToString())
                        {
                            contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + @"Photo/Avater/myCustom.png";
                        }
                        else if (contact.Name == Application.Current.FindResource("MyService").ToString())
                        {
                            contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + @"Photo/Avater/myService.png";
                        }
                        else
                        {
                            contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + @"Photo/Avater/myTeam.png";
                        }
                        rootList.Add(contact);
                    }
                }
                isCanSearch = true;
            }
            catch (Exception ex)
            {
                // On any failure the list becomes null, so the contact list is bound to nothing.
                rootList = null;
            }
            // The method has no await, so it runs to completion synchronously on the calling
            // thread.
            contactList.ItemsSource = rootList;
            return true;
        }
        private void search_TextChangedEvent_1(object sender, string value)
        {
            try
            {
                // A single character does nothing. Two or more characters search, and empty text
                // reloads the groups: "a" returns here, "ab" searches, "" reloads.
                if ((value.Length < 2) && (value.Length > 0))
                {
                    return;
                }
                if (isCanSearch)
                {
                    isCanSearch = false;
                    // Cleared before either branch so the new rows replace the old ones instead of
                    // adding to them.
                    rootList.Clear();
                    if (!string.IsNullOrEmpty(value))
                    {
                        SearchContact(value);
                    }
                    else
                    {
                        loadContact();
                    }
                }
            }
            catch (Exception ex)
            {
                // Re-enables searching so an exception does not leave the box locked, then reloads
                // the groups.
                isCanSearch = true;//发生异常的时候将操作设置为可用
                loadContact();
                Global.log.Info("contact text changed exception,the reason is:" + ex.Message);
            }
        }
        async System.Threading.Tasks.Task<bool> SearchContact(string value)
        {
            try
            {
                List<CompanyContact> Contactlist = await Global.SQLiteClient.QueryCompanyContacts(value, 15);
                if (Contactlist != null)
                {
                    foreach (CompanyContact contact in Contactlist)
                    {
                        // Hidden contacts are skipped entirely.
                        if (Global.IsHide(contact))
                        {
                            //如果该号码是隐藏的好友就不加载
                            continue;
                        }
                        ContactData cpContact = new ContactData();
                        cpContact.ID = contact.NodeID;
                        string mobile = contact.Mobile;
                        try
                        {
                            // Mobile may hold several numbers split by '|': "m1|p1|p2" gives
                            // Mobile m1, Phone1 p1 and Phone2 p2, and any further parts are
                            // dropped. A failure here leaves those fields unset and the contact is
                            // still added.
                            string[] mobiles = mobile.Split('|');
                            cpContact.Mobile = mobiles[0];
                            if (mobiles.Count() > 1)
                            {
                                cpContact.Phone1 = mobiles[1];
                            }
                            if (mobiles.Count() > 2)
                            {
                                cpContact.Phone2 = mobiles[2];
                            }
                        }
                        catch (Exception mEx)
                        {

                        }

                        cpContact.Name = contact.Name;
                        cpContact.EnterCode = contact.EnterCode;
                        // Avatar is looked up by the first number only.
                        cpContact.AvaterPath = await Global.SQLiteClient.GetAvaterAsync(cpContact.Mobile);
                        cpContact.Type = (ContactData.ContactType)contact.Type;
                        cpContact.Email = contact.Email;
                        cpContact.EnterId = contact.EnterID;
                        cpContact.Position = contact.Position;
                        cpContact.DeptName = contact.DeptName;


                        // Rows are added one by one between awaits, so the list fills while the
                        // search is still running.
                        rootList.Add(cpContact);
                    }
                }
            }
            catch (Exception cEx)
            {

            }
            // Reached after success or any caught exception, so searching is always re-enabled.
            isCanSearch = true;//设置可以进行搜索了
            return true;
        }
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Binds the selection before the first load so double-clicks work at once.
            search.TipText = Application.Current.FindResource("NamePhone").ToString();//"姓名/号码";
            inviteList.ItemsSource = selectedList;
            loadContact();
        }
        /// <summary>
        /// 会场成员
        /// </summary>
        /// <returns></returns>
        async System.Threading.Tasks.Task InviteChatroomMembers(List<string> list)
        {
            try
            {
                // A result of 0 is treated as success; anything else shows the failure message.
                int ret = await Global.HttpClient.RequestAddChatroomMember(_roomJid, Global.CurrentUserName, list);
                // Called from Task.Run on a pool thread, so all UI access is posted to the
                // window's dispatcher.
                Dispatcher.BeginInvoke(new ThreadDelegate(() =>
                {
                    inviteTip.Text = "";
                    if (ret == 0)
                    {
                        //如果会场聊窗口打开的情况下那么直接添加成员，不必转跳到聊天窗口
                        if (Global.CurChatPage != null)
                        {
                            // If the chat for this room is already open, the members are added to
                            // it and the window closes without navigating.
                            if (Global.CurChatPage.CurrentAccount == _roomJid)
                            {
                                Global.CurChatPage.AddNewMember(list);
                                Close();
                                return;
                            }

                        }

                        // Otherwise the room chat is opened and this window closes.
                        Global.MainPage.ChatWithBody(_roomJid, true, "", false, true);
                        Close();//在窗口邀请成员窗口关闭的时候将会场聊天窗口打开				
                    }
                    else
                    {
                        // On failure the window stays open, so the user can retry.
                        MessageBox.Show(Application.Current.Resources["AddMemberFailTip"].ToString());
                    }
                }), null);
            }
            catch (Exception ex)
            {
                Global.log.Error("邀请人员异常：" + ex.Message);
            }
        }
        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsChatroom)
                {
                    // With nothing selected, chatroom mode does nothing and the window stays open.
                    if (selectedList.Count > 0)
                    {
                        List<string> list = new List<string>();
                        foreach (ContactData contact in selectedList)
                        {
                            // Invitees are identified only by their first mobile number.
                            list.Add(contact.Mobile);
                        }
                        inviteTip.Text = Application.Current.Resources["SubmittServeTip"].ToString();                        
                        // The request runs off the UI thread; the window is closed later from the
                        // dispatcher callback, not here.
                        System.Threading.Tasks.Task.Run(() =>
                        {
                           return InviteChatroomMembers(list);
                        });

                    }
                }
                else
                {
                    // Non-chatroom mode closes right after passing the selection, with no server
                    // call.
                    OnSelectedResult(selectedList);
                    Close();
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("okBtn_Click异常：" + ex.Message);
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        ~InviteChatroomWindow()
        {
            GC.Collect();
        }
        private void SelectItmeDoubleClick(ContactData contact)
        {
            try
            {
                if (contact != null)
                {
                    // Copies the listed fields into a new object, so rows in the selection are
                    // separate from rows in the result list.
                    ContactData _contact = new ContactData();
                    _contact.AvaterPath = contact.AvaterPath;
                    _contact.ID = contact.ID;
                    _contact.Mobile = contact.Mobile;
                    _contact.Name = contact.Name;
                    _contact.Type = contact.Type;
                    _contact.DeptName = contact.DeptName;
                    _contact.EnterId = contact.EnterId;
                    _contact.Email = contact.Email;
                    _contact.Position = contact.Position;
                    _contact.EnterCode = contact.EnterCode;
                    //区分不同类型数据
                    switch (_contact.Type)
                    {
                        // Only individual contacts can be selected; company group rows fall
                        // through and are ignored.
                        case ContactData.ContactType.CompanyContact:
                            {
                                if (IsChatroom)//如果是会场中使用的时候要判断，如果该用户已经进入到会场中那么就不能再邀请和选择了
                                {
                                    if (CurretnMembers.Count > 0)
                                    {
                                        ChatroomMemberInfo member = null;
                                        try
                                        {
                                            String _mobile = _contact.Mobile + "@im.chat.example";
                                            // Membership is matched with and without the domain
                                            // because a UserJID may hold either form.
                                            member = CurretnMembers.FirstOrDefault(d => d.UserJID == _contact.Mobile || d.UserJID == _mobile);

                                        }
                                        catch (Exception ex)
                                        {
                                            member = null;
                                        }
                                        if (member != null)
                                        {
                                            MessageBox.Show(_contact.Name + Application.Current.Resources["AlreadyInGroup"].ToString());
                                            return;//如果用户已经在会场中，就不能再被选择或邀请了
                                        }
                                    }
                                    // The current user cannot invite themselves.
                                    if (_contact.Mobile == Global.CurrentUserName)
                                    {
                                        return;
                                    }
                                }
                                // A second pick of the same mobile is ignored, so each number
                                // appears once.
                                var alreadySelected = selectedList.FirstOrDefault(c => c.Mobile == _contact.Mobile);
                                if (alreadySelected != null)
                                {
                                    return;
                                }
                                selectedList.Add(_contact);
                            }
                            break;
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }
        private void contactList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectItmeDoubleClick(contactList.SelectedItem as ContactData);
        }

        private void inviteList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            RemoveItmeDoubleClick(inviteList.SelectedItem as ContactData);
        }

        private void RemoveItmeDoubleClick(ContactData contact)
        {
            try
            {
                // Removal is by reference, which works because inviteList's selected item is one
                // of the copies held in selectedList.
                if (selectedList.Contains(contact))
                {
                    selectedList.Remove(contact);
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
