/*
 * Holds an account's ID, name, description and three integer flags starting at 0, with its
 * top-level menu nodes in MenuInfo.
 */
using System.Collections.Generic;

namespace renrovia
{
    public class PulicAccountInfo
    {
        public PulicAccountInfo()
        {
            this.AccountID = "";
            Name = "";
            Desc = "";
            IsAuth = 0;
            IsAttend = 0;
            IsReceive = 0;
        }

        public string AccountID { get; set; }

        public string Name { get; set; }

        public string Desc { get; set; }

        public int IsAuth { get; set; }

        public int IsReceive { get; set; }

        public int IsAttend { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new account has no menus rather than a null list.
        /// </summary>
        private List<PublicMenuInfo> _menuInfo = new List<PublicMenuInfo>();

        public List<PublicMenuInfo> MenuInfo
        {
            get
            {
                return _menuInfo;
            }
            set
            {
                _menuInfo = value;
            }
        }
    }
}
