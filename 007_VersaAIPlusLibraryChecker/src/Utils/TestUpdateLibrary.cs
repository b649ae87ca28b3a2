using Microsoft.Win32;

namespace VersaAIPlusLibraryChecker.Utils
{
    internal static class TestUpdateLibrary
    {
        /// <summary>
        /// The test delay before an install, in seconds, from the TestMode registry key; 0 when
        /// unset.
        /// </summary>
        internal static int CheckDebugValue()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CALTETIX\AICM\TestMode"))
            {
                return key?.GetValue("UpdateLibraryDelaySeconds") is int seconds ? seconds : 0;
            }
        }
    }
}
