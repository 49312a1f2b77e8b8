/*
 * Supplies read and urge status texts. They are loaded once from the running application's
 * resource dictionary when the class is first touched, so Application.Current and those keys must
 * exist by then.
 */
using renrovia.MyUserControl;
namespace renrovia
{
    public class MsgReadStatus
    {
        public static string UrgeRead = System.Windows.Application.Current.Resources["UrgeRead"].ToString();
         public static string HasUrged = System.Windows.Application.Current.Resources["HasUrged"].ToString();
        public static string UrgedSended = System.Windows.Application.Current.Resources["UrgeSended"].ToString();
        public static string Readed = System.Windows.Application.Current.Resources["Msg_HasRead"].ToString();
        public static string Urge= System.Windows.Application.Current.Resources["Urge"].ToString();
        
    }
}
