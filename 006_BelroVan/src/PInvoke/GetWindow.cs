using System.Runtime.InteropServices;

namespace BelroVan.PInvoke
{
    /// <summary>
    /// The uCmd values of Win32 GetWindow.
    /// </summary>
    public enum GetWindow_Cmd : uint
    {
        GW_HWNDFIRST = 0,
        GW_HWNDLAST = 1,
        GW_HWNDNEXT = 2,
        GW_HWNDPREV = 3,
        GW_OWNER = 4,
        GW_CHILD = 5,
        GW_ENABLEPOPUP = 6
    }

    /// <summary>
    /// Win32 GetLastInputInfo needs cbSize set to the struct size, 8 bytes, before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO
    {
        public uint cbSize; // Sets the size of the structure used by the C code.  
        /// <summary>
        /// This is a tick count in milliseconds, so it wraps after about 49.7 days.
        /// </summary>
        public uint dwTime; // This sets the number of milliseconds since the system was started, which is how the struct records idle time.  
    }

    /// <summary>
    /// In Win32, Right and Bottom lie just outside the area. With Left 100 and Right 300 the width
    /// is 200.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT //C++ style rectangle, top bottom left and right are independent ints
    {
        public int Left; // x position of upper-left corner  
        public int Top; // y position of upper-left corner  
        public int Right; // x position of lower-right corner  
        public int Bottom; // y position of lower-right corner  
    }
    
}
