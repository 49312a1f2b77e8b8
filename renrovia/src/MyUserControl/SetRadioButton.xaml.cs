/*
 * Radio button with its own XAML, whose bindings resolve against itself because DataContext is set
 * to this.
 */
using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// SetRadioButton.xaml 的交互逻辑
    /// </summary>
    public partial class SetRadioButton : RadioButton
    {
        public SetRadioButton()
        {
            InitializeComponent();
            this.DataContext=this;
        }
    }
}
