/*
 * Declares the user32 entry points and virtual-key codes used for keyboard simulation, lock-key
 * checks and window lookup.
 */
using System;
using System.Runtime.InteropServices;

namespace VersaAIPlusBackground.Utils
{
    internal static class NativeMethods
    {
        internal const byte VK_ESCAPE = 0x1B;
        internal const int VK_CAPITAL = 0x14;
        internal const int VK_NUMLOCK = 0x90;
        internal const int VK_SCROLL = 0x91;
        internal const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        internal static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// The returned short holds the toggle state in bit 0 and the pressed state in the high
        /// bit.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern short GetKeyState(int nVirtKey);
    }
}
