/*
 * Shows a clickable image-style control by swapping the Background of the inner element bg among
 * three brushes: ImageSource when enabled, PressImageSource while pressed, and DisableImageSource
 * when disabled. A mouse press shows the pressed brush, saves Foreground into tmpBrush, paints the
 * text white and raises Clicked right away rather than on release. Mouse up and mouse leave put
 * back the normal brush and the saved foreground, but only while IsEnabled is true. Loading and
 * IsEnabledChanged choose the brush from the built-in IsEnabled, while the MyEnabled setter swaps
 * it from its own value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// BackgroundImageControl.xaml 的交互逻辑
    /// </summary>
    public partial class BackgroundImageControl : UserControl
    {
        /// <summary>
        /// The default of 0 gives square corners until a caller sets a radius.
        /// </summary>
        public static readonly DependencyProperty MyCornerRadiusProperty = DependencyProperty.Register("MyCornerRadius", typeof(CornerRadius), typeof(BackgroundImageControl), new PropertyMetadata(new CornerRadius(0)));
        public CornerRadius MyCornerRadius
        {
            get { return (CornerRadius)GetValue(MyCornerRadiusProperty); }
            set { SetValue(MyCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Defaults to true. The background swap in the setter below runs only when the value is
        /// assigned through this CLR property; values set with SetValue or by a binding go straight
        /// to the dependency property and leave bg unchanged.
        /// </summary>
        public static readonly DependencyProperty MyEnabledProperty = DependencyProperty.Register("MyEnabled", typeof(bool), typeof(BackgroundImageControl), new PropertyMetadata(true));
        public bool MyEnabled
        {
            get { return (bool)GetValue(MyEnabledProperty); }
            set {
                SetValue(MyEnabledProperty, value);
                if (this.MyEnabled)
                {
                    this.bg.Background = this.ImageSource;
                }
                else
                {
                    this.bg.Background = this.DisableImageSource;
                }
            }
        }

        /// <summary>
        /// Registered without metadata, so this and the two brush properties below are null until
        /// set, and assigning null leaves bg without a background.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(Brush), typeof(BackgroundImageControl));
        public Brush ImageSource
        {
            get { return (Brush)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public static readonly DependencyProperty PressImageSourceProperty = DependencyProperty.Register("PressImageSource", typeof(Brush), typeof(BackgroundImageControl));
        public Brush PressImageSource
        {
            get { return (Brush)GetValue(PressImageSourceProperty); }
            set { SetValue(PressImageSourceProperty, value); }
        }

        public static readonly DependencyProperty DisableImageSourceProperty = DependencyProperty.Register("DisableImageSource", typeof(Brush), typeof(BackgroundImageControl));
        public Brush DisableImageSource
        {
            get { return (Brush)GetValue(DisableImageSourceProperty); }
            set { SetValue(DisableImageSourceProperty, value); }
        }

        public static readonly DependencyProperty MyContentProperty = DependencyProperty.Register("MyContent", typeof(string), typeof(BackgroundImageControl));
        public string MyContent
        {
            get { return (string)GetValue(MyContentProperty); }
            set { SetValue(MyContentProperty, value); }
        }

        public static readonly DependencyProperty MyContentPaddingProperty = DependencyProperty.Register("MyContentPadding", typeof(Thickness), typeof(BackgroundImageControl), new PropertyMetadata(new Thickness(0)));
        public Thickness MyContentPadding
        {
            get { return (Thickness)GetValue(MyContentPaddingProperty); }
            set { SetValue(MyContentPaddingProperty, value); }
        }

        /// <summary>
        /// 事件句柄，处理程序与它相连2012/2/27
        /// </summary>
        private ImageButtonControlClickEventHandler _ImageButtonControlEvent;

        /// <summary>
        /// 当自定义控件被点击产生此事件
        /// </summary>
        public event ImageButtonControlClickEventHandler Clicked
        {

            //用于手动添加和移除事件
            add
            {
                _ImageButtonControlEvent += value;
            }

            remove
            {
                _ImageButtonControlEvent -= value;
            }
        }

        /// <summary>
        /// 触发自定义事件
        /// </summary>
        protected void OnBackgroundImageControlClicked()
        {
            //检测事件处理程序是否已被附加，如果移除事件处理程序，则有可能为空
            if (_ImageButtonControlEvent != null)
            {
                // The control passes itself as the only argument, so handlers can tell which
                // button raised the event.
                this._ImageButtonControlEvent(this);
            }
        }

        /// <summary>
        /// Holds the foreground from before the last press; it stays null until the first press,
        /// which is why the restore paths check it first.
        /// </summary>
        Brush tmpBrush;

        public BackgroundImageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chooses the first background from IsEnabled, not MyEnabled, since no mouse event has
        /// happened yet.
        /// </summary>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (this.IsEnabled)
            {
                this.bg.Background = this.ImageSource;
            }
            else
            {
                this.bg.Background = this.DisableImageSource;
            }
        }

        /// <summary>
        /// Marking the event handled stops the press from bubbling to parent elements. The order
        /// matters: tmpBrush must be saved before Foreground is overwritten with white, or the
        /// restore would bring back white.
        /// </summary>
        private void control_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.bg.Background = this.PressImageSource;
            this.tmpBrush = this.Foreground;
            this.Foreground = Brushes.White;
            OnBackgroundImageControlClicked();
        }

        /// <summary>
        /// When the control is disabled, neither the background nor the foreground is restored
        /// here, so the disabled brush set elsewhere stays visible.
        /// </summary>
        private void control_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            if (this.IsEnabled)
            {
                this.bg.Background = this.ImageSource;
                if (this.tmpBrush != null)
                {
                    this.Foreground = this.tmpBrush;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Keeps bg in step with the built-in enabled state whenever it changes after loading.
        /// </summary>
        private void control_IsEnabledChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsEnabled)
            {
                this.bg.Background = this.ImageSource;
            }
            else
            {
                this.bg.Background = this.DisableImageSource;
            }
        }

        /// <summary>
        /// Undoes the pressed look if the pointer leaves before release, using the same steps as
        /// mouse up.
        /// </summary>
        private void control_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (this.IsEnabled)
            {
                this.bg.Background = this.ImageSource;
                if (this.tmpBrush != null)
                {
                    this.Foreground = this.tmpBrush;
                }
            }
        }
    }

}
