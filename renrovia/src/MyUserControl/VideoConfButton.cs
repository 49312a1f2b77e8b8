/*
 * A button that exposes VideoCount, the number of people in the conference, as a dependency
 * property with a default of 0, so bindings and styles can read it.
 */
using System.Windows;
using System.Windows.Controls;

namespace renrovia.MyUserControl
{
    /// <summary>
    /// 主界面上提示当前群正在进行视频会议的按钮，VideoCount 为会议人数
    /// </summary>
    public class VideoConfButton : Button
    {
        public static readonly DependencyProperty VideoCountProperty = DependencyProperty.Register("VideoCount", typeof(int), typeof(VideoConfButton), new PropertyMetadata(0));

        public int VideoCount
        {
            get { return (int)GetValue(VideoCountProperty); }
            set { SetValue(VideoCountProperty, value); }
        }
    }
}
