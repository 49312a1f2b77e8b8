/*
 * Shows one removable label whose text is contents. Hovering reveals the delete button and
 * highlights the background; leaving hides the button and restores the light background. Clicking
 * delete raises the static DeleteEvent with this label's text, so every subscriber hears deletes
 * from every LabelControl.
 */
using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// LabelControl.xaml 的交互逻辑
    /// </summary>
    public partial class LabelControl : UserControl
    {
        public static readonly DependencyProperty contentsProperty =
           DependencyProperty.Register("contents", typeof(string), typeof(LabelControl));

        /// <summary>
        /// Being static, the event holds each subscriber until it unsubscribes, and the sender is
        /// identified only by its text.
        /// </summary>
        public static event DeleteEventHandler DeleteEvent;

        public LabelControl()
        {
            InitializeComponent();

            // Bindings inside labelGrid resolve against this control's own properties, such as
            // contents.
            labelGrid.DataContext = this;
        }

        public string  contents
        {
            get { return (string)GetValue(contentsProperty); }
            set {  SetValue(contentsProperty, value); }
        }

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteEvent != null)
            {
                DeleteEvent(this.contents);
            }
        }

        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            delete.Visibility = Visibility.Visible;
            stackPanel.Background = Global.GetSolidColorBrush("#18b4ed");
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hidden keeps the button's layout space, so the label does not shift as the mouse
            // enters and leaves.
            delete.Visibility = Visibility.Hidden;
            stackPanel.Background =Global.GetSolidColorBrush("#f8f8f8");
        }
    }
}
