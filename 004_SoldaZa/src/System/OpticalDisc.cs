using System;
using System.Management;
using System.Text;

namespace SoldaZa.System
{
    /// <summary>
    /// CD ・ DVD disc を取得する
    /// </summary>
    public class OpticalDisc
    {
        /// <summary>
        /// 光学ディスクデバイス情報を保存するクラス
        /// </summary>
        public class OpticalDiscInfo
        {
            /// <summary>
            /// ドライブレター（例：D :）
            /// </summary>
            public string DriveLetter { get; set; }

            /// <summary>
            /// ボリュームラベル/ DiscID
            /// </summary>
            public string VolumeLabel { get; set; }

            /// <summary>
            /// ボリュームシリアル番号
            /// </summary>
            public string VolumeSerialNumber { get; set; }

            /// <summary>
            /// ファイルシステム識別子（CDFS/UDF/HFSなど）
            /// </summary>
            public string FileSystem { get; set; }

            /// <summary>
            /// CD/DVD DISC 認識されたか、空、読み取り可能かどうか
            /// </summary>
            public bool IsReady { get; set; }

            /// <summary>
            /// 書き込みは可能か
            /// </summary>
            public bool IsWritable { get; set; }

            /// <summary>
            /// 再度書き込む可能性があるか
            /// </summary>
            public bool IsRewritable { get; set; }

            /// <summary>
            /// ディスク容量（バイト）
            /// </summary>
            public ulong TotalSize { get; set; }

            /// <summary>
            /// 空き容量（バイト）
            /// </summary>
            public ulong FreeSpace { get; set; }

            /// <summary>
            /// 使用容量（バイト）
            /// </summary>
            public ulong UsedSpace { get; set; }

            /// <summary>
            /// 使用率（パーセンテージ、0-100）
            /// </summary>
            public double UsedPercentage { get; set; }

            /// <summary>
            /// クラスタサイズ
            /// </summary>
            public uint ClusterSize { get; set; }

            /// <summary>
            /// ディスクタイプ
            /// </summary>
            public DiscType DiscType { get; set; }

            /// <summary>
            /// メディアタイプ（ドライブの報告）
            /// </summary>
            public string MediaType { get; set; }

            /// <summary>
            /// ディスクの規格
            /// </summary>
            public DiscStandard Standard { get; set; }

            /// <summary>
            /// レイヤー數（DVD/Blu-ray用）
            /// </summary>
            public int Layers { get; set; }

            /// <summary>
            /// デュアルレイヤー？
            /// </summary>
            public bool IsDualLayer { get; set; }

            /// <summary>
            /// ディスクベンダー・ブランド
            /// </summary>
            public string Manufacturer { get; set; }

            /// <summary>
            /// 作成時間
            /// </summary>
            public DateTime CreationTime { get; set; }

            /// <summary>
            /// 最終修正時間
            /// </summary>
            public DateTime LastWriteTime { get; set; }

            /// <summary>
            /// 最終アクセス時間
            /// </summary>
            public DateTime LastAccessTime { get; set; }

            /// <summary>
            /// トラック数
            /// </summary>
            public int TrackCount { get; set; }

            /// <summary>
            /// オーディオCDか
            /// </summary>
            public bool IsAudioCD { get; set; }

            /// <summary>
            /// DVDビデオですか
            /// </summary>
            public bool IsVideoDVD { get; set; }

            /// <summary>
            /// DVDリージョンコード（0-8、0は任意のリージョン）
            /// </summary>
            public int DvdRegionCode { get; set; }

            /// <summary>
            /// ISOイメージディスクですか（Win11+サポート）
            /// </summary>
            public bool IsIsoImage { get; set; }

            /// <summary>
            /// 領域保護を備えています
            /// </summary>
            public bool HasRegionProtection { get; set; }

            /// <summary>
            /// 友人に読みやすい容量文字列（例：35.5GB）
            /// </summary>
            public string FriendlyTotalSize
            {
                // Zero is treated as an unknown size rather than an empty disc, unlike the free
                // and used space strings.
                get
                {
                    if (TotalSize == 0)
                    {
                        return "未知/Unknown";
                    }
                    return FormatBytes(TotalSize);
                }
            }

