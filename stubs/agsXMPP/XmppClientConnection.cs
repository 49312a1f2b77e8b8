// Stands in for agsXMPP's agsXMPP.XmppClientConnection: a client connection over TCP that opens the
// stream, secures it with STARTTLS, logs in with SASL PLAIN, binds the resource, starts the session,
// asks for the roster, sends the initial presence, keeps the line alive with whitespace and raises
// the stanzas it reads (one reader thread) as events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;

namespace agsXMPP
{
    public enum XmppConnectionState
    {
        Disconnected, Connecting, Connected, Securing, Authenticating, Authenticated, Binding, Binded, SessionStarted
    }

    public delegate void ObjectHandler(object sender);
    public delegate void ErrorHandler(object sender, Exception ex);
    public delegate void XmppElementHandler(object sender, Element e);
    public delegate void XmppConnectionStateHandler(object sender, XmppConnectionState state);

    public class XmppClientConnection
    {
        private const string NsStreams = "http://etherx.jabber.org/streams";
        private const string NsTls = "urn:ietf:params:xml:ns:xmpp-tls";
        private const string NsSasl = "urn:ietf:params:xml:ns:xmpp-sasl";

        private TcpClient tcp;
        private Stream stream;
        private XmlReader reader;
        private Timer keepAliveTimer;
        private readonly object writeLock = new object();
        private volatile bool closing;
        private XmppConnectionState state;

        public XmppClientConnection()
        {
            Port = 5222;
            Priority = 0;
            AutoPresence = true;
            AutoRoster = true;
            KeepAlive = true;
            KeepAliveInterval = 120;
        }

        public string Username { get; set; }
        public string Password { get; set; }
        public string Resource { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public bool UseSSL { get; set; }
        public bool UseStartTLS { get; set; }
        public int Priority { get; set; }
        public bool AutoPresence { get; set; }
        public bool AutoRoster { get; set; }
        public bool KeepAlive { get; set; }
        public int KeepAliveInterval { get; set; }
        // Agents discovery and SRV lookup of the connect server are not done: Server:Port is dialled.
        public bool AutoAgents { get; set; }
        public bool AutoResolveConnectServer { get; set; }

        public event ObjectHandler OnLogin;
        public event ObjectHandler OnClose;
        public event MessageHandler OnMessage;
        public event PresenceHandler OnPresence;
        public event IqHandler OnIq;
        public event XmppElementHandler OnAuthError;
        public event XmppElementHandler OnStreamError;
        public event ErrorHandler OnError;
        public event ErrorHandler OnSocketError;
        public event XmppConnectionStateHandler OnXmppConnectionStateChanged;

        /// <summary>Connects and logs in on a thread of its own; the outcome comes as events.</summary>
        public void Open()
        {
            closing = false;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "XMPP " + Username;
            thread.Start();
        }

        /// <summary>Ends the stream; OnClose follows when the server has closed its side.</summary>
        public void Close()
        {
            closing = true;
            try
            {
                Send("</stream:stream>");
            }
            catch (Exception)
            {
                Shutdown();
            }
        }

        public void Send(Element e)
        {
            Send(e.ToString());
        }

        public void Send(string xml)
        {
            byte[] data = Encoding.UTF8.GetBytes(xml);
            lock (writeLock)
            {
                stream.Write(data, 0, data.Length);
                stream.Flush();
            }
        }

        private void Run()
        {
            try
            {
                SetState(XmppConnectionState.Connecting);
                tcp = new TcpClient();
                tcp.Connect(Server, Port);
                stream = tcp.GetStream();
                if (UseSSL)
                    Secure();
                SetState(XmppConnectionState.Connected);
                Element features = OpenStream();
                if (UseStartTLS && features.SelectSingleElement("starttls", NsTls) != null)
                {
                    SetState(XmppConnectionState.Securing);
                    Send("<starttls xmlns=\"" + NsTls + "\"/>");
                    if (ReadElement().TagName != "proceed")
                        throw new IOException("STARTTLS refused");
                    Secure();
                    features = OpenStream();
                }

                SetState(XmppConnectionState.Authenticating);
                // Only SASL PLAIN is tried here, whatever mechanisms the features list. agsXMPP
                // itself chooses among the mechanisms the server offers.
                string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password));
                Send("<auth xmlns=\"" + NsSasl + "\" mechanism=\"PLAIN\">" + plain + "</auth>");
                Element answer = ReadElement();
                if (answer.TagName != "success")
                {
                    Shutdown();
                    if (OnAuthError != null)
                        OnAuthError(this, answer);
                    return;
                }
                SetState(XmppConnectionState.Authenticated);
                features = OpenStream();

                SetState(XmppConnectionState.Binding);
                Element bind = new Element("bind", null, "urn:ietf:params:xml:ns:xmpp-bind");
                if (!string.IsNullOrEmpty(Resource))
                    bind.AddChild(new Element("resource", Resource));
                Request(bind);
                SetState(XmppConnectionState.Binded);
                if (features.SelectSingleElement("session", "urn:ietf:params:xml:ns:xmpp-session") != null)
                    Request(new Element("session", null, "urn:ietf:params:xml:ns:xmpp-session"));
                SetState(XmppConnectionState.SessionStarted);

                if (OnLogin != null)
                    OnLogin(this);
                if (AutoRoster)
                {
                    IQ roster = new IQ();
                    roster.Type = IqType.get;
                    roster.Id = Guid.NewGuid().ToString("N");
                    roster.AddChild(new Element("query", null, "jabber:iq:roster"));
                    Send(roster);
                }
                if (AutoPresence)
                {
                    Presence presence = new Presence();
                    presence.AddChild(new Element("priority", Priority.ToString()));
                    Send(presence);
                }
                if (KeepAlive)
                    keepAliveTimer = new Timer(_ => KeepAliveTick(), null, KeepAliveInterval * 1000, KeepAliveInterval * 1000);

                ReadToEnd();
            }
            catch (Exception ex)
            {
                Shutdown();
                if (closing)
                {
                    if (OnClose != null)
                        OnClose(this);
                }
                else if (ex is IOException || ex is SocketException || ex is XmlException)
                {
                    if (OnSocketError != null)
                        OnSocketError(this, ex);
                }
                else if (OnError != null)
                {
                    OnError(this, ex);
                }
            }
        }

