/*
 * Holds one avatar record: its ID, owning account, path and time stamp. Account and Path start
 * empty, while TimeStamp starts null.
 */
namespace renrovia
{
    public class AvaterInfo
    {
        public AvaterInfo()
        {
            this.Account = "";
            this.Path = "";
        }

        public int ID { get; set; }

        //拥有该头像的帐户
        public string Account { get; set; }

        public string Path { get; set; }

        public string TimeStamp { get; set; }

    }
}
