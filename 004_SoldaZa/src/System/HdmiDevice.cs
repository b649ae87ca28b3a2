/*
 * Lists monitors attached through HDMI by joining two WMI classes in the root\WMI namespace.
 * First, WmiMonitorConnectionParams is read to collect the instance names whose
 * VideoOutputTechnology is 5. Then WmiMonitorID is scanned for instances whose name is in that
 * list. Each match becomes an HdmiDeviceInfo whose name, manufacturer, product code and serial are
 * converted from ushort arrays by ArrayToString. The connection loop must finish before the ID
 * loop, because the second loop filters against the names the first one gathered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;

using SoldaZa.Utils;

namespace SoldaZa.System
{
    /// <summary>
    /// HDMI请求类
    /// </summary>
    public class HdmiDevice
    {
        /// <summary>
        /// インタフェースDをアダプタ名から取得するメソッド。
        /// </summary>
        /// <returns>HDMI設備の情報</returns>
        public static ICollection<HdmiDeviceInfo> GetHDMIDevices()
        {
            // Returned as is, so a machine with no HDMI monitor yields an empty list rather than
            // null.
            List<HdmiDeviceInfo> hdmiDevices = new List<HdmiDeviceInfo>();
            // Instance names are the only key joining the two WMI queries.
            List<string> instanceNames = new List<string>();

            using ManagementClass wmiConnectionClass = new ManagementClass(@"\\localhost\ROOT\WMI:WmiMonitorConnectionParams");
            using ManagementObjectCollection connections = wmiConnectionClass.GetInstances();
            foreach (ManagementObject queryObj in connections)
            {
                // Equals on a boxed value compares type as well as value, so the literal must be
                // cast to uint: a boxed uint 5 is not equal to the int 5.
                if (queryObj["VideoOutputTechnology"].Equals((uint)5))// checks for HDMI connection type ID (HDMI = 5) //
                {
                    instanceNames.Add(queryObj["InstanceName"].ToString());
                }
            }

            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"\\.\ROOT\WMI", "Select * from WmiMonitorID");
            using ManagementObjectCollection monitorIds = searcher.Get();

            foreach (ManagementObject queryObj in monitorIds)
            {
                object instanceName = queryObj["InstanceName"];
                // The cast lets LINQ Contains take the object-typed name; default equality then
                // compares the boxed string with each stored string by value, case-sensitively.
                if (instanceName != null && ((IEnumerable<object>)instanceNames).Contains(instanceName))
                {
                    HdmiDeviceInfo device = new HdmiDeviceInfo();
                    device.InstanceName = instanceName.ToString();
                    // Each ID property is read as a ushort array; a null array gives an empty string.
                    device.UserFriendlyName = ArrayToString((ushort[])queryObj["UserFriendlyName"]);
                    device.ManufacturerName = ArrayToString((ushort[])queryObj["ManufacturerName"]);
                    device.ProductCodeID = ArrayToString((ushort[])queryObj["ProductCodeID"]);
                    device.SerialNumberID = ArrayToString((ushort[])queryObj["SerialNumberID"]);

                    hdmiDevices.Add(device);
                }
            }

            return hdmiDevices;
        }

        /// <summary>
        /// unit16[] 配列から stringに変換メソッド。
        /// </summary>
        /// <param name="array">変換したい配列</param>
        /// <returns>指定の配列の文字列の値</returns>
        [Logging]
        private static string ArrayToString(ushort[] array)
        {
            // The input array is logged on entry and the converted string on exit, around the
            // actual conversion.
            var log = new LoggingAttribute();
            log.OnEntry(array);

            var value = ProcessArratToString(array);

            log.OnExit(value);

            return value;
        }

        private static string ProcessArratToString(ushort[] array)
        {
            List<Byte> byteList = new List<Byte>();

            // Copying stops at the first zero element or at the array's end, so trailing zero
            // padding is dropped; for example, {72, 105, 0, 0} gives two bytes.
            for (int i = 0; array != null && i < array.Length && array[i] != 0; i++)
            {
                // Only the low byte of each ushort is kept.
                byteList.Add((byte)array[i]);
            }
            // The collected bytes are decoded as UTF-8; the example bytes 72 and 105 give "Hi".
            return Encoding.UTF8.GetString(byteList.ToArray());
        }

        /// <summary>
        /// HDMI設備の情報ストックできる情報格納クラス
        /// </summary>
        public class HdmiDeviceInfo
        {
            /// <summary>
            /// HDMI設備の情報名の取得と登録する語句
            /// </summary>
            public string UserFriendlyName { get; set; }

            /// <summary>
            /// HDMIのインスタンス名の取得と登録する語句
            /// </summary>
            public string InstanceName { get; set; }

            /// <summary>
            /// HDMI設備のファクトリ名の取得と登録する語句
            /// </summary>
            public string ManufacturerName { get; set; }

            /// <summary>
            /// HDMI製品コードの取得と登録する語句
            /// </summary>
            public string ProductCodeID { get; set; }

            /// <summary>
            /// HDMI設備の製品番号の取得と登録する語句
            /// </summary>
            public string SerialNumberID { get; set; }
        }
    }
}
