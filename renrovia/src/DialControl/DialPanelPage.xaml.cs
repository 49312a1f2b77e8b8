/*
 * Drives a dial pad page: keypad buttons insert characters at the caret of the callNum text box,
 * and every text change clears contactList and starts an asynchronous contact search that refills
 * it. Picking a contact copies its mobile into the box. The call button checks the number and the
 * audio devices, builds a body through Global.LinphoneManager and passes it to
 * Global.DialPage.StartSip, setting isCall. A later NotifyCallMobile with isAlert true then shows
 * alertGrid once, and its label redials lastCallNumber with a "9" prefix.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Linq;
using renrovia.MyUserControl;

namespace renrovia.DialControl
{
    /// <summary>
    /// 拨号盘
    /// </summary>
    public partial class DialPanelPage : Page
    {
        /// <summary>
        /// Written by NotifyCallMobile on every notification and read only by the alert label
        /// handler, which dials it with a "9" prefix.
        /// </summary>
        string lastCallNumber = string.Empty;
        /// <summary>
        /// Bound once as the list's ItemsSource, so the Clear and Add calls made elsewhere show up
        /// in the list without rebinding.
        /// </summary>
        ObservableCollection<ContactData> contactList;

        public DialPanelPage()
        {
            InitializeComponent();
            contactList = new ObservableCollection<ContactData>();
            list.ItemsSource = contactList;
        }

        #region 属性
        /// <summary>
        /// 是否拨打电话
        /// </summary>
        bool isCall = false;
        #endregion

        /// <summary>
        /// 拨打方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void callBtn_Clicked_1(object sender, RoutedEventArgs e)
        {
            // The trimmed text must be non-empty and digits only, so a number containing keypad
            // "*" or "#" (for example "12#") is refused with the PhoneNum message.
            if (string.IsNullOrEmpty(callNum.Text.Trim()) || !Regex.IsMatch(callNum.Text.Trim(), "^\\d+$"))
            {
                MyMessageBox.Show(Application.Current.FindResource("PhoneNum").ToString(), "", "");
            }
            else
            {
                // The check for both device counts being zero comes first; otherwise the
                // single-direction checks below would report only one missing side.
                if (Global.waveInGetNumDevs() <= 0 && Global.waveOutGetNumDevs() <= 0)
                {
                    MyMessageBox.Show(Application.Current.FindResource("WaveDevError").ToString(), "", "");
                }
                else if (Global.waveOutGetNumDevs() <= 0)
                {
                    MyMessageBox.Show(Application.Current.FindResource("WaveOutDevError").ToString(), "", "");
                }
                else if (Global.waveInGetNumDevs() <= 0)
                {
                    MyMessageBox.Show(Application.Current.FindResource("WaveInDevError").ToString(), "", "");
                }
                else
                {
                    // Set before the call starts so that NotifyCallMobile only raises the alert
                    // for calls started from this button.
                    isCall = true;
                    var body = Global.LinphoneManager.CallBody(callNum.Text, false, false, "");
                    Global.DialPage.StartSip(body);
                    Global.log.OperationInfo(1, "254002", 0, "/DialPanel", "/DialPanel", null);
                }
            }
        }

        /// <summary>
        /// Replaces the current selection with "1" and puts the caret after it, e.g. "5551234" with
        /// SelectionStart 3 and length 2 gives before "555", after "34", result "555134", caret 4.
        /// </summary>
        private void num1_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "1";
            callNum.Text = textbefore + textAfter;
            // Assigning Text moves the caret, so it is restored here; the new Text also raises
            // callNum_TextChanged and a fresh contact search.
            callNum.SelectionStart = openidx + 1;
        }

        /// <summary>
        /// This handler and the ones up to num9 repeat num1's insertion with their own digit.
        /// </summary>
        private void num2_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "2";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num3_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "3";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num4_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "4";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num5_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "5";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num6_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "6";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num7_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "7";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num8_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "8";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num9_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "9";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        /// <summary>
        /// Inserts "*"; num11 inserts "0" and num12 inserts "#", so the handler number is not the
        /// character typed.
        /// </summary>
        private void num10_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "*";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num11_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "0";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        private void num12_Clicked_1(object sender)
        {
            var openidx = callNum.SelectionStart;
            var endidx = callNum.SelectionStart + callNum.SelectionLength;
            var textbefore = callNum.Text.Substring(0, openidx);
            var textAfter = callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
            textbefore += "#";
            callNum.Text = textbefore + textAfter;
            callNum.SelectionStart = openidx + 1;
        }

        /// <summary>
        /// Deletes the selection if there is one, otherwise the character before the caret, e.g.
        /// "12345" with caret 3 becomes "1245" with caret 2.
        /// </summary>
        private void backDeleteBtn_Clicked_1(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(this.callNum.Text))
                {
                    var openidx = this.callNum.SelectionStart;
                    // Nothing happens when the caret is at position 0, even if a selection starts
                    // there.
                    if (openidx > 0)
                    {
                        var endidx = callNum.SelectionStart + callNum.SelectionLength;
                        string textbefore = string.Empty;
                        // With a selection the text up to its start is kept, and the caret stays
                        // at the start of the removed range.
                        if (callNum.SelectionLength > 0)
                        {
                            textbefore = this.callNum.Text.Substring(0, openidx);
                        }
                        else
                        {
                            textbefore = this.callNum.Text.Substring(0, openidx - 1);
                            if (openidx > 0)
                            {
                                openidx--;
                            }
                        }
                        var textAfter = this.callNum.Text.Substring(endidx, callNum.Text.Length - endidx);
                        callNum.Text = textbefore + textAfter;
                        callNum.SelectionStart = openidx;
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Records the number every time, but shows alertGrid only when a call was started from
        /// callBtn and isAlert is true. isCall is then reset, so the alert appears once per call;
        /// with isAlert false, isCall stays set.
        /// </summary>
        public void NotifyCallMobile(string callnum, bool isAlert)
        {
            lastCallNumber = callnum;
            if (isCall)
            {
                if (isAlert)
                {
                    isCall = false;
                    alertGrid.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Hides the alert and dials lastCallNumber with "9" prepended, e.g. "13800" becomes
        /// "913800". It skips the audio-device checks and leaves isCall false, so this call raises
        /// no alert.
        /// </summary>
        private void Label_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            alertGrid.Visibility = System.Windows.Visibility.Hidden;
            var body = Global.LinphoneManager.CallBody("9" + lastCallNumber, false, false, "");
            Global.DialPage.StartSip(body);
        }

        private void Label_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
        {
            alertGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// async void, so every exception must be handled inside. It awaits up to 15 company
        /// contacts matching value and adds each one whose mobile is not already in contactList.
        /// </summary>
        async void SearchContact(string value)
        {
            try
            {
                var list = await Global.SQLiteClient.QueryCompanyContacts(value, 15);
                foreach (var item in list)
                {
                    ContactData newContact = new ContactData();
                    newContact.ID = item.NodeID;
                    string mobiles = item.Mobile;
                    try
                    {
                        // A stored value such as "138|010|021" splits into Mobile "138", Phone1
                        // "010" and Phone2 "021"; if Mobile is null, the split throws, the error
                        // is ignored and the phone fields stay unset.
                        string[] arr = mobiles.Split('|');
                        newContact.Mobile = arr[0];
                        if (arr.Count() > 1)
                        {
                            newContact.Phone1 = arr[1];
                        }
                        if (arr.Count() > 2)
                        {
                            newContact.Phone2 = arr[2];
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Deduplicates on Mobile. Every Add is preceded by this check, so at most one
                    // entry can match and only the first row with a given mobile is kept.
                    var exitContact = contactList.SingleOrDefault((i) => { return i.Mobile == newContact.Mobile; });
                    if (exitContact == null)
                    {
                        newContact.Name = item.Name;
                        newContact.EnterCode = item.EnterCode;
                        newContact.Type = (ContactData.ContactType)item.Type;
                        // The avatar is looked up by the mobile number, not by NodeID.
                        newContact.AvaterSource = Global.AvaterManager.GetAvaterImage(newContact.Mobile);
                        this.contactList.Add(newContact);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Every change, whether from typing, a keypad button, the clear button or a list
        /// selection, empties the results first, so empty or blank text leaves the list empty.
        /// </summary>
        private void callNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            var key = callNum.Text.Trim();
            contactList.Clear();
            if (!string.IsNullOrEmpty(key))
            {
                SearchContact(key);
            }
        }

        private void list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = list.SelectedItem as ContactData;
            if (item != null)
            {
                // The comparison matters because writing Text raises callNum_TextChanged, which
                // clears contactList, including the selected item, and searches again.
                if (callNum.Text.Trim() != item.Mobile)
                {
                    callNum.Text = item.Mobile;
                }
            }
        }

        /// <summary>
        /// Collapses the pad: hides the keypad grid and its buttons, leaving upBtn as the way back.
        /// </summary>
        private void downBtn_Click(object sender, RoutedEventArgs e)
        {
            dialGrid.Visibility = System.Windows.Visibility.Hidden;
            downBtn.Visibility = System.Windows.Visibility.Hidden;
            clearBtn.Visibility = System.Windows.Visibility.Hidden;
            callBtn.Visibility = System.Windows.Visibility.Hidden;
            upBtn.Visibility = System.Windows.Visibility.Visible;
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            // The resulting TextChanged also empties the contact list.
            callNum.Text = string.Empty;
        }

        /// <summary>
        /// Reverses downBtn_Click by showing the keypad grid and its buttons and hiding upBtn.
        /// </summary>
        private void upBtn_Click(object sender, RoutedEventArgs e)
        {
            dialGrid.Visibility = System.Windows.Visibility.Visible;
            dialGrid.Visibility = System.Windows.Visibility.Visible;
            downBtn.Visibility = System.Windows.Visibility.Visible;
            clearBtn.Visibility = System.Windows.Visibility.Visible;
            callBtn.Visibility = System.Windows.Visibility.Visible;
            upBtn.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
