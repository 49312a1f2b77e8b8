/*
 * A tree node for a contacts view. It raises PropertyChanged for its bound display properties and
 * loads its children on demand. GetContactList expands a node: company and department nodes query
 * the local SQLite store through Global.SQLiteClient, drop rows matched by the hide rules in
 * Global.hideContactslist, and build child nodes one level deeper; chatroom nodes build children
 * from the chatroom list; service-account nodes take the entries of Global.PublicAccountList.
 * RemoveContactList clears the children and collapses the node. GetContactList appends without
 * clearing Children, so calling it twice with no RemoveContactList in between adds the same
 * children again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace renrovia
{
    public class ContactData : INotifyPropertyChanged
    {
        /// <summary>
        /// The numeric values matter. GetContactList casts each query row's integer type to this
        /// enum and compares rows against (int)Department and (int)CompanyContact.
        /// </summary>
        public enum ContactType { CompanyInfo = 0, Department = 1, CompanyContact = 2, PersonalContact = 3,
                                    PersonalContactInfo = 4, Chatroom = 5, ChatroomInfo = 6, ServiceAccount = 7,
                                    ServiceAccountInfo = 8, Unknown = 9 }

        private bool _hasChild;
        /// <summary>
        /// Computed only from Type, never from Children. Unknown, CompanyContact,
        /// PersonalContactInfo, ChatroomInfo and ServiceAccountInfo are leaves, and every other
        /// type reports true even when it has no children loaded.
        /// </summary>
        public bool HasChild 
        {
            get
            {
                if (Type == ContactType.Unknown || Type == ContactType.CompanyContact ||
                    Type == ContactType.PersonalContactInfo ||
                    Type == ContactType.ChatroomInfo || Type == ContactType.ServiceAccountInfo)
                {
                    return false;
                }
                else
                { 
                    return true;
                }
            }
        }

        private bool _isCollapsed;
        /// <summary>
        /// GetContactList sets this to false and RemoveContactList sets it back to true. The setter
        /// raises PropertyChanged even when the value does not change.
        /// </summary>
        public bool IsCollapsed
        {
            get
            {
                return _isCollapsed;
            }

            set
            {
                _isCollapsed = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsCollapsed"));
                }
            }
        }

        public ContactData()
        {
            // Nodes start collapsed. No handler can be attached yet, so the event raised here
            // reaches nobody.
            IsCollapsed = true;
        }

        private string _avaterPath;
        public string AvaterPath
        {
            get
            {
                return _avaterPath;
            }

            set
            {
                _avaterPath = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AvaterPath"));
                }
            }
        }
        private ImageSource _avaterSource;
        public ImageSource AvaterSource
        {
            get
            {
                return _avaterSource;
            }

            set
            {
                _avaterSource = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AvaterSource"));
                }
            }
        }
        private string _name = "";
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }
        private string _mobile = "";
        public string Mobile
        {
            get
            {
                return _mobile;
            }

            set
            {
                _mobile = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Mobile"));
                }
            }
        }
        private Visibility _visible;
        public Visibility Visible
        {
            get
            {
                return _visible;
            }

            set
            {
                _visible = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Visible"));
                }
            }
        }

        /// <summary>
        /// Filled from the second '|' segment of the stored mobile field. Unlike Mobile, this
        /// setter raises no PropertyChanged, so a view only sees the value it reads.
        /// </summary>
        private string _phone1 = "";
        public string Phone1
        {
            get
            {
                return _phone1;
            }

            set
            {
                _phone1 = value;
            }
        }
        /// <summary>
        /// Filled from the third '|' segment of the stored mobile field and, like Phone1, raises no
        /// change notification.
        /// </summary>
        private string _phone2 = "";
        public string Phone2
        {
            get
            {
                return _phone2;
            }

            set
            {
                _phone2 = value;
            }
        }

        private string _enterCode="";
        public string EnterCode
        {
            get
            {
                return _enterCode;
            }

            set
            {
                _enterCode = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("EnterCode"));
                }
            }
        }
        private string _id = "";
        public string ID
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ID"));
                }
            }
        }
        /// <summary>
        /// Each child gets its parent's Depth + 1. A root left at 0 has children at 1 and
        /// grandchildren at 2.
        /// </summary>
        private int _depth;
        public int Depth
        {
            get
            {
                return _depth;
            }

            set
            {
                _depth = value;
            }
        }
        /// <summary>
        /// Defaults to Unknown, so HasChild is false until a type is assigned.
        /// </summary>
        private ContactType _type = ContactType.Unknown;
        public ContactType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        public ContactData Contact
        {
            get
            {
                // Returns this same instance, so a binding can reach the whole node through a
                // property path.
                return this;
            }
        }
        private string position;
        public string Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }
        private string email;
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }
        private string deptName;

        public string DeptName
        {
            get
            {
                return deptName;
            }
            set
            {
                deptName = value;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starts as an empty collection so GetContactList can add to it at once. The setter can
        /// replace it, even with null, which RemoveContactList checks for.
        /// </summary>
        private ObservableCollection<ContactData> _children = new ObservableCollection<ContactData>();        
        public ObservableCollection<ContactData> Children
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
            }
        }
		private string enterId;

		public string EnterId
		{
			get { return enterId; }
			set { enterId = value; }
		}		
        /// <summary>
        /// The service account's id: ChatPage finds a service-account entry by it.
        /// </summary>
        private string tel;
        public string Tel
        {
            get { return tel; }
            set { tel = value; }
        }

		public string AllowSMS { get; set; }
		public string Comment { get; set; }
		public string Idx { get; set; }
		public bool IsChatroom { get; set; }

        /// <summary>
        /// Writes one operation-log entry chosen by EnterCode, with a code and a pair of source and
        /// target paths. Any EnterCode other than the five listed logs nothing.
        /// </summary>
        private void OperateContact()
        {
            if (this.EnterCode == "chatroom")
            {
                Global.log.OperationInfo(1, "250014", 0, "/Contacts", "/Contacts/GroupList");
            }
            else if (this.EnterCode == "serviceAccount")
            {
                Global.log.OperationInfo(1, "250022", 0, "/Contacts", "/Contacts/PublicAccount");
            }
            else if (this.EnterCode == "10000")
            {
                Global.log.OperationInfo(1, "250030", 0, "/Contacts", "/Contacts/MyTeam");
            }
            else if (this.EnterCode == "6001")
            {
                Global.log.OperationInfo(1, "250014", 0, "/Contacts", "/Contacts/MyClient");
            }
            else if (this.EnterCode == "6002")
            {
                Global.log.OperationInfo(1, "250014", 0, "/Contacts", "/Contacts/MyService");
            }
        }

        /// <summary>
        /// 查找该联系人的所有企业联系人
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetContactList()
        {
            // Runs before the try, so the node shows as expanded even when loading fails and false
            // is returned.
            this.IsCollapsed = false;
            try
            {
                this.OperateContact();
                if (this.Type == ContactType.CompanyInfo || this.Type == ContactType.Department)
                {
                    // A department queries its own ID as the parent id to get its direct children,
                    // while a company root uses "0".
                    string hierarchiesId = this.ID;

                    //企业根部的parentID都是0
                    if (this.Type == ContactType.CompanyInfo)
                    {
                        hierarchiesId = "0";
                    }

                    // Takes the first hide list whose EnterId equals this node's EnterCode. With
                    // no list, or no match, hideinfo stays null and nothing is filtered.
                    List<HideInfo> hideinfo = null;
                    if (Global.hideContactslist != null)
                    {
                        var hideitem = Global.hideContactslist.FirstOrDefault(e => e.EnterId == EnterCode);
                        if (hideitem != null)
                        {
                            hideinfo = hideitem.List;
                        }
                    }
                    // Returns the rows of this enterprise whose parent is hierarchiesId, which
                    // means one level of the tree.
                    var list = await Global.SQLiteClient.QueryCompanyContactList(EnterCode, hierarchiesId);

                    foreach (var contact in list)
                    {
                        if (hideinfo != null)
                        {
                            HideInfo info=null;
                            // A department row is matched by its own NodeID, and a contact row by
                            // its ParentID, which is the department that holds it. NodeId is an
                            // int, so it is compared as a string. Only the first matching rule is
                            // used.
                            if (contact.Type == (int)ContactType.Department)
                            {
                                info = hideinfo.FirstOrDefault(d => d.NodeId.ToString() == contact.NodeID);
                            }
                            else if (contact.Type == (int)ContactType.CompanyContact)
                            {
                                info = hideinfo.FirstOrDefault(d => d.NodeId.ToString() == contact.ParentID);
                            }
                            // NodeType 0 skips the matched row outright, so every contact of a
                            // hidden department is skipped too. NodeType 1 skips only the row
                            // whose raw Mobile equals the rule's Mobile. NodeType 2 keeps only
                            // that one contact: with a rule {NodeId 12, NodeType 2, Mobile "A"},
                            // contacts in department 12 with Mobile "A" stay and all others are
                            // skipped, while department rows are kept.
                            if (info != null)
                            {
                                //隐藏部门
                                if (info.NodeType == 0)
                                {
                                    continue;
                                }
                                //隐藏部门里面的某个人
                                else if (info.NodeType == 1)
                                {
                                    if (info.Mobile == contact.Mobile)
                                    {
                                        continue;
                                    }

                                }
                                else if (info.NodeType == 2)
                                {
                                    if (contact.Type == (int)ContactType.CompanyContact && info.Mobile != contact.Mobile)
                                    {
                                        continue;
                                    } 
                                }
                            }
                        }
                        ContactData contactdata = new ContactData();
                        contactdata.ID = contact.NodeID;
                        try
                        {
                            // The stored mobile may hold up to three '|'-separated numbers. "a|b"
                            // gives Mobile "a" and Phone1 "b", and Phone2 stays "". A null value
                            // throws in Split and the error is swallowed, so Mobile keeps its
                            // default "".
                            var arrstr = contact.Mobile.Split('|');
                            contactdata.Mobile = arrstr[0];
                            if (arrstr.Count() > 1)
                            {
                                contactdata.Phone1 = arrstr[1];
                            }
                            if (arrstr.Count() > 2)
                            {
                                contactdata.Phone2 = arrstr[2];
                            }
                        }
                        catch (Exception)
                        {
                            
                        }
                        contactdata.Name = contact.Name;
                        // A stored value of 0 means shown, and any other value collapses the row.
                        if (contact.Visible == 0)
                        {
                            contactdata.Visible = Visibility.Visible;
                        }
                        else
                        {
                            contactdata.Visible = Visibility.Collapsed;
                        }

                        contactdata.EnterCode = contact.EnterCode;
                        contactdata.Type = (ContactData.ContactType)contact.Type;
                        // Contact avatars are looked up by the first mobile number. Departments
                        // get an empty path, and other types keep AvaterPath null.
                        if (contactdata.Type == ContactType.CompanyContact)
                        {
                            contactdata.AvaterPath = await Global.SQLiteClient.GetAvaterAsync(contactdata.Mobile);
                        }
                        else if (contactdata.Type == ContactType.Department)
                        {
                            contactdata.AvaterPath = string.Empty;
                        }
                        contactdata.Depth = this.Depth + 1;
                        contactdata.EnterId = contact.EnterID;
                        contactdata.Email = contact.Email;
                        contactdata.Position = contact.Position;
                        // The department name is the Name of the node being expanded, so contacts
                        // directly under a company root get the company's name.
                        contactdata.DeptName = this.Name;
                        this.Children.Add(contactdata);

                    }
                }
                else if (this.Type == ContactType.PersonalContact)
                {

                }
                else if (this.Type == ContactType.Chatroom)
                {
                    // A null list adds no children and the method still returns true.
                    var list=await Global.SQLiteClient.GetChatroomList();

                    if (list != null)
                    {
                        foreach (var chatroom in list)
                        {
                            ContactData contactdata = new ContactData();
                            // Every chatroom child uses the same group icon from the application
                            // folder. The room JID is stored in both EnterCode and Mobile.
                            contactdata.AvaterPath = AppDomain.CurrentDomain.BaseDirectory + "Photo/Avater/myGroup.png";
                            contactdata.Depth = this.Depth + 1;
                            contactdata.Type = ContactType.ChatroomInfo;
                            contactdata.EnterCode = chatroom.RoomJID;
                            contactdata.Name = chatroom.RoomName;
                            contactdata.Mobile = chatroom.RoomJID;
                            this.Children.Add(contactdata);
                        }
                    }
                }
                else if (this.Type == ContactType.ServiceAccount)
                {
                    // Adds the very objects held in Global.PublicAccountList rather than new
                    // nodes, and leaves their Depth unchanged.
                    foreach (var contact in Global.PublicAccountList)
                    {
                        this.Children.Add(contact);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                // Any exception returns false. Children added before the failure stay in the
                // collection, and IsCollapsed stays false.
                return false;
            }
        }

        /// <summary>
        /// Clears the children and collapses the node, so a later GetContactList reloads from
        /// scratch. The method contains no await, so it finishes before returning, and it always
        /// returns true.
        /// </summary>
        public async Task<bool> RemoveContactList()
        {
            bool result = true;
            if (Children != null)
            {
                Children.Clear();
            }
            this.IsCollapsed = true;
            return result;
        }
    }
    
}
