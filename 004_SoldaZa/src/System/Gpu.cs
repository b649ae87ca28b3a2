/*
 * Exposes graphics adapter data as GPUInfo objects that GPUInfoProvider fills from WMI rows, with
 * derived properties that turn raw codes and strings into readable text. The public static entry
 * points delegate to private Impl methods that catch every exception, so callers get an empty list
 * or null instead of an error. GPUInfo setters are internal, so code outside the assembly sees
 * each object as a read-only snapshot stamped with its creation time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SoldaZa.Utils;


namespace SoldaZa.System
{
    /// <summary>
    /// GPU Information provider
    /// </summary>
    public class Gpu
    {
        /// <summary>
        /// Represents GPU information
        /// </summary>
        public class GPUInfo
        {
            /// <summary>
            /// Setters are internal so that only code in this assembly fills these values.
            /// GPUInfoProvider stores an empty string when a property is missing, never null.
            /// </summary>
            public string Name { get; internal set; }
            public string Description { get; internal set; }
            public string Manufacturer { get; internal set; }
            public string VideoProcessor { get; internal set; }
            public string DriverVersion { get; internal set; }
            /// <summary>
            /// Raw driver date string as stored by the provider; DriverDateFormatted parses it on
            /// each read.
            /// </summary>
            public string DriverDate { get; internal set; }
            
            // Format the driver date into a more readable format
            public DateTime? DriverDateFormatted 
            {
                get 
                {
                    // At least 14 characters are needed to cover the year through the seconds;
                    // shorter or empty strings give null.
                    if (string.IsNullOrEmpty(DriverDate) || DriverDate.Length < 14)
                        return null;
                    
                    try 
                    {
                        // Format: YYYYMMDDHHmmss.mmmmmmsUUU
                        string year = DriverDate.Substring(0, 4);
                        // Fixed offsets: a 4-digit year at index 0, then two digits each for month
                        // (4), day (6), hour (8), minute (10) and second (12). Anything after
                        // index 13, such as fractions or an offset, is dropped, so the result has
                        // an unspecified DateTimeKind.
                        string month = DriverDate.Substring(4, 2);
                        string day = DriverDate.Substring(6, 2);
                        string hour = DriverDate.Substring(8, 2);
                        string minute = DriverDate.Substring(10, 2);
                        string second = DriverDate.Substring(12, 2);
                        
                        return new DateTime(
                            int.Parse(year), int.Parse(month), int.Parse(day),
                            int.Parse(hour), int.Parse(minute), int.Parse(second)
                        );
                    }
                    catch 
                    {
                        // Non-digit text, or an out-of-range part such as month 13, throws from
                        // int.Parse or the DateTime constructor and ends here as null.
                        return null;
                    }
                }
            }
            
            public string DeviceID { get; internal set; }
            public string PNPDeviceID { get; internal set; }
            public uint CurrentHorizontalResolution { get; internal set; }
            public uint CurrentVerticalResolution { get; internal set; }
            public string CurrentResolution 
            { 
                get 
                {
                    // Both parts must be non-zero, and the provider stores 0 for a missing value.
                    // For example, 1920 and 0 gives Unknown, while 1920 and 1080 gives "1920 x
                    // 1080".
                    if (CurrentHorizontalResolution > 0 && CurrentVerticalResolution > 0)
                        return $"{CurrentHorizontalResolution} x {CurrentVerticalResolution}";
                    return "Unknown";
                }
            }
            public uint CurrentRefreshRate { get; internal set; }
            public uint CurrentBitsPerPixel { get; internal set; }
            public ushort VideoArchitecture { get; internal set; }
            
            // Get video architecture description
            public string VideoArchitectureDescription
            {
                get
                {
                    // Codes 0 to 11 and 160 have names. Any other code, such as 12, falls to the
                    // default and reads "Unknown (12)".
                    switch (VideoArchitecture)
                    {
                        case 0: return "Unknown";
                        case 1: return "Other";
                        case 2: return "CGA";
                        case 3: return "EGA";
                        case 4: return "VGA";
                        case 5: return "SVGA";
                        case 6: return "MDA";
                        case 7: return "HGC";
                        case 8: return "MCGA";
                        case 9: return "8514A";
                        case 10: return "XGA";
                        case 11: return "Linear Frame Buffer";
                        case 160: return "PC-98";
                        default: return $"Unknown ({VideoArchitecture})";
                    }
                }
            }
            
            public ushort VideoMemoryType { get; internal set; }
            
            // Get video memory type description
            public string VideoMemoryTypeDescription
            {
                get
                {
                    // There is no case for 0, so a missing value, which the provider stores as 0,
                    // reads "Unknown (0)" rather than the plain "Unknown" of code 2.
                    switch (VideoMemoryType)
                    {
                        case 1: return "Other";
                        case 2: return "Unknown";
                        case 3: return "VRAM";
                        case 4: return "DRAM";
                        case 5: return "SRAM";
                        case 6: return "WRAM";
                        case 7: return "EDO RAM";
                        case 8: return "Burst Synchronous DRAM";
                        case 9: return "Pipelined Burst SRAM";
                        case 10: return "CDRAM";
                        case 11: return "3DRAM";
                        case 12: return "SDRAM";
                        case 13: return "SGRAM";
                        default: return $"Unknown ({VideoMemoryType})";
                    }
                }
            }
            
            public string SystemName { get; internal set; }
            public DateTime LastUpdated { get; internal set; }
            
            public GPUInfo()
            {
                // Local time at construction; for objects built by the provider, that is when the
                // WMI row was read.
                LastUpdated = DateTime.Now;
            }
            
            public override string ToString()
            {
                // Description, DeviceID, PNPDeviceID and SystemName are left out of the text. A
                // missing or unparsable driver date prints "Unknown".
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"[GPU: {Name}]");
                sb.AppendLine($"  Manufacturer: {Manufacturer}");
                sb.AppendLine($"  Video Processor: {VideoProcessor}");
                sb.AppendLine($"  Driver Version: {DriverVersion}");
                sb.AppendLine($"  Driver Date: {DriverDateFormatted?.ToString("yyyy-MM-dd") ?? "Unknown"}");
                sb.AppendLine($"  Resolution: {CurrentResolution}");
                sb.AppendLine($"  Refresh Rate: {CurrentRefreshRate} Hz");
                sb.AppendLine($"  Color Depth: {CurrentBitsPerPixel} bit");
                sb.AppendLine($"  Architecture: {VideoArchitectureDescription}");
                sb.AppendLine($"  Memory Type: {VideoMemoryTypeDescription}");
                return sb.ToString();
            }
        }
        
        /// <summary>
        /// Get information about all GPUs in the system
        /// </summary>
        /// <returns>List of GPU information objects</returns>
        [Logging]
        public static List<GPUInfo> GetAllGPUInfo()
        {
            return GetAllGPUInfoImpl();
        }
        
        /// <summary>
        /// Get information about the primary GPU (first one found)
        /// </summary>
        /// <returns>GPU information object, or null if no GPU found</returns>
        [Logging]
        public static GPUInfo GetPrimaryGPUInfo()
        {
            return GetPrimaryGPUInfoImpl();
        }

        #region Private methods

        /// <summary>
        /// Get information about all GPU controllers
        /// </summary>
        /// <returns>List of GPU information objects</returns>
        private static List<GPUInfo> GetAllGPUInfoImpl()
        {
            List<GPUInfo> gpuInfos = new List<GPUInfo>();
            try
            {
                // If the provider throws, gpuInfos stays the empty list created above, so a WMI
                // failure and a machine with no adapters look the same to the caller.
                gpuInfos = GPUInfoProvider.GetAllGPUInfo();
            }
            catch {}
            return gpuInfos;
        }

        private static GPUInfo GetPrimaryGPUInfoImpl()
        {
            try
            {
                // The provider already turns its own failures into null; this catch covers
                // anything that still escapes.
                return GPUInfoProvider.GetPrimaryGPUInfo();
            }
            catch 
            {
                return null;
            }
        }
        #endregion
    }
}
