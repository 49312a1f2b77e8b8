/*
 * Runs XMPPClinet against a live loopback XMPP server. NewClient sets IM_Server, calls Init, and
 * then routes XMPPLoginEvent into a blocking collection, so a test can wait for the (status,
 * error) login outcome. The send test first brings the second account online through a plain
 * agsXMPP connection and waits for its reflected presence. It then logs in the first account
 * through XMPPClinet, sends a chat message carrying an extension element, and checks that the
 * message arrives intact. The other test checks that a wrong password reports (1, true) and leaves
 * the client disconnected. Every wait gives up after 30 seconds.
 */
using System;
using System.Collections.Concurrent;
using agsXMPP;
using agsXMPP.protocol.client;
using agsXMPP.Xml.Dom;
using Xunit;

namespace renrovia.Tests
{
    /// <summary>
    /// IM login and sending through XMPPClinet against the loopback XMPP server that
    /// .ci/xmpp-server.sh starts (prosody, host "localhost" on 127.0.0.1:5222, two accounts).
    /// </summary>
    public class XmppTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        private static XMPPClinet NewClient(BlockingCollection<Tuple<int, bool>> loginEvents)
        {
            XMPPClinet client = new XMPPClinet();
            client.IM_Server = "localhost";
            client.Init();
            // The handler is attached before Connect is called, so the login outcome from Connect
            // is captured.
            client.XMPPLoginEvent += (sender, status, error) => loginEvents.Add(Tuple.Create(status, error));
            return client;
        }

        [Fact]
        public void ConnectLogsInAndSentMessageReachesOtherAccount()
        {
            // The other account listens with a plain connection; it can receive once the server has
            // its presence (which the server reflects back to it).
            BlockingCollection<Message> received = new BlockingCollection<Message>();
            BlockingCollection<bool> otherAvailable = new BlockingCollection<bool>();
            XmppClientConnection other = new XmppClientConnection();
            other.Server = "localhost";
            other.Username = "xmpptest2";
            other.Password = "xmpptest2pw";
            other.Resource = "test";
            other.UseStartTLS = true;
            // Only presence from the listener's own user counts, so other accounts' presence does
            // not signal readiness too early.
            other.OnPresence += (sender, presence) => { if (presence.From != null && presence.From.User == "xmpptest2") otherAvailable.Add(true); };
            other.OnMessage += (sender, msg) => received.Add(msg);
            other.Open();
            Assert.True(otherAvailable.TryTake(out _, Wait));

            BlockingCollection<Tuple<int, bool>> loginEvents = new BlockingCollection<Tuple<int, bool>>();
            XMPPClinet client = NewClient(loginEvents);
            client.Connect("xmpptest1", "xmpptest1pw", "test");
            Tuple<int, bool> login;
            // TryTake returns false after the 30-second wait, which fails the assertion instead of
            // blocking forever.
            Assert.True(loginEvents.TryTake(out login, Wait));
            // Status 0 with error false is the successful login outcome.
            Assert.Equal(Tuple.Create(0, false), login);
            Assert.True(client.IsConnected);

            // Built as the chat page builds a one-to-one message.
            Message message = new Message();
            message.Id = Guid.NewGuid().ToString();
            message.From = new Jid("xmpptest1@" + client.IM_Server);
            message.To = new Jid("xmpptest2@" + client.IM_Server);
            message.Type = MessageType.chat;
            // The body mixes XML special characters with non-ASCII text, checking that escaping
            // and encoding survive the round trip.
            message.Body = "hello <xmpp> & 你好";
            // This is a custom child element in its own namespace. Its "value" attribute is read
            // back on the receiving side to show the server relays it unchanged.
            Element devicetype = new Element("x", "", "jabber:x:quadatec_devicetype");
            devicetype.SetAttribute("value", "2");
            message.AddChild(devicetype);
            client.SendMessage(message);

            Message got;
            Assert.True(received.TryTake(out got, Wait));
            // Comparing the Id confirms that the received message is the one just sent, not some
            // other traffic.
            Assert.Equal(message.Id, got.Id);
            Assert.Equal("xmpptest1", got.From.User);
            Assert.Equal("hello <xmpp> & 你好", got.Body);
            Assert.Equal("2", got.SelectSingleElement("x", "jabber:x:quadatec_devicetype").Attribute("value"));

            client.Close();
            other.Close();
        }

        [Fact]
        public void ConnectWithWrongPasswordReportsAuthenticationError()
        {
            BlockingCollection<Tuple<int, bool>> loginEvents = new BlockingCollection<Tuple<int, bool>>();
            XMPPClinet client = NewClient(loginEvents);
            client.Connect("xmpptest1", "wrong-password", "test");
            Tuple<int, bool> login;
            Assert.True(loginEvents.TryTake(out login, Wait));
            // A rejected password is expected to give status 1 with the error flag set.
            Assert.Equal(Tuple.Create(1, true), login);
            Assert.False(client.IsConnected);
        }
    }
}
