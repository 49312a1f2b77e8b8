using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// VideoConfInvite.xaml 的交互逻辑
    /// </summary>
    public partial class videoConfInvite : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Fields are read only in the handlers below, so they must be set before the control loads
        /// or is clicked.
        /// </summary>
        public string roomjid;
        public string imageUrl;
        public string titleStr;
        public string contentStr;

        public videoConfInvite()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 点击时强制加入视频会议
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Joins using whatever roomjid holds at click time; no null check is made here.
            Global.MainPage.ChatWithVideoConf(roomjid, false, false);
        }


        /// <summary>
        /// 显示该控件的时候
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // A custom image URL that is not absolute makes the Uri constructor throw, so the
                // title and content are set first and still show.
                title.Text = titleStr;
                content.Text = contentStr;
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    image.Source = new BitmapImage(new Uri(imageUrl));
                }
                else
                {
                    image.Source = new BitmapImage(new Uri("pack://siteoforigin:,,,./Photo/VideoConf/videoInvite.png"));
                }                
            }
            catch (Exception z)
            {
                Global.log.Error("videoConfInvite异常：" + z.Message);
            }
        }
    }
}
