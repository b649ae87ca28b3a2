/*
 * Reports on the machine's disks through WMI storage classes and drive information, and judges
 * their health against thresholds. GetDiskSmartInfo walks the physical disks and hands SATA and
 * NVMe ones to HDDTools or SSDTools. The Is... checks and GetStorageStatusInfo each call it
 * afresh, so every call re-enumerates the disks. Each threshold property reads the registry once,
 * on first access, and caches the result in static fields shared by all callers. Space checks go
 * through GetSystemDiskInfo, which classifies the system disk with GetSystemDiskType, while
 * removable disks are handed off to DiskUtility.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Management;
using SoldaZa.Utils;
using Newtonsoft.Json;

namespace SoldaZa.System
{
    public class Storage
    {
        /// <summary>
        /// Registry path passed with every key below; each threshold property reads one named value
        /// under it.
        /// </summary>
        private const string ThresholdValueRegPath = "\\HKEY_LOCAL_MACHINE\\SOFTWARE\\CALTETIX\\DranovioSupport\\ThresholdValue";

        /// <summary>
        /// One flag per threshold property. A flag turns true after the first registry read, so
        /// later gets return the cached field without touching the registry again, even when that
        /// first read gave nothing usable.
        /// </summary>
        private static bool systemDiskSpacePercentThresholdControl = false;
        private static bool reallocatedSectorCountThresholdControl = false;
        private static bool reallocatedSectorAddCountThresholdControl = false;
        private static bool powerOnHoursCountThresholdControl = false;
        private static bool writeCountThresholdControl = false;
        private static bool calibrationRetryCountThresholdControl = false;
        private static bool seperateAvailableSpareThresholdControl = false;
        private static bool seperatePercentageUsedThresholdControl = false;
        private static bool seperateMediaErrorsThresholdControl = false;

        /// <summary>
        /// Loads the percentage lazily on first access. A null result, or any registry value
        /// outside 0 to 100, leaves the default of 10 in place. For example, a stored 150 fails the
        /// range test, and the getter keeps returning 10 for the life of the process.
        /// </summary>
        public static int SystemDiskSpacePercentThreshold
        {
            get
            {
                if (!systemDiskSpacePercentThresholdControl)
                {
                    var systemDiskSpacePercentThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        SystemDiskSpacePercentThresholdRegKey);
                    // Set before validation, so a rejected value is not read again on each later
                    // access.
                    systemDiskSpacePercentThresholdControl = true;
                    if (systemDiskSpacePercentThresholdValue <= 100 && systemDiskSpacePercentThresholdValue >= 0)
                    {
                        systemDiskSpacePercentThreshold = systemDiskSpacePercentThresholdValue.Value;
                    }
                }

                return systemDiskSpacePercentThreshold;
            }
        }

        /// <summary>
        /// Uses the same lazy pattern as the percentage threshold but checks only a lower bound:
        /// any non-negative value replaces the default of 51, while null or a negative value keeps
        /// it.
        /// </summary>
        public static int ReallocatedSectorCountThreshold
        {
            get
            {
                if (!reallocatedSectorCountThresholdControl)
                {
                    var reallocatedSectorCountThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        ReallocatedSectorCountThresholdRegKey);
                    reallocatedSectorCountThresholdControl = true;
                    // The comparison on the nullable result is false for null, so .Value below is
                    // reached only when a value is present.
                    if (reallocatedSectorCountThresholdValue >= 0)
                    {
                        reallocatedSectorCountThreshold = reallocatedSectorCountThresholdValue.Value;
                    }
                }

                return reallocatedSectorCountThreshold;
            }
        }
        
        
        /// <summary>
        /// Loaded lazily in the same way; a non-negative registry value replaces the default of 6.
        /// </summary>
        public static int ReallocatedSectorAddCountThreshold
        {
            get
            {
                if (!reallocatedSectorAddCountThresholdControl)
                {
                    var reallocatedSectorAddCountThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        ReallocatedSectorAddCountThresholdRegKey);
                    reallocatedSectorAddCountThresholdControl = true;
                    if (reallocatedSectorAddCountThresholdValue >= 0)
                    {
                        reallocatedSectorAddCountThreshold = reallocatedSectorAddCountThresholdValue.Value;
                    }
                }

                return reallocatedSectorAddCountThreshold;
            }
        }
        
        /// <summary>
        /// Default 10001. Both IsHDDPowerOnHoursTooLong and IsSSDPowerOnHoursTooLong compare
        /// against it, so changing it moves both checks.
        /// </summary>
        public static int PowerOnHoursCountThreshold
        {
            get
            {
                if (!powerOnHoursCountThresholdControl)
                {
                    var powerOnHoursCountThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        PowerOnHoursCountThresholdRegKey);
                    powerOnHoursCountThresholdControl = true;
                    if (powerOnHoursCountThresholdValue >= 0)
                    {
                        powerOnHoursCountThreshold = powerOnHoursCountThresholdValue.Value;
                    }
                }

                return powerOnHoursCountThreshold;
            }
        }
        
        /// <summary>
        /// Default 1000000000. It is compared against HDD TotalWriteCount and against SSD
        /// SeperateHostWriteCommands, so one value governs both kinds of disk.
        /// </summary>
        public static int WriteCountThreshold
        {
            get
            {
                if (!writeCountThresholdControl)
                {
                    var writeCountThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        WriteCountThresholdRegKey);
                    writeCountThresholdControl = true;
                    if (writeCountThresholdValue >= 0)
                    {
                        writeCountThreshold = writeCountThresholdValue.Value;
                    }
                }

                return writeCountThreshold;
            }
        }
        
        /// <summary>
        /// Loaded lazily in the same way; a non-negative registry value replaces the default of 20.
        /// </summary>
        public static int CalibrationRetryCountThreshold
        {
            get
            {
                if (!calibrationRetryCountThresholdControl)
                {
                    var calibrationRetryCountThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        CalibrationRetryCountThresholdRegKey);
                    calibrationRetryCountThresholdControl = true;
                    if (calibrationRetryCountThresholdValue >= 0)
                    {
                        calibrationRetryCountThreshold = calibrationRetryCountThresholdValue.Value;
                    }
                }

                return calibrationRetryCountThreshold;
            }
        }
        
        /// <summary>
        /// Same lazy, non-negative-only pattern with a default of 20; it is kept apart from the
        /// per-disk SeperateAvailableSpareThreshold reading in SSDSmartInfo.
        /// </summary>
        public static int SeperateAvailableSpareThreshold
        {
            get
            {
                if (!seperateAvailableSpareThresholdControl)
                {
                    var seperateAvailableSpareThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        SeperateAvailableSpareThresholdRegKey);
                    seperateAvailableSpareThresholdControl = true;
                    if (seperateAvailableSpareThresholdValue >= 0)
                    {
                        seperateAvailableSpareThreshold = seperateAvailableSpareThresholdValue.Value;
                    }
                }

                return seperateAvailableSpareThreshold;
            }
        }
        
        /// <summary>
        /// Same lazy, non-negative-only pattern with a default of 100.
        /// </summary>
        public static int SeperatePercentageUsedThreshold
        {
            get
            {
                if (!seperatePercentageUsedThresholdControl)
                {
                    var seperatePercentageUsedThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        SeperatePercentageUsedThresholdRegKey);
                    seperatePercentageUsedThresholdControl = true;
                    if (seperatePercentageUsedThresholdValue >= 0)
                    {
                        seperatePercentageUsedThreshold = seperatePercentageUsedThresholdValue.Value;
                    }
                }

                return seperatePercentageUsedThreshold;
            }
        }

        /// <summary>
        /// Same lazy, non-negative-only pattern with a default of 20.
        /// </summary>
        public static int SeperateMediaErrorsThreshold
        {
            get
            {
                if (!seperateMediaErrorsThresholdControl)
                {
                    var seperateMediaErrorsThresholdValue = RegeditTools.GetInt(ThresholdValueRegPath,
                        SeperateMediaErrorsThresholdRegKey);
                    seperateMediaErrorsThresholdControl = true;
                    if (seperateMediaErrorsThresholdValue >= 0)
                    {
                        seperateMediaErrorsThreshold = seperateMediaErrorsThresholdValue.Value;
                    }
                }

                return seperateMediaErrorsThreshold;
            }
        }


        #region 常量定义

        private const string SystemDiskSpacePercentThresholdRegKey = "SystemDiskSpacePercentThreshold";
        private const string ReallocatedSectorCountThresholdRegKey = "ReallocatedSectorCountThreshold";
        private const string ReallocatedSectorAddCountThresholdRegKey = "ReallocatedSectorAddCountThreshold";
        private const string PowerOnHoursCountThresholdRegKey = "PowerOnHoursCountThreshold";
        private const string WriteCountThresholdRegKey = "WriteCountThreshold";
        private const string CalibrationRetryCountThresholdRegKey = "CalibrationRetryCountThreshold";
        private const string SeperateAvailableSpareThresholdRegKey = "SeperateAvailableSpareThreshold";
        private const string SeperatePercentageUsedThresholdRegKey = "SeperatePercentageUsedThreshold";
        private const string SeperateMediaErrorsThresholdRegKey = "SeperateMediaErrorsThreshold";
        /// <summary>
        /// Defaults in effect until a valid registry value replaces them; the property getters
        /// above are the only code that writes these fields.
        /// </summary>
        private static int systemDiskSpacePercentThreshold = 10;
        private static int reallocatedSectorCountThreshold = 51;
        private static int reallocatedSectorAddCountThreshold = 6;
        private static int powerOnHoursCountThreshold =10001;
        private static int writeCountThreshold =1000000000;
        private static int calibrationRetryCountThreshold =20;
        private static int seperateAvailableSpareThreshold =20;
        private static int seperatePercentageUsedThreshold = 100;
        private static int seperateMediaErrorsThreshold = 20;

        
        #endregion

        /// <summary>
        /// Classifies the system disk from the Windows Storage WMI namespace. The first MSFT_Disk
        /// with IsSystem set decides the answer: NVMe gives SSD, SATA is checked further, and any
        /// other bus type gives Unknown. Unknown is also returned when no disk is flagged as the
        /// system disk.
        /// </summary>
        [Logging]
        private static DiskType GetSystemDiskType()
        {
            ManagementScope managementScope = new ManagementScope(@"\\localhost\ROOT\Microsoft\Windows\Storage");
            ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM MSFT_Disk");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, objectQuery))
            {
                foreach (ManagementObject disk in searcher.Get())
                {
                    // These direct casts expect the properties to be present with these types; an
                    // exception here propagates to GetSystemDiskInfo, whose catch leaves diskType
                    // at Unknown while keeping sizes already filled.
                    bool isSystem = (bool) disk["IsSystem"];

                    if (isSystem)
                    {
                        // BusType is read as a ushort and mapped onto the enum by value; counting
                        // from 0, BusTypeSata is 11 and BusTypeNvme is 17.
                        BusType busType = (BusType) (ushort) disk["BusType"];
                        // A SATA disk is an SSD when its physical disk reports media type 4 (SSD).
                        if (busType == BusType.BusTypeSata)
                        {
                            // Links the disk to its physical disk by matching its Number against
                            // MSFT_PhysicalDisk.DeviceId, so only that physical disk's media type
                            // is consulted.
                            using var physicalDiskSearcher = new ManagementObjectSearcher(managementScope, new ObjectQuery("SELECT MediaType FROM MSFT_PhysicalDisk WHERE DeviceId = '" + disk["Number"] + "'"));
                            using var physicalDisks = physicalDiskSearcher.Get();
                            // Any over the results means that finding no matching physical disk
                            // yields HDD, not Unknown.
                            return physicalDisks.Cast<ManagementBaseObject>().Any(physicalDisk => (ushort)physicalDisk["MediaType"] == 4) ? DiskType.SSD : DiskType.HDD;
                        }
                        else if (busType == BusType.BusTypeNvme)
                        {
                            return DiskType.SSD;
                        }
                        else
                        {
                            return DiskType.Unknown;
                        }
                    }
                }
            }

            return DiskType.Unknown;
        }

        /// <summary>
        /// 获取HDD/SSD系统盘信息
        /// </summary>
        [Logging]
        public static SystemDiskInfo GetSystemDiskInfo()
        {
            SystemDiskInfo result = new SystemDiskInfo();
            try
            {
                // Path.GetPathRoot returns the root with its trailing separator, the same form as
                // DriveInfo.Name, so plain string equality works.
                string systemDriveLetter = Path.GetPathRoot(Environment.SystemDirectory);
                result.totalSpace = -1;
                result.freeSpace = -1;
                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                {
                    if (driveInfo.Name == systemDriveLetter)
                    {
                        result.totalSpace = driveInfo.TotalSize;
                        result.freeSpace = driveInfo.TotalFreeSpace;
                        // The WMI lookup runs only once the system drive is found, so a missing
                        // drive skips it.
                        result.diskType = GetSystemDiskType();
                        break;
                    }
                }
            }catch{}
            

            return result;
        }

        public struct SystemDiskInfo
        {
            public long totalSpace;//bytes
            public long freeSpace;//bytes
            public DiskType diskType;
        }
        
        /// <summary>
        /// Chooses the rule by total size: below the byte constant the test is a percentage,
        /// otherwise it is an absolute count of free bytes. For example, a total of 256 GB with 64
        /// GB free gives 64*100/256 = 25, which is under 30, so the result is true. When the system
        /// drive was not found both sizes are -1, which gives 100 and so false.
        /// </summary>
        [Logging]
        public static bool IsSystemDiskSpaceNotEnough()
        {
            var diskInfo = GetSystemDiskInfo();
            // Integer arithmetic truncates the percentage, so 29.9 percent becomes 29 and counts
            // as too little free space.
            if (diskInfo.totalSpace < 549755813888)
            {
                //500GB以下的HDD C盘可用空间小于30%即报错
                return diskInfo.freeSpace * 100 / diskInfo.totalSpace < 30;
            }
                
            // Reached for totals at or above the constant. Here only free bytes count, so a large
            // disk can have 40 percent free and still return true if that amount is below the
            // fixed byte limit.
            return diskInfo.freeSpace < 193273528320;//所有机种总容量大于500GB的HDD，SSD均报错C盘可用空间小于180GB. bytes
        }

        /// <summary>
        /// Lists SMART data for each physical disk reported by MSFT_PhysicalDisk. Only SATA and
        /// NVMe disks are added, as HDD and SSD respectively. SATA is labelled HDD here without the
        /// media-type check that GetSystemDiskType uses. Any exception ends the walk and returns
        /// the disks gathered so far, possibly none.
        /// </summary>
        public static List<DiskSmartInfo> GetDiskSmartInfo()
        {
            List<DiskSmartInfo> result = new List<DiskSmartInfo>();
            try{
                //基于Windows Storage Management API的Smart信息获取，Win8以上的系统
                ManagementScope managementScope = new ManagementScope(@"\\localhost\ROOT\Microsoft\Windows\Storage");
            ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM MSFT_PhysicalDisk");


            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, objectQuery);
            foreach (ManagementObject disk in searcher.Get())
            {
                DiskSmartInfo item = new DiskSmartInfo();
                var busType = (BusType) (ushort) disk["BusType"];
                // A DeviceId that is null or not an integer string leaves deviceId at 0, and that
                // 0 is then passed to the tool classes.
                int.TryParse((string) disk["DeviceId"], out var deviceId);
                
                var serialNumber = disk["SerialNumber"].ToString();
                item.SerialNumber = serialNumber;
                if (busType == BusType.BusTypeSata)
                {
                    item.DiskType = DiskType.HDD;
                    item.HDDSmartInfo = HDDTools.GetDiskInfo(deviceId);
                    result.Add(item);
                }else if (busType == BusType.BusTypeNvme)
                {
                    item.DiskType = DiskType.SSD;
                    item.SSDSmartInfo = SSDTools.GetDiskInfo(deviceId);
                    result.Add(item);
                }
                
            }
            }
            catch(Exception){}

            return result;
        }

        /// <summary>
        /// 系统盘的类型 0:未知 1固态大容量存储器 2：机械硬盘大容量存储器 
        /// </summary>
        public enum DiskType
        {
            Unknown = 0,
            SSD = 1,
            HDD = 2
        }

        /// <summary>
        /// 总线类型
        /// </summary>
        private enum BusType : ushort
        {
            BusTypeUnknown = 0,
            BusTypeScsi,
            BusTypeAtapi,
            BusTypeAta,
            BusType1394,
            BusTypeSsa,
            BusTypeFibre,
            BusTypeUsb,
            BusTypeRAID,
            BusTypeiScsi,
            BusTypeSas,
            BusTypeSata,
            BusTypeSd,
            BusTypeMmc,
            BusTypeVirtual,
            BusTypeFileBackedVirtual,
            BusTypeSpaces,
            BusTypeNvme,
            BusTypeSCM,
            BusTypeUfs,
            BusTypeMax,
            BusTypeMaxReserved = 21,
        }

        /// <summary>
        /// Only the SMART struct that matches DiskType is filled; the other keeps its default of
        /// all zeros.
        /// </summary>
        public struct DiskSmartInfo
        {
            public DiskType DiskType;
            public string SerialNumber;
            public SSDSmartInfo SSDSmartInfo;
            public HDDSmartInfo HDDSmartInfo;
        }


        /// <summary>
        /// HDD warnings found by comparing SMART readings with thresholds and with a baseline.
        /// </summary>
        public struct DiskError
        {
            public bool HDDReallocatedSectorError;
            public bool HDDReallocatedSectorAddError;
            public bool HDDPowerOnHoursError;
            public bool HDDCalibrationRetryAddError;
            public bool HDDWriteCountError;
        }

        public struct HDDSmartInfo
        {
            public long ReallocatedSectorCount;
            public long PowerOnHoursCount;
            public long CalibrationRetryCount;
            public long TotalWriteCount;
        }

        public struct SSDSmartInfo
        {
            public long SeperateCriticalWarning;
            public long SeperateTemperature;
            public long SeperateAvailableSpare;
            public long SeperateAvailableSpareThreshold;
            public long SeperatePercentageUsed;
            public long SeperateDataUnitsRead;
            public long SeperateDataUnitsWritten;
            public long SeperateHostReadCommands;
            public long SeperateHostWriteCommands;
            public long SeperateControllerBusyTime;
            public long SeperatePowerCycles;
            public long SeperatePowerOnHours;
            public long SeperateUnsafeShutdowns;
            public long SeperateMediaErrors;
            public long SeperateNumberOfErrors;
        }

        
        /// <summary>
        /// Returns true as soon as any HDD goes past the threshold. The test is strictly greater,
        /// so exactly 10001 hours with the default does not trigger. Returns false when no disks
        /// are listed or the SMART walk fails early.
        /// </summary>
        [Logging]
        public static bool IsHDDPowerOnHoursTooLong()
        {
            foreach (var diskSmartInfo in GetDiskSmartInfo())
            {
                if (diskSmartInfo.DiskType == DiskType.HDD)
                {
                    if (diskSmartInfo.HDDSmartInfo.PowerOnHoursCount > PowerOnHoursCountThreshold)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Same shape as the HDD power-on check, comparing TotalWriteCount against
        /// WriteCountThreshold; a count equal to the threshold does not trigger.
        /// </summary>
        [Logging]
        public static bool IsHDDWriteCountTooHigh()
        {
            foreach (var diskSmartInfo in GetDiskSmartInfo())
            {
                if (diskSmartInfo.DiskType == DiskType.HDD)
                {
                    if (diskSmartInfo.HDDSmartInfo.TotalWriteCount > WriteCountThreshold)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        
        /// <summary>
        /// NVMe counterpart of the HDD power-on check; it reads SeperatePowerOnHours against the
        /// same PowerOnHoursCountThreshold.
        /// </summary>
        [Logging]
        public static bool IsSSDPowerOnHoursTooLong()
        {
            foreach (var diskSmartInfo in GetDiskSmartInfo())
            {
                if (diskSmartInfo.DiskType == DiskType.SSD)
                {
                    if (diskSmartInfo.SSDSmartInfo.SeperatePowerOnHours > PowerOnHoursCountThreshold)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Compares SeperateHostWriteCommands, a count of commands, against the threshold it shares
        /// with HDD write counts.
        /// </summary>
        [Logging]
        public static bool IsSSDWriteCountTooHigh()
        {
            foreach (var diskSmartInfo in GetDiskSmartInfo())
            {
                if (diskSmartInfo.DiskType == DiskType.SSD)
                {
                    if (diskSmartInfo.SSDSmartInfo.SeperateHostWriteCommands > WriteCountThreshold)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 获取机器所有磁盘信息
        /// </summary>
        /// <returns></returns>
        public static List<DiskDriveInfo> GetDiskDrives()
        {
            var win32DiskDrive = new ManagementClass("Win32_DiskDrive");
            var win32DiskDriveInstances = win32DiskDrive.GetInstances();
            List<DiskDriveInfo> result = new List<DiskDriveInfo>();
            foreach (ManagementObject win32DiskDriveInstance in win32DiskDriveInstances)
            {
                var driveInfo = new DiskDriveInfo()
                {
                    DeviceID = Convert.ToString(win32DiskDriveInstance.Properties["DeviceID"].Value),
                    Caption = Convert.ToString(win32DiskDriveInstance.Properties["Caption"].Value),
                    Model = Convert.ToString(win32DiskDriveInstance.Properties["Model"].Value),
                    FirmwareRevision = Convert.ToString(win32DiskDriveInstance.Properties["FirmwareRevision"].Value),
                    Size = Convert.ToUInt64(win32DiskDriveInstance.Properties["Size"].Value),
                    InterFaceType = Convert.ToString(win32DiskDriveInstance.Properties["InterFaceType"].Value),
                    MediaType = Convert.ToString(win32DiskDriveInstance.Properties["MediaType"].Value)
                };

                result.Add(driveInfo);
            }

            return result;
        }

        public class DiskDriveInfo
        {
            public string DeviceID { get; set; }
            public string Caption { get; set; }
            
            public string Model { get; set; }
            
            public string FirmwareRevision { get; set; }
            
            public ulong Size { get; set; }

            public string InterFaceType { get; set; }
            public string MediaType { get; set; }
        }

        /// <summary>
        /// One row per disk from GetDiskSmartInfo. CSpace and UsedCSpace are whole GiB taken from
        /// GetCSpace and are the same on every row.
        /// </summary>
        public class StorageStatusInfo
        {
            public long TotalRead { get; set; }
            public long TotalWrite { get; set; }

            public long CSpace { get; set; }

            public long UsedCSpace { get; set; }

            public long AlternativeSector { get; set; }

            public int diskType { get; set; }
            public string  SerialNumber { get; set; }
        }

        /// <summary>
        /// Builds one status row per SMART disk and copies the C: sizes into each row. SSD rows
        /// take the host read and write command counts and the available spare; HDD rows get zeros.
        /// Any exception ends the loop and returns the rows built so far.
        /// </summary>
        public static List<StorageStatusInfo> GetStorageStatusInfo()
        {
            List<StorageStatusInfo> result = new List<StorageStatusInfo>();
            try
            {
                // Read once before the loop, so every row shares the same size snapshot.
                dynamic cSpace = GetCSpace();
                foreach (var item in GetDiskSmartInfo())
                {
                    
                    var diskInfo = item;

                    // If GetCSpace found no C: drive, the expando has no Total. This dynamic
                    // access then throws, and the catch returns an empty list.
                    StorageStatusInfo storageStatusInfo = new StorageStatusInfo
                    {
                        CSpace = cSpace.Total,
                        UsedCSpace = cSpace.Used,
                    };
                    storageStatusInfo.SerialNumber = diskInfo.SerialNumber;
                
                    if (diskInfo.DiskType == DiskType.SSD)
                    {
                        storageStatusInfo.diskType = 1;
                        storageStatusInfo.TotalRead = diskInfo.SSDSmartInfo.SeperateHostReadCommands;
                        storageStatusInfo.TotalWrite = diskInfo.SSDSmartInfo.SeperateHostWriteCommands;
                        // The available-spare reading goes into AlternativeSector, the same field
                        // that HDD rows leave at 0.
                        storageStatusInfo.AlternativeSector = diskInfo.SSDSmartInfo.SeperateAvailableSpare;
                    }
                    else if (diskInfo.DiskType == DiskType.HDD)
                    {
                        storageStatusInfo.diskType = 2;
                        storageStatusInfo.TotalRead = 0;
                        storageStatusInfo.TotalWrite = 0;
                        storageStatusInfo.AlternativeSector = 0;
                    }

                    result.Add(storageStatusInfo);
                }
            }
            catch
            {
            }

            return result;
        }

        [Logging]
        private static dynamic GetCSpace()
        {
            dynamic expandoObj = new ExpandoObject();
            long totalSize = 0;
            long freeSpace = 0;
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (driveInfo.Name == @"C:\")
                {
                    totalSize = driveInfo.TotalSize / 1024 / 1024 / 1024;
                    freeSpace = driveInfo.TotalFreeSpace / 1024 / 1024 / 1024;
                    expandoObj.Total = totalSize;
                    // Used is taken from the already truncated Total and free values, so it can
                    // differ by one GiB from truncating the exact used bytes.
                    expandoObj.Used = expandoObj.Total - freeSpace;
                    break;
                }
            }

            return expandoObj;
        }

        /// <summary>
        /// 获取所有可移动磁盘信息（跳过系统磁盘）
        /// </summary>
        /// <returns>可移动磁盘信息列表</returns>
        [Logging]
        public static List<RemovableDiskInfo> GetAllRemovableDisks()
        {
            var ret = new List<RemovableDiskInfo>();
            try
            {
                ret = DiskUtility.GetRemovableDisks();
            }catch {}

            return ret;
        }

        /// <summary>
        /// DriveLetters joins only non-empty letters. A disk whose volumes all lack letters yields
        /// an empty string, while a disk with no volumes at all yields the fixed placeholder text.
        /// </summary>
        public class RemovableDiskInfo
        {
            /// <summary>
            /// 磁盘设备ID（如 \\.\PHYSICALDRIVE1）
            /// </summary>
            public string DeviceId { get; internal set; }

            /// <summary>
            /// 即插即用设备ID（物理硬件唯一标识）
            /// </summary>
            public string PnpDeviceId { get; internal set; }

            /// <summary>
            /// 制造商
            /// </summary>
            public string Manufacturer { get; internal set; }

            /// <summary>
            /// 设备型号
            /// </summary>
            public string Model { get; internal set; }

            /// <summary>
            /// 磁盘总容量（字节）
            /// </summary>
            public ulong TotalSize { get; internal set; }

            /// <summary>
            /// 关联的卷列表
            /// </summary>
            public List<DiskVolumeInfo> Volumes { get; internal set; } = new List<DiskVolumeInfo>();

            /// <summary>
            /// 是否可移动介质（SD卡/USB设备）
            /// </summary>
            public bool IsRemovableMedia { get; internal set; }

            /// <summary>
            /// 关联的盘符列表
            /// </summary>
            public string DriveLetters =>
                Volumes.Any() ? string.Join(", ", Volumes.Where(v => !string.IsNullOrEmpty(v.DriveLetter)).Select(v => v.DriveLetter)) : "无/None";
        }

        /// <summary>
        /// UsedSpace is derived as TotalSize minus FreeSpace. UsagePercentage rounds to two
        /// decimals and is 0 when the total is 0. For example, a total of 1000 with 250 free gives
        /// 750 used and 75 percent.
        /// </summary>
        public class DiskVolumeInfo
        {
            /// <summary>
            /// 盘符（如 "D:"）
            /// </summary>
            public string DriveLetter { get; internal set; }

            /// <summary>
            /// 文件系统类型（如 NTFS/FAT32）
            /// </summary>
            public string FileSystem { get; internal set; }

            /// <summary>
            /// 总容量（字节）
            /// </summary>
            public ulong TotalSize { get; internal set; }

            /// <summary>
            /// 自由空间（字节）
            /// </summary>
            public ulong FreeSpace { get; internal set; }

            /// <summary>
            /// 已使用空间（字节）
            /// </summary>
            public ulong UsedSpace => TotalSize - FreeSpace;

            /// <summary>
            /// 卷标（用户自定义名称）
            /// </summary>
            public string VolumeLabel { get; internal set; }

            /// <summary>
            /// 卷序列号（用于唯一标识的十六进制字符串）
            /// </summary>
            public string VolumeSerialNumber { get; internal set; }

            /// <summary>
            /// 是否系统卷（如C盘）
            /// </summary>
            public bool IsSystemVolume { get; internal set; }

            /// <summary>
            /// 使用率百分比（0-100）
            /// </summary>
            public double UsagePercentage =>
                TotalSize > 0 ? Math.Round((double)UsedSpace / TotalSize * 100, 2) : 0;
        }
    }
}
