/*
 * Collects the checked chat room members, strips each ID to the part before '@', and joins the
 * names with commas. It sends that list with the current account's bare name as a video meeting
 * invitation. On success it hides the selection panel, clears the selection and calls
 * AddConf(false); otherwise it shows a failure message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace renrovia
{
    /// <summary>
    /// Description for ChatPage.
    /// </summary>
    public partial class ChatPage : UserControl, IComponentConnector, IStyleConnector
    {
        private async void InviteVideoMeetingMembers()
        {
            string members = string.Empty;
            foreach (SelectChatroomMember selectChatroomMember in this.selectMembers)
            {
                if (selectChatroomMember.IsChecked)
                {
                    string userJID = selectChatroomMember.Member.UserJID;
                    // Only the part before the first '@' is kept, so "u1@host" becomes "u1"; an ID
                    // with no '@', or with '@' at index 0, is sent whole.
                    if (userJID.IndexOf("@") > 0)
                    {
                        userJID = userJID.Substring(0, userJID.IndexOf("@"));
                    }
                    members += userJID;
                    members += ",";
                }
            }
            if (string.IsNullOrEmpty(members))
            {
                MyMessageBox.Show(Application.Current.Resources["SelectInvite"].ToString(), "", "");
                return;
            }
            // Drops the trailing comma, so "a,b," becomes "a,b"; the list is never empty here.
            members = members.Remove(members.Length - 1);
            string account = this.CurrentAccount;
            if (this.CurrentAccount.IndexOf("@") > 0)
            {
                account = this.CurrentAccount.Substring(0, this.CurrentAccount.IndexOf("@"));
            }
            bool result = await Global.HttpClient.VideoMeetingInvite(members, account);
            if (result)
            {
                this.select_border.Visibility = Visibility.Collapsed;
                this.ClearSelectMembers();
                this.AddConf(false);
            }
            else
            {
                MyMessageBox.Show(Application.Current.Resources["InviteConfFail"].ToString(), "", "");
            }
        }
    }
}
