using System.Collections.ObjectModel;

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

    /// <summary>
    /// The invite list as a resource ("LocalMemberSource") the selection panel binds to.
    /// </summary>
    public class MemberSource
    {
        private ObservableCollection<SelectChatroomMember> _dataSource = new ObservableCollection<SelectChatroomMember>();

        public ObservableCollection<SelectChatroomMember> DataSource
        {
            get { return _dataSource; }
        }
    }
}
