/*
 * Lists the disk drives that WMI reports as supporting removable media, together with their
 * identity, size and volumes. It queries Win32_DiskDrive, then follows WMI associations from each
 * drive to its partitions and from each partition to its logical disks. GetRemovableDisks runs the
 * walk: IsRemovableDevice filters drives, BuildRemovableDiskInfo fills a record and GetDiskVolumes
 * collects volumes through BuildVolumeInfo. Top-level failures become InvalidOperationException
 * with the cause kept. A failure on one drive or volume drops only that item, while a failure in
 * an association query ends that drive's volume collection early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using static SoldaZa.System.Storage;

namespace SoldaZa.Utils
{
    internal static class DiskUtility
    {
        private const string WmiNamespace = @"root\CIMV2";
        private const string DiskDriveQuery = "SELECT * FROM Win32_DiskDrive";
        /// <summary>
        /// In Win32_DiskDrive.Capabilities, code 7 means "Supports Removable Media".
        /// </summary>
        private const ushort RemovableMediaCapability = 7;

        internal static List<RemovableDiskInfo> GetRemovableDisks()
        {
            var result = new List<RemovableDiskInfo>();
            
            try
            {
                using var searcher = new ManagementObjectSearcher(WmiNamespace, DiskDriveQuery);
                using var collection = searcher.Get();

                foreach (ManagementObject diskDrive in collection)
                {
                    if (IsRemovableDevice(diskDrive))
                    {
                        var diskInfo = BuildRemovableDiskInfo(diskDrive);
                        if (diskInfo != null)
                        {
                            result.Add(diskInfo);
                        }
                    }
                }
            }
            catch (ManagementException ex)
            {
                // ManagementException is caught first so WMI errors get their own message, and any
                // other error gets a general one; both are wrapped so callers handle a single
                // exception type.
                throw new InvalidOperationException("WMI查询失败 / WMI query failed", ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("获取磁盘信息失败 / Failed to get disk information", ex);
            }

            return result;
        }

        private static bool IsRemovableDevice(ManagementObject diskDrive)
        {
            try
            {
                // If the property is absent or not a ushort array, the as-cast yields null and the
                // drive counts as not removable.
                var capabilities = diskDrive["Capabilities"] as ushort[];
                return capabilities is not null && 
                       capabilities.Contains(RemovableMediaCapability);
            }
            catch
            {
                // Any error reading the property counts as not removable, so one odd drive does
                // not abort the whole listing.
                return false;
            }
        }

        private static RemovableDiskInfo BuildRemovableDiskInfo(ManagementObject diskDrive)
        {
            try
            {
                // A missing Size is replaced by 0 before conversion. IsRemovableMedia is set to
                // true because only drives that passed IsRemovableDevice get here.
                return new RemovableDiskInfo
                {
                    DeviceId = diskDrive["DeviceID"]?.ToString() ?? string.Empty,
                    PnpDeviceId = diskDrive["PNPDeviceID"]?.ToString() ?? string.Empty,
                    Manufacturer = diskDrive["Manufacturer"]?.ToString() ?? string.Empty,
                    Model = diskDrive["Model"]?.ToString() ?? string.Empty,
                    TotalSize = Convert.ToUInt64(diskDrive["Size"] ?? 0UL),
                    IsRemovableMedia = true,
                    Volumes = GetDiskVolumes(diskDrive)
                };
            }
            catch (Exception)
            {
                // Null tells GetRemovableDisks to skip this drive instead of failing the whole
                // list.
                return null;
            }
        }
            
        private static List<DiskVolumeInfo> GetDiskVolumes(ManagementObject diskDrive)
        {
            var volumes = new List<DiskVolumeInfo>();

            try
            {
                // 通过关联查询获取分区
                using var partitions = diskDrive.GetRelated("Win32_DiskPartition");
                // Each partition is itself a ManagementObject, so it can follow its own
                // association to the logical disks on it; a partition with no logical disk adds
                // nothing.
                foreach (ManagementBaseObject partition in partitions)
                {
                    using var logicalDisks = ((ManagementObject)partition).GetRelated("Win32_LogicalDisk");
                    foreach (ManagementBaseObject logicalDisk in logicalDisks)
                    {
                        var volumeInfo = BuildVolumeInfo((ManagementObject)logicalDisk);
                        if (volumeInfo != null)
                        {
                            volumes.Add(volumeInfo);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // If any association query throws, the volumes gathered so far are returned and the
            // remaining ones are left out.
            return volumes;
        }

        private static DiskVolumeInfo BuildVolumeInfo(ManagementObject logicalDisk)
        {
            try
            {
                // A missing DriveType becomes 0, which the filter below rejects.
                ushort driveType = Convert.ToUInt16(logicalDisk["DriveType"] ?? 0);

                // Only DriveType 2 (removable) and 3 (local disk) are kept; for example, network
                // (4) or CD-ROM (5) volumes are dropped.
                if (driveType != 2 && driveType != 3)
                    return null;
                // IsSystemVolume compares the drive letter, such as "C:", with the SystemDrive
                // environment variable, ignoring case. String fields stay null when WMI has no
                // value for them.
                return new DiskVolumeInfo
                {
                    DriveLetter = logicalDisk["DeviceID"]?.ToString(),
                    FileSystem = logicalDisk["FileSystem"]?.ToString(),
                    VolumeLabel = logicalDisk["VolumeName"]?.ToString(),
                    VolumeSerialNumber = logicalDisk["VolumeSerialNumber"]?.ToString(),
                    TotalSize = Convert.ToUInt64(logicalDisk["Size"] ?? 0UL),
                    FreeSpace = Convert.ToUInt64(logicalDisk["FreeSpace"] ?? 0UL),
                    IsSystemVolume = string.Equals(logicalDisk["DeviceID"]?.ToString(), Environment.GetEnvironmentVariable("SystemDrive"), StringComparison.OrdinalIgnoreCase)
                };
            }
            catch (Exception)
            {
                // Null makes GetDiskVolumes skip this volume and carry on with the rest.
                return null;
            }
        }
    }
}
