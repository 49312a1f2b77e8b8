/*
 * A WPF chat pane that shows one conversation, single or group, and sends text, @ mentions and
 * images over XMPP. ChangeChatAccount switches the pane to another account: it reports the
 * previous conversation as viewed, resets state and starts loading members and history. The rich
 * text box drives the @ picker: TextChanged records where an "@" was typed and filters the
 * members, key-up and mouse handlers move through the list and insert a mention. Paste handling
 * turns clipboard bitmaps into inline thumbnails or image sends. SendAsyn flattens the document
 * into a message body, and every message list change goes through the dispatcher under _msgLocker.
 */
using agsXMPP.protocol.client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Text;
using System.Media;
using renrovia.MyUserControl;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Interop;
using log4net.Appender;
using agsXMPP.Xml.Dom;
using agsXMPP;
namespace renrovia
{
	public partial class ChatPage : UserControl
	{
		/// <summary>
		/// Widest a message bubble may be, kept at the list width minus 220 by
		/// contentList_SizeChanged and copied onto every message before it is shown.
		/// </summary>
		private double _msgMaxWidth;
		/// <summary>
		/// 消息列表目录字典索引
		/// </summary>
		private Dictionary<string, List<string>> _copyDic = new Dictionary<string, List<string>>();
		/// <summary>
		/// Cleared by every text change and set again at the end of each key-up, so an Enter only
		/// sends or picks a member when it did not itself change the text.
		/// </summary>
		private bool _isReturn = false;
		/// <summary>
		/// Guards every change to MessageList so queued inserts, sends and clears cannot
		/// interleave.
		/// </summary>
		private object _msgLocker = new object();
		private ObservableCollection<MessageCenterRecord> MessageCenterList = new ObservableCollection<MessageCenterRecord>();
		private List<ChatroomMemberInfo> searchMembers = null;
		private ChatroomMemberInfo cmi = null;
		private string _currentEnterCode = string.Empty;
		private ObservableCollection<MessageData> _messageList = new ObservableCollection<MessageData>();
		private List<ChatroomMemberInfo> members = null;
		private TextPointer tp1 = null;
		private TextPointer tp2 = null;
		/// <summary>
		/// Bare account of the conversation; for a group it is the room address, and single-chat
		/// addresses get the IM server appended when a message is sent.
		/// </summary>
		private string _currentAccount = string.Empty;
		private bool _isChatroom = false;
		private bool _isServiceAccount = false;
		public bool IsOwner { get; set; }
		/// <summary>
		/// Starts at -1 before any local history has been loaded.
		/// </summary>
		private int _currentHistoryIndex = -1;
		/// <summary>
		/// Number of stored messages for the conversation; LoadMore stops offering older messages
		/// once the shown count reaches it.
		/// </summary>
		long TotalCount = 0;
		bool unLoad = true;
		bool CanLoadMore = false;
		bool LoadMoreVisible = false;
		private bool _isOwner = false;
		/// <summary>
		/// 是否接收到会话消息并需要异步初始化消息记录和设置消息已读通知服务器
		/// </summary>
		private bool isNeedAsyn = false;
		/// <summary>
		/// 是否已经完成了初始化
		/// </summary>
		private bool isInited = false;
		/// <summary>
		/// 表情是否已经加载
		/// </summary>
		private bool isloadExpression = false;
		/// <summary>
		/// Always ends with the two placeholder entries added by InitMember, so member counts and
		/// Take(Count - 2) leave those two out.
		/// </summary>
		private ObservableCollection<ChatroomMemberInfo> Members = new ObservableCollection<ChatroomMemberInfo>();
		/// <summary>
		/// @的人列表
		/// </summary>
		private List<string> atDic = new List<string>();
		private bool isImg = false;
		/// <summary>
		/// 按钮添加Enter的样式标志
		/// </summary>
		private bool keyBtnCheck = false;
		private bool isQuiting = false;
		private bool flag = false;
		private ObservableCollection<SelectChatroomMember> selectMembers;
		private int index;
		private string PhotoPath = string.Empty;
		/// <summary>
		/// Builds the control and wires input handling; any failure is only logged, so the page can
		/// still be created.
		/// </summary>
		public ChatPage()
		{
			try
			{
				this.InitializeComponent();
				// Passing true as handledEventsToo delivers drag-over and drop events to these
				// handlers even after the RichTextBox has handled them itself.
				this.input.AddHandler(RichTextBox.DragOverEvent, new DragEventHandler(input_DragOver), true);
				this.input.AddHandler(RichTextBox.DropEvent, new DragEventHandler(input_Drop), true);
				DataObject.AddPastingHandler(this.input, new DataObjectPastingEventHandler(this.OnRichTextBoxPaste));

				// With the shortcut option on, a plain Enter sends, so the box must not take
				// returns itself; with it off, returns become line breaks and Ctrl+Enter sends.
				this.input.AcceptsReturn = !Global.Shortcuts;
				this.input.TextChanged += new System.Windows.Controls.TextChangedEventHandler(input_TextChanged);
				this.contentList.SizeChanged += new SizeChangedEventHandler(contentList_SizeChanged);

			}
			catch (Exception ex)
			{

				Global.log.Error("init chatpage component failed,the reason is:" + ex.Message);
			}
		}

