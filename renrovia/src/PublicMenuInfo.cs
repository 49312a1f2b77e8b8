/*
 * Forms one node of a menu tree: a node's children sit in SubMenuList and each child can point
 * back through Parent. Nothing links the two directions automatically, so code building the tree
 * must set Parent itself.
 */
using System.Collections.Generic;

namespace renrovia
{
    public class PublicMenuInfo
    {
        public PublicMenuInfo()
        {
        }

        public string name { get; set; }

        public string type { get; set; }
        public string key { get; set; }
        public string url { get; set; }
        public bool HasChildren
        {
            get
            {
                // True only when SubMenuList holds at least one item, so it needs SubMenuList to
                // be non-null.
                if (_subMenuList.Count > 0)
                    return true;
                return false;
            }
        }
        public bool HasLine { get; set; }

        private List<PublicMenuInfo> _subMenuList = new List<PublicMenuInfo>();

        public List<PublicMenuInfo> SubMenuList
        {
            get
            {
                return _subMenuList;
            }
            set
            {
                _subMenuList = value;
            }
        }

        /// <summary>
        /// Returns the node itself so a template can bind to the whole item.
        /// </summary>
        public PublicMenuInfo MenuInfo
        {
            get { return this; }
        }

        private PublicMenuInfo _parent;


        public PublicMenuInfo Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }
    }
}
