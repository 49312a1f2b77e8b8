/*
 * Embeds a native child window of the "static" class in the WPF tree through HwndHost. WPF calls
 * BuildWindowCore to create it at 300 by 280 under the host's parent window, and stores its handle
 * in Handle. DestroyWindowCore releases the window again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace renrovia.MyUserControl
{
    internal class VideoConf : HwndHost
    {
        public IntPtr Handle { get; set; }
        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            Handle = Global.CreateWindowEx(0, "static", "", 0x50000000, 0, 0, 300, 280, hwndParent.Handle, (IntPtr)2, IntPtr.Zero, 0);

            return new HandleRef(this, Handle);

        }
        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Messages are left unhandled, so default processing applies.
            handled = false;

            return IntPtr.Zero;
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            Global.DestroyWindow(hwnd.Handle);
        }
    }
}
