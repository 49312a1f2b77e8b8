// Stands in for agsXMPP's agsXMPP.protocol.client stanzas: Message, Presence and IQ over Element,
// with the handler delegates XmppClientConnection raises them through.
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.client
{
    public enum MessageType { normal, error, chat, groupchat, headline }

    public enum IqType { get, set, result, error }

    public delegate void MessageHandler(object sender, Message msg);
    public delegate void PresenceHandler(object sender, Presence pres);
    public delegate void IqHandler(object sender, IQ iq);

    public class Stanza : Element
    {
        public Stanza(string tagName) : base(tagName, null, "jabber:client")
        {
        }

        public string Id
        {
            get { return Attribute("id"); }
            set { SetAttribute("id", value); }
        }

        public Jid From
        {
            get { return Attribute("from") == null ? null : new Jid(Attribute("from")); }
            set { SetAttribute("from", value == null ? null : value.ToString()); }
        }

        public Jid To
        {
            get { return Attribute("to") == null ? null : new Jid(Attribute("to")); }
            set { SetAttribute("to", value == null ? null : value.ToString()); }
        }
    }

    public class Message : Stanza
    {
        public Message() : base("message")
        {
        }

        public MessageType Type
        {
            get
            {
                MessageType type;
                return System.Enum.TryParse(Attribute("type"), out type) ? type : MessageType.normal;
            }
            set { SetAttribute("type", value.ToString()); }
        }

        public string Body
        {
            get { return GetTag("body"); }
            set { SetTag("body", value); }
        }
    }

    public class Presence : Stanza
    {
        public Presence() : base("presence")
        {
        }
    }

    public class IQ : Stanza
    {
        public IQ() : base("iq")
        {
        }

        public IqType Type
        {
            get
            {
                IqType type;
                System.Enum.TryParse(Attribute("type"), out type);
                return type;
            }
            set { SetAttribute("type", value.ToString()); }
        }
    }
}
