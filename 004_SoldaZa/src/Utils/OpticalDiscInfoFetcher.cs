/*
 * Collects what can be learned about the disc in one optical drive, or in every ready CD-ROM
 * drive, into an OpticalDiscInfo. GetCompleteDiscInfo normalizes the letter to "X:" and stops
 * early if the drive is not ready. Otherwise it fills one shared object in a fixed order:
 * DriveInfo sizes and times, Win32 serial and cluster size, WMI logical-disk and CD-ROM-drive
 * properties, raw device reads of the track table and region, size-based type detection, then
 * folder-based format flags. Later stages read fields set by earlier ones, so the order matters.
 * Each stage catches its own exceptions, so a failure leaves earlier fields set and the rest at
 * their defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using static SoldaZa.System.OpticalDisc;

namespace SoldaZa.Utils
{
    /// <summary>
    /// 光盘信息获取器 / Optical Disc Information Fetcher
    /// 底层实现，使用Windows API和WMI现代化方式获取光盘信息 / Low-level implementation, using Windows API and WMI modern approach to get disc information
    /// </summary>
    internal class OpticalDiscInfoFetcher
    {


        #region Windows API 常量和结构

        // IOCTL 控制代码 / IOCTL control codes
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        /// <summary>
        /// Creation, share and attribute flags passed to CreateFile when GetLowLevelDiscInfo opens
        /// the raw device.
        /// </summary>
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        // 存储设备 IOCTL / Storage device IOCTLs
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
        private const uint IOCTL_CDROM_GET_CONFIGURATION = 0x00024058;
        /// <summary>
        /// ReadTocInfo sends IOCTL_CDROM_READ_TOC and ReadDvdRegionInfo sends IOCTL_DVD_GET_REGION,
        /// both through DeviceIoControl.
        /// </summary>
        private const uint IOCTL_CDROM_READ_TOC = 0x00024000;
        private const uint IOCTL_DVD_READ_KEY = 0x00033084;
        private const uint IOCTL_DVD_GET_REGION = 0x00335014;

        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_PROPERTY_QUERY
        {
            public uint PropertyId;
            public uint QueryType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] AdditionalParameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_DEVICE_DESCRIPTOR
        {
            public uint Version;
            public uint Size;
            public byte DeviceType;
            public byte DeviceTypeModifier;
            [MarshalAs(UnmanagedType.U1)]
            public bool RemovableMedia;
            [MarshalAs(UnmanagedType.U1)]
            public bool CommandQueueing;
            public uint VendorIdOffset;
            public uint ProductIdOffset;
            public uint ProductRevisionOffset;
            public uint SerialNumberOffset;
            public uint BusType;
            public uint RawPropertiesLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public byte[] RawDeviceProperties;
        }

        /// <summary>
        /// Sequential layout of the table-of-contents reply: a length, the first and last track
        /// numbers, then a fixed 100-entry TRACK_DATA array. Because the array is fixed,
        /// Marshal.SizeOf gives the whole buffer that ReadTocInfo allocates.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CDROM_TOC
        {
            public ushort Length;
            public byte FirstTrack;
            public byte LastTrack;
            /// <summary>
            /// The inline array fixes the struct size; ReadTocInfo reads only FirstTrack and
            /// LastTrack from the result.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 100)]
            public TRACK_DATA[] TrackData;
        }

        /// <summary>
        /// One eight-byte entry: four single bytes followed by a 32-bit address.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TRACK_DATA
        {
            public byte Reserved;
            public byte Control;
            public byte TrackNumber;
            public byte Reserved2;
            public uint Address;
        }

        /// <summary>
        /// Reply layout read by ReadDvdRegionInfo; only RegionCode is copied into the disc info.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DVD_REGION
        {
            public byte RegionCode;
            public byte Reserved;
            public ushort SystemRegion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] Reserved2;
        }

        /// <summary>
        /// Called by GetBasicDiskInfo, which copies out only the serial number output.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetVolumeInformation(
            string rootPathName,
            StringBuilder volumeNameBuffer,
            int volumeNameSize,
            out uint volumeSerialNumber,
            out uint maximumComponentLength,
            out uint fileSystemFlags,
            StringBuilder fileSystemNameBuffer,
            int nFileSystemNameSize);

        /// <summary>
        /// GetBasicDiskInfo multiplies sectors per cluster by bytes per sector to get the cluster
        /// size.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetDiskFreeSpace(
            string rootPathName,
            out uint sectorsPerCluster,
            out uint bytesPerSector,
            out uint numberOfFreeClusters,
            out uint totalNumberOfClusters);

        /// <summary>
        /// Both callers pass no input buffer and check only the returned Boolean before reading the
        /// output buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeviceIoControl(
            IntPtr device,
            uint ioControlCode,
            IntPtr inBuffer,
            uint inBufferSize,
            IntPtr outBuffer,
            uint outBufferSize,
            out uint bytesReturned,
            IntPtr overlapped);

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE (-1) on failure, which GetLowLevelDiscInfo tests before
        /// using the handle.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr CreateFile(
            string fileName,
            uint desiredAccess,
            uint shareMode,
            IntPtr securityAttributes,
            uint creationDisposition,
            uint flagsAndAttributes,
            IntPtr templateFile);

        /// <summary>
        /// Paired with each successful CreateFile inside a finally block.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        #endregion

        #region 公共方法 / Public Methods

        /// <summary>
        /// 获取光盘的完整信息 / Get complete optical disc information
        /// </summary>
        /// <param name="driveLetter">驱动器盘符 / Drive letter</param>
        /// <returns>光盘信息对象 / Optical disc information object</returns>
        internal static OpticalDiscInfo GetCompleteDiscInfo(string driveLetter)
        {
            // Null, empty or whitespace letters are rejected before any I/O. This is the only
            // exception that leaves the method, since everything after it runs inside the
            // catch-all try.
            if (string.IsNullOrWhiteSpace(driveLetter))
                throw new ArgumentException("驱动器盘符不能为空/Drive letter cannot be empty", nameof(driveLetter));

            // Trailing backslashes are stripped and a missing colon is added, so "D:\", "D:" and
            // "D" all become "D:". Later stages append "\" for paths or prefix "\\.\" for the
            // device.
            driveLetter = driveLetter.TrimEnd('\\');

            if (!driveLetter.EndsWith(":"))
                driveLetter += ":";

            // DriveLetter is set before the try, so even a failed lookup returns an object naming
            // the drive.
            var discInfo = new OpticalDiscInfo { DriveLetter = driveLetter };

            try
            {
                // 检查驱动器是否准备就绪 / Check if drive is ready
                var driveInfo = new DriveInfo(driveLetter);
                // A drive with no disc is returned with IsReady false and every other field left
                // at its default.
                if (!driveInfo.IsReady)
                {
                    discInfo.IsReady = false;
                    return discInfo;
                }

                discInfo.IsReady = true;

                // 获取基本磁盘信息 / Get basic disk information
                GetBasicDiskInfo(driveLetter, discInfo, driveInfo);

                // 使用WMI获取详细信息 / Use WMI to get detailed information
                GetWmiDiscInfo(driveLetter, discInfo);

                // 尝试获取低阶硬件信息 / Try to get low-level hardware information
                GetLowLevelDiscInfo(driveLetter, discInfo);

                // 检测光盘类型 / Detect disc type
                DetectDiscType(discInfo);

                // 检测特殊格式 / Detect special formats
                DetectSpecificFormats(driveLetter, discInfo);
            }
            catch (Exception)
            {
                // 异常情况下返回部分信息 / Return partial information on exception
            }

            // Reached both on success and after an exception; after an exception, the stages that
            // ran before it have already filled their fields.
            return discInfo;
        }

        /// <summary>
        /// 获取系统上所有光盘的信息 / Get information for all optical discs on the system
        /// </summary>
        /// <param name="scanFileSystem">是否扫描文件系统 / Whether to scan file system</param>
        /// <returns>光盘信息列表 / List of optical disc information</returns>
        internal static List<OpticalDiscInfo> GetAllDiscsInfo(bool scanFileSystem = true)
        {
            // Only drives reporting type CDRom that are also ready are inspected. A drive that
            // throws is skipped so the others still appear. A failure while enumerating returns
            // whatever was gathered, possibly an empty list.
            var discs = new List<OpticalDiscInfo>();

            try
            {
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.DriveType == DriveType.CDRom && drive.IsReady)
                    {
                        try
                        {
                            // drive.Name looks like "E:\"; GetCompleteDiscInfo trims the backslash
                            // itself.
                            var discInfo = GetCompleteDiscInfo(drive.Name);
                            discs.Add(discInfo);
                        }
                        catch
                        {
                            // 忽略无法访问的驱动器 / Ignore inaccessible drives
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 异常情况下继续执行 / Continue execution on exception
            }

            return discs;
        }

        /// <summary>
        /// 异步获取光盘信息 / Asynchronously get optical disc information
        /// </summary>
        /// <param name="driveLetter">驱动器盘符 / Drive letter</param>
        /// <param name="scanFileSystem">是否扫描文件系统 / Whether to scan file system</param>
        /// <returns>光盘信息对象 / Optical disc information object</returns>
        internal static async Task<OpticalDiscInfo> GetCompleteDiscInfoAsync(string driveLetter, bool scanFileSystem = true)
        {
            // Runs the synchronous lookup on a thread-pool thread. The ArgumentException for an
            // empty letter surfaces when the task is awaited.
            return await Task.Run(() => GetCompleteDiscInfo(driveLetter));
        }

        #endregion

        #region 获取基本磁盘信息 / Get Basic Disk Information

        /// <summary>
        /// 获取基本磁盘信息 / Get basic disk information
        /// </summary>
        private static void GetBasicDiskInfo(string driveLetter, OpticalDiscInfo discInfo, DriveInfo driveInfo)
        {
            try
            {
                // 大小信息 / Size information
                discInfo.TotalSize = (ulong)driveInfo.TotalSize;
                discInfo.FreeSpace = (ulong)driveInfo.TotalFreeSpace;
                discInfo.UsedSpace = discInfo.TotalSize - discInfo.FreeSpace;

                // A zero total size gives 0% instead of dividing by zero. For example, 700,000,000
                // total with 175,000,000 free gives 525,000,000 used, which is 75%.
                discInfo.UsedPercentage = discInfo.TotalSize > 0 ? discInfo.UsedSpace * 100.0 / discInfo.TotalSize : 0.0;

                // 卷标信息 / Volume label information
                discInfo.VolumeLabel = driveInfo.VolumeLabel;

                // 文件系统 / File system
                discInfo.FileSystem = driveInfo.DriveFormat;

                // 创建和访问时间 / Creation and access time
                discInfo.CreationTime = GetDirectoryCreationTime(driveLetter);
                // Each of these helpers returns DateTime.MinValue when the root cannot be read, so
                // MinValue in these fields means unknown.
                discInfo.LastWriteTime = GetDirectoryLastWriteTime(driveLetter);
                discInfo.LastAccessTime = GetDirectoryLastAccessTime(driveLetter);

                // 使用Windows API获取更多卷信息 / Use Windows API to get more volume information
                try
                {
                    // The builders' Capacity is what gets passed to the API as each buffer length.
                    var volumeNameBuffer = new StringBuilder(256);
                    var fileSystemNameBuffer = new StringBuilder(256);
                    // GetVolumeInformation is given the root path with its trailing backslash,
                    // e.g. "D:\".
                    if (GetVolumeInformation(driveLetter + "\\", volumeNameBuffer, volumeNameBuffer.Capacity, out uint serialNumber, out uint maxComponentLength, out uint fsFlags, fileSystemNameBuffer, fileSystemNameBuffer.Capacity))
                    {
                        // Formatted as eight uppercase hex digits, e.g. 305419896 becomes
                        // "12345678". GetWmiDiscInfo may later replace this with the WMI string.
                        discInfo.VolumeSerialNumber = serialNumber.ToString("X8");

                        // 尝试获取簇大小 / Try to get cluster size
                        if (GetDiskFreeSpace(driveLetter + "\\", out uint sectorsPerCluster, out uint bytesPerSector, out uint freeClusters, out uint totalClusters))
                        {
                            // For example, 1 sector per cluster times 2048 bytes per sector gives
                            // 2048. This is only attempted after GetVolumeInformation succeeds.
                            discInfo.ClusterSize = sectorsPerCluster * bytesPerSector;
                        }
                    }
                }
                catch (Exception)
                {
                    // 忽略Windows API调用失败 / Ignore Windows API call failures
                }
            }
            catch (Exception)
            {
                // 忽略基本信息获取失败 / Ignore basic information retrieval failures
            }
        }

        #endregion

        #region 使用WMI获取详细信息 / Get Detailed Information Using WMI

        /// <summary>
        /// 使用WMI获取详细信息 / Get detailed information using WMI
        /// </summary>
        private static void GetWmiDiscInfo(string driveLetter, OpticalDiscInfo discInfo)
        {
            try
            {
                // 先获取基本逻辑磁盘信息 / First get basic logical disk information
                string deviceId = driveLetter.Replace(":", "");

                // Matches the logical disk whose DeviceID equals the "D:" form. Backslashes and
                // quotes in the value are escaped inside the WQL string literal.
                using (var logicalDiskSearcher = new ManagementObjectSearcher(
                    $"SELECT * FROM Win32_LogicalDisk WHERE DeviceID = '{EscapeWql(driveLetter)}'"))
                {
                    // If no logical disk matches, GetPhysicalDeviceInfo is never reached.
                    // MediaType, Manufacturer and the writability flags then keep their defaults,
                    // which DetectDiscType later reads.
                    foreach (ManagementObject logicalDisk in logicalDiskSearcher.Get())
                    {
                        // 更新更精确的信息 / Update more precise information
                        if (logicalDisk["VolumeSerialNumber"] != null)
                            discInfo.VolumeSerialNumber = logicalDisk["VolumeSerialNumber"].ToString();

                        // These replace GetBasicDiskInfo's values only when WMI returns a non-null
                        // property; otherwise the earlier values remain.
                        if (logicalDisk["FileSystem"] != null)
                            discInfo.FileSystem = logicalDisk["FileSystem"].ToString();

                        // 然后尝试获取物理设备信息 / Then try to get physical device information
                        GetPhysicalDeviceInfo(driveLetter, discInfo);
                    }
                }
            }
            catch (Exception)
            {
                // 忽略WMI查询失败 / Ignore WMI query failures
            }
        }

        /// <summary>
        /// 获取物理设备信息 / Get physical device information
        /// </summary>
        private static void GetPhysicalDeviceInfo(string driveLetter, OpticalDiscInfo discInfo)
        {
            // Matches Win32_CDROMDrive rows whose Drive property equals the normalized letter,
            // e.g. "D:".
            try
            {
                // 尝试直接查询与驱动器关联的物理设备 / Try to directly query the physical device associated with the drive
                using (var driveSearcher = new ManagementObjectSearcher(
                    $"SELECT * FROM Win32_CDROMDrive WHERE Drive = '{EscapeWql(driveLetter)}'"))
                {
                    foreach (ManagementObject drive in driveSearcher.Get())
                    {
                        if (drive["MediaType"] != null)
                            discInfo.MediaType = drive["MediaType"].ToString();

                        if (drive["Manufacturer"] != null)
                            discInfo.Manufacturer = drive["Manufacturer"].ToString();

                        // 尝试获取更多硬件信息 / Try to get more hardware information
                        if (drive["Capabilities"] != null)
                        {
                            // The cast requires the property to arrive as a UInt16 array. Any
                            // other shape throws, and the catch below ends the lookup with
                            // MediaType and Manufacturer already set.
                            var capabilities = (ushort[])drive["Capabilities"];
                            // DetectDiscType uses these two flags to choose between the ROM, R and
                            // RW variants within each size band.
                            discInfo.IsWritable = capabilities.Contains((ushort)4); // Supports Writing
                            discInfo.IsRewritable = capabilities.Contains((ushort)8); // RewriteAble
                        }
                    }
                }
            }
            catch
            {
                // 忽略物理设备查询失败 / Ignore physical device query failures
            }
        }

        #endregion

        #region 获取底层硬件信息 / Get Low-Level Hardware Information

        /// <summary>
        /// 获取底层硬件信息 / Get low-level hardware information
        /// </summary>
        private static void GetLowLevelDiscInfo(string driveLetter, OpticalDiscInfo discInfo)
        {
            // The "\\.\D:" form opens the volume device itself rather than a file on it. It is
            // opened for reading only, with read and write sharing.
            try
            {
                // 打开驱动器句柄 / Open drive handle
                IntPtr deviceHandle = CreateFile(
                    "\\\\.\\" + driveLetter,
                    GENERIC_READ,
                    FILE_SHARE_READ | FILE_SHARE_WRITE,
                    IntPtr.Zero,
                    OPEN_EXISTING,
                    FILE_ATTRIBUTE_NORMAL,
                    IntPtr.Zero);

                // -1 is INVALID_HANDLE_VALUE; when the open fails, both device reads are skipped.
                if (deviceHandle.ToInt64() != -1)
                {
                    try
                    {
                        // 尝试读取TOC信息（适用于音频CD） / Try to read TOC information (for audio CDs)
                        ReadTocInfo(deviceHandle, discInfo);

                        // 尝试读取DVD区域码 / Try to read DVD region code
                        ReadDvdRegionInfo(deviceHandle, discInfo);
                    }
                    finally
                    {
                        // Closed in finally so the handle is released even if one of the reads
                        // throws.
                        CloseHandle(deviceHandle);
                    }
                }
            }
            catch
            {
                // 忽略底层API调用失败 / Ignore low-level API call failures
            }
        }

        /// <summary>
        /// 读取TOC信息 / Read TOC information
        /// </summary>
        private static void ReadTocInfo(IntPtr deviceHandle, OpticalDiscInfo discInfo)
        {
            try
            {
                // 804 bytes: a four-byte header followed by 100 eight-byte track entries.
                var tocSize = Marshal.SizeOf(typeof(CDROM_TOC));
                // The unmanaged buffer is freed in the finally below whether or not the call
                // succeeds.
                IntPtr outBuffer = Marshal.AllocHGlobal(tocSize);

                try
                {
                    uint bytesReturned;
                    bool success = DeviceIoControl(
                        deviceHandle,
                        IOCTL_CDROM_READ_TOC,
                        IntPtr.Zero,
                        0,
                        outBuffer,
                        (uint)tocSize,
                        out bytesReturned,
                        IntPtr.Zero);

                    if (success)
                    {
                        var toc = (CDROM_TOC)Marshal.PtrToStructure(outBuffer, typeof(CDROM_TOC));

                        // Any nonzero last track marks the disc as audio. For example, FirstTrack
                        // 1 and LastTrack 12 gives TrackCount 12 - 1 + 1 = 12.
                        if (toc.LastTrack > 0)
                        {
                            discInfo.IsAudioCD = true;
                            discInfo.TrackCount = toc.LastTrack - toc.FirstTrack + 1;
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(outBuffer);
                }
            }
            catch
            {
                // 忽略TOC读取失败 / Ignore TOC reading failures
            }
        }

        /// <summary>
        /// 读取DVD区域信息 / Read DVD region information
        /// </summary>
        private static void ReadDvdRegionInfo(IntPtr deviceHandle, OpticalDiscInfo discInfo)
        {
            try
            {
                // Six bytes: two single bytes, a 16-bit value, then the two-byte array.
                var regionSize = Marshal.SizeOf(typeof(DVD_REGION));
                IntPtr outBuffer = Marshal.AllocHGlobal(regionSize);

                try
                {
                    uint bytesReturned;
                    bool success = DeviceIoControl(
                        deviceHandle,
                        IOCTL_DVD_GET_REGION,
                        IntPtr.Zero,
                        0,
                        outBuffer,
                        (uint)regionSize,
                        out bytesReturned,
                        IntPtr.Zero);

                    if (success)
                    {
                        var region = (DVD_REGION)Marshal.PtrToStructure(outBuffer, typeof(DVD_REGION));
                        discInfo.DvdRegionCode = region.RegionCode;
                        // A code of 0 is treated as all regions, so only nonzero codes set
                        // HasRegionProtection. If the call fails, both fields keep their defaults.
                        discInfo.HasRegionProtection = region.RegionCode != 0; // 0 means all regions
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(outBuffer);
                }
            }
            catch
            {
                // 忽略DVD区域信息读取失败 / Ignore DVD region information reading failures
            }
        }

        #endregion

        #region 类型检测 / Type Detection

        /// <summary>
        /// 检测光盘类型 / Detect disc type
        /// </summary>
        private static void DetectDiscType(OpticalDiscInfo discInfo)
        {
            // CD类型检测 (<= 737MB / <= 737MB)
            if (discInfo.TotalSize <= 737280000UL) // 737MB
            {
                // IsRewritable and IsWritable come from the drive's WMI capabilities, and
                // rewritable is checked first. For example, a 650,000,000-byte volume on a drive
                // reporting capability 8 becomes CD_RW.
                if (discInfo.IsRewritable)
                    discInfo.DiscType = DiscType.CD_RW;
                else if (discInfo.IsWritable)
                    discInfo.DiscType = DiscType.CD_R;
                else
                    discInfo.DiscType = DiscType.CD_ROM;
            }
            // DVD类型检测 (< 4.7GB / < 4.7GB)
            else if (discInfo.TotalSize <= 4707319808UL) // 4.7GB
            {
                // DVD-RAM is recognized only from the WMI MediaType text, and it is checked before
                // the writability flags.
                if (discInfo.MediaType != null && discInfo.MediaType.Contains("DVD-RAM"))
                    discInfo.DiscType = DiscType.DVD_RAM;
                else if (discInfo.IsRewritable)
                    discInfo.DiscType = DiscType.DVD_RW;
                else if (discInfo.IsWritable)
                    discInfo.DiscType = DiscType.DVD_R;
                else
                    discInfo.DiscType = DiscType.DVD_ROM;
            }
            // 双层DVD类型检测 (< 8.5GB / < 8.5GB)
            else if (discInfo.TotalSize <= 8511168758UL) // 8.5GB
            {
                // Every size in this band is labelled DVD_PLUS_R_DL with two layers, whatever the
                // writability flags say. For example, 6,000,000,000 bytes lands here.
                discInfo.DiscType = DiscType.DVD_PLUS_R_DL;
                discInfo.IsDualLayer = true;
                discInfo.Layers = 2;
            }
            // 蓝光类型检测 (< 25GB / < 25GB)
            else if (discInfo.TotalSize <= 25025314816UL) // 25GB
            {
                // Sizes above 25025314816 bytes match no band and leave DiscType as it was.
                if (discInfo.IsRewritable)
                    discInfo.DiscType = DiscType.BD_RE;
                else if (discInfo.IsWritable)
                    discInfo.DiscType = DiscType.BD_R;
                else
                    discInfo.DiscType = DiscType.BD_ROM;
            }

            // 根据文件系统进一步确认类型 / Further confirm type based on file system
            if (discInfo.FileSystem == "CDFS" || discInfo.FileSystem == "ISO9660")
            {
                // Every size up to 25025314816 bytes has already matched a band above. These
                // file-system checks therefore change DiscType only when it is still Unknown after
                // that.
                if (discInfo.DiscType == DiscType.Unknown)
                    discInfo.DiscType = DiscType.CD_ROM;
            }
            else if (discInfo.FileSystem == "UDF")
            {
                // UDF通常用于DVD和蓝光 / UDF is usually used for DVD and Blu-ray
                if (discInfo.DiscType == DiscType.Unknown)
                    discInfo.DiscType = discInfo.TotalSize > 1000000000 ? DiscType.DVD_ROM : DiscType.CD_ROM;
            }
        }

        /// <summary>
        /// 检测特殊格式 / Detect special formats
        /// </summary>
        private static void DetectSpecificFormats(string driveLetter, OpticalDiscInfo discInfo)
        {
            try
            {
                // 检测Video DVD / Detect Video DVD
                string videoTsPath = driveLetter + "\\VIDEO_TS";
                string bdMvPath = driveLetter + "\\BDMV";

                // Either a VIDEO_TS or a BDMV folder at the root sets IsVideoDVD and the DVD_VIDEO
                // standard.
                if (Directory.Exists(videoTsPath) || Directory.Exists(bdMvPath))
                {
                    discInfo.IsVideoDVD = true;
                    discInfo.Standard = DiscStandard.DVD_VIDEO;
                }

                // 检测ISO镜像文件 / Detect ISO image files
                if (discInfo.FileSystem == "CDFS" || discInfo.FileSystem == "ISO9660" ||
                    discInfo.FileSystem == "UDF" && discInfo.MediaType != null)
                {
                    // && binds tighter than ||, so CDFS or ISO9660 always sets this flag, while
                    // UDF sets it only when WMI supplied a MediaType.
                    discInfo.IsIsoImage = true;
                }
            }
            catch
            {
                // 忽略特殊格式检测失败 / Ignore special format detection failures
            }
        }

        #endregion

        #region 辅助方法 / Helper Methods

        /// <summary>
        /// 转义WQL字符串字面量 / Escape a WQL string literal
        /// </summary>
        private static string EscapeWql(string value)
        {
            // Backslashes are doubled first and quotes are escaped second, so the backslash added
            // before a quote is not doubled again. For example, O'D: becomes O\'D:.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// 获取目录创建时间 / Get directory creation time
        /// </summary>
        private static DateTime GetDirectoryCreationTime(string driveLetter)
        {
            // Appending "\" gives the root directory. A missing root or any exception yields
            // DateTime.MinValue, the value these helpers share for unknown.
            try
            {
                string rootPath = driveLetter + "\\";
                if (Directory.Exists(rootPath))
                    return Directory.GetCreationTime(rootPath);
            }
            catch { }

            return DateTime.MinValue;
        }

        /// <summary>
        /// 获取目录最后写入时间 / Get directory last write time
        /// </summary>
        private static DateTime GetDirectoryLastWriteTime(string driveLetter)
        {
            // Same pattern as GetDirectoryCreationTime, returning the last write time.
            try
            {
                string rootPath = driveLetter + "\\";
                if (Directory.Exists(rootPath))
                    return Directory.GetLastWriteTime(rootPath);
            }
            catch { }

            return DateTime.MinValue;
        }

        /// <summary>
        /// 获取目录最后访问时间 / Get directory last access time
        /// </summary>
        private static DateTime GetDirectoryLastAccessTime(string driveLetter)
        {
            // Same pattern as GetDirectoryCreationTime, returning the last access time.
            try
            {
                string rootPath = driveLetter + "\\";
                if (Directory.Exists(rootPath))
                    return Directory.GetLastAccessTime(rootPath);
            }
            catch { }

            return DateTime.MinValue;
        }

        #endregion
    }
}
