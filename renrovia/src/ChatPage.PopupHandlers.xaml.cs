/*
 * Chat-page event handlers for the popups and side panels: member selection and search, video
 * conference invites, group space, room details, message history, seven-day record download and
 * remote-assistance requests. Handlers read shared page state (`CurrentAccount`, `selectMembers`,
 * `Members`, `name`) and the static `Global` object, which holds the HTTP client, the contact
 * list, credentials, the main page and the remote manager. Network and file work runs on
 * background tasks. It then returns to the UI thread through `Dispatcher` before touching
 * controls. Closing a panel typically clears image sources, removes the child control and forces
 * garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.IO;
using YXRemoteAssistServer;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;
using System.Data;
using YXRemoteAssistance;
using renrovia.MyUserControl;
using LogLib;
using MediaInfoDotNet;

namespace renrovia
{
    public partial class ChatPage : UserControl
    {
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing the selection panel also empties the selection, so the next open starts with
            // no members chosen.
            select_border.Visibility = Visibility.Collapsed;
            ClearSelectMembers();
        }

        private void ClearSelectMembers()
        {
            // Nulls each avatar source before the list is cleared, so the entries stop referencing
            // their images before collection is requested.
            foreach (SelectChatroomMember member in selectMembers)
            {
                member.Member.AvaterSource = null;
            }
            selectMembers.Clear();
            GC.Collect();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            VideoConfInvite();
        }

        private void inviteConfBtn_Click(object sender, RoutedEventArgs e)
        {
            InviteVideoMeetingMembers();
        }

        private async void VideoConfInvite()
        {
            // Conference members are identified by mobile number, taken from whoever is currently
            // in `selectMembers`.
            List<string> list = selectMembers.Select(x => x.Member.Mobile).ToList();
            MyHttpClient.QueryVideoConfArgs args = await Global.HttpClient.CreateVideoConfAsync(CurrentAccount, "VIDEO", list);
            // A non-zero status means creation failed: a tip is shown and no contact or window is
            // created.
            if(args.status != 0)
            {
                this.Dispatcher.Invoke((Action)delegate
                {
                   MyMessageBox.Show((string)Application.Current.Resources["Tip_BttEstFlr"], "", "");
                });
                return;
            }
            string account = args.RoomJid;
            // The returned room JID is matched against contact mobiles, so a room that is already
            // known reuses its contact entry.
            ContactData currentcontact = Global.AllContact.Where(d => d.Mobile == account).FirstOrDefault();
            // An unknown room becomes a new chatroom contact named after the conference. Only in
            // this branch is it made the current double-talk contact.
            if (currentcontact == null)
            {
                currentcontact = new ContactData();
                currentcontact.AllowSMS = "0";
                currentcontact.Comment = args.Name;
                currentcontact.Email = "";
                currentcontact.EnterId = "";
                currentcontact.Idx = "";
                currentcontact.IsChatroom = true;
                currentcontact.Mobile = account;
                currentcontact.Name = args.Name;
                Global.AllContact.Add(currentcontact);
                Global.CurrentDoubleTalkContact = currentcontact;
            }

            // A fresh nonce is paired with the password as "nonce:password", Triple-DES encrypted
            // with `Global.KEY` and Base64 encoded. The nonce is also sent in the clear as
            // `sessionId`.
            string sessionId = Global.GenerateNonce();
            string str = Convert.ToBase64String(new TripleDESCryptoHelper().Encrypt(sessionId + ":" + Global.CurrentPassword, Global.KEY));
            // Builds the conference page query from the session, user, encrypted password,
            // enterprise code, room JID, conference name and conference id.
            string text = string.Concat(new string[]
            {
                "https://videoroom.portal.example:8043/?sessionId=",
                sessionId,
                "&jid=",
                Global.CurrentUserName,
                "&password=",
                str,
                "&enterId=",
                Global.CurrentEnterCode,
                "&proto=",
                "&roomJid=",
                account,
                "&confName=",
                args.Name,
                "&confId=",
                args.ConfId,
                "&UE=00001"
            }); 

            // The page opens in a separate web window sized 1200 by 800, stored in
            // `Global.WebStage`.
            Global.WebStage = new WebStageWindow(text, "1200", "800");
            Global.WebStage.Show();
        }

        private void btn_circleSpace_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Looks up the group-space address stored for the current chat. A missing key
                // yields a null value and takes the tip branch.
                string value = Global.spaceDic.FirstOrDefault(x => x.Key == CurrentAccount).Value;
                if (string.IsNullOrEmpty(value))
                {
                    MyMessageBox.Show((string)Application.Current.Resources["NotGroupSpaceTip"],"","");
                }
                else
                {
                    // Credentials are packed as a JSON object with mobile, password and entercode
                    // fields, then AES-encoded and appended to the address.
                    string ssoParam = "{\"mobile\":\"" + Global.CurrentUserName + "\",\"password\":\"" + Global.CurrentPassword + "\",\"entercode\":\"" + Global.CurrentEnterCode + "\"}";
                    // Rewrites the `code=` parameter into auto-login flags followed by `param1=`.
                    // When the stored address ends with `code=`, the encoded credentials become
                    // the value of `param1`.
                    value = value.Replace("code=", "isFromEip=yes&autologin=true&param1=");
                    value = "https://sso.portal.example/login?service=" + value + Global.AESEncode(ssoParam);
                    // The space opens in an embedded browser added to the main page's web grid,
                    // not in a separate window.
                    MyUserControl.CefWebBrowser web = new MyUserControl.CefWebBrowser(value);
                    Global.MainPage.webGrid.Visibility = Visibility.Visible;
                    Global.MainPage.webGrid.Children.Add(web);
                }
                // The operation is logged whether or not a space address was found.
                Global.log.OperationInfo(1, "252012", 0, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/GroupSpace", null);
               
            }
            catch (Exception ex)
            {
                Global.log.Error("打开圈子异常：" + ex.Message);
            }                      
        }

        private void txt_search_GotFocus(object sender, RoutedEventArgs e)
        {
            // The box uses the localized "Search" text as a placeholder. Focusing clears it and
            // switches to black text only while the placeholder is showing.
            if (txt_search.Text == (string)Application.Current.Resources["Search"])
            {
                txt_search.Text = string.Empty;
                txt_search.Foreground = Global.GetSolidColorBrush("#000000");
            }
        }

        private void txt_search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // With nothing selected there is nothing to filter, so the list source is left
            // untouched.
            if (selectMembers == null || selectMembers.Count == 0)
                return;
            else
            {
                string txt = txt_search.Text.Trim();
                // Blank input or the placeholder restores the full selection list.
                if (string.IsNullOrEmpty(txt) || txt == (string)Application.Current.Resources["Search"])
                {
                    selectMemerList.ItemsSource = selectMembers;
                    return;
                }
                // Keeps members whose nick or JID contains the text, using a case-sensitive match.
                // For example, "li" keeps nick "Julie" but not "LI".
                selectMemerList.ItemsSource = selectMembers.Where(s => s.Member.Nick.Contains(txt) || s.Member.UserJID.Contains(txt)).ToList();
            }
        }

        private void txt_search_LostFocus(object sender, RoutedEventArgs e)
        {
            // Restores the grey placeholder when the box is left blank, which matches the
            // placeholder check in the text-changed handler.
            if (string.IsNullOrEmpty(txt_search.Text.Trim()))
            {
                txt_search.Text = (string)Application.Current.Resources["Search"];
                txt_search.Foreground = Global.GetSolidColorBrush("#9e9e9e");
            }
        }

        private void DetailPopup_Closed(object sender, EventArgs e)
        {
            GC.Collect();
        }

        private void chatroomPopup_Closed(object sender, EventArgs e)
        {
            // With no child in the grid there is no detail view to tear down, so the handler
            // returns.
            if(chatRoomPopupGrid.Children.Count == 0)
                return;
            // Drops every member's avatar image before the detail view is cleared and removed.
            foreach(ChatroomMemberInfo member in Members)
            {
                member.AvaterSource = null;
            }
            var detail = chatRoomPopupGrid.Children[0] as ChatroomDetail;
            detail.Clear();
            chatRoomPopupGrid.Children.Clear();
            detail = null;
            GC.Collect();
            // After a 100 ms delay, a second collection pass runs on the UI thread and waits for
            // pending finalizers, following the teardown of the detail view.
            Task.Run(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.Invoke(() =>
                {
                    GC.SuppressFinalize(this);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                });
            });
        }

        public void UpdateChatroomSubject(string subject)
        {
            name.Text = subject;
        }

        private void LoadVideoMember()
        {
            // The member query runs synchronously on the calling thread. Only the list update is
            // queued to the dispatcher, at Input priority.
            MyHttpClient.QueryChatroomMembersEventArgs args = Global.HttpClient.RequestQueryChatroomMembers(CurrentAccount);
            if (args.status == 0)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadDelegate)delegate
                {
                    foreach (ChatroomMemberInfo i in args.MemberList)
                    {
                        try
                        {
                            // If the page has switched to another room since the request, the
                            // `return` exits the whole queued delegate, so none of the remaining
                            // members are added.
                            if (args.RoomJid != CurrentAccount)
                                return;
                            // Guards `Members` while checking for a duplicate by mobile number and
                            // inserting.
                            lock (Members)
                            {
                                ChatroomMemberInfo m = Members.FirstOrDefault(d => d.Mobile == i.Mobile);
                                // New members go in ahead of the last two entries. Any exception
                                // for one member is swallowed, and the loop moves on to the next.
                                if (m == null)
                                    Members.Insert(Members.Count - 2, i);
                            }
                        }
                        catch
                        {
                        }
                    }
                });
            }
        }
        private void Btn_getP2PMsg_Click(object sender, RoutedEventArgs e) 
        {
            // The popup is closed and the wait overlay is shown on the UI thread before the
            // background task starts.
            detailPopup.IsOpen = false; 
            Global.MainPage.waitGrid.Visibility = Visibility.Visible;
            Global.MainPage.wait.Active();
            Global.MainPage.tipText.Text = Application.Current.FindResource("Tip_Waiting").ToString();
            Task.Run(() =>
            {
               
           
            try
            {
                string url = Global.HttpClient.GetP2PMessageRecordUrl(CurrentAccount);
                string path = AppDomain.CurrentDomain.BaseDirectory;
                // The zip and its extracted folder live under MessageRecord in the application
                // base directory. The directory is created first so the download has a target.
                string recordZipFile = path + "MessageRecord\\P2PDay7.zip";
                string unZipPath = path + "MessageRecord\\P2PDay7";
                string recordDir = path + "MessageRecord";
                if (!Directory.Exists(recordDir))
                {
                    Directory.CreateDirectory(recordDir);
                }
                // The steps run in a fixed order: download, unzip, parse, then delete both the zip
                // and the folder. Each step needs the files the previous one produced.
                Global.HttpClient.DwonLoadMessageRecordZip(url, recordZipFile);
                Global.UnZipFile(recordZipFile, unZipPath);
                Global.ParseRecordFile(unZipPath);
                Global.DeleteRecordFile(unZipPath, recordZipFile);
                // UI work is marshalled back to the dispatcher. It stops the overlay, reports
                // completion and reloads history with argument 5.
                this.Dispatcher.Invoke(() =>
                {
                    Global.MainPage.wait.Stop();
                    Global.MainPage.waitGrid.Visibility = Visibility.Collapsed;
                    MyMessageBox.Show((string)Application.Current.Resources["Tip_DnldCmplt"],"","");
                    LoadHistoryMessage(5);
                });
                Global.log.OperationInfo(1, "252005", 0, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/GetHistoryMsg", null);
            }
            catch(Exception ex)
            {
                // Any failure in the chain hides the overlay, logs the message and shows the
                // download-failed tip.
                this.Dispatcher.Invoke(() =>
                {
                    Global.MainPage.wait.Stop();
                    Global.MainPage.waitGrid.Visibility = Visibility.Collapsed;
                    Global.log.Error("下载失败：" + ex.Message);
                    MyMessageBox.Show((string)Application.Current.Resources["DownloadFail"],"","");
                });
            }
             });
        }

        private void vncserver_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) 
        {
            // `IsRemoting` acts as a single-session flag: a second request is refused while it is
            // set, and it is set here before anything is sent.
            if (Global.RemoteManager.IsRemoting)
            {
                MyMessageBox.Show("您已经在进行远程协助！","","");
                return;
            }
            Global.RemoteManager.IsRemoting = true;          
            remotePopup.IsOpen = false;
            // Widens the window by 225 only when it is not maximized and the remote panel is not
            // already visible, so repeated requests do not keep widening it.
            if (!Global.MainWindow.IsMaxWin && Global.MainPage.vnc_border.Visibility != Visibility.Visible)
            {
                Global.MainWindow.Width = Global.MainWindow.Width + 225;
            }
            Global.MainPage.vnc_border.Visibility = Visibility.Visible;
            Global.MainPage.rdTip.Text = "您正在请求" + name.Text + "远程控制您的电脑，请等待对方回应...";
            // This side is the requester, so only the request button stays visible (relabelled);
            // accept and refuse are hidden.
            Global.MainPage.btnRequest.MyContent = "取消";
            Global.MainPage.btnRequest.Visibility = Visibility.Visible;
            Global.MainPage.btnRecept.Visibility = Visibility.Collapsed;
            Global.MainPage.btnRefuse.Visibility = Visibility.Collapsed;
            // This handler asks the peer to control this computer: `IsControl` is false and
            // control code 1 is sent.
            Global.RemoteManager.IsControl = false;
            Global.RemoteManager.SendControl(1, CurrentAccount);
            Global.log.OperationInfo(1, "252018", 0, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/AssistanceServer", null);
        }

        private void vncclient_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) 
        {
            if (Global.RemoteManager.IsRemoting)
            {
                MyMessageBox.Show("您已经在进行远程协助！","","");
                return;
            }
            Global.RemoteManager.IsRemoting = true;
            remotePopup.IsOpen = false;
            if (!Global.MainWindow.IsMaxWin && Global.MainPage.vnc_border.Visibility != Visibility.Visible)
            {
                Global.MainWindow.Width = Global.MainWindow.Width + 225;
            }
            Global.MainPage.vnc_border.Visibility = Visibility.Visible;
            Global.MainPage.rdTip.Text = "您正在请求远程控制" + name.Text + "的电脑，请等待对方回应...";
            Global.MainPage.btnRequest.MyContent = "取消";
            Global.MainPage.btnRequest.Visibility = Visibility.Visible;
            Global.MainPage.btnRecept.Visibility = Visibility.Collapsed;
            Global.MainPage.btnRefuse.Visibility = Visibility.Collapsed;
            // The mirror of the handler above: this side asks to control the peer's computer, so
            // `IsControl` is true and control code 0 is sent.
            Global.RemoteManager.IsControl = true;
            Global.RemoteManager.SendControl(0, CurrentAccount);
            Global.log.OperationInfo(1, "252017", 0, "/PrilaLix/IM/DialogInfo", "/PrilaLix/IM/DialogInfo/Assistance", null);
        }

        private void remoteBtn_Click_1(object sender, RoutedEventArgs e)
        {
            remotePopup.IsOpen = true;
        }

        private void remotePopup_Closed(object sender, EventArgs e)
        {
            // Unchecks the toggle button so its state matches the closed popup.
            remoteBtn.IsChecked = false;
        }

        private void atClose_Click(object sender, RoutedEventArgs e)
        {
            atGrid.Visibility = Visibility.Collapsed;
        }

        private void History_Click(object sender, RoutedEventArgs e)
        {
            // Each click adds a new history view bound to the current chat to the history grid.
            MessageHistory history = new MessageHistory();
            history.CurrentAccount = CurrentAccount;
            HistoryBorder.Visibility = Visibility.Visible;
            HistoryGrid.Children.Add(history);
        }
        private void CloseHistory_Click(object sender, RoutedEventArgs e)
        {
            // Closing treats the first child as the history view and clears it, then removes all
            // children and hides the border.
            var history = HistoryGrid.Children[0] as MessageHistory;
            history.Clear();
            HistoryGrid.Children.Clear();
            HistoryBorder.Visibility = Visibility.Collapsed;
            GC.Collect();
            // As with the room detail popup, a delayed collection pass runs on the UI thread after
            // the view is removed.
            Task.Run(() =>
            {
                Thread.Sleep(100);
                this.Dispatcher.Invoke(() =>
                {
                    GC.SuppressFinalize(HistoryGrid);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                });
            });
        }
    }
}
