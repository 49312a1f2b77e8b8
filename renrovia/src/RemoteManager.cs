/*
 * Runs a remote desktop assist session using chat messages and a VNC connection. The request,
 * reply and hang-up commands are chat messages with a delimited command string as the body, and
 * all of them go through the private Send helper. Start picks a role from IsControl: the
 * controlling side opens a client window, and the controlled side runs a sharing server on a
 * thread-pool task. Both roles pass connection-state events on to the main page. Close undoes
 * whichever role Start opened and does nothing unless IsStart is set, so IsControl must stay
 * unchanged between the two calls.
 */
using System;
using agsXMPP;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;

namespace renrovia
{
    public class RemoteManager
    {
        /// <summary>
        /// VNC远程控制端
        /// </summary>
        public bool IsControl;

        /// <summary>
        /// Start sets this and Close clears it; while it is false, Close returns at once, so a
        /// second Close does nothing.
        /// </summary>
        public bool IsStart;

        //正式服务器
        readonly string _ip = "vnc.example";
        /// <summary>
        /// The client window and the sharing server both get this address and port, so both sides
        /// meet at the same endpoint.
        /// </summary>
        int _port = 7878;

        public RemoteManager()
        {
        }

        /// <summary>
        /// 发送控制请求
        /// </summary>
        /// <param name="isControl"> 0 共享桌面；1 控制桌面</param>
        /// <param name="currentAccount">发送账号</param>
        public void SendControl(int isControl, string currentAccount)
        {
            // Marks this side as the one that sent the request; CancelControl clears it again.
            ImSend = true;
            Global.MainPage.VncAccount = currentAccount;
            // The command is a header split by "@@@", then fields split by "|||". All three
            // commands share type=37, and subtype 0, 1 and 2 are the request, the reply and the
            // hang-up. For isControl 1 the body ends in "control=1".
            var command = string.Format("m1_extend_msg@@@cymera-quadatec@@@v1.0|||type=37|||subtype=0|||control={0}", isControl);
            this.Send(command, currentAccount);
        }

        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="content">命令</param>
        /// <param name="currentAccount">账号</param>
        void Send(string content, string currentAccount)
        {
            // A new GUID gives each message its own id.
            var messageId = Guid.NewGuid().ToString();

            agsXMPP.protocol.client.Message message = new agsXMPP.protocol.client.Message();
            message.Id = messageId;
            // Both JIDs are built as account@IM_Server, so the recipient must be on the same
            // server as the current user.
            message.From = new Jid(Global.CurrentUserName + "@" + Global.XMPPClient.IM_Server);
            message.To = new Jid(currentAccount + "@" + Global.XMPPClient.IM_Server); // 接收者账号+"@"+IM_Server
            message.Body = content; //发送的具体命令内容

            // Adds an extension child element with value "2" to the stanza, sent along with the
            // body.
            var element = new agsXMPP.Xml.Dom.Element("x", "", "jabber:x:quadatec_devicetype");
            element.SetAttribute("value", "2");
            message.AddChild(element);

            message.Type = MessageType.chat;

            Global.XMPPClient.SendMessage(message);
        }

        /// <summary>
        /// 同意控制你的桌面 ,Flag = 1,
        /// 拒绝控制你的桌面 , Flag =2
        /// </summary>
        /// <param name="isAccept">1:同意</param>
        public void AcceptControl(int isAccept, string currentAccount)
        {
            // Per the summary, 1 accepts and 2 rejects; for example, a reject ends the body in
            // "accept=2".
            var command = string.Format("m1_extend_msg@@@cymera-quadatec@@@v1.0|||type=37|||subtype=1|||accept={0}", isAccept);
            this.Send(command, currentAccount);
        }

        /// <summary>
        /// 挂断会话（请求停止协助、取消协助）
        /// </summary>
        public void CancelControl(string currentAccount)
        {
            ImSend = false;
            var command = @"m1_extend_msg@@@cymera-quadatec@@@v1.0|||type=37|||subtype=2";
            this.Send(command, currentAccount);
            // IsRemoting is cleared only after the hang-up command has been handed to the client.
            IsRemoting = false;
        }

