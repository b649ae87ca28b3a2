/*
 * Runs a WMI query over Win32_VideoController and maps each returned row onto a Gpu.GPUInfo, one
 * object per adapter in enumeration order. Property reads go through small helpers that turn
 * missing or unreadable values into empty strings or zero instead of throwing. A failure of the
 * query itself is rethrown from GetAllGPUInfo as a wrapping Exception, which GetPrimaryGPUInfo and
 * the Gpu class catch.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace SoldaZa.System
{
    /// <summary>
    /// Provides GPU information using Windows Management Instrumentation (WMI)
    /// </summary>
    internal static class GPUInfoProvider
    {
        /// <summary>
        /// Get information about all GPUs in the system
        /// </summary>
        /// <returns>List of GPU information objects</returns>
        internal static List<Gpu.GPUInfo> GetAllGPUInfo()
        {
            List<Gpu.GPUInfo> gpuList = new List<Gpu.GPUInfo>();
            
            try
            {
                // The searcher and the result collection are both disposed when this block ends;
                // the collection's using declaration lasts until the closing brace of the
                // enclosing using block.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController"))
                {
                    using ManagementObjectCollection videoControllers = searcher.Get();
                    foreach (ManagementObject videoController in videoControllers)
                    {
                        // A new object is created for each row, so its LastUpdated marks when that
                        // row was processed.
                        Gpu.GPUInfo gpuInfo = new Gpu.GPUInfo();
                        
                        // Basic properties
                        gpuInfo.Name = GetStringProperty(videoController, "Name");
                        gpuInfo.Description = GetStringProperty(videoController, "Description");
                        // Manufacturer is taken from the AdapterCompatibility property, not from a
                        // property named Manufacturer.
                        gpuInfo.Manufacturer = GetStringProperty(videoController, "AdapterCompatibility");
                        gpuInfo.VideoProcessor = GetStringProperty(videoController, "VideoProcessor");
                        gpuInfo.SystemName = GetStringProperty(videoController, "SystemName");
                        gpuInfo.DeviceID = GetStringProperty(videoController, "DeviceID");
                        gpuInfo.PNPDeviceID = GetStringProperty(videoController, "PNPDeviceID");
                        gpuInfo.DriverVersion = GetStringProperty(videoController, "DriverVersion");
                        gpuInfo.DriverDate = GetStringProperty(videoController, "DriverDate");
                        
                        // Resolution
                        gpuInfo.CurrentHorizontalResolution = GetUint32Property(videoController, "CurrentHorizontalResolution");
                        gpuInfo.CurrentVerticalResolution = GetUint32Property(videoController, "CurrentVerticalResolution");
                        gpuInfo.CurrentRefreshRate = GetUint32Property(videoController, "CurrentRefreshRate");
                        gpuInfo.CurrentBitsPerPixel = GetUint32Property(videoController, "CurrentBitsPerPixel");
                        
                        // Video specifications
                        gpuInfo.VideoArchitecture = GetUint16Property(videoController, "VideoArchitecture");
                        gpuInfo.VideoMemoryType = GetUint16Property(videoController, "VideoMemoryType");
                        
                        gpuList.Add(gpuInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown partway through the loop, discards the rows
                // gathered so far. The message is extended, and the original exception is kept as
                // InnerException.
                throw new Exception("Failed to retrieve GPU information via WMI: " + ex.Message, ex);
            }
            
            return gpuList;
        }
        
        /// <summary>
        /// Get the primary GPU information (the first one found)
        /// </summary>
        /// <returns>GPU information object, or null if no GPU found</returns>
        internal static Gpu.GPUInfo GetPrimaryGPUInfo()
        {
            try
            {
                // Takes index 0 of the WMI enumeration order. The result is null both when no rows
                // come back and when the query fails.
                List<Gpu.GPUInfo> allGPUs = GetAllGPUInfo();
                
                // Return the first GPU, which is typically the primary one
                return allGPUs.Count > 0 ? allGPUs[0] : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Helper method to safely get string properties
        /// </summary>
        private static string GetStringProperty(ManagementObject obj, string propertyName)
        {
            try
            {
                // A null property value gives an empty string; otherwise the value's text is
                // returned with leading and trailing whitespace removed.
                return obj[propertyName]?.ToString()?.Trim() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Helper method to safely get ulong properties
        /// </summary>
        private static ulong GetUint64Property(ManagementObject obj, string propertyName)
        {
            try
            {
                var value = obj[propertyName];
                // The value goes through ToString and TryParse, so any text that doesn't parse as
                // ulong, such as a negative number, gives 0.
                return (value != null && ulong.TryParse(value.ToString(), out ulong result)) ? result : 0;
            }
            catch
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Helper method to safely get uint properties
        /// </summary>
        private static uint GetUint32Property(ManagementObject obj, string propertyName)
        {
            try
            {
                var value = obj[propertyName];
                // Same pattern for uint: non-numeric or out-of-range text, such as "4294967296",
                // returns 0, which cannot be told apart from a real 0.
                return (value != null && uint.TryParse(value.ToString(), out uint result)) ? result : 0;
            }
            catch
            {
                return 0;
            }
        }
        
        /// <summary>
        /// Helper method to safely get ushort properties
        /// </summary>
        private static ushort GetUint16Property(ManagementObject obj, string propertyName)
        {
            try
            {
                var value = obj[propertyName];
                // For ushort, text such as "70000" overflows and returns 0. The cast gives both
                // branches of the conditional the ushort type.
                return (value != null && ushort.TryParse(value.ToString(), out ushort result)) ? result : (ushort)0;
            }
            catch
            {
                return 0;
            }
        }
    }
}
