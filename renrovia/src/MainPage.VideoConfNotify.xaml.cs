/*
 * Handles the main page's video-conference events. It answers change-video invitations and
 * replies, keeps the displayed member list in step with a server update, and changes the
 * conference mode. It also clears a chat room's stored records and briefly shows a share popup. UI
 * changes are queued on the page Dispatcher with BeginInvoke. VideoConfUpdate and SetMode both
 * reduce CurretnConfno to a bare number by cutting at the first "@" and keeping what follows the
 * last "*".
 */
using agsXMPP;
using agsXMPP.protocol.client;
using ICSharpCode.SharpZipLib.Zip;
using LogLib;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using YXRemoteAssistServer;

namespace renrovia
{
    public partial class MainPage : Page, IComponentConnector, IStyleConnector
    {
        public enum PageType
        {
            Contact,
            MessageCenter,
            APP,
            Config,
            DialPanel
        }

		/// <summary>
		/// The switch runs later on the UI thread, so the returned task completes once it is
		/// queued, and the catch covers only the queuing. Flags not listed here are ignored.
		/// </summary>
		public async Task ChangeVideoNotify(string confno, MyHttpClient.ChangeVideoFlag flag, string from, string message, string time)
		{
			try
			{
				this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
				{
					switch (flag)
					{
						// An invite is accepted straight away by replying Accept to the sender.
						// The invite window reference is then dropped, its timer stopped and the
						// timeout flag cleared.
						case MyHttpClient.ChangeVideoFlag.Invite:
							Global.HttpClient.RequestChangeVideo(confno, Global.CurrentUserName, from, MyHttpClient.ChangeVideoFlag.Accept);
							this.inviteNotifyWindow = null;
							this.inviteNotifyTimer.Stop();
							this.isInviteTimeOut = false;
							break;
						// Closes any open box before showing the accepting member's shared video.
						case MyHttpClient.ChangeVideoFlag.Accept:
							if (this.box != null)
							{
								this.box.Close(true);
								this.box = null;
							}
							this.ShareMemberVideo(confno, from);
							break;
						// All four negative outcomes close any open box and post the message as a
						// system status line in the current chat page.
						case MyHttpClient.ChangeVideoFlag.CancelInvite:
						case MyHttpClient.ChangeVideoFlag.Reject:
						case MyHttpClient.ChangeVideoFlag.NotSurport:
						case MyHttpClient.ChangeVideoFlag.NoAnswer:
							if (this.box != null)
							{
								this.box.Close(true);
								this.box = null;
							}
							Global.CurChatPage.ShowSystemStatus(confno, message, time, MessageData.SendDirection.Incoming);
							break;
					}
				}), new object[0]);
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Clears stored messages, then removes the chat room, then deletes the message-center
		/// entry, and finally updates whichever of the two pages exist.
		/// </summary>
		private async void ClearChatroomRecord(string roomjid)
		{
			await Global.SQLiteClient.ClearMessageRecord(roomjid);
			await Global.SQLiteClient.RemoveChatroom(roomjid);
			Global.SQLiteClient.DeleteMessageCenterRecord(roomjid);
			if (Global.ContactPage != null)
			{
				Global.ContactPage.RemoveChatroom(roomjid);
			}
			if (Global.MessageCenterPage != null)
			{
				Global.MessageCenterPage.RemoveMessageRecord(roomjid);
			}
		}
		public async Task VideoConfUpdate(MyHttpClient.VideoConf conf)
		{
			try
			{
				// For example, "a*b*1001@host" becomes "a*b*1001" and then "1001". An "@" at
				// position 0 is not cut. Updates for any other conference are ignored.
				string confno = this.CurretnConfno;
				if (confno.IndexOf("@") > 0)
				{
					confno = confno.Substring(0, confno.IndexOf("@"));
				}
				if (confno.LastIndexOf("*") >= 0)
				{
					confno = confno.Substring(confno.LastIndexOf("*") + 1);
				}
				if (confno != conf.confno)
				{
					return;
				}
				this.Dispatcher.BeginInvoke(new ThreadDelegate(() =>
				{
					if (conf.mode == "0")
					{
						this.videoModeText.Text = System.Windows.Application.Current.FindResource("FreeModel").ToString();
					}
					else
					{
						this.videoModeText.Text = System.Windows.Application.Current.FindResource("AdminModel").ToString();
					}
					// Stale members are collected first, because removing them while enumerating
					// the same collection would invalidate the enumerator.
					List<MyHttpClient.VideoConfMember> removeList = new List<MyHttpClient.VideoConfMember>();
					foreach (MyHttpClient.VideoConfMember vmember in this.VideoConfMemberList)
					{
						MyHttpClient.VideoConfMember found = conf.MemberList.FirstOrDefault(m => m.mobile == vmember.mobile);
						if (found == null)
						{
							removeList.Add(vmember);
						}
					}
					foreach (MyHttpClient.VideoConfMember item in removeList)
					{
						this.VideoConfMemberList.Remove(item);
					}
					foreach (MyHttpClient.VideoConfMember member in conf.MemberList)
					{
						MyHttpClient.VideoConfMember existing = this.VideoConfMemberList.FirstOrDefault(m => m.mobile == member.mobile);
						if (existing != null)
						{
							// Existing entries keep their object, and only the floor flag is
							// refreshed.
							existing.floor = member.floor;
						}
						else
						{
							if (member.ImageSource == null)
							{
								member.ImageSource = Global.gbitmap;
							}
							// New tiles take half the list width, with height 30 more: a width of
							// 400 gives 200 by 230.
							member.UIWidth = this.confMemberList.ActualWidth / 2.0;
							member.UIHeight = member.UIWidth + 30.0;
							this.VideoConfMemberList.Add(member);
						}
						// If several members hold the floor, the last one in the list sets the tip
						// and strfloor.
						if (member.floor)
						{
							string tip = string.Format(System.Windows.Application.Current.FindResource("ShareMember").ToString(), member.name);
							this.videoTipText.Text = tip;
							this.strfloor = member.mobile;
						}
					}
				}), DispatcherPriority.Background, new object[0]);
			}
			catch (Exception ex)
			{
				Global.log.Error("video conf update failed,the reason is:" + ex.Message);
			}
		}
		private async Task SetMode(MyHttpClient.VideoConfMode mode)
		{
			string confno = this.CurretnConfno;
			if (confno.IndexOf("@") > 0)
			{
				confno = confno.Substring(0, confno.IndexOf("@"));
			}
			if (confno.LastIndexOf("*") >= 0)
			{
				confno = confno.Substring(confno.LastIndexOf("*") + 1);
			}
			int result = await Global.HttpClient.ReuqestSetVideoConf(confno, mode);
			// Any nonzero result from the server shows the update-failed message.
			if (result != 0)
			{
				MyMessageBox.Show(System.Windows.Application.Current.FindResource("UpdateModeFailed").ToString(), "", "");
			}
		}
		public async Task ShowShareNotify()
		{
			this.shareNotifyPopup.IsOpen = true;
			// The popup stays open for 7 seconds. With overlapping calls, an earlier call's delay
			// can close a popup that a later call opened.
			await Task.Delay(7000);
			this.shareNotifyPopup.IsOpen = false;
		}
	}
}
