// Stands in for agsXMPP's agsXMPP.Jid: an XMPP address user@server/resource.
namespace agsXMPP
{
    public class Jid
    {
        private readonly string jid;

        public Jid(string jid)
        {
            this.jid = jid;
            string rest = jid;
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                Resource = rest.Substring(slash + 1);
                rest = rest.Substring(0, slash);
            }
            int at = rest.IndexOf('@');
            if (at >= 0)
            {
                User = rest.Substring(0, at);
                rest = rest.Substring(at + 1);
            }
            Server = rest;
        }

        public string User { get; private set; }
        public string Server { get; private set; }
        public string Resource { get; private set; }

        public override string ToString()
        {
            return jid;
        }
    }
}
