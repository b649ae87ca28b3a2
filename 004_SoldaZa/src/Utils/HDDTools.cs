/*
 * Reads one physical drive's SMART data through the native wrapper into an HDDSmartInfo from
 * Storage, returning whatever the native call filled in.
 */
using static SoldaZa.System.Storage;

namespace SoldaZa.Utils
{
    class HDDTools
    {
        [global::System.Runtime.InteropServices.DllImport("NativeWrapper.dll", EntryPoint = "GetHDDSmartInfo", CharSet = global::System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern int GetHDDSmartInfo(int physicalDriveId, ref HDDSmartInfo info);

        /// <summary>
        /// deviceId is the physical drive number, passed straight to the native call.
        /// </summary>
        public static HDDSmartInfo GetDiskInfo(int deviceId)
        {
            HDDSmartInfo smartInfo = new HDDSmartInfo();
            // As in SSDTools, a failed native call leaves the default field values.
            GetHDDSmartInfo(deviceId, ref smartInfo);
            return smartInfo;
        }
    }
}
