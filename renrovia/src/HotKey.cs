using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace renrovia
{
    /// <summary>
    /// System-wide hotkeys: Windows sends WM_HOTKEY with the id to the window that registered it.
    /// </summary>
    public static class HotKey
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, Keys vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
