/*
 * Extends CheckBox with three image dependency properties for the normal, mouse-over and checked
 * states, none with a default value, and makes the check box its own DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace renrovia.MyUserControl
{
    public class ImageCheckBox:CheckBox
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource",
            typeof(ImageSource), typeof(ImageCheckBox), null);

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
            typeof(ImageSource), typeof(ImageCheckBox), null);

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

        /// <summary>
        /// Like the other two, it is registered with null metadata, so it reads null until a style
        /// or caller sets it.
        /// </summary>
        public static readonly DependencyProperty CheckedImageSourceProperty =
            DependencyProperty.Register("CheckedImageSource",
            typeof(ImageSource), typeof(ImageCheckBox), null);

        public ImageSource CheckedImageSource
        {
            get
            {
                return (ImageSource)GetValue(CheckedImageSourceProperty);
            }
            set
            {
                SetValue(CheckedImageSourceProperty, value);
            }
        }

        public ImageCheckBox()
        {
            // Replacing the inherited DataContext lets bindings without an explicit source reach
            // these properties, but the parent's data is then no longer reachable through
            // DataContext.
            this.DataContext = this;
        }
    }
}
