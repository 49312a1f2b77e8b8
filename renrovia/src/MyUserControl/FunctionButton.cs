using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// The button of one app or app category in the app centre: MyObject carries the item, and
    /// Clicked hands the button itself to the handler, which reads MyObject.
    /// </summary>
    public class FunctionButton : Button
    {
        public static readonly DependencyProperty MyObjectProperty = DependencyProperty.Register("MyObject", typeof(object), typeof(FunctionButton), null);
        public object MyObject
        {
            get { return GetValue(MyObjectProperty); }
            set { SetValue(MyObjectProperty, value); }
        }

        public event ImageButtonControlClickEventHandler Clicked;

        protected override void OnClick()
        {
            base.OnClick();
            if (Clicked != null)
            {
                Clicked(this);
            }
        }
    }
}