        string _sender;
        string _recipient;
        public bool ImSend;
        public bool IsRemoting;
        /// <summary>
        /// 开启VNC功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="recipient"></param>
        public void Start(string sender, string recipient)
        {
            try
            {
                Global.log.Info(string.Format("VNC Start, sender：{0}，recipient：{1}", sender, recipient));
                // The endpoints are stored before either branch runs, because VncClientStart and
                // VncServerStart read these fields and take no parameters.
                _sender = sender;
                _recipient = recipient;
                // IsStart is set before the role starts, and it stays set even if that start only
                // logs an error.
                IsStart = true;

                if (this.IsControl) //主控端
                {
                    VncClientStart();
                }
                else  //被控端
                {

                    // The sharing server starts on a thread-pool task, so vs is assigned later;
                    // Close closes it once that task has finished.
                    _serverTask = System.Threading.Tasks.Task.Run(() => VncServerStart());
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("启动远程协助服务异常：" + ex.Message);
            }
        }

        /// <summary>
        /// 停止远程协助
        /// </summary>
        public void Close()
        {
            try
            {
                if (!IsStart) return;

                if (this.IsControl) //主控端
                {
                    rawindow.VNCClose();
                    rawindow.VncClientDevice -= rawindow_VncClientDevice;
                }
                else  //被控端
                {
                    // The continuation has its own try, because exceptions thrown inside it never
                    // reach the outer catch.
                    _serverTask.ContinueWith(t =>
                    {
                        try
                        {
                            vs.Close();
                            vs.VncServerDevice -= vs_VncServerDevice;
                        }
                        catch (Exception ex)
                        {
                            Global.log.Error("释放VNC异常：" + ex.Message);
                        }
                    });
                }

                // On the server side this is cleared before the continuation has run, so a second
                // Close queues no second cleanup.
                IsStart = false;
            }
            catch (Exception ex)
            {
                Global.log.Error("释放VNC异常：" + ex.Message);
            }
        }

        RemoteAssist.RemoteAssistWindow rawindow;

        /// <summary>
        /// 启动主控端
        /// </summary>
        void VncClientStart()
        {
            try
            {
                Global.log.Info(string.Format("VNC Client Start, sender：{0}，recipient：{1}，IP：{2}，Port：{3}",_sender, _recipient,_ip,_port));
                // The window gets the server endpoint and both accounts; its state event goes to
                // the main page until Close unsubscribes.
                rawindow = new RemoteAssist.RemoteAssistWindow(_ip, _port, _sender, _recipient);
                rawindow.VncClientDevice += rawindow_VncClientDevice;
                rawindow.Show();
            }
            catch (Exception ex)
            {
                Global.log.Error("启动Vnc客户端异常：" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Passes the client window's connection-state string on to the main page unchanged.
        /// </summary>
        void rawindow_VncClientDevice(string type)
        {
            Global.MainPage.UpdateClientConnetState(type);
        }

        YXRemoteAssistServer.VncServer vs;

        System.Threading.Tasks.Task _serverTask;

        /// <summary>
        /// 启动被控端
        /// </summary>
        void VncServerStart()
        {
            try
            {
                Global.log.Info(string.Format("VNC Server Start, IP：{0}，Port：{1}", _ip, _port));
                vs = new YXRemoteAssistServer.VncServer(_ip, _port, "VNC_PASSWORD_PLACEHOLDER");
                // Subscribing before vs.Start lets state events raised during startup reach the
                // main page.
                vs.VncServerDevice += vs_VncServerDevice;
                Global.log.Info(string.Format("VNC Server Start, sender：{0}，recipient：{1}", _sender, _recipient));
                vs.Start(_sender, _recipient);
            }
            catch (Exception ex)
            {
                // Failures are only logged, since Start has already returned and IsStart stays
                // true.
                Global.log.Error("启动Vnc服务端异常：" + ex.Message);
                Global.log.Error("启动Vnc服务端异常：" + ex.StackTrace);
            }
        }

        void vs_VncServerDevice(string type)
        {
            // Passes the server's connection-state string on to the main page unchanged.
            Global.MainPage.UpdateServerConnetState(type);
        }
    }

}
