using System;

namespace renrovia
{
    /// <summary>
    /// A node of the organization tree: a company, a sub node or a person, chosen by Type.
    /// </summary>
    public class CompanyContact
    {
        public CompanyContact()
        {
            // Type, Sex and Sequence start at -1, outside the documented ranges, which marks them
            // as not set. Every other string starts empty except DeptName, which stays null until
            // assigned.
            this.Type = -1;
            this.EnterCode = "";
            this.EnterID = "";
            this.DepTab = "";
            this.Email = "";
            this.Mobile = "";
            this.Name = "";
            this.NodeID = "";
            this.ParentID = "";
            this.Position = "";
            this.Sequence = "-1";
            this.Sex = -1;
            this.WPhone = "";
            this.FPhone = "";
            // Starts at 0, which the note marks as not yet confirmed.
            Visible = 0;//默认未确认
        }

        public int Visible { get; set; }

        public int ID { get; set; }
        /// <summary>
        /// 0:单位 1:子节点 2:人员
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 企业代码
        /// </summary>
        public string EnterCode { get; set; }
        /// <summary>
        /// 节点名称或者用户姓名 
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 节点ID
        /// </summary>
        public string NodeID { get; set; }
        /// <summary>
        /// 归属节点,如果是节点表示父节点,如果是人员,表示所在部门
        /// </summary>
        public string DepTab { get; set; }

        public string ParentID { get; set; }

        public string Sequence { get; set; }

        public string DeptName { get; set; }

        #region 联系人信息
        /// <summary>
        /// 0女 1男
        /// </summary>

        public int Sex { get; set; }
        /// <summary>
        /// 职位
        /// </summary>

        public string Position { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>

        public string EnterID { get; set; }
        /// <summary>
        /// 手机
        /// </summary>

        public string Mobile { get; set; }
        /// <summary>
        /// 微信
        /// </summary>

        public string WPhone { get; set; }
        /// <summary>
        /// 固话
        /// </summary>
        public string FPhone { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }
        #endregion
    }
}
