/*
 * Places a given user control inside this control's grid when constructed. Free removes it again
 * and leaves the grid empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


using System.Windows;

namespace renrovia.MyUserControl
{
    public partial class ViewControl : UserControl
    {
        public ViewControl(UserControl uiControl)
        {
            InitializeComponent();
            grid.Children.Add(uiControl);
        }

        public void Free()
        {
            grid.Children.Clear();
        }
    }

}
