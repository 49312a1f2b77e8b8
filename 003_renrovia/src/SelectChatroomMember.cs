
namespace renrovia
{
    /// <summary>
    /// One entry in the invite list: a chat-room member and whether it is ticked.
    /// </summary>
    public class SelectChatroomMember
    {
        public ChatroomMemberInfo Member { get; set; }
        public bool IsChecked { get; set; }
    }    
}
