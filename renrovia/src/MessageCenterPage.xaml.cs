using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia
{
    /// <summary>
    /// MessageCenterPage.xaml 的交互逻辑：会话列表，最新的在前
    /// </summary>
    public partial class MessageCenterPage : Page
    {
        public ObservableCollection<MessageCenterRecord> RecordList = new ObservableCollection<MessageCenterRecord>();
        private bool isLoaded = false;

        public MessageCenterPage()
        {
            InitializeComponent();
            recordList.ItemsSource = RecordList;
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is read once per login; UnInit lets the next login read it again.
            if (isLoaded)
            {
                return;
            }
            isLoaded = true;
            try
            {
                List<MessageCenterRecord> records = await Global.SQLiteClient.GetMessageCenterRecords();
                if (records == null)
                {
                    return;
                }
                RecordList.Clear();
                foreach (MessageCenterRecord record in records)
                {
                    LoadAvater(record);
                    RecordList.Add(record);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("load message center failed,the reason is:" + ex.Message);
            }
        }

        public void UnInit()
        {
            isLoaded = false;
            RecordList.Clear();
            teamGrid.Visibility = Visibility.Collapsed;
        }

        private void LoadAvater(MessageCenterRecord record)
        {
            if (record.Type == (int)MessageCenterRecord.LastMessageType.Normal)
            {
                string account = record.Account.IndexOf("@") > 0 ? record.Account.Substring(0, record.Account.IndexOf("@")) : record.Account;
                record.AvaterSource = Global.AvaterManager.GetAvaterImage(account);
            }
            else
            {
                record.AvaterSource = Global.gbitmap;
            }
        }

        /// <summary>
        /// 新消息：已有的会话更新后移到最前，没有的插到最前。isUnRead 为 false 时保留列表中的未读数
        /// </summary>
        public async Task AddNewMessageRecord(MessageCenterRecord record, bool isUnRead = true)
        {
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    MessageCenterRecord item = RecordList.FirstOrDefault(r => r.Account == record.Account);
                    if (item == null)
                    {
                        item = record;
                        LoadAvater(item);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(record.Name))
                        {
                            item.Name = record.Name;
                        }
                        item.Type = record.Type;
                        item.lastMessage = record.lastMessage;
                        item.lastTime = record.lastTime;
                        if (isUnRead)
                        {
                            item.UnReadCount = record.UnReadCount;
                        }
                        if (record.IsVisibileAt)
                        {
                            item.IsVisibileAt = true;
                        }
                        RecordList.Remove(item);
                    }
                    // The open conversation never shows unread messages.
                    if (Global.MessageHandler.CurrentAccount == item.Account)
                    {
                        item.UnReadCount = 0;
                    }
                    RecordList.Insert(0, item);
                }
                catch (Exception ex)
                {
                    Global.log.Error("add message center record failed,the reason is:" + ex.Message);
                }
            }));
        }

        public void RemoveMessageRecord(string account)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageCenterRecord item = RecordList.FirstOrDefault(r => r.Account == account);
                if (item != null)
                {
                    RecordList.Remove(item);
                }
            }));
        }

        /// <summary>
        /// 打开会话（account 或会议号），列表中没有时返回 false
        /// </summary>
        public bool ChangeChat(string account)
        {
            MessageCenterRecord item = RecordList.FirstOrDefault(r => r.Account == account || r.Account.StartsWith(account + "@"));
            if (item == null)
            {
                return false;
            }
            OpenRecord(item);
            return true;
        }

        private void OpenRecord(MessageCenterRecord item)
        {
            recordList.SelectedItem = item;
            item.UnReadCount = 0;
            Global.SQLiteClient.UpdateMessageCenterRecordUnReadCount(item.Account);
            // Service accounts (gz_...) open in their own chat, with the menu.
            if (item.Account.StartsWith("gz_"))
            {
                Global.MainPage.ChatWithBody(item.Account);
                return;
            }
            Global.MainPage.ChangeChatAccount(item.Account, item.Type == (int)MessageCenterRecord.LastMessageType.Chatroom, item.EnterCode, false, true);
        }

        /// <summary>
        /// 同事圈有新动态
        /// </summary>
        public void SetTeamUnread()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                teamGrid.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// 打开同事圈：在主页面的 webGrid 中显示，新动态一栏隐藏
        /// </summary>
        private void teamGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            teamGrid.Visibility = Visibility.Collapsed;
            Global.MainPage.webGrid.Visibility = Visibility.Visible;
            Global.MainPage.webGrid.Children.Clear();
            Global.MainPage.webGrid.Children.Add(new TeamChatPage());
        }

        /// <summary>
        /// 群视频会议人数变化：有人在会议中时标出该群
        /// </summary>
        public void UpdateConf(string confno, int count)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageCenterRecord item = RecordList.FirstOrDefault(r => r.Account.StartsWith(confno + "@"));
                if (item != null)
                {
                    item.IsVideoConf = count > 0;
                }
            }));
        }

        /// <summary>
        /// 在其它终端已读的消息从未读数中减去
        /// </summary>
        public void UpdateMessageRecordUnRead(string account, int count)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageCenterRecord item = RecordList.FirstOrDefault(r => r.Account == account);
                if (item != null)
                {
                    item.UnReadCount = Math.Max(0, item.UnReadCount - count);
                }
            }));
        }

        public void UpdateMessageRecordName(string account, string name)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageCenterRecord item = RecordList.FirstOrDefault(r => r.Account == account);
                if (item != null)
                {
                    item.Name = name;
                }
            }));
        }
    }
}
