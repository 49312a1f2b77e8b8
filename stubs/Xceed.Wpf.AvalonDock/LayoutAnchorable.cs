// Stands in for AvalonDock's LayoutAnchorable (Xceed.Wpf.AvalonDock, not served here): a content
// control placed in the page; Hide() collapses it and Show() makes it visible again. A Page given
// as Content is shown inside a Frame, since a Page accepts only a Window or Frame as parent.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Navigation;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutAnchorable : ContentControl
    {
        public LayoutAnchorable()
        {
            FrameworkElementFactory frame = new FrameworkElementFactory(typeof(Frame));
            frame.SetValue(Frame.NavigationUIVisibilityProperty, NavigationUIVisibility.Hidden);
            frame.SetBinding(Frame.ContentProperty, new Binding());
            ContentTemplate = new DataTemplate { VisualTree = frame };
        }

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
