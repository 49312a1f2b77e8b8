/*
 * Code-behind for an image button user control that sets bg.ImageSource to a normal, pressed or
 * disabled picture and raises its own Clicked event on mouse-up. The mouse handlers show
 * PressImageSource on press and ImageSource on release, while Loaded and IsEnabledChanged choose
 * by the built-in IsEnabled. MyEnabled is a separate flag that makes the same choice only when its
 * CLR setter runs. Clicked keeps its delegate in a private field that is updated with lock-free
 * compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
 
namespace renrovia.MyUserControl
{
    public partial class ImageButtonControl : UserControl
    {
        /// <summary>
        /// Defaults to true and is independent of IsEnabled; a value set through SetValue or a
        /// binding skips the image update in the setter below.
        /// </summary>
        public static readonly DependencyProperty MyEnabledProperty = DependencyProperty.Register("MyEnabled", typeof(bool), typeof(ImageButtonControl), new PropertyMetadata(true));
        public bool MyEnabled
        {
            get { return (bool)GetValue(MyEnabledProperty); }
            set {
                SetValue(MyEnabledProperty, value);
                if (MyEnabled) bg.ImageSource = ImageSource;
                else bg.ImageSource = DisableImageSource;
            }
        }

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageButtonControl), null);
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public static readonly DependencyProperty PressImageSourceProperty = DependencyProperty.Register("PressImageSource", typeof(ImageSource), typeof(ImageButtonControl), null);
        public ImageSource PressImageSource
        {
            get { return (ImageSource)GetValue(PressImageSourceProperty); }
            set { SetValue(PressImageSourceProperty, value); }
        }

        public static readonly DependencyProperty DisableImageSourceProperty = DependencyProperty.Register("DisableImageSource", typeof(ImageSource), typeof(ImageButtonControl), null);
        public ImageSource DisableImageSource
        {
            get { return (ImageSource)GetValue(DisableImageSourceProperty); }
            set { SetValue(DisableImageSourceProperty, value); }
        }

        public static readonly DependencyProperty MyContentProperty = DependencyProperty.Register("MyContent", typeof(string), typeof(ImageButtonControl) , null);
        public string MyContent
        {
            get { return (string)GetValue(MyContentProperty); }
            set { SetValue(MyContentProperty, value); }
        }
        public static readonly DependencyProperty MyContentPaddingProperty = DependencyProperty.Register("MyContentPadding", typeof(Thickness), typeof(ImageButtonControl), new PropertyMetadata(new Thickness(0)));
        public Thickness MyContentPadding
        {
            get { return (Thickness)GetValue(MyContentPaddingProperty); }
            set  { SetValue(MyContentPaddingProperty, value); }
        }
        public ImageButtonControl()
        {
            try {
            // A failure here is logged with its message and swallowed, so creating the control
            // never throws from this constructor.
            InitializeComponent(); 
            } catch (Exception ex) {
                Global.log.Error("init imageButton component failed,the reason is:" + ex.Message);
            }
        }

        private ImageButtonControlClickEventHandler __ImageButtonControlClickEventHandler;
        public event ImageButtonControlClickEventHandler Clicked
        { 
            // Reads the field, combines the new handler in, and stores the result only if the
            // field still holds what was read; if another thread changed it meanwhile, the loop
            // retries with the newer value so no subscription is lost.
            add
            {
                ImageButtonControlClickEventHandler expected;
                var current = __ImageButtonControlClickEventHandler;
                do
                {
                    expected = current;
                    var updated = (ImageButtonControlClickEventHandler)
                        Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref __ImageButtonControlClickEventHandler, updated, expected);
                } while ((object)current != (object)expected);
            }
            // Mirrors add with Delegate.Remove; removing a handler that was never added leaves the
            // list unchanged.
            remove
            { 
                ImageButtonControlClickEventHandler expected;
                var current = __ImageButtonControlClickEventHandler;
                do
                {
                    expected = current;
                    var updated = (ImageButtonControlClickEventHandler)
                        Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref __ImageButtonControlClickEventHandler, updated, expected);
                } while ((object)current != (object)expected);
            }
        }
        /// <summary>
        /// Protected so subclasses can raise Clicked too; passes this control as the only argument
        /// and does nothing when there are no subscribers.
        /// </summary>
        protected void OnImageButtonControlClicked()
        {
            if (__ImageButtonControlClickEventHandler != null)
            {
                __ImageButtonControlClickEventHandler(this);
            }
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (this.IsEnabled) bg.ImageSource = ImageSource;
            else bg.ImageSource = DisableImageSource;
        }

        private void control_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling to parent elements.
            e.Handled = true;
            bg.ImageSource = PressImageSource;
        }

        private void control_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            bg.ImageSource = ImageSource;
            // The normal image is restored before Clicked is raised, so handlers that change the
            // image are not overwritten; every mouse-up this handler receives counts as a click.
            OnImageButtonControlClicked();
        }

        /// <summary>
        /// Makes the same choice as on Loaded, so the image keeps following IsEnabled after the
        /// control is shown.
        /// </summary>
        private void control_IsEnabledChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsEnabled) bg.ImageSource = ImageSource;
            else bg.ImageSource = DisableImageSource;
        }
    }
}
