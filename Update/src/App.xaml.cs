/*
 * Starts the updater by showing MainWindow with the first command-line argument as its URL, or an
 * empty string when there is none. WriteFile appends a timestamped line to update.log beside the
 * executable and ignores any error.
 */
using System;
using System.IO;
using System.Windows;

namespace Update
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow { URL = e.Args.Length > 0 ? e.Args[0] : "" }.Show();
        }

        /// <summary>
        /// 写日志(不抛异常)
        /// </summary>
        public static void WriteFile(string msg)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.log");
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + msg + Environment.NewLine);
            }
            catch { }
        }
    }
}
