/*
 * Shows one entry of a contact list as a WPF user control bound to a ContactData through the
 * Contact dependency property. Clicking a person, chatroom or service account entry makes it the
 * single selected entry, tracked in Global.CurrentContactData, and clears the previous entry's
 * highlight. Clicking any other type opens or closes that entry's child list. Hovering paints a
 * grey background only while the entry is not selected. On load, the control picks an avatar by
 * contact type and stores it in Contact.AvaterSource; chatrooms also fetch member images in the
 * background and show them in a four-image grid on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// CompanyContactUI.xaml 的交互逻辑
    /// </summary>
    public partial class CompanyContactUI : UserControl
    {
        /// <summary>
        /// Contact is registered without default metadata, so it stays null until it is bound or
        /// set.
        /// </summary>
        public static readonly DependencyProperty ContactProperty = DependencyProperty.Register(
                    "Contact", typeof(ContactData), typeof(CompanyContactUI));

        /// <summary>
        /// The default of false means a new entry starts unselected and reacts to hover.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(Boolean), typeof(CompanyContactUI),
            new PropertyMetadata(false));
        public CompanyContactUI()
        {
            // A failure to build the XAML tree is logged instead of rethrown, so the control is
            // still created, though its named elements may be missing.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) 
            {
                Global.log.Error("init companycontact component failed,the reason is:" + ex.Message);
            }
        }

        //选中
        public bool IsSelected
        {
            get
            {
                return (bool)this.GetValue(IsSelectedProperty);
            }
            set
            {
                this.SetValue(IsSelectedProperty, value);
            }
        }

        //数据绑定
        public ContactData Contact
        {
            get
            {
                return (ContactData)this.GetValue(ContactProperty);
            }
            set
            {
                this.SetValue(ContactProperty, value);
            }
        }

        //取消选择状态
        public void CancelSeleted()
        {
            // This runs on the previously selected entry when another entry takes over; resetting
            // the flag as well as the background lets hover highlighting work on it again.
            this.grid.Background = Brushes.Transparent;
            this.IsSelected = false;
        }


        //窗体点击事件
        private void grid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Person entries here and chatroom or service account entries below go through the
                // same selection steps; every other type is handled as a group header.
                if (Contact.Type == ContactData.ContactType.CompanyContact || Contact.Type == ContactData.ContactType.PersonalContactInfo)
                {
                    // Clicking the entry that is already selected does nothing.
                    if (Global.CurrentContactData != this)
                    {
                        if (Global.CurrentContactData != null)
                        {
                            Global.CurrentContactData.CancelSeleted();
                        }

                        // Global.CurrentContactData is the one shared record of selection, and it
                        // is what the next clicked entry reads to find which entry to deselect.
                        Global.CurrentContactData = this;
                        this.grid.Background = Global.GetSolidColorBrush("#ECECEC");
                        this.IsSelected = true;
                    }

                }
                else if (Contact.Type == ContactData.ContactType.ChatroomInfo || Contact.Type == ContactData.ContactType.ServiceAccountInfo)
                {
                    if (Global.CurrentContactData != this)
                    {
                        if (Global.CurrentContactData != null)
                        {
                            Global.CurrentContactData.CancelSeleted();
                        }
                        Global.CurrentContactData = this;
                        this.grid.Background = Global.GetSolidColorBrush("#ECECEC");
                        this.IsSelected = true;
                    }
                }
                else
                {
                    // IsCollapsed decides the direction: a collapsed header loads its children,
                    // and an expanded one removes them.
                    if (Contact.IsCollapsed)
                    {
                        Contact.GetContactList();
                    }
                    else
                    {
                        Contact.RemoveContactList();
                    }
                }


            }
            catch (Exception ex) { }

        }

        //进入
        private void grid_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // A selected entry keeps its highlight, so hovering must not repaint it.
            if (!this.IsSelected)
            {
                this.grid.Background = Global.GetSolidColorBrush("#ECECEC");
            }
        }

        //离开
        private void grid_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (!this.IsSelected)
            {
                this.grid.Background = Brushes.Transparent;
            }
        }

        //加载头像图片
        async Task<bool> LoadPhoto() 
        {
            try
            {
                ImageSource bitmap = null;
                // If nothing is bound yet, the method returns false and leaves the visuals
                // untouched.
                if (this.Contact == null)
                {
                    return false;
                }

                //联系人
                if (this.Contact.Type == ContactData.ContactType.CompanyContact || this.Contact.Type == ContactData.ContactType.PersonalContactInfo)
                {
                    // A stored avatar path is used first; otherwise the avatar manager is asked
                    // for an image keyed by the mobile number.
                    if (!String.IsNullOrEmpty(this.Contact.AvaterPath))
                    {
                        bitmap = Global.AvaterManager.GetBitmap(this.Contact.AvaterPath); 
                    }
                    else
                    {
                        bitmap = Global.AvaterManager.GetAvaterImage(this.Contact.Mobile);

                    }
                }
                else if (this.Contact.Type == ContactData.ContactType.ChatroomInfo)//群组
                {
                    // A default chatroom icon is assigned at once, and the member images are
                    // fetched off the UI thread so loading does not block it.
                    bitmap = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/message/chatroom.png"));
                    // The account is copied into a local before the task starts, because a
                    // dependency property may only be read on the control's own thread.
                    string accout = this.Contact.Mobile;
                    Task task = Task.Run(async() =>
                    {
                        List<string> list = await Global.AvaterManager.GetChatroomImageList(accout);

                        // Controls may only be changed on their own thread, so the fetched images
                        // are applied through the Dispatcher.
                        this.Dispatcher.BeginInvoke(new Action(()=>
                            {
                                try
                                {
                                    // A null or empty list leaves the default icon in place; any
                                    // exception while setting the images is logged at info level.
                                    if (list != null && list.Count != 0)
                                    {
                                        this.group_grid.Visibility = Visibility.Visible;
                                        this.img1.ImageSource = Global.AvaterManager.GetBitmap(list[0]);
                                        this.img2.ImageSource = Global.AvaterManager.GetBitmap(list[1]);
                                        this.img3.ImageSource = Global.AvaterManager.GetBitmap(list[2]);
                                        this.img4.ImageSource = Global.AvaterManager.GetBitmap(list[3]);
                                        bitmap = null;
                                    }
                                }
                                catch (Exception ex) 
                                {
                                    Global.log.Info("LoadPhoto loaded charroomimage failed :" + ex.Message);
                                }
                            })
                        );
                    });
                     
                }
                else
                {
                    // Other types, such as service accounts, show a stored avatar if there is one;
                    // without one, the avatar area is collapsed and AvaterSource receives null.
                    if (!String.IsNullOrEmpty(this.Contact.AvaterPath))
                    {
                        bitmap = Global.AvaterManager.GetBitmap(this.Contact.AvaterPath);
                    }
                    else
                    {
                        this.grid_avater.Visibility = Visibility.Collapsed;
                    }

                }

                // This assignment runs for every branch, including a null bitmap, and happens
                // without waiting for the chatroom background fetch.
                this.Contact.AvaterSource = bitmap;
                return true;
            }
            catch(Exception ex)
            {
                return false;
            }
           
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The returned task is not awaited. LoadPhoto catches its own exceptions and
                // returns false, so this catch only sees failures raised before its first await.
                LoadPhoto();
            }
            catch (Exception ex) 
            {
                Global.log.Error("load company contact ui failed,the reason is:" + ex.Message);
            }
        }
    }

}
