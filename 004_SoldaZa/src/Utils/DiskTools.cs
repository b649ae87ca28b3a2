/*
 * Reports three facts about the disk that holds the Windows system directory: the
 * performance-counter instance name of its physical disk, its total and free bytes, and whether it
 * is an SSD or HDD. The drive is found from the root of the system directory path.
 * GetSystemDiskInfo calls GetSystemDiskType only after a drive in the drive list matches that
 * root. GetSystemDiskName traces any failure and returns the fallback string "0"; the other two
 * methods let exceptions pass to the caller.
 */
using System;
using System.Diagnostics;
using static SoldaZa.System.Storage;
using System.IO;
using System.Linq;
using System.Management;

namespace SoldaZa.Utils
{
    /// <summary>
    /// 磁盘工具类，提供系统磁盘信息获取功能
    /// </summary>
    internal class DiskTools
    {
        /// <summary>
        /// 获取系统盘名
        /// </summary>
        /// <returns>系统盘名</returns>
        internal static string GetSystemDiskName()
        {
            try
            {
                string systemRoot = Path.GetPathRoot(Environment.SystemDirectory);//C:\            
                // Dropping the last character turns a root such as "C:\" into "C:", the form used
                // inside PhysicalDisk instance names.
                string systemDrive = systemRoot.Substring(0, systemRoot.Length - 1);//C:

                var category = new PerformanceCounterCategory("PhysicalDisk");
                foreach (string instance in category.GetInstanceNames())
                {
                    // Contains is a substring test, so the first instance whose name includes the
                    // drive letter and colon wins, even if that instance lists several volumes.
                    if (instance.Contains(systemDrive))
                    {
                        return instance;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{DateTime.Now}DranovioSupportError--------[SERVICE]--------[PerformanceTools]--------[GetSystemDiskName]-------->>>>[Error:{ex.Message}]");
            }

            // "0" is returned both when no instance mentions the system drive and when the counter
            // lookup throws.
            return "0";
        }

        /// <summary>
        /// 获取系统磁盘类型信息
        /// </summary>
        /// <returns>磁盘类型</returns>     
        private static DiskType GetSystemDiskType()
        {
            // Uses the Windows Storage management namespace on the local machine, where MSFT_Disk
            // exposes IsSystem, BusType and Number.
            ManagementScope scopeDisk = new ManagementScope(@"\\localhost\ROOT\Microsoft\Windows\Storage");
            ObjectQuery queryDisk = new ObjectQuery("SELECT * FROM MSFT_Disk");
            using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(scopeDisk, queryDisk))
            {
                using var disks = objectSearcher.Get();
                foreach (var obj in disks)
                {
                    bool isSystem = (bool)obj["IsSystem"];
                    // Only the first disk flagged as system is examined; every branch below
                    // returns, so later disks are never visited.
                    if (isSystem == true)
                    {
                        SmartInfoTools.BusType busType = (SmartInfoTools.BusType)(ushort)obj["BusType"];
                        // NVMe counts as SSD; a SATA disk is an SSD when its physical disk reports
                        // media type 4 (SSD), else an HDD.
                        if (busType == SmartInfoTools.BusType.BusTypeSata)
                        {
                            // The disk's Number is matched against the DeviceId of
                            // MSFT_PhysicalDisk to find the physical disk behind it.
                            using var physicalDiskSearcher = new ManagementObjectSearcher(scopeDisk, new ObjectQuery("SELECT MediaType FROM MSFT_PhysicalDisk WHERE DeviceId = '" + obj["Number"] + "'"));
                            using var physicalDisks = physicalDiskSearcher.Get();
                            // If the query returns no physical disk, Any is false and the result
                            // is HDD.
                            return physicalDisks.Cast<ManagementBaseObject>().Any(disk => (ushort)disk["MediaType"] == 4) ? DiskType.SSD : DiskType.HDD;
                        }
                        else if (busType == SmartInfoTools.BusType.BusTypeNvme)
                        {
                            return DiskType.SSD;
                        }
                        else
                        {
                            // Any other bus type, such as USB or RAID, gives Unknown rather than a
                            // guess.
                            return DiskType.Unknown;
                        }
                    }
                }
            }
            // Reached when no disk reports IsSystem, including when the query returns nothing.
            return DiskType.Unknown;
        }

        /// <summary>
        /// 获取系统磁盘信息
        /// </summary>
        /// <returns>系统磁盘信息</returns>
        private static SystemDiskInfo GetSystemDiskInfo()
        {
            string systemRoot = Path.GetPathRoot(Environment.SystemDirectory);//C:\

            SystemDiskInfo systemDiskInfo = new SystemDiskInfo();
            // -1 marks both sizes as unknown if no drive matches the system root; diskType then
            // keeps its default value.
            systemDiskInfo.totalSpace = -1;
            systemDiskInfo.freeSpace = -1;

            //遍历所有驱动一个备选方案
            var drives = DriveInfo.GetDrives();            
            foreach (DriveInfo drive in drives)
            {
                // Drive names have the same "C:\" form as the path root, so an exact,
                // case-sensitive comparison is used.
                if (drive.Name == systemRoot)
                {
                    //C:\        
                    systemDiskInfo.totalSpace = drive.TotalSize;
                    systemDiskInfo.freeSpace = drive.TotalFreeSpace;
                    systemDiskInfo.diskType = GetSystemDiskType();
                    return systemDiskInfo;
                }
            }

            return systemDiskInfo;
        }        
    }
}
