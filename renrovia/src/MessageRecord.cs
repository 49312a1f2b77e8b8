using System;

namespace renrovia
{
    /// <summary>
    /// One chat message as kept locally, with sender, owner account, state and read flag.
    /// </summary>
    public class MessageRecord
    {
        /// <summary>
        /// Every string here starts empty except QuadatecAt, which stays null. Numeric fields start
        /// at 0.
        /// </summary>
        public MessageRecord()
        {
            this.UID = "";
            this.SendAccount = "";
            this.SendName = "";
            this.MemberAccount = "";
            this.SendName = "";

            this.SendStatus = 0;
            this.SendStatusDesc = "";
            this.Message = "";

            // The send time is held as text, so its format is whatever the writer stored.
            this.SendTime = "";

            DeviceType = "";
            EnterCode = "";
            Direction = 0;
            Type = 0;
            HasRead = 0;
        }
        public int ID { get; set; }
        public string UID { get; set; }

        /// <summary>
        /// 发送人账号
        /// </summary>
        public string SendAccount { get; set; }
        /// <summary>
        /// 本方成员账号
        /// </summary>
        public string MemberAccount { get; set; }
        /// <summary>
        /// 发送人姓名
        /// </summary>
        public string SendName { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 消息状态
        /// </summary>
        public int SendStatus { get; set; }
        /// <summary>
        /// 消息状态说明
        /// </summary>
        public string SendStatusDesc { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public string SendTime { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// 域代码
        /// </summary>
        public string EnterCode { get; set; }
        /// <summary>
        /// 消息方向
        /// </summary>
        public int Direction { get; set; }
        /// <summary>
        /// 消息类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 消息是否已读
        /// </summary>
        public int HasRead { get; set; }
        
        public string QuadatecAt { get; set; }

    }
}
