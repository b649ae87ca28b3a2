/*
 * Declares the external native functions that report whether airplane mode is on and switch it on
 * or off.
 */
using System.Runtime.InteropServices;

namespace SoldaZa.Utils
{
	class AirplaneTools
	{
        [DllImport("NativeWrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool IsAirplaneModeEnable();

        [DllImport("NativeWrapper.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool EnableAirplaneMode(bool enable);
    }
}
