/*
 * Extends Button with two image dependency properties, ImageSource and MouseOverImageSource,
 * registered without a default so each reads null until set, and makes the button its own
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace renrovia.MyUserControl
{
    public class ImageButton : Button
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource",
            typeof(ImageSource), typeof(ImageButton), null);

        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        public static readonly DependencyProperty MouseOverImageSourceProperty =
            DependencyProperty.Register("MouseOverImageSource",
            typeof(ImageSource), typeof(ImageButton), null);

        public ImageSource MouseOverImageSource
        {
            get
            {
                return (ImageSource)GetValue(MouseOverImageSourceProperty);
            }
            set
            {
                SetValue(MouseOverImageSourceProperty, value);
            }
        }

        public ImageButton()
        {
            // Replacing the inherited DataContext lets bindings with no explicit source resolve
            // against these properties on the button itself.
            this.DataContext = this;
        }
    }
}
