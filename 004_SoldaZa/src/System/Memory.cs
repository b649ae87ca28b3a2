/*
 * Supplies memory module data through GetMemoryDeviceInfo, which logs entry and exit around
 * ExecuteGetMemoryDeviceInfo. That method delegates to MemoryInfoHelper and turns any exception
 * into null, so callers must check for null before reading totals or modules. MemoryDeviceInfo
 * holds the list of MemoryInfo modules plus capacity and slot counts. Setters are internal, so
 * only this assembly fills the records. TotalCapacityGB, CapacityGB and FreeSlots are computed on
 * every read rather than stored.
 */
using System;
using System.Collections.Generic;

using SoldaZa.Utils;

namespace SoldaZa.System
{
    /// <summary>
    /// メモリデバイスの取得のクラス。
    /// </summary>
    public class Memory
    {
        /// <summary>
        /// DB用メモリ情報を取得するメソッド。
        /// </summary>
        /// <returns>メモリ情報</returns>
        [Logging]
        public static MemoryDeviceInfo GetMemoryDeviceInfo()
        {
            // No arguments are logged on entry; the value given to OnExit may be null when
            // retrieval failed.
            var log = new LoggingAttribute();
            log.OnEntry();

            var value = ExecuteGetMemoryDeviceInfo();

            log.OnExit(value);

            return value;
        }

        /// <summary>
        /// DB用メモリ情報格納するクラス。
        /// </summary>
        public class MemoryDeviceInfo
        {
            /// <summary>
            /// メモリデバイスのリストを取得と登録する語句
            /// </summary>
            public List<MemoryInfo> MemoryModules { get; internal set; }

            /// <summary>
            /// 最大容量を取得と登録する語句
            /// </summary>
            public ulong TotalCapacity { get; internal set; }

            /// <summary>
            /// 最大容量をGB単位に切り替えて、小数第2位の数字まで四捨五入してから取得と登録する語句
            /// </summary>
            public double TotalCapacityGB => Math.Round(TotalCapacity / 1024.0 / 1024.0 / 1024.0, 2);

            /// <summary>
            /// スロット数を取得と登録する語句
            /// </summary>
            public int TotalSlots { get; internal set; }

            /// <summary>
            /// 使われたスロット数を取得と登録する語句
            /// </summary>
            public int UsedSlots { get; internal set; }

            /// <summary>
            /// 使用されていないスロット数を取得と登録する語句
            /// </summary>
            public int FreeSlots => TotalSlots - UsedSlots;

            /// <summary>
            /// The internal constructor keeps construction inside this assembly.
            /// </summary>
            internal MemoryDeviceInfo()
            {
                // The module list starts empty, so MemoryModules is never null even when no module
                // is added. Derived values work from the stored numbers: a Capacity of
                // 4,000,000,000 bytes divided by 1024 three times gives 3.7253, which rounds to a
                // CapacityGB of 3.73. TotalSlots 4 with UsedSlots 2 gives FreeSlots 2.
                MemoryModules = new List<MemoryInfo>();
            }
        }

        /// <summary>
        /// メモリ情報の格納するクラス。
        /// </summary>
        public class MemoryInfo
        {
            /// <summary>
            /// メモリデバイスの情報分析用の指標を取得と登録する語句
            /// </summary>
            public string Tag { get; internal set; }

            /// <summary>
            /// メモリデバイスの名前を取得と登録する語句
            /// </summary>
            public string Caption { get; internal set; }

            /// <summary>
            /// メモリデバイスの情報説明を取得と登録する語句
            /// </summary>
            public string Description { get; internal set; }

            /// <summary>
            /// メモリデバイスの装置場所を取得と登録する語句
            /// </summary>
            public string DeviceLocator { get; internal set; }

            /// <summary>
            /// メモリデバイスの容量を取得と登録する語句
            /// </summary>
            public ulong Capacity { get; internal set; }

            /// <summary>
            /// メモリデバイスの容量をGB単位に切り替えて、小数第2位の数字まで四捨五入してから取得と登録する語句
            /// </summary>
            public double CapacityGB => Math.Round(Capacity / 1024.0 / 1024.0 / 1024.0, 2);

            /// <summary>
            /// メモリデバイスの最大対応速度を取得と登録する語句
            /// </summary>
            public uint MaxSpeed { get; internal set; }

            /// <summary>
            /// メモリデバイスのタイミングモードを取得と登録する語句
            /// </summary>
            public uint OperatingSpeed { get; internal set; }

            /// <summary>
            /// メモリデバイスのメーカーを取得と登録する語句
            /// </summary>
            public string Manufacturer { get; internal set; }

            /// <summary>
            /// メモリデバイスの製品番号を取得と登録する語句
            /// </summary>
            public string PartNumber { get; internal set; }

            /// <summary>
            /// メモリデバイスの製品ナンバーを取得と登録する語句
            /// </summary>
            public string SerialNumber { get; internal set; }

            /// <summary>
            /// メモリデバイスのシステムメモリタイプを取得と登録する語句
            /// </summary>
            public string MemoryType { get; internal set; }

            /// <summary>
            /// メモリデバイスのハードウェアフォーマットを取得と登録する語句
            /// </summary>
            public string FormFactor { get; internal set; }

            /// <summary>
            /// ビットメモリデバイスのビット数を取得と登録する語句
            /// </summary>
            public ushort DataWidth { get; internal set; }

            /// <summary>
            /// メモリデバイスの全体的なビット数を取得と登録する語句
            /// </summary>
            public ushort TotalWidth { get; internal set; }

            /// <summary>
            /// メモリデバイスのメモリタイプを取得と登録する語句
            /// </summary>
            public ushort MemoryTypeCode { get; internal set; }

            /// <summary>
            /// メモリデバイスのSMBIOSメモリ型を取得と登録する語句
            /// </summary>
            public ushort SMBIOSMemoryTypeCode { get; internal set; }

            /// <summary>
            /// メモリデバイスのソースのタイプを取得と登録する語句
            /// </summary>
            public string TypeSource { get; internal set; }

            /// <summary>
            /// メモリデバイスのフォームファクターのタイプを取得と登録する語句
            /// </summary>
            public ushort FormFactorCode { get; internal set; }
        }

        /// <summary>
        /// The caller's logging still runs after a failure, because the exception is converted into
        /// a return value here.
        /// </summary>
        private static MemoryDeviceInfo ExecuteGetMemoryDeviceInfo()
        {
            try
            {
                return MemoryInfoHelper.GetMemoryDeviceInfo();
            }
            catch
            {
                // The bare catch handles every exception type, and null is the only failure
                // signal.
                return null;
            }
        }
    }
}
