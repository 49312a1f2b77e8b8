/*
 * Shows one message centre conversation bound through DataContext to a MessageCenterRecord. On
 * load it gives the record a reference back to this control. A click asks the message centre page
 * to open that account's chat. Delete removes the record from the SQLite store first, then from
 * the page's list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// 消息中心的一条会话（DataContext 为 MessageCenterRecord）：点击打开会话，✕ 删除
    /// </summary>
    public partial class MessageCenterRecordUIControl : UserControl
    {
        public MessageCenterRecordUIControl()
        {
            InitializeComponent();
        }

        private MessageCenterRecord Record
        {
            get { return DataContext as MessageCenterRecord; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Record != null)
            {
                Record.MessageRecordControl = this;
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Record != null)
            {
                Global.MessageCenterPage.ChangeChat(Record.Account);
            }
        }

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            Global.SQLiteClient.DeleteMessageCenterRecord(Record.Account);
            Global.MessageCenterPage.RemoveMessageRecord(Record.Account);
        }
    }
}