            /// <summary>
            /// 友人にとって読みやすい空き容量文字列
            /// </summary>
            public string FriendlyFreeSpace
            {
                get
                {
                    // Zero free space is shown as "0 B", which FormatBytes would also produce but
                    // is returned directly.
                    if (FreeSpace == 0)
                    {
                        return "0 B";
                    }
                    return FormatBytes(FreeSpace);
                }
            }

            /// <summary>
            /// 友人にとって読みやすい既存の容量文字列
            /// </summary>
            public string FriendlyUsedSpace
            {
                get
                {
                    if (UsedSpace == 0)
                    {
                        return "0 B";
                    }
                    return FormatBytes(UsedSpace);
                }
            }

            /// <summary>
            /// 友人が読みやすいディスクタイプの説明
            /// </summary>
            public string DiscTypeDescription
            {
                get
                {
                    // The HD DVD members fall through to "Unknown", as does DiscType.Unknown.
                    switch (DiscType)
                    {
                        case DiscType.CD_ROM:
                            return "CD-ROM";

                        case DiscType.CD_R:
                            return "CD-R (Recordable)";

                        case DiscType.CD_RW:
                            return "CD-RW (Rewritable)";

                        case DiscType.DVD_ROM:
                            return "DVD-ROM";

                        case DiscType.DVD_R:
                            return "DVD-R";

                        case DiscType.DVD_RW:
                            return "DVD-RW";

                        case DiscType.DVD_PLUS_R:
                            return "DVD+R";

                        case DiscType.DVD_PLUS_RW:
                            return "DVD+RW";

                        case DiscType.DVD_RAM:
                            return "DVD-RAM";

                        case DiscType.DVD_PLUS_R_DL:
                            return "DVD+R DL (Dual Layer)";

                        case DiscType.DVD_R_DL:
                            return "DVD-R DL (Dual Layer)";

                        case DiscType.BD_ROM:
                            return "Blu-ray ROM";

                        case DiscType.BD_R:
                            return "Blu-ray R (Recordable)";

                        case DiscType.BD_RE:
                            return "Blu-ray RE (Rewritable)";

                        default:
                            return "Unknown";
                    }
                }
            }

            /// <summary>
            /// フォーマットの説明（オーディオCD/ビデオDVD/ISOなど）
            /// </summary>
            public string FormatDescription
            {
                get
                {
                    // Flags are checked in this order, so a disc marked both audio CD and video
                    // DVD is described as an audio CD.
                    if (IsAudioCD)
                    {
                        return "Audio CD";
                    }
                    if (IsVideoDVD)
                    {
                        return "Video DVD";
                    }
                    if (IsIsoImage)
                    {
                        return "ISO Image";
                    }

                    // The file system name must match in upper case exactly; any other value,
                    // including null, is returned unchanged.
                    switch (FileSystem)
                    {
                        case "CDFS":
                            return "CD File System";

                        case "UDF":
                            return "Universal Disc Format";

                        case "ISO9660":
                            return "ISO 9660";

                        case "JOLIET":
                            return "Joliet Extension";

                        case "ROCKRIDGE":
                            return "Rock Ridge Extension";

                        default:
                            return FileSystem;
                    }
                }
            }

            /// <summary>
            /// ディスク情報の概要
            /// </summary>
            public string Summary
            {
                get
                {
                    // Each line is appended with the platform newline; null fields appear as empty
                    // text after their labels.
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Drive Letter: " + DriveLetter);
                    sb.AppendLine("Volume Label: " + VolumeLabel);
                    sb.AppendLine("Disc Type: " + DiscTypeDescription);
                    sb.AppendLine("File System: " + FileSystem + " (" + FormatDescription + ")");
                    sb.AppendLine("Capacity: " + FriendlyTotalSize);
                    // UsedPercentage is printed with two decimals as stored; it is not recomputed
                    // from the sizes here.
                    sb.AppendLine($"Available space: {FriendlyFreeSpace} ({UsedPercentage:F2}% already used)");
                    return sb.ToString();
                }
            }

            /// <summary>
            /// Divides by 1024 until below 1024 or TB is reached, so 1536 bytes gives "1.5 KB" and
            /// larger values stay in TB.
            /// </summary>
            private string FormatBytes(ulong bytes)
            {
                string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                double len = bytes;
                int order = 0;
                while (len >= 1024 && order < sizes.Length - 1)
                {
                    order++;
                    len /= 1024;
                }
                // Up to two decimals with trailing zeros dropped, so 1024 gives "1 KB"; the
                // separator follows the current culture.
                return string.Format("{0:0.##} {1}", len, sizes[order]);
            }
        }

