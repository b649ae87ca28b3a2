/*
 * Gives logged access to optical drive information stored in OpticalDriveInfo records whose
 * setters are internal. GetAllOpticalDrivesInfo, HasCDRomDrive and the private
 * GetOpticalDriveInfoByDrive each log entry and exit around an Execute method that calls
 * OpticalDriveManager. The list and by-drive lookups swallow exceptions and yield an empty list or
 * null. ExecuteHasCDRomDrive has no catch, so any exception from OpticalDriveManager reaches the
 * caller of HasCDRomDrive after OnEntry has run. OpticalDriveInfo also formats its byte Size for
 * display and builds a one-line ToString text from it.
 */
using SoldaZa.Utils;
using System;
using System.Collections.Generic;

namespace SoldaZa.System
{
    /// <summary>
    /// 光ディスクドライブクラス
    /// </summary>
    public class OpticalDrive
    {
        /// <summary>
        /// 光学ディスクドライブのプロパティ情報を保存するクラス
        /// </summary>
        public class OpticalDriveInfo
        {
            /// <summary>
            /// デバイスのドライブ文字（D：E：）
            /// </summary>
            public string Drive { get; internal set; }

            /// <summary>
            /// ドライブ内のメディアのボリューム名
            /// </summary>
            public string VolumeName { get; internal set; }

            /// <summary>
            /// ドライブ内のメディアのボリューム番号
            /// </summary>
            public string VolumeSerialNumber { get; internal set; }

            /// <summary>
            /// デバイスに割り当てられた一意のID
            /// </summary>
            public string DeviceID { get; internal set; }

            /// <summary>
            /// ドライブの専門会社
            /// </summary>
            public string Manufacturer { get; internal set; }

            /// <summary>
            /// ドライブ説明
            /// </summary>
            public string Caption { get; internal set; }

            /// <summary>
            /// ドライブ名前
            /// </summary>
            public string Name { get; internal set; }

            /// <summary>
            /// ドライブの詳細な説明
            /// </summary>
            public string Description { get; internal set; }

            /// <summary>
            /// ドライブ容量（バイト）
            /// </summary>
            public ulong Size { get; internal set; }

            /// <summary>
            /// ドライブにメディアがあるかどうか
            /// </summary>
            public bool MediaLoaded { get; internal set; }

            /// <summary>
            /// メディアの種別（CD-ROM、DVD、BDなど）
            /// </summary>
            public string MediaType { get; internal set; }

            /// <summary>
            /// ドライブ状態（OK、エラー、ワーニングなど）
            /// </summary>
            public string Status { get; internal set; }

            /// <summary>
            /// ドライバの可用性および使用状態
            /// </summary>
            public string Availability { get; internal set; }

            /// <summary>
            /// ドライブのシリアル番号
            /// </summary>
            public string SerialNumber { get; internal set; }

            /// <summary>
            /// メーカー定義アドレス
            /// </summary>
            public string PNPDeviceID { get; internal set; }

            /// <summary>
            /// ドライバのバージョン番号
            /// </summary>
            public string FirmwareRevision { get; internal set; }

            /// <summary>
            /// ドライブのバージョン番号
            /// </summary>
            public string RevisionLevel { get; internal set; }

            /// <summary>
            /// フォーマットまたはディスクに再度書き込むことをサポートしていますか
            /// </summary>
            public bool SupportsWriting { get; internal set; }

            /// <summary>
            /// 読みやすいサイズ文字列（例：4.3 GB）
            /// </summary>
            public string FriendlySize
            {
                // Computed on each read from Size, using binary units of 1024.
                get
                {
                    // A size of zero returns "0" with no unit, unlike every other size.
                    if (Size == 0)
                    {
                        return "0";
                    }

                    string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                    double len = Size;
                    int order = 0;
                    // Divides by 1024 until the value drops below 1024 or the TB unit is reached.
                    // For example, 4,700,000,000 bytes gives 4,589,843.75 KB, then 4,482.27 MB,
                    // then 4.377 GB, shown as "4.38 GB".
                    while (len >= 1024 && order < sizes.Length - 1)
                    {
                        order++;
                        len /= 1024;
                    }
                    // The "0.##" format drops trailing zeros, so 2048 bytes prints as "2 KB".
                    // Sizes of 1024 TB or more stay in TB, for example "2048 TB".
                    return $"{len:0.##} {sizes[order]}";
                }
            }

            /// <summary>
            /// オブジェクト表現文字列
            /// </summary>
            public override string ToString()
            {
                // String concatenation treats null fields as empty, so a drive with no volume name
                // still produces text. FriendlySize supplies the size part.
                return Drive + " - " + VolumeName + " (" + "制造商/Manufacturer: " + Manufacturer + ", " + "容量/Size: " + FriendlySize + ")";
            }
        }

        #region <静的メソッド>

        #region Public StaticMethod

        /// <summary>
        /// すべての光学ドライブの詳細情報を取得する
        /// </summary>
        [Logging]
        public static IReadOnlyList<OpticalDriveInfo> GetAllOpticalDrivesInfo()
        {
            var log = new LoggingAttribute();
            log.OnEntry();

            var value = ExecuteGetAllOpticalDrivesInfo();

            log.OnExit(value);

            return value;
        }

        /// <summary>
        /// ドライブレター指定して対応する光学ドライブ情報を取得する
        /// </summary>
        [Logging]
        private static OpticalDriveInfo GetOpticalDriveInfoByDrive(string driveLetter)
        {
            var log = new LoggingAttribute();
            // The requested drive letter is logged on entry and the found record, or null, on
            // exit.
            log.OnEntry(driveLetter);

            var value = ExecuteGetOpticalDriveInfoByDrive(driveLetter);

            log.OnExit(value);

            return value;
        }

        /// <summary>
        /// CD-ROM がコンピューターと接続しているかどうか取得する
        /// </summary>
        [Logging]
        public static bool HasCDRomDrive()
        {
            var log = new LoggingAttribute();
            log.OnEntry();

            var value = ExecuteHasCDRomDrive();

            log.OnExit(value);

            return value;
        }

        #endregion Public StaticMethod

        private static IReadOnlyList<OpticalDriveInfo> ExecuteGetAllOpticalDrivesInfo()
        {
            // Starting with an empty list means a failed lookup returns an empty list rather than
            // null.
            IReadOnlyList<OpticalDriveInfo> opticalDriveInfoList = new List<OpticalDriveInfo>();

            try
            {
                opticalDriveInfoList = OpticalDriveManager.GetAllCDRomDrives();
            }
            catch (Exception) { }     //ロギングされているので、キャッチのロギングは行わない

            return opticalDriveInfoList;
        }

        private static OpticalDriveInfo ExecuteGetOpticalDriveInfoByDrive(string driveLetter)
        {
            // Stays null when the manager throws; otherwise it holds whatever GetCDRomByDrive
            // returned.
            OpticalDriveInfo opticalDriveInfo = null;

            try
            {
                opticalDriveInfo = OpticalDriveManager.GetCDRomByDrive(driveLetter);
            }
            catch (Exception) { }     //ロギングされているので、キャッチのロギングは行わない

            return opticalDriveInfo;
        }

        private static bool ExecuteHasCDRomDrive()
        {
            // Unlike the other two Execute methods, this call is not wrapped in try, so its
            // exceptions propagate.
            return OpticalDriveManager.HasCDRomDrive();
        }

        #endregion <静的メソッド>
    }
}