		void contentList_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// For example, a list 800 px wide gives bubbles at most 580 px wide.
			this._msgMaxWidth = contentList.ActualWidth - 220;
			foreach (var qb in MessageList)
			{
				qb.MaxWidth = this._msgMaxWidth;
			}
		}

		~ChatPage()
		{
			GC.Collect();
		}

		private void TextBlock_MouseDown_1(object sender, MouseButtonEventArgs e)
		{
			// Clicking the "load more" text loads ten older stored messages and hides the loading
			// hint.
			unLoad = false;
			LoadMore();
			loadingGrid.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// While the @ picker is open, the arrow keys move the selection and Enter inserts the
		/// chosen member. Otherwise Enter handling follows Global.Shortcuts: when it is off,
		/// Ctrl+Enter sends; when it is on, Ctrl+Enter inserts a paragraph break and a plain Enter
		/// sends.
		/// </summary>
		private void input_KeyUp_1(object sender, KeyEventArgs e)
		{
			bool isSend = send.IsEnabled;
			if (atPopup.IsOpen)
			{
				try
				{
					// An empty picker list ignores every key.
					if (atmembers.Items.Count < 1)
					{
						return;
					}
					if (e.Key == Key.Up)
					{
						PressUp();
					}
					else if (e.Key == Key.Down)
					{
						PressDown();
					}
					else if (e.Key == Key.Enter && this._isReturn)
					{
						PressEnter();
					}
				}
				catch (Exception ex)
				{

					Global.log.Error("input_KeyUp_1异常：" + ex.Message);
				}

			}
			else
			{
				if (!Global.Shortcuts)
				{
					if (isSend && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Enter)
					{
						send_Click(null, null);
					}

				}
				else
				{
					if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Enter)
					{
						// The break lands before the caret, so the caret is moved one insertion
						// position forward to sit after it.
						input.CaretPosition.InsertParagraphBreak();
						var tp = input.CaretPosition;
						tp = tp.GetNextInsertionPosition(LogicalDirection.Forward);
						if (tp != null)
						{
							input.CaretPosition = tp;
						}
					}
					else if (e.Key == Key.Enter)
					{
						// isSend is the send button's enabled state, read at the start of the
						// handler.
						if (isSend && this._isReturn)
						{
							send_Click(null, null);
						}

					}
				}
			}


			this._isReturn = true;
		}

		/// <summary>
		/// at选择上键入
		/// </summary>
		private void PressUp()
		{
			// Moves the picker selection up and wraps: with no selection or the first item
			// selected, the last item is chosen. For example, with 4 items, index 0 becomes 3 and
			// index 2 becomes 1.
			cmi = new ChatroomMemberInfo();
			int index = atmembers.SelectedIndex;

			if (index == -1)
			{
				atmembers.SelectedItem = atmembers.Items[atmembers.Items.Count - 1];
			}
			else
			{
				if (index == 0)
				{
					atmembers.SelectedItem = atmembers.Items[atmembers.Items.Count - 1];
					index = atmembers.Items.Count;
				}
				atmembers.SelectedItem = atmembers.Items[index - 1];
			}
			cmi = (ChatroomMemberInfo)atmembers.SelectedItem;
		}

		/// <summary>
		/// at选择下键入
		/// </summary>
		private void PressDown()
		{
			// Moves the picker selection down and wraps: with no selection or the last item
			// selected, the first item is chosen.
			cmi = new ChatroomMemberInfo();

			int index = atmembers.SelectedIndex;
			if (index == -1)
			{
				atmembers.SelectedItem = atmembers.Items[0];
			}
			else if (index == atmembers.Items.Count - 1)
			{
				atmembers.SelectedItem = atmembers.Items[0];
			}
			else
			{
				atmembers.SelectedItem = atmembers.Items[index + 1];
			}
			cmi = (ChatroomMemberInfo)atmembers.SelectedItem;
		}

