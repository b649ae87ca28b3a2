using System;

namespace VersaAIPlusBackground.Utils
{
    public static class WindowHelper
    {
        /// <summary>
        /// The top-level window with that title, or IntPtr.Zero.
        /// </summary>
        public static IntPtr FindWindowsByName(string windowName)
        {
            return NativeMethods.FindWindow(null, windowName);
        }
    }
}
