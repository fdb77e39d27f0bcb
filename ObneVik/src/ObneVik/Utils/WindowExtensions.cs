using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ObneVik.Utils
{
    public static class WindowExtensions
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        // FLASHW_ALL | FLASHW_TIMERNOFG: caption and taskbar button, until the window comes to the foreground.
        private const uint FlashAllUntilForeground = 3 | 12;

        [DllImport("user32.dll")]
        private static extern bool FlashWindowEx(ref FLASHWINFO info);

        /// <summary>Flashes the window's caption and taskbar button the given number of times.</summary>
        public static void FlashWindow(Window window, int count)
        {
            FLASHWINFO info = new FLASHWINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            info.hwnd = new WindowInteropHelper(window).Handle;
            info.dwFlags = FlashAllUntilForeground;
            info.uCount = (uint)count;
            FlashWindowEx(ref info);
        }
    }
}
