using Microsoft.Win32;

namespace VersaAIPlusService.Util
{
    public static class OOBEHelper
    {
        /// <summary>
        /// Windows setup is done when it marks neither the system setup nor the out-of-box
        /// experience as in progress (HKLM\SYSTEM\Setup).
        /// </summary>
        public static bool IsOobeCompleted()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\Setup"))
            {
                return (int)(key?.GetValue("SystemSetupInProgress") ?? 0) == 0 && (int)(key?.GetValue("OOBEInProgress") ?? 0) == 0;
            }
        }
    }
}