		/// <summary>
		/// at选择中，点击回车键
		/// </summary>
		private void PressEnter()
		{
			// Replaces everything from the stored "@" position (tp1) to the caret with a mention
			// block for cmi, then clears tp1 to leave @ mode. The typed text is removed even when
			// cmi is null.
			tp2 = input.CaretPosition;
			atPopup.IsOpen = false;
			input.Selection.Select(tp1, tp2);
			input.Selection.Text = "";//选中@符号和想要删除的
			if (cmi != null)
			{
				string name = cmi.Nick;
				if (!string.IsNullOrEmpty(cmi.NoteId))
				{
					// A member with a NoteId is shown as "Nick(NoteId)".
					name += "(" + cmi.NoteId + ")";
				}
				string mobile = cmi.Mobile;
				ReplaceAt(name, mobile);
				// A whitespace character after the inserted mention is stepped over, so typing
				// continues after it.
				if (input.CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward) != null)
				{
					var tp = input.CaretPosition;
					var tr = new TextRange(input.CaretPosition, input.CaretPosition.GetNextInsertionPosition(LogicalDirection.Forward));
					var s = tr.Text.Trim();
					if (string.IsNullOrEmpty(s))
					{
						tp = tp.GetNextInsertionPosition(LogicalDirection.Forward);
						if (tp != null)
						{
							input.CaretPosition = tp;
						}
					}
				}
			}
			// With tp1 null, later text changes no longer search the member list.
			tp1 = null;
		}

		/// <summary>
		/// Watches the first change in each edit. A freshly typed "@" records its position and
		/// opens the picker in group chats. While that position is held, the text from it to the
		/// caret filters the member list.
		/// </summary>
		private void input_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{

			try
			{
				this._isReturn = false;
				// A snapshot is taken so the search works on a fixed copy while Members may be
				// refilled by the background member loader.
				members = new List<ChatroomMemberInfo>(Members.ToList());
				List<TextChange> changes = e.Changes.ToList();
				TextChange tc = changes[0];
				if (tc.AddedLength > 0)
				{
					TextRange s1 = new TextRange(input.CaretPosition.GetNextInsertionPosition(LogicalDirection.Backward), input.CaretPosition);
					string text = s1.Text;
					if (text == "@")
					{
						// tp1 points just before the "@", so the range tp1..caret always starts
						// with the "@" while it is still there.
						tp1 = input.CaretPosition.GetNextInsertionPosition(LogicalDirection.Backward);
						tp2 = input.CaretPosition;
						if (IsChatroom)
						{
							InitPopupLocation(tc);
						}
						return;
					}
				}
				if (tp1 != null)
				{
					// A caret at the document start means the "@" was deleted, so the picker is
					// closed.
					if (input.CaretPosition.GetNextInsertionPosition(LogicalDirection.Backward) == null)
					{
						InitAtlist();
						return;
					}
					tp2 = input.CaretPosition;
					TextRange ss = new TextRange(tp1, tp2);
					string allsearch = ss.Text;

					if (string.IsNullOrEmpty(allsearch))
					{
						atPopup.IsOpen = false;
						atmembers.ItemsSource = null;
						return;
					}
					QueryAtTarget(allsearch);

				}
			}
			catch (Exception ex)
			{

				Global.log.Error("input_TextChanged异常:" + ex.Message);
			}
		}

		/// <summary>
		/// 初始化@列表
		/// </summary>
		private void InitAtlist()
		{
			atPopup.IsOpen = false;
			searchMembers = null;
		}

		/// <summary>
		/// Opens the picker 20 px below and 10 px right of the caret with the default list and the
		/// first entry preselected.
		/// </summary>
		private void InitPopupLocation(TextChange tc)
		{
			atPopup.IsOpen = false;
			searchMembers = new List<ChatroomMemberInfo>();

			Rect position = input.CaretPosition.GetCharacterRect(LogicalDirection.Forward);
			double x = position.X;
			double y = position.Y;

			atPopup.VerticalOffset = y + 20;
			atPopup.HorizontalOffset = x + 10;
			Thread.Sleep(300);
			atmembers.ItemsSource = null;
			// More than eight entries shows the first six; otherwise every entry but the last two
			// placeholders is shown. For example, 5 entries show 3 members.
			atmembers.ItemsSource = Members.Count > 8 ? Members.Take(6) : Members.Take(Members.Count - 2);
			atmembers.SelectedIndex = 0;
			cmi = (ChatroomMemberInfo)atmembers.Items[0];
			atPopup.IsOpen = true;
		}

		/// <summary>
		/// Filters the members by the text after the "@": NoteId matches, compared in lower case,
		/// come first, and Nick matches are used only when no NoteId matches. A bare "@" shows the
		/// default list; text that no longer starts with "@" ends @ mode.
		/// </summary>
		private void QueryAtTarget(string allsearch)
		{

			{
				string searchContent = string.Empty;
				if (allsearch.StartsWith("@"))
				{
					searchContent = allsearch.Substring(1, allsearch.Length - 1);
				}
				if (allsearch.StartsWith("@"))
				{
					if (!string.IsNullOrEmpty(searchContent))
					{
						// Only NoteId is lower-cased, so a search containing capitals never
						// matches through NoteId.
						searchMembers = members.Where(d => !string.IsNullOrEmpty(d.NoteId) && d.NoteId.ToLower().Contains(searchContent)).ToList();
						if (searchMembers.Count < 1)
						{
							searchMembers = members.Where(d => !string.IsNullOrEmpty(d.Nick) && d.Nick.Contains(searchContent)).ToList();
						}
					}
					else
					{

						atmembers.ItemsSource = null;
						searchMembers = new List<ChatroomMemberInfo>();
						atmembers.ItemsSource = Members.Count > 8 ? Members.Take(6) : Members.Take(Members.Count - 2);
						atmembers.SelectedIndex = 0;
						cmi = (ChatroomMemberInfo)atmembers.Items[0];
					}
				}
				else
				{
					InitAtlist();
					return;
				}
			}


			if (searchMembers.Count > 0)
			{
				atPopup.IsOpen = true;
				atmembers.ItemsSource = null;
				// Results are capped like the default list: more than eight shows six, otherwise
				// all are shown.
				atmembers.ItemsSource = searchMembers.Count > 8 ? searchMembers.Take(6) : searchMembers.Take(searchMembers.Count);
				atmembers.SelectedIndex = 0;
				cmi = (ChatroomMemberInfo)atmembers.Items[0];
				return;
			}

			// With no matches the popup closes, but tp1 stays set, so further typing keeps
			// searching.
			atPopup.IsOpen = false;
		}

		private void panel_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// A click on a picker row takes that row's member and inserts it the same way
				// Enter does.
				cmi = (ChatroomMemberInfo)((FrameworkElement)sender).DataContext;

				if (cmi != null)
				{
					PressEnter();
				}
				// Marking the return as handled lets the next Enter send instead of being
				// swallowed.
				this._isReturn = true;
				input.Focus();
			}
			catch (Exception ex)
			{

				Global.log.Error("@选择人：" + ex.Message);
			}
		}

		private void atPopup_Closed(object sender, EventArgs e)
		{
			searchMembers = null;
			// Restores the line-break behaviour that atPopup_Opened turned off, but only in the
			// mode where returns are wanted.
			if (!Global.Shortcuts)
			{
				input.AcceptsReturn = true;
			}
		}

		private void atPopup_Opened(object sender, EventArgs e)
		{
			// While the picker is open, Enter must choose a member, not insert a line.
			input.AcceptsReturn = false;
			if (searchMembers == null)
			{
				searchMembers = new List<ChatroomMemberInfo>();
			}
		}

		/// <summary>
		/// Inserts the mention as a blue TextBlock at the selection start. Its Tag carries the
		/// member's mobile, which SendAsyn collects into atDic when the message is sent.
		/// </summary>
		private void ReplaceAt(string name, string mobile)
		{
			//InlineUIContainer关键部分，用于向RichTextBox添加组件。   
			new InlineUIContainer(new TextBlock()
			{
				Text = "@" + name,
				FontSize = 14,
				Height = 25,
				Foreground = System.Windows.Media.Brushes.Blue,
				Tag = mobile,
				VerticalAlignment = System.Windows.VerticalAlignment.Bottom,
				Margin = new Thickness(0, 0, 0, -5)
			}, this.input.Selection.Start);
		}

		/// <summary>  
		/// 插入剪贴板图片  
		/// </summary>  
		private void CopyImage()
		{
			// Inserts the app's last clipped image as a thumbnail whose Tag is its BigImagePath,
			// and registers its URLs in _copyDic so sending refers to the uploaded copy.
			PhotoPath = string.Empty;
			System.Windows.Controls.Image image = new System.Windows.Controls.Image();

			BitmapImage bmi = Global.InitImage(Global.CurClipImage.SmallImagePath);
			;
			image.Source = bmi;
			// Each side is capped at 100 px on its own, so a 300x50 image is shown at 100x50 and
			// the aspect ratio is not kept.
			image.Width = bmi.PixelWidth > 100 ? 100 : bmi.PixelWidth;
			image.Height = bmi.PixelHeight > 100 ? 100 : bmi.PixelHeight;
			image.Tag = Global.CurClipImage.BigImagePath;
			image.MouseLeftButtonDown += new MouseButtonEventHandler(img_MouseLeftButtonDown);


			new InlineUIContainer(image, input.Selection.Start);
			TextPointer tp = this.input.CaretPosition;
			tp = tp.DocumentEnd;
			input.CaretPosition = tp;
			if (!_copyDic.ContainsKey(Global.CurClipImage.BigImagePath))
			{
				_copyDic.Add(Global.CurClipImage.BigImagePath, new List<string>() { Global.CurClipImage.SmallImageUrl, Global.CurClipImage.BigImageUrl });
			}
		}

		/// <summary>
		/// 发送图片，文件，Enter
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnRichTextBoxPaste(object sender, DataObjectPastingEventArgs e)
		{
			// 如果剪贴板上的数据是图片 
			if (e.SourceDataObject.GetDataPresent(DataFormats.Bitmap))
			{
				// A bitmap that comes with a file list is treated as a file paste, and only the
				// first file is sent as an image.
				if (e.SourceDataObject.GetDataPresent(DataFormats.FileDrop))//判断是否文件粘贴
				{
					string[] files = (string[])e.SourceDataObject.GetData(DataFormats.FileDrop);
					string file = files[0];
					if (!string.IsNullOrEmpty(file))
					{
						SendImg(file);
					}
					e.CancelCommand();
					return;
				}
				if (Global.CurClipImage.ImageObject != null)
				{
					// When the clipboard still holds the image object this app last placed there,
					// the already uploaded copy is reused instead of saving a new file.
					bool isCurrent = Clipboard.IsCurrent(Global.CurClipImage.ImageObject);
					if (isCurrent)
					{
						CopyImage();
						e.CancelCommand();
						return;
					}
				}

				//本地的截图
				IDataObject iData = Clipboard.GetDataObject();
				System.Drawing.Image image = (System.Drawing.Image)iData.GetData(typeof(System.Drawing.Bitmap));
				string rootPath = Global.ResourceDir + "ImageCach";
				string fileName = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
				string savePath = rootPath;
				savePath += "\\";
				savePath += fileName;
				savePath += ".bmp";
				savePath.Replace('\\', '/');
				image.Save(savePath, System.Drawing.Imaging.ImageFormat.Png);
				image = null;
				SendImg(savePath);
				e.CancelCommand();
				return;
			}
			//如果剪贴板上的数据是文本数据
			else if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText))
			{
				object ss = e.SourceDataObject.GetData(DataFormats.UnicodeText);


				// In send-on-Enter mode, multi-line text is appended line by line at the end of
				// the document and the caret is moved to the end, instead of being pasted at the
				// caret.
				if (Global.Shortcuts)
				{

					var text = ss.ToString();
					if (text.Contains("\r\n") || text.Contains("\n"))
					{
						var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
						for (int i = 0; i < lines.Length; i++)
						{
							var item = lines[i];
							input.AppendText(item);
							if (i != lines.Length - 1)
							{
								input.AppendText(Environment.NewLine);
							}
						}
						var tp = this.input.CaretPosition;
						tp = tp.DocumentEnd;
						input.CaretPosition = tp;
						e.CancelCommand();
						return;
					}

				}
				// Other text is pasted as plain Unicode only, which drops any formatting from the
				// source.
				DataObject plainTextData = new DataObject();
				plainTextData.SetData(DataFormats.UnicodeText, ss);
				e.DataObject = plainTextData;
				return;

			}
			else
			{
				// Clipboard content that is neither a bitmap nor text is refused.
				e.CancelCommand();
			}
		}

		/// <summary>
		/// 当前聊天的编码
		/// </summary>
		public string CurrentEnterCode
		{
			get { return _currentEnterCode; }
			set { _currentEnterCode = value; }
		}

		public string CurrentAccount
		{
			get { return _currentAccount; }
			set { _currentAccount = value; }
		}

		/// <summary>
		/// 群聊真；单聊假
		/// </summary>
		public bool IsChatroom
		{
			get { return _isChatroom; }
			set { _isChatroom = value; }
		}

		public bool IsServiceAccount
		{
			get { return _isServiceAccount; }
			set { _isServiceAccount = value; }
		}

		public ObservableCollection<MessageData> MessageList
		{
			get { return _messageList; }
			set { _messageList = value; }
		}

		/// <summary>
		/// 当前加载的是由客户端自己本地存储的历史记录的游标
		/// </summary>
		public int CurrentHistoryIndex
		{
			get { return _currentHistoryIndex; }
			set { _currentHistoryIndex = value; }
		}


		/// <summary>
		/// "view" menu entries open their URL in the main page's browser. "click" entries send the
		/// public account and menu key to the server as an extended text message. Other types do
		/// nothing, and errors are ignored.
		/// </summary>
		private void MenuClicked(object sender, PublicMenuInfo menuInfo)
		{
			try
			{
				if (menuInfo.type.ToLower() == "view")
				{
					Global.MainPage.ShowWebBrower(menuInfo.url);
					return;
				}
				if (menuInfo.type.ToLower() == "click")
				{
					string message = "m1_extend_msg@@@cymera-quadatec@@@v1.0|||type=12|||pubaccount=" + CurrentAccount + "|||key=" + menuInfo.key;
					string id = GenerateUUid();
					SendXmppMessage(id, message, null);

				}
			}
			catch (Exception ex)
			{

			}
		}

		/// <summary>
		/// 转换聊天对象
		/// </summary>
		/// <param name="account"></param>
		/// <param name="isChatroom"></param> 
		public void ChangeChatAccount(string account, bool isChatroom, string entercode = "", bool isAdmin = false)
		{
			// The report for the previous conversation has to run before CurrentAccount and
			// IsChatroom are overwritten below, because it reads them.
			try
			{
				//发送上一个对象的单据已读撤回状态刷新命令和消息已读命令

				if (isNeedAsyn)
				{
					string jid = CurrentAccount;
					// Only the part before "@" is kept, then prefixed "groupchat#" or "chat#" by
					// conversation type.
					if (jid.IndexOf("@") > 0)
					{
						jid = jid.Substring(0, jid.IndexOf("@"));
					}
					if (IsChatroom)
					{
						jid = "groupchat#" + jid;
					}
					else
					{
						jid = "chat#" + jid;
					}
					Global.HttpClient.ReuqestReportViewMessage(Global.CurrentUserName, jid);
				}

				//重置一些标志位
				isInited = false;
				isNeedAsyn = false;
				IsServiceAccount = false;
				contentList.ItemsSource = MessageList;
				IsOwner = false;
				chatroomPopup.StaysOpen = false;
				IsVisibileAtInfo(account, isChatroom);
				UpdateMessageCenterRecord(account);
				//初始化当前窗口的所属群标识和类型
				IsChatroom = isChatroom;
				//清空列表
				MessageList.Clear();
				// The member list is reset to its two placeholders before the new account is set
				// and the members are loaded on a pool thread.
				InitMember();
				CurrentAccount = account;

				CurrentEnterCode = entercode;
				if (IsChatroom)
				{
					Task.Run(() => LoadChatroomMembers());
				}
				LoadPersonalInfo(CurrentAccount);
				//1.加载历史消息
				this.LoadHistoryMessage(5);
				// The grid sizes are reset through the dispatcher, so they are applied after the
				// current work on the UI thread.
				this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
						 {
							 shiftGrid.Width = 0;
							 serviceAccountGrid.Height = 0;
						 }));
			}
			catch (Exception ex)
			{

				Global.log.Error("ChangeChatAccount异常：" + ex.Message);
			}
		}

		/// <summary>
		/// 更新消息中心记录
		/// </summary>
		/// <param name="account"></param>
		public async Task<bool> UpdateMessageCenterRecord(string account)
		{
			// Opening a conversation marks it read in the store and in the message centre.
			Global.SQLiteClient.UpdateMessageCenterRecordUnReadCount(account);
			// The message centre page may not exist yet, in which case only the store is updated.
			MessageCenterRecord item = Global.MessageCenterPage == null ? null : Global.MessageCenterPage.RecordList.FirstOrDefault(r => r.Account == account);
			if (item != null)
			{
				item.UnReadCount = 0;
			}
			return true;
		}

		/// <summary>
		/// 点击头像或名称：群显示群详情，单聊显示聊天记录下载
		/// </summary>
		private void header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Group chats open the room detail popup, single chats open the personal detail popup,
			// and service accounts open nothing.
			if (IsChatroom)
			{
				chatRoomPopupGrid.Children.Clear();
				chatroomPopup.IsOpen = true;
				// Until the members are loaded, LoadChatroomMembers builds the detail when it
				// finds the popup open.
				if (Members.Count > 2)
				{
					var popup = new ChatroomDetail();
					popup.Init(name.Text, IsOwner, Members, this);
					chatRoomPopupGrid.Children.Add(popup);
					tb_Chatroomload.Visibility = Visibility.Collapsed;
				}
				else
				{
					tb_Chatroomload.Visibility = Visibility.Visible;
				}
			}
			else if (!IsServiceAccount)
			{
				detailPopup.IsOpen = true;
			}
		}

		public string GenerateUUid()
		{
			return Guid.NewGuid().ToString();
		}

		private void scrolltoEnd()
		{
			// Background priority lets pending inserts and layout finish first, so the last item
			// really is at the bottom.
			this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
			{
				if (MessageList.Count > 0)
				{
					contentList.ScrollIntoView(MessageList[MessageList.Count - 1]);
				}
			}), DispatcherPriority.Background);
		}

		/// <summary>
		/// 群成员列表只留添加、删除两项（总在最后）
		/// </summary>
		private void InitMember()
		{
			// Resets the list to the add and remove placeholders, which the picker and the member
			// count checks rely on.
			Members.Clear();
			Members.Add(new ChatroomMemberInfo() { UserJID = "@Add", Mobile = "@Add", Nick = "" });
			Members.Add(new ChatroomMemberInfo() { UserJID = "@Remove", Mobile = "@Remove", Nick = "" });
		}

		/// <summary>
		/// 有人@我的提示：只在群里，且消息中心记录标有@时显示
		/// </summary>
		private void IsVisibileAtInfo(string account, bool isRoom)
		{
			// The hint is hidden by default; when it is shown, the record's flag is cleared so it
			// appears only once.
			atGrid.Visibility = Visibility.Collapsed;
			if (isRoom && Global.MessageCenterPage != null)
			{
				MessageCenterRecord record = Global.MessageCenterPage.RecordList.FirstOrDefault(r => r.Account == account);
				if (record != null && record.IsVisibileAt)
				{
					record.IsVisibileAt = false;
					atGrid.Visibility = Visibility.Visible;
				}
			}
		}

		private void InitHeader()
		{
			LoadPersonalInfo(CurrentAccount);
		}

		/// <summary>
		/// 当前是否正在该会议中
		/// </summary>
		private bool IsConfCalling(string account)
		{
			// Only the part before "@" is compared with the main page's CurrentConfnumber, and
			// only when CurretnConfno is not empty.
			string confno = account;
			if (confno.IndexOf("@") >= 0)
			{
				confno = confno.Substring(0, confno.IndexOf("@"));
			}
			return !string.IsNullOrEmpty(Global.MainPage.CurretnConfno) && Global.MainPage.CurrentConfnumber == confno;
		}

		private void LoadMemberAvater(ChatroomMemberInfo member)
		{
			// The avatar is looked up by the part of the JID before "@".
			string uid = member.UserJID;
			if (!string.IsNullOrEmpty(uid) && uid.IndexOf("@") > 0)
			{
				uid = uid.Substring(0, uid.IndexOf("@"));
			}
			member.AvaterSource = Global.AvaterManager.GetAvaterImage(uid);
		}

		public void UnInit()
		{
			MessageList.Clear();
			Members.Clear();
			_copyDic.Clear();
		}

		public void cleanupBtn_Clicked_1(object sender, RoutedEventArgs e)
		{
			chatroomPopup.IsOpen = false;
			ClearMessages();
		}

		private async Task ClearMessages()
		{
			// Stored records are deleted first; the visible list is emptied afterwards under the
			// lock.
			await Global.SQLiteClient.ClearMessageRecord(CurrentAccount);
			lock (_msgLocker)
			{
				MessageList.Clear();
			}
			loadingGrid.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// 群被（重新）加入后刷新群界面
		/// </summary>
		public void SetChatroomUI(bool isAdmin)
		{
			// IsOwner is set at once, while the UI changes run on the page's dispatcher.
			IsOwner = isAdmin;
			// Called from the message handler's thread: the page is touched on its own.
			this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
			{
				this.IsEnabled = true;
				InitHeader();
			}));
		}

		/// <summary>
		/// 重新加载群成员
		/// </summary>
		public void ModifyMembers()
		{
			InitMember();
			Task.Run(() => LoadChatroomMembers());
		}

		public async Task<bool> UpdateHasReadStatus(string time)
		{
			return await UpdateMsgReadStatus(time);
		}

		public void UpdateUrgeSendedStatus(string id, MessageData.UrgeReadStatus status)
		{
			this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
			{
				// The lookup runs on the UI thread under the lock, so it sees the list after any
				// queued inserts before it.
				lock (_msgLocker)
				{
					MessageData data = MessageList.FirstOrDefault(d => d.ID == id);
					if (data != null)
					{
						data.UrgeStatus = status;
					}
				}
			}));
		}

		/// <summary>
		/// 插入一条消息（收到的或历史的），按时间排序
		/// </summary>
		public void InsertMessage(MessageData data, bool isHistory = false)
		{
			// Account and chat type are stamped before queuing, while the values still describe
			// the conversation that received the message.
			data.CurAccount = this.CurrentAccount;
			data.IsChatroom = this.IsChatroom;
			this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
			{
				lock (_msgLocker)
				{
					// A message whose ID is already shown is dropped, so repeated deliveries or
					// overlapping history loads do not appear twice.
					if (MessageList.FirstOrDefault(d => d.ID != null && d.ID == data.ID) != null)
					{
						return;
					}
					// Live messages keep at most 30 entries by dropping the oldest; history
					// inserts may grow the list past that.
					if (!isHistory && MessageList.Count >= 30)
					{
						MessageList.RemoveAt(0);
					}
					data.MaxWidth = _msgMaxWidth;
					DateTime senderTime;
					// Insertion sort from the end: with times 10:00, 10:05, 10:10 and a new 10:03,
					// i steps from 3 to 1 and the message lands after 10:00. An unparsable time
					// stops the walk, and a message with no parsable time goes last.
					int i = MessageList.Count;
					if (DateTime.TryParse(data.SenderTime, out senderTime))
					{
						DateTime time;
						while (i > 0 && DateTime.TryParse(MessageList[i - 1].SenderTime, out time) && time > senderTime)
						{
							i--;
						}
					}
					MessageList.Insert(i, data);
				}
				if (!isHistory)
				{
					// Records that the open conversation got new messages, so ChangeChatAccount
					// reports it as viewed when the user leaves.
					isNeedAsyn = true;
					scrolltoEnd();
				}
			}));
		}

		/// <summary>
		/// 加载更早的10条本地消息
		/// </summary>
		private async Task LoadMore()
		{
			try
			{
				// The offset is the number of messages already shown, so each call fetches the
				// next ten older ones.
				List<MessageData> list = await Global.SQLiteClient.GetMessageRecord(CurrentAccount, MessageList.Count, 10);
				if (list != null)
				{
					foreach (MessageData data in list)
					{
						InsertMessage(data, true);
					}
				}
				// InsertMessage only queues its inserts on the dispatcher, so the fetched count is
				// added to the current one. For example, 20 shown, 10 fetched and a total of 28
				// ends further loading.
				if (list == null || MessageList.Count + list.Count >= TotalCount)
				{
					CanLoadMore = false;
					loadingGrid.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				Global.log.Error("LoadMore异常：" + ex.Message);
			}
		}

		/// <summary>
		/// 发送输入框中的文字（含@和复制的图片），截图、粘贴或拖入的图片随后各自作为图片发送
		/// </summary>
		private void SendAsyn()
		{
			// Walks the document's paragraphs and joins them with "\n". Text runs and line breaks
			// are copied, mention blocks add their text and mobile, copied images add their URL
			// pair, and any other image is queued to be sent as a separate picture.
			try
			{
				atDic.Clear();
				List<string> photos = new List<string>();
				StringBuilder sb = new StringBuilder();
				foreach (Block block in input.Document.Blocks)
				{
					Paragraph p = block as Paragraph;
					if (p == null)
					{
						continue;
					}
					if (sb.Length > 0)
					{
						sb.Append("\n");
					}
					foreach (Inline inline in p.Inlines)
					{
						if (inline is Run)
						{
							sb.Append(((Run)inline).Text);
						}
						else if (inline is LineBreak)
						{
							sb.Append("\n");
						}
						else if (inline is InlineUIContainer)
						{
							UIElement child = ((InlineUIContainer)inline).Child;
							if (child is TextBlock)
							{
								TextBlock atBlock = (TextBlock)child;
								sb.Append(atBlock.Text);
								if (atBlock.Tag != null && !atDic.Contains(atBlock.Tag.ToString()))
								{
									atDic.Add(atBlock.Tag.ToString());
								}
							}
							else if (child is System.Windows.Controls.Image)
							{
								// A copied picture goes as [big$small]; NormalTextUIControl shows it.
								string key = ((System.Windows.Controls.Image)child).Tag.ToString();
								if (_copyDic.ContainsKey(key))
								{
									// Written as [BigImageUrl$SmallImageUrl], matching the index
									// order stored by CopyImage.
									sb.Append("[" + _copyDic[key][1] + "$" + _copyDic[key][0] + "]");
								}
								else
								{
									photos.Add(key);
								}
							}
						}
					}
				}
				string content = sb.ToString();
				// With no text, only the queued images are sent and the box is left as it is.
				if (string.IsNullOrEmpty(content.Trim()))
				{
					photos.ForEach(SendPhoto);
					return;
				}
				this.input.Document.Blocks.Clear();
				string at = atDic.Count > 0 ? string.Join(",", atDic) : null;

				MessageData data = new MessageData();
				data.Direction = MessageData.SendDirection.Outing;
				data.ID = GenerateUUid();
				data.MessageContent = content;
				data.MessageType = MessageData.ClientMessageType.NormalText;
				data.SendAccount = CurrentAccount;
				data.MemberAccount = Global.CurrentUserName;
				data.CurAccount = CurrentAccount;
				data.SenderName = Global.CurrentNickName;
				data.SenderTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				data.Status = MessageData.SendStatus.Unknown;
				data.IsChatroom = IsChatroom;
				// Group messages are marked received at once; single-chat messages start as
				// Unknown.
				if (IsChatroom)
				{
					data.Status = MessageData.SendStatus.HasReceived;
				}
				data.StatusDescribe = "";
				data.QuadatecAt = at;

				// The conversation's message centre row and the stored message are written before
				// the message is shown and sent.
				MessageCenterRecord record = new MessageCenterRecord();
				record.Account = this.CurrentAccount;
				record.Name = this.name.Text;
				record.lastMessage = Global.GetContent(content);
				record.lastTime = data.SenderTime;
				record.Type = IsChatroom ? 1 : 0;
				record.UnReadCount = 0;
				Global.SQLiteClient.UpdateMessageCenter(record, false);
				if (Global.MessageCenterPage != null)
				{
					Global.MessageCenterPage.AddNewMessageRecord(record);
				}
				Global.SQLiteClient.AddMessageRecord(CurrentAccount, data);

				lock (_msgLocker)
				{
					// The same 30-message cap as live inserts in InsertMessage.
					if (MessageList.Count >= 30)
					{
						MessageList.RemoveAt(0);
					}
					data.MaxWidth = _msgMaxWidth;
					MessageList.Add(data);
				}
				scrolltoEnd();
				SendXmppMessage(data.ID, content, at);
				// Images go after the text message, each through SendPhoto.
				photos.ForEach(SendPhoto);
			}
			catch (Exception ex)
			{
				Global.log.Error("SendAsyn异常：" + ex.Message);
			}
		}

		/// <summary>
		/// 上传完图片、文件后发送消息
		/// </summary>
		public void SendMessage(string id, string body)
		{
			// The row held the local path until now; it keeps the sent body, so a reopened chat
			// shows the uploaded file instead of uploading it again.
			MessageData data = MessageList.FirstOrDefault(d => d.ID == id);
			if (data != null)
			{
				data.MessageContent = body;
				Global.SQLiteClient.updateMessageRecord(CurrentAccount, data, false, true);
			}
			// The message keeps its original id, so the sent body and the stored row share it.
			SendXmppMessage(id, body, null);
		}

		/// <summary>
		/// 重发（同一ID）
		/// </summary>
		public void RetrySend(string id, string content, string at)
		{
			// Sends again with the same id and mentions without adding a new row.
			SendXmppMessage(id, content, at);
		}

		private void SendXmppMessage(string id, string body, string at)
		{
			// Builds the stanza for the current conversation. Group chats send from the room JID
			// with a resource of user name and ResourceKey, while single chats use user@server
			// addresses. A device-type extension is always added, and an at extension is added
			// only when members were mentioned.
			agsXMPP.protocol.client.Message msg = new agsXMPP.protocol.client.Message();
			msg.Id = id;
			if (IsChatroom)
			{
				msg.From = new Jid(CurrentAccount + "/" + Global.CurrentUserName + "_" + Global.ResourceKey);
				msg.To = new Jid(CurrentAccount);
				msg.Type = MessageType.groupchat;
			}
			else
			{
				msg.From = new Jid(Global.CurrentUserName + "@" + Global.XMPPClient.IM_Server);
				msg.To = new Jid(CurrentAccount + "@" + Global.XMPPClient.IM_Server);
				msg.Type = MessageType.chat;
			}
			msg.Body = body;
			agsXMPP.Xml.Dom.Element devicetype = new agsXMPP.Xml.Dom.Element("x", "", "jabber:x:quadatec_devicetype");
			devicetype.SetAttribute("value", "2");
			msg.AddChild(devicetype);
			if (!string.IsNullOrEmpty(at))
			{
				agsXMPP.Xml.Dom.Element atElement = new agsXMPP.Xml.Dom.Element("x", "", "jabber:x:quadatec_at");
				atElement.SetAttribute("value", at);
				msg.AddChild(atElement);
			}
			Global.XMPPClient.SendMessage(msg);
		}

	}
}
