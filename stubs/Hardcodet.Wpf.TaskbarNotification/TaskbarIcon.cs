// Stands in for Hardcodet.Wpf.TaskbarNotification's TaskbarIcon (not served here): the members the
// client calls, shown through Windows Forms' NotifyIcon.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// A tray icon: IconSource or Icon is what it shows, a right click opens ContextMenu, a left
    /// click runs LeftClickCommand. It never takes space in the window that holds it.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        private bool disposed;

        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            "IconSource", typeof(ImageSource), typeof(TaskbarIcon), new PropertyMetadata(null, OnIconSourceChanged));

        public static readonly DependencyProperty LeftClickCommandProperty = DependencyProperty.Register(
            "LeftClickCommand", typeof(ICommand), typeof(TaskbarIcon));

        public TaskbarIcon()
        {
            Visibility = Visibility.Collapsed;
            notifyIcon.MouseUp += NotifyIcon_MouseUp;
            notifyIcon.Visible = true;
            // As the library does: the icon leaves the tray when the application ends.
            Dispatcher.ShutdownStarted += (sender, e) => Dispose();
        }

        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public ICommand LeftClickCommand
        {
            get { return (ICommand)GetValue(LeftClickCommandProperty); }
            set { SetValue(LeftClickCommandProperty, value); }
        }

        /// <summary>
        /// The icon shown in the tray; may be set from any thread.
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get { return notifyIcon.Icon; }
            set { notifyIcon.Icon = value; }
        }

        private static void OnIconSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TaskbarIcon owner = (TaskbarIcon)d;
            try
            {
                // As in the library: an ImageSource's text is the address it was loaded from.
                Uri uri = e.NewValue == null ? null : new Uri(e.NewValue.ToString(), UriKind.RelativeOrAbsolute);
                Stream stream = uri == null ? null : OpenStream(uri);
                if (stream != null)
                {
                    using (stream)
                    {
                        owner.Icon = new System.Drawing.Icon(stream);
                    }
                }
            }
            catch (Exception)
            {
                // A missing or unreadable icon leaves the tray icon as it was.
            }
        }

        private static Stream OpenStream(Uri uri)
        {
            const string siteOfOrigin = "pack://siteoforigin:,,,";
            string text = uri.OriginalString;
            if (text.StartsWith(siteOfOrigin, StringComparison.OrdinalIgnoreCase))
            {
                // Files beside the program, as WPF's site of origin is.
                string relative = Uri.UnescapeDataString(text.Substring(siteOfOrigin.Length)).TrimStart('/', '.');
                return File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative));
            }
            if (uri.IsAbsoluteUri && uri.IsFile) return File.OpenRead(uri.LocalPath);
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(uri);
            return info == null ? null : info.Stream;
        }

        private void NotifyIcon_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    // The menu closes when it loses focus only if its window was active.
                    window.Activate();
                }
            }
            else if (e.Button == System.Windows.Forms.MouseButtons.Left && LeftClickCommand != null && LeftClickCommand.CanExecute(null))
            {
                LeftClickCommand.Execute(null);
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }
    }
}
