using static SoldaZa.System.OpticalDrive;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace SoldaZa.Utils
{
    /// <summary>
    /// 光驱管理器类 / Optical Drive Manager Class
    /// 负责与系统硬件交互，获取CD-ROM硬件信息 / Responsible for interacting with system hardware to get CD-ROM hardware information
    /// </summary>
    internal static class OpticalDriveManager
    {

        /// <summary>
        /// 获取系统中所有CD-ROM驱动器信息 / Get information for all CD-ROM drives in the system
        /// </summary>
        /// <returns>CD-ROM驱动器信息列表 / List of CD-ROM drive information</returns>
        internal static List<OpticalDriveInfo> GetAllCDRomDrives()
        {
            var drives = new List<OpticalDriveInfo>();

            try
            {
                // 使用WMI查询CD-ROM驱动器信息 / Use WMI to query CD-ROM drive information
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_CDROMDrive");
                using var collection = searcher.Get();

                foreach (ManagementBaseObject queryObj in collection)
                {
                    // ParseManagementObject returns null for an object it cannot read, so that
                    // drive is skipped instead of failing the whole scan.
                    var driveInfo = ParseManagementObject((ManagementObject)queryObj);
                    if (driveInfo != null)
                    {
                        drives.Add(driveInfo);
                    }
                }
            }
            catch (ManagementException ex)
            {
                throw new ApplicationException($"WMI查询失败/WMI query failed: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                throw new ApplicationException($"获取CD-ROM信息失败/Failed to get CD-ROM information: {ex.Message}", ex);
            }

            return drives;
        }

        /// <summary>
        /// 获取指定盘符的CD-ROM驱动器信息 / Get CD-ROM drive information for a specific drive letter
        /// </summary>
        /// <param name="driveLetter">驱动器盘符，如 "D:" / Drive letter, e.g., "D:"</param>
        /// <returns>CD-ROM驱动器信息 / CD-ROM drive information</returns>
        internal static OpticalDriveInfo GetCDRomByDrive(string driveLetter)
        {
            if (string.IsNullOrWhiteSpace(driveLetter))
                throw new ArgumentException("驱动器盘符不能为空/Drive letter cannot be empty", nameof(driveLetter));

            // 确保盘符格式正确 / Ensure drive letter format is correct
            if (!driveLetter.EndsWith(":"))
                driveLetter += ":";

            try
            {
                // Uses the same escaping as EscapeWql, backslashes first and then single quotes,
                // so the letter stays inside the WQL literal.
                var escapedDriveLetter = driveLetter.Replace("\\", "\\\\").Replace("'", "\\'");
                var query = $"SELECT * FROM Win32_CDROMDrive WHERE Drive = '{escapedDriveLetter}'";
                using var searcher = new ManagementObjectSearcher(query);
                using var collection = searcher.Get();

                foreach (ManagementBaseObject queryObj in collection)
                {
                    // Only the first matching drive is returned. Only ManagementException is
                    // rewrapped here; other exceptions reach the caller unchanged.
                    return ParseManagementObject((ManagementObject)queryObj);
                }
            }
            catch (ManagementException ex)
            {
                throw new ApplicationException($"WMI查询失败/WMI query failed: {ex.Message}", ex);
            }

            return null; // 未找到指定盘符的驱动器 / Drive with specified letter not found
        }

        /// <summary>
        /// 检查系统中是否存在CD-ROM驱动器 / Check if CD-ROM drives exist in the system
        /// </summary>
        /// <returns>是否存在CD-ROM驱动器 / Whether CD-ROM drives exist</returns>
        internal static bool HasCDRomDrive()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_CDROMDrive"))
                {
                    var results = searcher.Get();
                    // Count enumerates the query results. Any failure, including WMI being
                    // unavailable, reads as no drive present.
                    return results.Count > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 解析WMI ManagementObject到OpticalDriveInfo对象 / Parse WMI ManagementObject to OpticalDriveInfo object
        /// </summary>
        /// <param name="queryObj">WMI查询到的驱动器对象 / WMI queried drive object</param>
        /// <returns>解析后的OpticalDriveInfo对象 / Parsed OpticalDriveInfo object</returns>
        private static OpticalDriveInfo ParseManagementObject(ManagementObject queryObj)
        {
            try
            {
                var driveInfo = new OpticalDriveInfo();

                // 基本驱动器信息 / Basic drive information
                driveInfo.Drive = GetPropertyValue(queryObj, "Drive");
                driveInfo.VolumeName = GetPropertyValue(queryObj, "VolumeName");
                driveInfo.VolumeSerialNumber = GetPropertyValue(queryObj, "VolumeSerialNumber");
                driveInfo.DeviceID = GetPropertyValue(queryObj, "DeviceID");
                driveInfo.Manufacturer = GetPropertyValue(queryObj, "Manufacturer");
                driveInfo.Caption = GetPropertyValue(queryObj, "Caption");
                driveInfo.Name = GetPropertyValue(queryObj, "Name");
                driveInfo.Description = GetPropertyValue(queryObj, "Description");

                // 大小和媒体信息 / Size and media information
                driveInfo.Size = GetPropertyValue<ulong>(queryObj, "Size");
                // Missing properties come back as defaults, Size 0 and MediaLoaded false, which
                // look the same as a real zero or false.
                driveInfo.MediaLoaded = GetPropertyValue<bool>(queryObj, "MediaLoaded");
                driveInfo.MediaType = GetPropertyValue(queryObj, "MediaType");

                // 状态信息 / Status information
                driveInfo.Status = GetPropertyValue(queryObj, "Status");
                driveInfo.Availability = GetPropertyValue(queryObj, "Availability");
                driveInfo.SerialNumber = GetPropertyValue(queryObj, "SerialNumber");
                driveInfo.PNPDeviceID = GetPropertyValue(queryObj, "PNPDeviceID");

                // 固件信息 / Firmware information
                driveInfo.FirmwareRevision = GetPropertyValue(queryObj, "MfrAssignedRevisionLevel");
                driveInfo.RevisionLevel = GetPropertyValue(queryObj, "RevisionLevel");

                // 处理Capabilities数组 - WMI可能返回UInt16数组
                // Handle Capabilities array - WMI may return UInt16 array
                var capabilities = GetPropertyValue<ushort[]>(queryObj, "Capabilities");
                if (capabilities != null && capabilities.Length > 0)
                {
                    // 检查是否支持写入功能 / Check if write functionality is supported
                    driveInfo.SupportsWriting = capabilities.Contains((ushort)4); // Writable
                }

                // If any property read throws, the whole drive comes back as null.
                return driveInfo;
            }
            catch (Exception)
            {
                // 如果解析失败，返回null但不抛出异常 / Return null if parsing fails, but don't throw exception
                return null;
            }
        }

        /// <summary>
        /// 安全地获取WMI属性值并转换为指定类型 / Safely get WMI property value and convert to specified type
        /// </summary>
        /// <typeparam name="T">目标类型 / Target type</typeparam>
        /// <param name="obj">WMI对象 / WMI object</param>
        /// <param name="propertyName">属性名称 / Property name</param>
        /// <returns>属性值或默认值 / Property value or default value</returns>
        private static T GetPropertyValue<T>(ManagementObject obj, string propertyName)
        {
            try
            {
                if (obj[propertyName] != null)
                {
                    // Reading a property the WMI class does not define throws. The catch turns
                    // that into default(T).
                    return (T)Convert.ChangeType(obj[propertyName], typeof(T));
                }
            }
            catch
            {
                // 转换失败时返回默认值 / Return default value if conversion fails
            }

            return default(T);
        }

        /// <summary>
        /// 安全地获取WMI字符串属性值 / Safely get WMI string property value
        /// </summary>
        private static string GetPropertyValue(ManagementObject obj, string propertyName)
        {
            // String properties are never null here: a missing or null value becomes the empty
            // string.
            return GetPropertyValue<string>(obj, propertyName) ?? string.Empty;
        }
    }
}
