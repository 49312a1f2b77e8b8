/*
 * A menu button for a public account. It shows the name from its MenuInfo; on click it either
 * opens a popup listing the submenus or, for a leaf, raises MenuClicked with its own MenuInfo.
 * Clicks on submenu items are forwarded through the same event, so one subscriber handles both
 * levels.
 */
using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// PublicAccountMenuButton.xaml 的交互逻辑
    /// </summary>
    public partial class PublicAccountMenuButton : UserControl
    {
        private PublicMenuInfo menuInfo;
        public PublicMenuInfo MenuInfo
        {
            get
            {
                return this.menuInfo;
            }
            set
            {
                this.menuInfo = value;
            }
        }

        public PublicAccountMenuButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 菜单点击后触发的委托
        /// </summary>
        /// <param name="sender">事件触发者</param>
        /// <param name="menuInfo">菜单实体</param>
        public delegate void MenuClickDelegate(object sender, PublicMenuInfo menuInfo);

        /// <summary>
        /// 菜单点击后触发的事件
        /// </summary>
        public event MenuClickDelegate MenuClicked;

        /// <summary>
        /// 点击菜单后触发事件
        /// </summary>
        /// <param name="menuInfo">菜单实体</param>
        protected void OnMenuClicked(PublicMenuInfo menuInfo)
        {
            // Nothing is raised when no handler is subscribed.
            if (MenuClicked != null)
            {
                MenuClicked(this, menuInfo);
            }
        }

        //点击二级菜单的事件
        private void PublicAccountMenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            // Click sources that are not PublicAccountMenuItem are ignored.
            PublicAccountMenuItem item = sender as PublicAccountMenuItem;
            if (null == item)
            {
                return;
            }

            //判断是否为叶子节点
            if (string.IsNullOrEmpty(item.MenuInfo.type))
            {//没有子节点
                return;
            }
            else
            {
                // Only items whose type is set are forwarded; an item with an empty type is
                // ignored.
                OnMenuClicked(item.MenuInfo);
            }
        }

        private void UserControl_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // HasChildren decides between opening the popup and raising the event. MenuInfo is
            // read without a null check, so it must be set before the user clicks, and also before
            // Loaded reads its name.
            if (this.MenuInfo.HasChildren)
            {
                //有下级菜单
                this.popup.IsOpen = true;
                this.menu.ItemsSource = this.MenuInfo.SubMenuList;
            }
            else
            {
                //叶子节点，无需下级菜单
                this.OnMenuClicked(this.MenuInfo);
            }


        }

        private void UserControl_Loaded_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.text.Text = this.MenuInfo.name;
        }

    }
}
