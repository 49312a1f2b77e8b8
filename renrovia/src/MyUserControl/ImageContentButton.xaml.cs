/*
 * Shows one of three images in the element bg, chosen by state, and raises Clicked when the mouse
 * is released over the control. Mouse down swaps in the press image; mouse up restores the normal
 * image and then raises the event. Loaded and IsEnabledChanged choose between the normal and
 * disabled image from the built-in IsEnabled. The MyEnabled setter makes the same choice from its
 * own flag, so the two flags are kept apart and the last one applied decides the image.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// ImageContentButton.xaml 的交互逻辑
    /// </summary>
    public partial class ImageContentButton : UserControl
    {
        /// <summary>
        /// Handlers receive only the sender, which is the button itself, with no event arguments.
        /// </summary>
        public delegate void ImageContentButtonClickEventHandler(object sender);

        public ImageContentButton()
        {
            try
            {
                // A failure here is logged with its message and not rethrown, so construction
                // still completes.
                InitializeComponent();
            }
            catch (Exception ex) { Global.log.Error("init imageButton component failed,the reason is:" + ex.Message); }
        }
        /// <summary>
        /// Defaults to true, so the normal image is assumed until the flag is set to false.
        /// </summary>
        public static readonly DependencyProperty MyEnabledProperty = DependencyProperty.Register("MyEnabled", typeof(bool), typeof(ImageContentButton), new PropertyMetadata(true));

        public bool MyEnabled
        {
            get { return (bool)GetValue(MyEnabledProperty); }
            set {
                SetValue(MyEnabledProperty, value);
                // WPF bindings, styles and markup call SetValue directly, so this image swap runs
                // only when MyEnabled is assigned through this CLR property in code.
                if (MyEnabled)
                {
                    
                    bg.Source = ImageSource;
                }
                else
                {
                    bg.Source = DisableImageSource;
                }
            }
        }
       
        #region 属性
        /// <summary>
        /// Registered with no metadata, so the value is null until set, and bg then shows no image.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageContentButton),null);

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        public static readonly DependencyProperty PressImageSourceProperty = DependencyProperty.Register("PressImageSource", typeof(ImageSource), typeof(ImageContentButton), null);

        public ImageSource PressImageSource
        {
            get { return (ImageSource)GetValue(PressImageSourceProperty); }
            set { SetValue(PressImageSourceProperty, value); }
        }
        public static readonly DependencyProperty DisableImageSourceProperty = DependencyProperty.Register("DisableImageSource", typeof(ImageSource), typeof(ImageContentButton), null);

        public ImageSource DisableImageSource
        {
            get { return (ImageSource)GetValue(DisableImageSourceProperty); }
            set { SetValue(DisableImageSourceProperty, value); }
        }

        public static readonly DependencyProperty MyContentProperty = DependencyProperty.Register("MyContent", typeof(string), typeof(ImageContentButton), null);
        public string MyContent
        {
            get
            {
                return (string)this.GetValue(MyContentProperty);
            }
            set
            {
                this.SetValue(MyContentProperty, value);
            }
        }
        /// <summary>
        /// Defaults to a zero Thickness on all four sides.
        /// </summary>
        public static readonly DependencyProperty MyContentPaddingProperty = DependencyProperty.Register("MyContentPadding", typeof(Thickness), typeof(ImageContentButton), new PropertyMetadata(new Thickness(0, 0, 0, 0)));
        public Thickness MyContentPadding
        {
            get
            {
                return (Thickness)this.GetValue(MyContentPaddingProperty);
            }
            set
            {
                this.SetValue(MyContentPaddingProperty, value);
            }
        }
        #endregion

        #region 事件
        public event ImageContentButtonClickEventHandler Clicked;
        protected void OnImageContentButtonClicked()
        {
            // The null check skips raising the event when no handler is attached.
            if (Clicked != null)
            {
                Clicked(this);
            }
        }
        #endregion
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Elements disabled through IsEnabled get no mouse input from WPF, so the disabled
            // image stays until IsEnabled turns true again.
            if (IsEnabled)
            {
                bg.Source = ImageSource;
            }
            else
            {
                bg.Source = DisableImageSource;
            }
        }

        private void control_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the MouseDown from bubbling to parent elements.
            e.Handled = true;
            bg.Source = PressImageSource;
        }

        private void control_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            bg.Source = ImageSource;
            // Clicked is raised on every mouse-up over the control; no earlier press on this
            // control is checked.
            OnImageContentButtonClicked();
        }

        private void control_IsEnabledChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsEnabled)
            {
                bg.Source = ImageSource;
            }
            else
            {
                bg.Source = DisableImageSource;
            }
        }
    }
}
