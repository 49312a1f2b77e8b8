/*
 * A loading indicator animated by a storyboard named Storyboard1 in the control's resources.
 * Active starts the storyboard and Stop stops it; both log failures instead of throwing. Size and
 * dot colour are set in code on named XAML elements. MyText is a string dependency property that
 * also raises PropertyChanged when it is assigned through its CLR setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Media.Animation;



namespace renrovia.MyUserControl
{
    public partial class WaitingControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned once in the static constructor, before any instance can read it.
        /// </summary>
        public static readonly DependencyProperty MyTextProperty;

        public WaitingControl()
        {
            InitializeComponent();

            this.Loaded += (sender, e) => { };
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public string MyText
        {
            get
            {
                return (string)GetValue(MyTextProperty);
            }
            set
            {
                SetValue(MyTextProperty, value);

                // Only the CLR setter raises this; values that reach the property through SetValue
                // or a binding skip the notification.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MyText"));
                }
            }
        }


        static WaitingControl()
        {
            var metaData = new FrameworkPropertyMetadata(null);
            // Registered as an attached property with a null default, although the MyText
            // accessors use it as an ordinary property of this control.
            MyTextProperty = DependencyProperty.RegisterAttached("MyText", typeof(string), typeof(WaitingControl), metaData);
        }


        public async void Active()
        {
            try
            {
                // If the resource is missing, the as-cast yields null, Begin throws, and the catch
                // logs the message.
                Storyboard storyboard = this.Resources["Storyboard1"] as Storyboard;
                storyboard.Begin();
            }
            catch (System.Exception e)
            {
                Global.log.Error("wait active failed,the reason is:" + e.Message);
            }
        }


        public void Stop()
        {
            try
            {
                Storyboard storyboard = this.Resources["Storyboard1"] as Storyboard;
                storyboard.Stop();
            }
            catch (System.Exception e)
            {
                Global.log.Error("wait stop failed,the reason is:" + e.Message);
            }
        }


        /// <summary>
        /// Width and height get the same value, so the loading element stays square.
        /// </summary>
        public void SetPointSize(double value)
        {
            this.loading.Width = value;
            this.loading.Height = value;
        }


        public void SetRotatePoint(double x, double y)
        {

        }


        public void setForground(Brush brush)
        {
            // The same brush is applied to every dot, from ellipse through ellipse17, eighteen in
            // all.
            this.ellipse.Fill = brush;
            this.ellipse1.Fill = brush;
            this.ellipse2.Fill = brush;
            this.ellipse3.Fill = brush;
            this.ellipse4.Fill = brush;
            this.ellipse5.Fill = brush;
            this.ellipse6.Fill = brush;
            this.ellipse7.Fill = brush;
            this.ellipse8.Fill = brush;
            this.ellipse9.Fill = brush;

            this.ellipse10.Fill = brush;
            this.ellipse11.Fill = brush;
            this.ellipse12.Fill = brush;
            this.ellipse13.Fill = brush;
            this.ellipse14.Fill = brush;
            this.ellipse15.Fill = brush;
            this.ellipse16.Fill = brush;
            this.ellipse17.Fill = brush;


        }
    }
}
