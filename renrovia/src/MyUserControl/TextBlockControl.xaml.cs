/*
 * Holds a ShowText string dependency property for this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// TextBlockControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextBlockControl : UserControl
    {
        public TextBlockControl()
        {
            InitializeComponent();
            // Making the control its own DataContext lets its markup bind to ShowText on the
            // control itself instead of an inherited context.
            this.DataContext = this;

        }
        public string ShowText
        {
            get { return (string)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }
        public static readonly DependencyProperty ShowTextProperty =
 DependencyProperty.Register("ShowText", typeof(string), typeof(TextBlockControl), new PropertyMetadata());


    }
}
