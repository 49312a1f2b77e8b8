/*
 * Offers an available update in a small dialog. The caller sets URL, Version and Desc before
 * showing it, because the load handler reads Version and Desc only once. On load the window
 * centres itself over the main window and fills the title and body text. Confirming starts
 * update.exe from the program's base directory with the URL as its argument, then closes and ends
 * the whole process. Cancelling only closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace renrovia
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
        }

        public string URL
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string Desc
        {
            get;
            set;
        }

        //确认更新
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string cur = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory normally ends with a path separator, so plain concatenation gives a
            // file next to the running program.
            string exe = cur + "update.exe";
            Process p = new Process();
            p.StartInfo.FileName = exe;
            // The quotes keep a URL containing spaces as one argument, and any embedded quote
            // becomes %22 so it can't end that argument early; a null URL gives "".
            p.StartInfo.Arguments = "\"" + (URL ?? "").Replace("\"", "%22") + "\"";
            p.Start();
            this.Close();
            Environment.Exit(0);
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            string v = Application.Current.FindResource("CheckNewVersion").ToString();
            // Example: main Left 100 and Width 800 with this Width 400 gives 100 + 400 - 200 =
            // 300.
            Left = (Global.MainWindow.Left + Global.MainWindow.Width / 2 - this.Width / 2);
            Top = (Global.MainWindow.Top + Global.MainWindow.Height / 2 - this.Height / 2);
            title.Text = v + Version;
            content.Text = Desc;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        

    }
}
