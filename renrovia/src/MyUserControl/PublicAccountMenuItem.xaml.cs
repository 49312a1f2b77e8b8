/*
 * A menu item that holds a PublicMenuInfo as a dependency property, so menu templates can bind
 * each submenu entry's data to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// PublicAccountMenuItem.xaml 的交互逻辑
    /// </summary>
    public partial class PublicAccountMenuItem : MenuItem
    {
        //公共账号菜单类型
        public PublicMenuInfo MenuInfo
        {
            // Reads through GetValue, so values set by bindings or styles are returned; the null
            // metadata makes the default null.
            get { return (PublicMenuInfo)GetValue(MenuInfotProperty); }
            set { SetValue(MenuInfotProperty, value); }
        }
        // 依赖属性
        public static readonly DependencyProperty MenuInfotProperty =
                            DependencyProperty.Register("MenuInfo", typeof(PublicMenuInfo),
                                                        typeof(PublicAccountMenuItem), null);

        public PublicAccountMenuItem()
        {
            InitializeComponent();
        }
    }
}