        /// <summary>
        /// ディスクタイプ列挙
        /// </summary>
        public enum DiscType
        {
            /// <summary>
            /// 未知で検出されなかった
            /// </summary>
            Unknown,

            /// <summary>
            /// CD-ROM読み取り専用
            /// </summary>
            CD_ROM,

            /// <summary>
            /// CD-R一時時分
            /// </summary>
            CD_R,

            /// <summary>
            /// CD-RWは再書き込み可能です
            /// </summary>
            CD_RW,

            /// <summary>
            /// DVD-ROM
            /// </summary>
            DVD_ROM,

            /// <summary>
            /// DVD-R
            /// </summary>
            DVD_R,

            /// <summary>
            /// DVD-RW
            /// </summary>
            DVD_RW,

            /// <summary>
            /// DVD+R
            /// </summary>
            DVD_PLUS_R,

            /// <summary>
            /// DVD+RW
            /// </summary>
            DVD_PLUS_RW,

            /// <summary>
            /// DVD-RAM
            /// </summary>
            DVD_RAM,

            /// <summary>
            /// DVD+R双层
            /// </summary>
            DVD_PLUS_R_DL,

            /// <summary>
            /// DVD-R双层
            /// </summary>
            DVD_R_DL,

            /// <summary>
            /// ブルーレイ-ROM
            /// </summary>
            BD_ROM,

            /// <summary>
            /// ブルーレイ-R
            /// </summary>
            BD_R,

            /// <summary>
            /// ブルーレイ-RE
            /// </summary>
            BD_RE,

            /// <summary>
            /// HD DVD-ROM
            /// </summary>
            HD_DVD_ROM,

            /// <summary>
            /// HD DVD-R
            /// </summary>
            HD_DVD_R,

            /// <summary>
            /// HD DVD-RW
            /// </summary>
            HD_DVD_RW
        }

        /// <summary>
        /// ディスクの技術的な標準
        /// </summary>
        public enum DiscStandard
        {
            /// <summary>
            /// 未知
            /// </summary>
            Unknown,

            /// <summary>
            /// オーディオCD（CD-DA）
            /// </summary>
            CD_DA,

            /// <summary>
            /// CD-ROM（Mode 1/2）
            /// </summary>
            CD_ROM,

            /// <summary>
            /// CD-I
            /// </summary>
            CD_I,

            /// <summary>
            /// CD-Bridge Extension
            /// </summary>
            CD_BRIDGE,

            /// <summary>
            /// DVD Video
            /// </summary>
            DVD_VIDEO,

            /// <summary>
            /// DVD-ROM
            /// </summary>
            DVD_ROM,

            /// <summary>
            /// DVD Audio
            /// </summary>
            DVD_AUDIO,

            /// <summary>
            /// DVD-RAM
            /// </summary>
            DVD_RAM,

            /// <summary>
            /// Blu-ray ROM（BD-ROM）
            /// </summary>
            BD_ROM,

            /// <summary>
            /// Blu-ray R（BD-R/BD-R Dual Layer）
            /// </summary>
            BD_R,

            /// <summary>
            /// Blu-ray RE（BD-RE/BD-RE Dual Layer）
            /// </summary>
            BD_RE,

            /// <summary>
            /// HD DVD-ROM
            /// </summary>
            HD_DVD_ROM,

            /// <summary>
            /// HD DVD-R
            /// </summary>
            HD_DVD_R,

            /// <summary>
            /// HD DVD-RAM
            /// </summary>
            HD_DVD_RAM
        }

        /// <summary>
        /// DVD ビデオ規格列挙
        /// </summary>
        public enum DvdVideoStandard
        {
            /// <summary>
            /// 知らない
            /// </summary>
            Unknown,

            /// <summary>
            /// NTSC（アメリカ、日本など）
            /// </summary>
            NTSC,

            /// <summary>
            /// PAL（ヨーロッパ、中国など）
            /// </summary>
            PAL,

            /// <summary>
            /// SECAM（フランス、ロシアなど）
            /// </summary>
            SECAM
        }
    }
}
