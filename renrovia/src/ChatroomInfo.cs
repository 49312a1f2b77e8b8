/*
 * Plain record of a chat room's ID, JID, name, member count and modify time, whose strings start
 * empty rather than null.
 */
namespace renrovia
{
    public class ChatroomInfo
    {
        public ChatroomInfo()
        {
            RoomJID = "";
            RoomName = "";
            MemberCount = 0;
            ModifyTime = "";
        }
        public int ID { get; set; }

        public string RoomJID { get; set; }

        public string RoomName { get; set; }

        public int MemberCount { get; set; }

        public string ModifyTime { get; set; }
    }
}
