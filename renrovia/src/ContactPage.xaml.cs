/*
 * Code-behind for the contacts page; it fills one ObservableCollection, rootList, which is bound
 * to contactList. On load, loadContact lists the companies from the local SQLite store plus a
 * circle entry and a service-account entry. Typing two or more characters replaces that list with
 * matching chatrooms and a first batch of company contacts. Scrolling to the bottom during a
 * search appends the next batch, with index, start and keyword carrying the position between
 * calls. isCanSearch is cleared when a search starts and set again by SearchContact or
 * loadContact. Avatar changes from Global.AvaterManager are pushed into the matching entry, and
 * UnInit clears the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Collections.ObjectModel;
using System.Resources;

namespace renrovia
{
    /// <summary>
    /// Interaction logic for ContactPage.xaml
    /// </summary>
    public partial class ContactPage : Page
    {

        /// <summary>
        /// If initialization throws, the error is only logged and the avatar subscription is
        /// skipped.
        /// </summary>
        public ContactPage()
        {
            try
            {
                InitializeComponent();
                Global.AvaterManager.AvaterChanged += new AvaterManager.AvaterChangedHandler(AvaterManager_AvaterChanged);
            }
            catch (Exception ex)
            {
                Global.log.Error("init contactPage component failed,the reason is:" + (ex.Message));
            }

        }

        /// <summary>
        /// Walks the top-level entries until one of them, or a descendant, matches the account, so
        /// only the first match is updated. It does nothing while rootList is null, which is the
        /// case before Page_Loaded_1 runs or after loadContact fails.
        /// </summary>
        private void AvaterManager_AvaterChanged(string account, string avaterPath)
        {
            if (rootList != null)
            {
                foreach (var contact in this.rootList)
                {
                    if (AvaterChange(contact, account, avaterPath))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search through contact and its Children for an entry whose Mobile equals
        /// account; it returns true on the first hit so callers stop looking. The image update is
        /// queued through the page's Dispatcher, so it runs on the UI thread that owns the bound
        /// items. A failed GetBitmap falls back to the default avatar.
        /// </summary>
        private bool AvaterChange(ContactData contact, string account, string avaterPath)
        {
            if (contact.Mobile == account)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        contact.AvaterSource = Global.AvaterManager.GetBitmap(avaterPath);
                    }
                    catch
                    {
                        contact.AvaterSource = Global.AvaterManager.GetDefaultAvater();
                    }
                   
                }));
                return true;
            }
            else
            {
                foreach (var child in contact.Children)
                {
                    if (AvaterChange(child, account, avaterPath))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// index and start are passed by ref, so QueryCompanyContacts can carry the paging position
        /// from one batch to the next; a new search resets both to 0.
        /// </summary>
        int index;
        int start;
        List<string> enterCodes;
        ObservableCollection<ContactData> rootList;
        /// <summary>
        /// True while rootList shows search results. scrollBar_ValueChanged loads more only then,
        /// and loadContact clears it.
        /// </summary>
        bool isSearching;
        /// <summary>
        /// The trimmed search text, reused by every later paging call of the same search.
        /// </summary>
        string keyword;
        /// <summary>
        /// Queries company contacts matching keyword from the current paging position, passing 15
        /// as the size argument, and appends them to rootList, skipping those for which
        /// Global.IsHide returns true. It runs synchronously and returns an already completed task.
        /// Exceptions are swallowed, and isCanSearch is set again on every path.
        /// </summary>
        private Task<bool> SearchContact()
        {
            try
            {
                // Enterprise codes are fetched once and cached; a null result ends the search
                // early.
                if (enterCodes == null)
                {
                    enterCodes = Global.SQLiteClient.GetCompanyEnterCode();
                    if (enterCodes == null)
                    {
                        isCanSearch = true;
                        return Task.FromResult(true);
                    }
                }
                List<CompanyContact> contacts = Global.SQLiteClient.QueryCompanyContacts(enterCodes, ref index, keyword, ref start, 15);
                foreach (var ccontact in contacts)
                {
                    if (Global.IsHide(ccontact))
                    {
                        continue;
                    }
                    ContactData contact = new ContactData();
                    contact.ID = ccontact.NodeID;
                    String mobile = ccontact.Mobile;
                    try
                    {
                        // The stored mobile field holds up to three numbers separated by '|'. For
                        // "A|B|C", Mobile gets A, Phone1 gets B and Phone2 gets C; for "A" only
                        // Mobile is set. A null field throws in Split, and the empty catch leaves
                        // all three unset.
                        String[] array = mobile.Split(new char[] { '|' });
                        contact.Mobile = array[0];
                        if (array.Count() > 1)
                            contact.Phone1 = array[1];
                        if (array.Count() > 2)
                            contact.Phone2 = array[2];
                    }
                    catch { }
                    contact.Name = ccontact.Name;
                    contact.EnterCode = ccontact.EnterCode;
                    // The numeric Type is cast directly, so CompanyContact.Type must follow the
                    // numbering of ContactData.ContactType.
                    contact.Type = (ContactData.ContactType)(ccontact.Type);
                    rootList.Add(contact);
                }
            }
            catch { }
            isCanSearch = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Adds each chatroom returned for keyword as a ChatroomInfo entry with the group icon. The
        /// room JID goes into both EnterCode and Mobile, which contactList_MouseDoubleClick passes
        /// on to open the room. The caller does not await this method, so its rows may land before
        /// or after the contact rows.
        /// </summary>
        private async Task SearchChartroom()
        {
            List<ChatroomInfo> chatrooms = await Global.SQLiteClient.GetChatroomListByValue(keyword);
            if (chatrooms == null)
            {
                return;
            }
            ContactData contact;
            foreach (var chatroom in chatrooms)
            {
                contact = new ContactData();
                contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + "Photo/Avater/myGroup.png";
                contact.Type = ContactData.ContactType.ChatroomInfo;
                contact.EnterCode = chatroom.RoomJID;
                contact.Name = chatroom.RoomName;
                contact.Mobile = chatroom.RoomJID;
                rootList.Add(contact);
            }
        }


        /// <summary>
        /// Starts true so the first keystroke can start a search.
        /// </summary>
        bool isCanSearch = true;

        /// <summary>
        /// Runs on each change of the search text. A single trimmed character does nothing, so "a"
        /// waits for "ab", and empty text reloads the default list. While isCanSearch is false,
        /// changes are dropped rather than queued. A new search clears the list, resets the paging
        /// cursors, runs the chatroom and contact queries, and logs the operation.
        /// </summary>
        private void search_TextChangedEvent_1(object sender, string value)
        {
            try
            {
                value = value.Trim();
                if (value.Length < 2 && value.Length > 0)
                {
                    return;
                }
                if (isCanSearch)
                {
                    isCanSearch = false;
                    rootList.Clear();
                    if (!String.IsNullOrEmpty(value))
                    {
                        index = 0;
                        start = 0;
                        isSearching = true;
                        keyword = value;
                        SearchChartroom();
                        SearchContact();
                        Global.log.OperationInfo(1, "251002", 0, "/Contacts", "/Contacts/Search");
                    }
                    else
                    {
                        loadContact();
                    }
                }
            }
            catch (Exception ex)
            {
                // Releases the flag and rebuilds the default list, so an error does not leave
                // searching blocked.
                isCanSearch = true;
                loadContact();
                Global.log.Info("contact text changed exception,the reason is:" + (ex.Message));
            }
        }


        /// <summary>
        /// Creates rootList, fills it, and hooks the vertical scroll bar of contactList for paging.
        /// Avatar events that arrive before this point are ignored by the null check in
        /// AvaterManager_AvaterChanged.
        /// </summary>
        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                rootList = new ObservableCollection<ContactData>();
                loadContact();
                var scrollBar = Global.GetVerticalScrollBar(contactList);
                scrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(scrollBar_ValueChanged);
            }
            catch (Exception ex)
            {
                Global.log.Error("contact page loaded failed,the reason is:" + (ex.Message));
            }
            
        }

        /// <summary>
        /// During a search, reaching the bottom (Value at or above Maximum) fetches the next batch.
        /// For example, with Maximum 300 a Value of 300 calls SearchContact but 299.5 does not. The
        /// browse list from loadContact is never paged.
        /// </summary>
        void scrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isSearching)
            {
                System.Windows.Controls.Primitives.ScrollBar scrollBar = (System.Windows.Controls.Primitives.ScrollBar)sender;
                object value = scrollBar.GetValue(System.Windows.Controls.Primitives.RangeBase.ValueProperty);
                object Maximum = scrollBar.GetValue(System.Windows.Controls.Primitives.RangeBase.MaximumProperty);
                object minimum = scrollBar.GetValue(System.Windows.Controls.Primitives.RangeBase.MinimumProperty);
                if (value != null && Maximum != null)
                {
                    double doubleValue = (double)value;
                    double doubleMaximum = (double)Maximum;
                    if (doubleValue >= doubleMaximum)
                    {
                        SearchContact();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the default view: one entry per company from QueryCompanyList, then the circle
        /// entry and the service-account entry, and then rebinds contactList. It appends to
        /// rootList without clearing it. Any exception sets rootList to null, and the rebinding
        /// below then leaves contactList with no items.
        /// </summary>
        private async Task<bool> loadContact()
        {
            try
            {
                this.isSearching = false;
                List<CompanyInfo> companies = Global.SQLiteClient.QueryCompanyList();
                if (companies != null)
                {
                    foreach (var company in companies)
                    {
                        ContactData contact = new ContactData();
                        contact.Name = company.EnterName;
                        contact.EnterCode = company.EnterCode;
                        contact.ID = company.EnterCode;
                        contact.Type = ContactData.ContactType.CompanyInfo;
                        String name = company.EnterName;
                        // Company names are compared with localized resource strings to pick the
                        // icon, and a name that matches none of them gets the team icon.
                        if (name == System.Windows.Application.Current.FindResource("MyTeam").ToString())//我的团队
                        {
                            contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + "Photo/Avater/myTeam.png";
                        }
                        else if (name == System.Windows.Application.Current.FindResource("MyClient").ToString())//我的客户
                        {
                            contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + "Photo/Avater/myCustom.png";
                        }
                        else if (name == System.Windows.Application.Current.FindResource("MyService").ToString())//我的服务
                        {
                            contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + "Photo/Avater/myService.png";
                        }
                        else
                        {
                            contact.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + "Photo/Avater/myTeam.png";
                        }
                        rootList.Add(contact);
                    }
                }
                //插入我的群
                ContactData contact1 = new ContactData();
                contact1.Name = System.Windows.Application.Current.FindResource("MyCircle").ToString();
                contact1.EnterCode = "chatroom";
                contact1.ID = "chatroom";
                contact1.Type = ContactData.ContactType.Chatroom;
                contact1.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + "Photo/Avater/myGroup.png";
                // The circle entry goes second when there are at least two companies. With
                // companies A and B the list becomes A, circle, B; with only A it becomes A,
                // circle.
                if (rootList.Count() > 1)
                {
                    rootList.Insert(1, contact1);
                }
                else
                {
                    rootList.Add(contact1);
                }
                //插入服务号
                ContactData serviceAccount = new ContactData();
                serviceAccount.Name = System.Windows.Application.Current.FindResource("ServiceNumber").ToString();
                serviceAccount.EnterCode = "serviceAccount";
                serviceAccount.ID = "serviceAccount";
                serviceAccount.Type = ContactData.ContactType.ServiceAccount;
                serviceAccount.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + "Photo/icon/seviceAccount.png";

                // This check runs after the circle insert, so the count includes the circle entry.
                // With companies A, B and C the list A, circle, B, C has 4 entries, and the
                // service entry goes to index 2, giving A, circle, service, B, C. With 3 or fewer
                // entries it is appended at the end.
                if (rootList.Count() > 3)
                {
                    rootList.Insert(2, serviceAccount);
                }
                else
                {
                    rootList.Add(serviceAccount);
                }
                isCanSearch = true;
            }
            catch
            {
                rootList = null;
            }
            // Setting ItemsSource to null first makes contactList rebind even when rootList is the
            // same instance as before.
            contactList.ItemsSource = null;
            contactList.ItemsSource = rootList;
            return true;
        }

        /// <summary>
        /// Clears the page's list and binding; exceptions, such as the one from a null rootList,
        /// are swallowed.
        /// </summary>
        public async Task UnInit()
        {
            try
            {
                rootList.Clear();
                contactList.ItemsSource = null;
                // The next login may be another user with other companies to search.
                enterCodes = null;
                GC.Collect();
            }
            catch (Exception ex)
            {

            }
        }




        #region 清空群信息
        /// <summary>
        /// Removes the room whose Mobile equals roomjid from the children of the circle entry
        /// (EnterCode "chatroom"). Nothing happens if the list, the entry or the room is absent,
        /// and errors are logged.
        /// </summary>
        public void RemoveChatroom(string roomjid)
        {
            try
            {
                if (rootList == null) return;
                ContactData contact = rootList.FirstOrDefault(d => d.EnterCode == "chatroom");
                if (contact != null)
                {
                    if (contact.Children.Count > 0)
                    {
                        ContactData chatroom = contact.Children.FirstOrDefault(d => d.Mobile == roomjid);
                        if (chatroom != null)
                        {
                            contact.Children.Remove(chatroom);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Global.log.Error("RemoveChatroom异常：" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// 创建圈子
        /// </summary>
        private void createChatroom_Click(object sender, RoutedEventArgs e)
        {
            CreateChatroomWindow window = new CreateChatroomWindow();
            window.ShowDialog();
        }

        /// <summary>
        /// 双击联系人、群或服务号（单击已把它设为 Global.CurrentContactData）：在主页打开会话
        /// </summary>
        private void contactList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // It acts only when the selected item is still under the pointer, so double-clicking
            // elsewhere in the list does not reopen the last selection.
            if (Global.CurrentContactData == null || !Global.CurrentContactData.IsMouseOver)
            {
                return;
            }
            ContactData contact = Global.CurrentContactData.Contact;
            // Service accounts are opened by their Tel value. Every other type is opened by
            // Mobile, along with whether it is a chatroom and its EnterCode.
            if (contact.Type == ContactData.ContactType.ServiceAccountInfo)
            {
                Global.MainPage.ChatWithBody(contact.Tel);
            }
            else
            {
                Global.MainPage.ChatWithBody(contact.Mobile, contact.Type == ContactData.ContactType.ChatroomInfo, contact.EnterCode, false, true);
            }
        }
    }
}
