/*
 * Toggles the main window from the tray icon: a minimized window is restored and shown in the
 * taskbar again, and any other state is minimized. The command can always execute and never raises
 * CanExecuteChanged.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace renrovia.Command
{
    internal class TrayIconCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (Global.MainWindow.WindowState == WindowState.Minimized)
            {
                Global.MainWindow.WindowState = WindowState.Normal;
                Global.MainWindow.ShowInTaskbar = true;
            }
            else
            {
                Global.MainWindow.WindowState = WindowState.Minimized;
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }
    }
}
