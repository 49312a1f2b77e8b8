/*
 * A user control that shows one picture from PicPath. It loads the image when the control is
 * loaded, opens the picture in a modal ViewWindow on a left click, and raises DeletePicEvent when
 * the delete element is clicked. PicPath has to be set before the Loaded event fires, because that
 * is the only place the image is read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// 删除的图片控件
    /// </summary>
    public partial class DeletePicControl : UserControl
    {
        public DeletePicControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string PicPath;

        /// <summary>
        /// 点击删除后 响应的事件
        /// </summary>
        public event DeletePicEventHandler DeletePicEvent;
        /// <summary>
        /// Passes the control as both the sender and the argument. The null check skips the call
        /// when nothing has subscribed.
        /// </summary>
        protected void OnDeletePicEvent(DeletePicControl e)
        {
            if (DeletePicEvent != null)
            {
                DeletePicEvent(this, e);
            }
        }
        public delegate void DeletePicEventHandler(object sender, DeletePicControl e);



        //控件加载
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // PicPath is read only here, so changing it later does not reload the picture.
            this.pic.Source = Global.InitImage(this.PicPath);
        }

        //查看大图
        private void pic_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ViewWindow viewW = new ViewWindow();
            viewW.IsFile = true;
            viewW.Width = 1024;
            viewW.Height = 600;
            viewW.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Opens at 1024 by 600 in the centre of the screen and blocks until the window is
            // closed.
            viewW.Init("image", this.PicPath);
            viewW.ShowDialog();
        }

        //点击删除
        private void del_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The control does not remove itself; whoever subscribes to the event has to do that.
            this.OnDeletePicEvent(this);
        }
    }
}
