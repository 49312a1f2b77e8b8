/*
 * Binds one check box to Global's per-user auto-accept setting. Loading the page reads the current
 * user's value, and checking or unchecking the box writes the new value back at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace renrovia.ConfigControl
{
    /// <summary>
    /// SetConfigPage.xaml 的交互逻辑
    /// </summary>
    public partial class SetConfigPage : Page
    {
        public SetConfigPage()
        {
            InitializeComponent();
        }

        private void check_Checked_1(object sender, RoutedEventArgs e)
        {
            Global.SetIsAutoAccept(Global.CurrentUserName, true);
        }

        private void check_Unchecked_1(object sender, RoutedEventArgs e)
        {
            Global.SetIsAutoAccept(Global.CurrentUserName, false);
        }

        private void Page_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked here can raise Checked or Unchecked, which stores the same value
            // again.
            this.check.IsChecked = Global.GetIsAutoAccept(Global.CurrentUserName);
        }
    }
}
