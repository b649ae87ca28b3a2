/*
 * Supplies disk figures. GetStorageInfo reads the total and free bytes of the drive holding the
 * system directory. GetDiskInfo fills an SSDSmartInfo struct for a physical drive number through a
 * native export.
 */
using System;
using static SoldaZa.System.Storage;

namespace SoldaZa.Utils
{
    class SSDTools
    {
        [global::System.Runtime.InteropServices.DllImport("NativeWrapper.dll", EntryPoint = "GetSSDSmartInfo", CharSet = global::System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        private static extern int GetSSDSmartInfo(int physicalDriveId, ref SSDSmartInfo info);

        internal static System.Performance.StorageInfo GetStorageInfo(string hardDiskName)
        {
            // A value of -1 in both fields means no drive matched the system root.
            var outStatus = new System.Performance.StorageInfo
            {
                totalSpace = -1,
                freeSpace = -1
            };
            string rootStr = global::System.IO.Path.GetPathRoot(Environment.SystemDirectory);
            foreach (global::System.IO.DriveInfo info in global::System.IO.DriveInfo.GetDrives())
            {
                if (info.Name == rootStr)
                {
                    outStatus.totalSpace = info.TotalSize;
                    outStatus.freeSpace = info.TotalFreeSpace;
                }
            }

            return outStatus;
        }
        public static SSDSmartInfo GetDiskInfo(int deviceId)
        {
            SSDSmartInfo smartInfo = new SSDSmartInfo();
            // The struct is passed by reference and returned in the state the native call left it.
            GetSSDSmartInfo(deviceId, ref smartInfo);
            return smartInfo;
        }
    }
}
