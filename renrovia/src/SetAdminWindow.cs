/*
 * Shows a group's members split by role, with "owner" entries in an admin list and "member"
 * entries in a member list, and lets the user promote, demote or search members. Window_Loaded
 * builds the admins and member lists from the shared Members collection. Each role change first
 * calls SetChatroomRole. Only when that returns true does the handler move the item between the
 * two lists, set its UserRole, raise OnSetAdminEvent and rebind through SetSource. GroupID must be
 * set before the window closes, because closing looks up the chat page by that key.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;

namespace renrovia
{
    /// <summary>
    /// SetAdminWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetAdminWindow : Window
    {
        public string GroupID { get; set; }
        /// <summary>
        /// Passed in by the caller and never replaced here; its items are the same objects put in
        /// admins and member, so a UserRole change made in this window is seen by every holder of
        /// the collection.
        /// </summary>
        ObservableCollection<ChatroomMemberInfo> Members;
        /// <summary>
        /// Holds the current search results; each text change replaces it with a new list.
        /// </summary>
        List<ChatroomMemberInfo> list;
        List<ChatroomMemberInfo> admins;
        List<ChatroomMemberInfo> member;
        public SetAdminWindow(ObservableCollection<ChatroomMemberInfo> Members)
        {
            InitializeComponent();
            this.Members = Members;
            list = new List<ChatroomMemberInfo>();
            // Makes the main window the owner, so this window stays in front of it.
            Owner = App.Current.MainWindow;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();//功能为按下鼠标左键移动面板
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // After Close, the handlers are still removed from the shared HttpClient, so a later
            // SetAdminEvent or CloseSetAdminWindow no longer reaches this window or that chat
            // page.
            Close();
            //解绑定事件
            Global.HttpClient.SetAdminEvent -= Global.ChatPageDic[GroupID].HttpClient_SetAdminEvent;
            Global.HttpClient.CloseSetAdminWindow -= HttpClient_CloseSetAdminWindow;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //绑定数据
            admins =
                (from d in Members
                 where d.UserRole == "owner"
                 select d).ToList();
            // Members whose role is neither "owner" nor "member" go into neither list and can only
            // be reached through search.
            member =
                (from d in Members
                 where d.UserRole == "member"
                 select d).ToList();
            adminlist.ItemsSource = admins;
            memberlist.ItemsSource = member;
            SetTitle();
            // Subscribed only after the lists exist, because a close request calls btnClose_Click,
            // which unsubscribes again.
            Global.HttpClient.CloseSetAdminWindow += HttpClient_CloseSetAdminWindow;
        }

        private void HttpClient_CloseSetAdminWindow()
        {
            // Dispatcher.Invoke runs the close on the window's UI thread, so the event can be
            // raised from another thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                btnClose_Click(null, null);
            }));
        }
        private void SetTitle()
        {
            // An empty admin list hides both its header and the list itself, while an empty member
            // list hides only its header.
            if (admins.Count < 1)
            {
                this.GridAdmin.Visibility = Visibility.Hidden;
                this.adminlist.Visibility = Visibility.Hidden;
            }
            else
            {
                this.GridAdmin.Visibility = Visibility.Visible;
                this.adminlist.Visibility = Visibility.Visible;
            }
            if (member.Count < 1)
            {
                this.GridMember.Visibility = Visibility.Hidden;
            }
            else
            {
                this.GridMember.Visibility = Visibility.Visible;
            }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            txtContent.Visibility = Visibility.Visible;
        }

        private void txtContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            string txt = this.txtContent.Text;
            // The highlight is only applied here; clearing the text does not restore the original
            // background.
            if (txt.Length > 0)
            {
                this.txtContent.Background = Global.GetSolidColorBrush("#18b4ed");
            }
            searchlist.ItemsSource = null;
            if (!string.IsNullOrEmpty(txt))
            {
                list.Clear();
                // Contains is case-sensitive and ordinal, so "Ann" matches nick "Anna" but not
                // "anna"; a match on either nick or JID is enough.
                list = Members.Where(d => d.Nick.Contains(txt) || d.UserJID.Contains(txt)).ToList();
                if (list.Count > 0)
                {
                    searchlist.Visibility = Visibility.Visible;
                    searchlist.ItemsSource = list;
                }
                else
                {
                    searchlist.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                searchlist.Visibility = Visibility.Hidden;
            }
        }

        private void cancelAdmin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                string jid = btn.Tag.ToString();
                // With a single admin left, no request is sent and only a message is shown, so the
                // group always keeps at least one owner.
                if (admins.Count > 1)
                {
                    ChatroomMemberInfo info = admins.First(d => d.UserJID.Equals(jid));
                    // The server call takes the user part of the JID; for "alice@host", IndexOf
                    // gives 5 and Substring yields "alice". A JID without '@' makes IndexOf return
                    // -1, Substring throws, and the catch below logs it.
                    bool flag = Global.HttpClient.SetChatroomRole(GroupID, Global.CurrentUserName, jid.Substring(0, jid.IndexOf('@')), "member");
                    if (flag)
                    {
                        // The local lists change only after the server confirms, so a failed call
                        // leaves both lists as they were.
                        admins.Remove(info);
                        info.UserRole = "member";
                        member.Insert(0, info);
                        Global.HttpClient.OnSetAdminEvent(info);
                        SetSource();
                    }
                    else
                    {
                        MyMessageBox.Show(App.Current.FindResource("Tip_CancelSetFail").ToString(), "", "");
                    }
                }
                else
                {
                    MyMessageBox.Show("您是圈子的唯一管理员，在取消之前请指定该圈子的管理员", "", "");
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("cancelAdmin_Click异常：" + ex.Message);
            }
        }

        private void setAdmin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                string jid = btn.Tag.ToString();
                // First throws if the tagged JID is not in the member list; the exception is
                // caught and logged below.
                ChatroomMemberInfo info = member.First(d => d.UserJID.Equals(jid));
                bool flag = Global.HttpClient.SetChatroomRole(GroupID, Global.CurrentUserName, jid.Substring(0, jid.IndexOf('@')), "owner");
                if (flag)
                {
                    member.Remove(info);
                    info.UserRole = "owner";
                    admins.Insert(0, info);
                    Global.HttpClient.OnSetAdminEvent(info);
                    SetSource();
                }
                else
                {
                    MyMessageBox.Show(App.Current.FindResource("Tip_SetAdminFail").ToString(), "", "");
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("setAdmin_Click异常：" + ex.Message);
            }
        }

        private void setSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool flag = false;
                Button btn = sender as Button;
                string jid = btn.Tag.ToString();
                // Searches the full Members collection, so one button both promotes and demotes
                // depending on the member's current role.
                ChatroomMemberInfo info = Members.First(d => d.UserJID.Equals(jid));
                if (info.UserRole.Equals("owner"))
                {
                    // Same last-admin rule as cancelAdmin_Click: fewer than two owners blocks the
                    // demotion.
                    if (admins.Count < 2)
                    {
                        MyMessageBox.Show("您是圈子的唯一管理员，在取消之前请指定该圈子的管理员", "", "");
                        return;
                    }
                    flag = Global.HttpClient.SetChatroomRole(GroupID, Global.CurrentUserName, jid.Substring(0, jid.IndexOf('@')), "member");
                    if (flag)
                    {
                        admins.Remove(info);
                        info.UserRole = "member";
                        member.Insert(0, info);
                        Global.HttpClient.OnSetAdminEvent(info);
                    }
                }
                else if (info.UserRole.Equals("member"))
                {
                    flag = Global.HttpClient.SetChatroomRole(GroupID, Global.CurrentUserName, jid.Substring(0, jid.IndexOf('@')), "owner");
                    if (flag)
                    {
                        member.Remove(info);
                        info.UserRole = "owner";
                        admins.Insert(0, info);
                        Global.HttpClient.OnSetAdminEvent(info);
                    }
                }
                // A role other than "owner" or "member" leaves flag false and shows the failure
                // tip, even though no request was sent.
                if (flag)
                {
                    this.searchlist.Visibility = Visibility.Hidden;
                    // Clearing the text fires txtContent_TextChanged, which empties and hides the
                    // search results.
                    this.txtContent.Text = "";
                    SetSource();
                }
                else
                {
                    MyMessageBox.Show(App.Current.FindResource("Tip_SetFail").ToString(), "", "");
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("setSearch_Click异常：" + ex.Message);
            }
        }

        private void SetSource()
        {
            // The lists are plain List objects without change notifications, and assigning the
            // same instance again would not refresh the view, so each ItemsSource is cleared first
            // to force a rebind.
            this.adminlist.ItemsSource = null;
            this.memberlist.ItemsSource = null;
            this.adminlist.ItemsSource = admins;
            this.memberlist.ItemsSource = member;
            SetTitle();
        }

    }
}
