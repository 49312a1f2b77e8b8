/*
 * A dialog for choosing the letter of a capture hotkey. On load it fills keyList with the letters
 * A to Z and preselects the letter stored for the current capture mode. On OK it writes the chosen
 * letter back to that same setting, saves the settings and has the main window register its
 * capture shortcuts again. Cancel only closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace renrovia
{
    /// <summary>
    /// Chooses the letter of the screenshot hotkey (Ctrl+Alt+letter) for the capture mode in use:
    /// HotKey for the rectangle mode, ZHotKey when Global.CutScreen is set.
    /// </summary>
    public partial class SetHotKey : Window
    {
        public SetHotKey()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Keys.A to Keys.Z are consecutive values in Windows Forms, so this loop adds the 26
            // letters in order.
            for (Keys key = Keys.A; key <= Keys.Z; key++)
            {
                keyList.Items.Add(key);
            }
            keyList.SelectedItem = Global.CutScreen ? Properties.Settings.Default.ZHotKey : Properties.Settings.Default.HotKey;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (keyList.SelectedItem != null)
                {
                    if (Global.CutScreen)
                        Properties.Settings.Default.ZHotKey = (Keys)keyList.SelectedItem;
                    else
                        Properties.Settings.Default.HotKey = (Keys)keyList.SelectedItem;
                    Properties.Settings.Default.Save();
                    // The shortcuts are registered again after Save so the new letter works
                    // without a restart; with nothing selected, neither step runs.
                    Global.MainWindow.SetCutScreenShortcuts();
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the window still closes.
                Global.log.Error("设置快捷键异常：" + ex.Message);
            }
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
