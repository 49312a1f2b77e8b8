/*
 * Shows one video or image viewer in a borderless, draggable window. The caller sets Filename,
 * IsMySelf and IsFile before calling Init, because Init copies them into the image control only
 * when it creates it. Later changes to these properties do not reach that control. Closing frees
 * each hosted viewer before emptying the panel and closing the window.
 */
using System;
using System.Windows;
using renrovia.MyUserControl;
using System.Windows.Controls;
using System.Windows.Input;

namespace renrovia {
    /// <summary>
    /// ViewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ViewWindow : Window {
        public ViewWindow() {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        private bool _isMySelf = false;
        public bool IsMySelf {
            get { return _isMySelf; }
            set { _isMySelf = value; }
        }

        public string Filename {
            get;
            set;
        }

        public bool IsFile {
            get;
            set;
        }


        /// <summary>
        /// A type other than "video" or "image" adds nothing. Each call appends another viewer
        /// rather than replacing the previous one.
        /// </summary>
        public void Init(string type, string url) {
            if (type == "video") {
                MediaControl mediaControl = new MediaControl(url);
                NavigationPanel.Children.Add(new ViewControl(mediaControl));
            } else if (type == "image") {
                AddImgUserControl imgControl = new AddImgUserControl();
                imgControl.Uri = url;
                imgControl.Filename = Filename;  
                imgControl.IsMySelf = IsMySelf;
                imgControl.IsFile = IsFile;
                NavigationPanel.Children.Add(new ViewControl(imgControl));
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e) {
            // The loop casts every child to ViewControl, so the panel must hold only ViewControl
            // children, which is all Init adds.
            foreach (ViewControl child in NavigationPanel.Children) {
                child.Free();
            }
            // Clearing comes after the loop, because removing children during a foreach over the
            // same collection would throw.
            NavigationPanel.Children.Clear();
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.LeftButton == MouseButtonState.Pressed) {
                this.DragMove();
            }
        }
    }
}
