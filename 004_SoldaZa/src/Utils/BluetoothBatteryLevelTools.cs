using static SoldaZa.System.Mouse;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace SoldaZa.Utils
{
    /// <summary>
    /// 蓝牙鼠标电量监控工具类 - 通过GATT协议获取蓝牙鼠标电量
    /// </summary>
    internal class BluetoothBatteryLevelTools
    {
        #region (外部接口部分)

        /// <summary>
        /// 获取蓝牙鼠标电量信息列表
        /// </summary>
        /// <returns>蓝牙鼠标电量信息列表</returns>
        public static async Task<List<MouseBatteryLevelInfo>> GetBluetoothMouseBatteryLevelInfo()
        {
            List<MouseBatteryLevelInfo> bluetoothMouseBatteryLevelInfoList = new List<MouseBatteryLevelInfo>();

            // With the radio off or in any other state, an empty list comes back rather than
            // per-mouse entries with -1.
            if ((await BluetoothTools.GetBluetoothRadioState()) != Windows.Devices.Radios.RadioState.On)
            {
                return bluetoothMouseBatteryLevelInfoList;
            }

            List<MouseInfo> bluetoothMouseConnectedInfoList = await BluetoothTools.GetLEBluetoothMouseConnectedInfoAsync();
            foreach (var mouseInfo in bluetoothMouseConnectedInfoList)
            {
                MouseBatteryLevelInfo _mouseBatteryinfo = new MouseBatteryLevelInfo();
                _mouseBatteryinfo.Id = mouseInfo.Id;
                _mouseBatteryinfo.Name = mouseInfo.Name;
                // A mouse whose battery cannot be read is still listed, with BatteryLevel -1, so
                // the result has one entry per connected LE mouse.
                int batteryLevel = await GetBatteryLevelById(mouseInfo.Id);
                _mouseBatteryinfo.BatteryLevel = batteryLevel;
                bluetoothMouseBatteryLevelInfoList.Add(_mouseBatteryinfo);
            }

            return bluetoothMouseBatteryLevelInfoList;
        }

        #endregion
        #region (内部功能函数部分)

        /// <summary>
        /// 通过GATT协议获取电量
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private static async Task<int> GetBatteryLevelById(String id)
        {
            // -1 means no level was read: the GATT query failed, there was no Battery service,
            // access was refused or the read failed.
            int batteryLevel = -1;
            Windows.Devices.Bluetooth.BluetoothLEDevice bluetoothLEDeviceDisplay = await Windows.Devices.Bluetooth.BluetoothLEDevice.FromIdAsync(id);
            if (bluetoothLEDeviceDisplay == null)
            {
                return batteryLevel;
            }
            // Uncached mode makes the device answer now, so a value cached by the system for a
            // disconnected mouse is not returned.
            var gattServicesResult = await bluetoothLEDeviceDisplay.GetGattServicesAsync(Windows.Devices.Bluetooth.BluetoothCacheMode.Uncached);
            if (gattServicesResult.Status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success)
            {
                var services = gattServicesResult.Services;

                // Every service is checked, so if a device exposes more than one Battery service,
                // the last one read successfully sets the result.
                foreach (var service in services)
                {
                    // Retrieve service name
                    var serviceName = GetServiceName(service);

                    // Set battery information
                    if (serviceName == GattNativeServiceUuid.Battery.ToString())
                    {
                        IReadOnlyList<Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic> selectedCharacteristic = null;
                        var access = await service.RequestAccessAsync();
                        bool isServiceAvailable = access == Windows.Devices.Enumeration.DeviceAccessStatus.Allowed;
                        if (isServiceAvailable)
                        {
                            var characteristicResult = await service.GetCharacteristicsAsync(Windows.Devices.Bluetooth.BluetoothCacheMode.Uncached);
                            isServiceAvailable = characteristicResult.Status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success;
                            if (isServiceAvailable)
                            {
                                selectedCharacteristic = characteristicResult.Characteristics;
                            }
                        }

                        // Stays null when access is denied or characteristic discovery fails,
                        // which skips the read.
                        if (selectedCharacteristic != null)
                        {
                            // First() throws on an empty list; only the first characteristic is
                            // read, and ReadBatteryLevelValue returns -1 unless it is the Battery
                            // Level characteristic.
                            var selectedC = selectedCharacteristic.First();
                            var result = await selectedC.ReadValueAsync(Windows.Devices.Bluetooth.BluetoothCacheMode.Uncached);
                            if (result.Status == Windows.Devices.Bluetooth.GenericAttributeProfile.GattCommunicationStatus.Success)
                            {
                                batteryLevel = ReadBatteryLevelValue(result.Value, selectedC);
                            }
                            selectedCharacteristic = null;
                        }
                    }

                }
            }

            return batteryLevel;
        }

        /// <summary>
        /// Read battery level value using GATT characteristic
        /// </summary>
        /// <param name="buffer">GATT read buffer</param>
        /// <param name="selectedCharacteristic">Selected GATT characteristic</param>
        /// <returns>Battery level percentage, -1 if reading failed</returns>
        private static int ReadBatteryLevelValue(Windows.Storage.Streams.IBuffer buffer, Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic selectedCharacteristic)
        {
            byte[] data;
            Windows.Security.Cryptography.CryptographicBuffer.CopyToByteArray(buffer, out data);

            if (data != null)
            {
                // Only the Battery Level characteristic holds a single byte percentage; any other
                // characteristic gives -1 instead of a misread byte.
                if (selectedCharacteristic.Uuid.Equals(Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristicUuids.BatteryLevel))
                {
                    try
                    {
                        // The first byte is the level as an unsigned value, so a 0x64 byte gives
                        // 100.
                        return data[0];
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Check if a UUID is a standard Bluetooth SIG UUID
        /// </summary>
        /// <param name="uuid">UUID to check</param>
        /// <returns>True if it's a SIG-defined UUID</returns>
        private static bool IsSigDefinedUuid(Guid uuid)
        {
            // Guid.ToByteArray stores the first 4-byte field little-endian, so bytes 0 and 1 are
            // the low 16 bits of that field, where a 16-bit SIG id sits.
            byte[] bytes = uuid.ToByteArray();  // Retrieve a little-endian byte representation of the GUID.
            Guid sigUuid = new Guid("00000000-0000-1000-8000-00805F9B34FB");
            bytes[0] = 0;
            bytes[1] = 0;
            // Zeroing those two bytes and comparing with the base UUID accepts any xxxx in
            // 0000xxxx-0000-1000-8000-00805F9B34FB; a nonzero upper 16 bits fails.
            return new Guid(bytes) == sigUuid;
        }

        /// <summary>
        /// Convert UUID to 16-bit short ID
        /// </summary>
        /// <param name="uuid">GUID to convert</param>
        /// <returns>16-bit UUID value</returns>
        public static ushort ConvertUuidToShortId(Guid uuid)
        {
            // Get the short Uuid
            byte[] bytes = uuid.ToByteArray();  // Retrieve a little-endian byte representation of the GUID.
            // Little-endian bytes rebuilt as a ushort: the Battery service 0000180F-... gives
            // bytes 0x0F,0x18 and so 0x180F.
            ushort shortUuid = (ushort)(bytes[0] | (bytes[1] << 8));
            return shortUuid;
        }

        /// <summary>
        /// Get GATT service name from service information
        /// </summary>
        /// <param name="service">GATT device service</param>
        /// <returns>Service name</returns>
        public static string GetServiceName(Windows.Devices.Bluetooth.GenericAttributeProfile.GattDeviceService service)
        {
            if (IsSigDefinedUuid(service.Uuid))
            {
                ushort shortUuid = ConvertUuidToShortId(service.Uuid);
                // TryParse is given the decimal text, for example "6159" for 0x180F, which it
                // accepts as a numeric value; a number with no matching member still parses and
                // yields its numeric text, not a name.
                if (Enum.TryParse<GattNativeServiceUuid>(shortUuid.ToString(), out GattNativeServiceUuid serviceName))
                {
                    return serviceName.ToString();
                }
            }

            // If this is a non-standard Uuid or a SIG defined Uuid we don't understand,
            // we will just represent it as is, as a guid.
            return $"Custom Service: {service.Uuid}";
        }

        #endregion

        #region GattNativeServiceUuid 
        /// <summary>
        /// An enum of standardized UUIDs for service provided by the native platform, providing a friendly name for the service.
        /// List is from https://developer.bluetooth.org/gatt/services/Pages/ServicesHome.aspx
        /// </summary>
        public enum GattNativeServiceUuid : ushort
        {
            /// <summary>
            /// Unknown Service.
            /// </summary>
            None = 0x0000,
            /// <summary>
            /// Alert Notification Service.
            /// </summary>
            AlertNotification = 0x1811,
            /// <summary>
            /// Battery Service.
            /// </summary>
            Battery = 0x180f,
            /// <summary>
            /// Blood Pressure Service.
            /// </summary>
            BloodPressure = 0x1810,
            /// <summary>
            /// Current Time Service.
            /// </summary>
            CurrentTimeService = 0x1805,
            /// <summary>
            /// Cycling Speed and Cadence Service.
            /// </summary>
            CyclingSpeedandCadence = 0x1816,
            /// <summary>
            /// Device Information Service.
            /// </summary>
            DeviceInformation = 0x180a,
            /// <summary>
            /// Generic Access Service.
            /// </summary>
            GenericAccess = 0x1800,
            /// <summary>
            /// Generic Attribute Service.
            /// </summary>
            GenericAttribute = 0x1801,
            /// <summary>
            /// Glucose Service.
            /// </summary>
            Glucose = 0x1808,
            /// <summary>
            /// Health Thermometer Service.
            /// </summary>
            HealthThermometer = 0x1809,
            /// <summary>
            /// Heart Rate Service.
            /// </summary>
            HeartRate = 0x180d,
            /// <summary>
            /// Human Interface Device Service.
            /// </summary>
            HumanInterfaceDevice = 0x1812,
            /// <summary>
            /// Immediate Alert Service.
            /// </summary>
            ImmediateAlert = 0x1802,
            /// <summary>
            /// Link Loss Service.
            /// </summary>
            LinkLoss = 0x1803,
            /// <summary>
            /// Next DST Change Service.
            /// </summary>
            NextDSTChange = 0x1807,
            /// <summary>
            /// Phone Alert Status Service.
            /// </summary>
            PhoneAlertStatus = 0x180e,
            /// <summary>
            /// Reference Time Update Service.
            /// </summary>
            ReferenceTimeUpdateService = 0x1806,
            /// <summary>
            /// Running Speed and Cadence Service.
            /// </summary>
            RunningSpeedandCadence = 0x1814,
            /// <summary>
            /// Scan Parameters Service.
            /// </summary>
            ScanParameters = 0x1813,
            /// <summary>
            /// Tx Power Service.
            /// </summary>
            TxPower = 0x1804,
            /// <summary>
            /// Simple Key Service.
            /// </summary>
            SimpleKeyService = 0xFFE0
        }
        #endregion
    }
}
