// Stands in for agsXMPP's agsXMPP.Xml.Dom.Element: an XML element tree (tag, namespace, attributes,
// text, children) that the stanzas are built from and written out as XML.
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace agsXMPP.Xml.Dom
{
    public class Element
    {
        private readonly Dictionary<string, string> attributes = new Dictionary<string, string>();
        private readonly List<Element> children = new List<Element>();

        public Element(string tagName)
        {
            TagName = tagName;
        }

        public Element(string tagName, string tagText) : this(tagName)
        {
            Value = tagText;
        }

        public Element(string tagName, string tagText, string ns) : this(tagName, tagText)
        {
            Namespace = ns;
        }

        public string TagName { get; set; }
        public string Namespace { get; set; }
        public string Value { get; set; }

        public string Attribute(string name)
        {
            string value;
            return attributes.TryGetValue(name, out value) ? value : null;
        }

        public void SetAttribute(string name, string value)
        {
            if (value == null)
                attributes.Remove(name);
            else
                attributes[name] = value;
        }

        public void AddChild(Element child)
        {
            children.Add(child);
        }

        public Element SelectSingleElement(string tagName)
        {
            return children.Find(c => c.TagName == tagName);
        }

        public Element SelectSingleElement(string tagName, string ns)
        {
            return children.Find(c => c.TagName == tagName && c.Namespace == ns);
        }

        protected string GetTag(string tagName)
        {
            Element child = SelectSingleElement(tagName);
            return child == null ? null : child.Value;
        }

        protected void SetTag(string tagName, string text)
        {
            Element child = SelectSingleElement(tagName);
            if (child == null)
                AddChild(new Element(tagName, text));
            else
                child.Value = text;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb, null);
            return sb.ToString();
        }

        private void Write(StringBuilder sb, string parentNs)
        {
            sb.Append('<').Append(TagName);
            if (!string.IsNullOrEmpty(Namespace) && Namespace != parentNs)
                sb.Append(" xmlns=\"").Append(SecurityElement.Escape(Namespace)).Append('"');
            foreach (KeyValuePair<string, string> a in attributes)
                sb.Append(' ').Append(a.Key).Append("=\"").Append(SecurityElement.Escape(a.Value)).Append('"');
            if (string.IsNullOrEmpty(Value) && children.Count == 0)
            {
                sb.Append("/>");
                return;
            }
            sb.Append('>');
            if (!string.IsNullOrEmpty(Value))
                sb.Append(SecurityElement.Escape(Value));
            foreach (Element child in children)
                child.Write(sb, string.IsNullOrEmpty(Namespace) ? parentNs : Namespace);
            sb.Append("</").Append(TagName).Append('>');
        }
    }
}
