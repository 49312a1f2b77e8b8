// Stands in for AvalonDock's LayoutAnchorable (Xceed.Wpf.AvalonDock, not served here): a content
// control placed in the page; Hide() collapses it and Show() makes it visible again.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutAnchorable : ContentControl
    {
        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }
    }
}