        /// <summary>
        /// Reads stanzas until the stream ends and raises them. A handler that throws loses its
        /// stanza but does not end the connection.
        /// </summary>
        private void ReadToEnd()
        {
            Element e;
            while ((e = ReadElement()) != null)
            {
                try
                {
                    if (e is Message)
                    {
                        if (OnMessage != null)
                            OnMessage(this, (Message)e);
                    }
                    else if (e is Presence)
                    {
                        if (OnPresence != null)
                            OnPresence(this, (Presence)e);
                    }
                    else if (e is IQ)
                    {
                        if (OnIq != null)
                            OnIq(this, (IQ)e);
                    }
                    else if (e.TagName == "error" && e.Namespace == NsStreams)
                    {
                        if (OnStreamError != null)
                            OnStreamError(this, e);
                    }
                }
                catch (Exception)
                {
                }
            }
            Shutdown();
            if (OnClose != null)
                OnClose(this);
        }

        private void Secure()
        {
            // The callers set no certificate check, so the server certificate is accepted as it is.
            SslStream ssl = new SslStream(stream, false, (sender, certificate, chain, errors) => true);
            ssl.AuthenticateAsClient(Server);
            stream = ssl;
        }

        /// <summary>Sends the stream header, starts a reader over the new stream and returns its features.</summary>
        private Element OpenStream()
        {
            Send("<?xml version=\"1.0\"?><stream:stream to=\"" + Server + "\" xmlns=\"jabber:client\" xmlns:stream=\"" + NsStreams + "\" version=\"1.0\">");
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CloseInput = false;
            settings.IgnoreWhitespace = true;
            settings.DtdProcessing = DtdProcessing.Prohibit;
            reader = XmlReader.Create(stream, settings);
            reader.MoveToContent();
            Element features = ReadElement();
            if (features == null || features.TagName != "features")
                throw new IOException("no stream features");
            return features;
        }

        /// <summary>Sends an IQ set with the given child and waits for its result.</summary>
        private void Request(Element child)
        {
            IQ iq = new IQ();
            iq.Type = IqType.set;
            iq.Id = Guid.NewGuid().ToString("N");
            iq.AddChild(child);
            Send(iq);
            Element answer = ReadElement();
            if (!(answer is IQ) || ((IQ)answer).Type != IqType.result)
                throw new InvalidOperationException(child.TagName + " failed: " + answer);
        }

        /// <summary>
        /// Reads the next element below the stream root, without reading past its end tag (so the
        /// stream can change hands after it); null when the stream has ended.
        /// </summary>
        private Element ReadElement()
        {
            Element top = null;
            Element current = null;
            Stack<Element> open = new Stack<Element>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    Element e = NewElement(reader.Depth == 1);
                    e.Namespace = reader.NamespaceURI;
                    bool empty = reader.IsEmptyElement;
                    while (reader.MoveToNextAttribute())
                    {
                        if (reader.Name != "xmlns" && reader.Prefix != "xmlns")
                            e.SetAttribute(reader.Name, reader.Value);
                    }
                    if (current == null)
                        top = e;
                    else
                        current.AddChild(e);
                    if (empty)
                    {
                        if (current == null)
                            return top;
                    }
                    else
                    {
                        open.Push(e);
                        current = e;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA)
                {
                    if (current != null)
                        current.Value += reader.Value;
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (current == null)
                        return null;
                    open.Pop();
                    if (open.Count == 0)
                        return top;
                    current = open.Peek();
                }
            }
            return null;
        }

        private Element NewElement(bool stanza)
        {
            if (stanza && reader.NamespaceURI == "jabber:client")
            {
                switch (reader.LocalName)
                {
                    case "message": return new Message();
                    case "presence": return new Presence();
                    case "iq": return new IQ();
                }
            }
            return new Element(reader.LocalName);
        }

        private void KeepAliveTick()
        {
            try
            {
                Send(" ");
            }
            catch (Exception)
            {
            }
        }

        private void Shutdown()
        {
            if (keepAliveTimer != null)
                keepAliveTimer.Dispose();
            keepAliveTimer = null;
            if (tcp != null)
                tcp.Close();
            SetState(XmppConnectionState.Disconnected);
        }

        private void SetState(XmppConnectionState newState)
        {
            if (state == newState)
                return;
            state = newState;
            if (OnXmppConnectionStateChanged != null)
                OnXmppConnectionStateChanged(this, newState);
        }
    }
}
