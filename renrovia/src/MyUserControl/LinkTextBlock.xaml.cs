/*
 * Shows ShowText as a clickable text and passes NavigateUri to Global.StartWBrowser when the left
 * mouse button is pressed on it. Both properties are registered without defaults and are null
 * until set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// LinkTextBlock.xaml 的交互逻辑
    /// </summary>
    public partial class LinkTextBlock : UserControl
    {
        public static readonly DependencyProperty NavigateUriProperty = DependencyProperty.Register("NavigateUri", typeof(string), typeof(LinkTextBlock), null);

        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register("ShowText", typeof(string), typeof(LinkTextBlock), null);
        public string NavigateUri
        {
            get { return (string)GetValue(NavigateUriProperty); }
            set { SetValue(NavigateUriProperty, value); }
        }
        public string ShowText
        {
            get { return (string)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }
        public LinkTextBlock()
        {
            InitializeComponent();
        }

        private void text_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // This runs on the press, not the release, and NavigateUri is passed as it stands,
            // even when it is null.
            Global.StartWBrowser(NavigateUri);
        }
    }
}
