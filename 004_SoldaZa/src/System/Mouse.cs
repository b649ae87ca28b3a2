/*
 * Reports the mouse situation on this machine: whether a USB mouse is attached, whether a
 * Bluetooth mouse is connected, and whether any Bluetooth mouse's battery is at or below a
 * low-battery threshold. The threshold is read from the registry on first access and then kept in
 * static fields, so later registry changes are not picked up while the process runs. USB detection
 * tries a native check first and falls back to a WMI query of pointing devices. Bluetooth queries
 * are passed on to BluetoothBatteryLevelTools and BluetoothTools. Exceptions in the USB and
 * low-battery checks are swallowed and reported as false.
 */
using SoldaZa.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Devices.Radios;

namespace SoldaZa.System
{
    public class Mouse
    {
        /// <summary>
        /// Default threshold percentage, kept when the registry value is missing or outside 0..100.
        /// </summary>
        private static int _mousePowerThresholdValue = 15;
        private static readonly string MousePowerCriticalValueRegPath = @"\HKEY_CURRENT_USER\SOFTWARE\NEC\DranovioSupportHost\MOUSE";
        private static readonly string MousePowerCriticalValueRegKey = "LowBatteryThreshold";
        /// <summary>
        /// Set after the first registry read attempt whether or not it produced a usable value, so
        /// the getter reads the registry only once.
        /// </summary>
        private static bool _mousePowerThresholdLoaded = false;

        public static int MousePowerThresholdValue
        {
            get
            {
                if (!_mousePowerThresholdLoaded)
                {
                    var int_value = RegeditTools.GetInt(MousePowerCriticalValueRegPath,
                        MousePowerCriticalValueRegKey);
                    // Marked as loaded before validation, so an absent or invalid value also stops
                    // further reads; for example, a stored 150 is ignored and 15 stays in effect.
                    _mousePowerThresholdLoaded = true;
                    if (int_value != null)
                    {
                        if (int_value <= 100 && int_value >= 0)
                            _mousePowerThresholdValue = int_value.Value;
                    }
                }

                return _mousePowerThresholdValue;
            }
        }

        /// <summary>
        /// Checked first by HasUsbMouse; a true result skips the WMI fallback entirely.
        /// </summary>
        [DllImport("NativeWrapper.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool DetectUSBMouse();

        /// <summary>
        /// Bluetoothのラジオが有効かどうかを判定する
        /// </summary>
        /// <returns></returns>
        private static async Task<bool> IsBluetoothRadioOn()
        {
            // Takes the first Bluetooth-kind radio; when there is none, the null-conditional below
            // yields false.
            var bluetoothRadio = (await Radio.GetRadiosAsync()).FirstOrDefault(radio => radio.Kind == RadioKind.Bluetooth);
            return bluetoothRadio?.State == RadioState.On;
        }

        /// <summary>
        /// Bluetoothマウスの情報
        /// </summary>
        public struct MouseInfo
        {
            public string Id;
            public string Name;
        }

        /// <summary>
        /// 各Bluetoothマウスのバッテリー情報を取得する
        /// </summary>
        /// <returns></returns>
        public static async Task<List<MouseBatteryLevelInfo>> GetBLEMouseBatteryLevelInfoAsync()
        {
            return await BluetoothBatteryLevelTools.GetBluetoothMouseBatteryLevelInfo();
        }

        /// <summary>
        /// デバイスがBLEマウスでバッテリー容量が低いかどうかを判定します
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> HasLowBatteryMouseAsync()
        {
            try
            {
                var batteryLevelInfo = await GetBLEMouseBatteryLevelInfoAsync();
                foreach (var obj in batteryLevelInfo)
                {
                    // The comparison is inclusive: with threshold 15, a level of 15 counts as low
                    // and 16 does not. Negative levels never match. The first matching mouse
                    // returns true immediately.
                    if (obj.BatteryLevel >= 0 && obj.BatteryLevel <= MousePowerThresholdValue)
                    {
                        return true;
                    }
                }

            }
            catch { }

            // Reached when the list is empty, no mouse is at or below the threshold, or retrieval
            // threw.
            return false;
        }

        /// <summary>
        /// USBマウスが接続されているかどうかを判定します
        /// </summary>
        /// <returns></returns>
        /// <code>
        /// var hasUsbMouse = SoldaZa.System.Mouse.HasUsbMouse()
        /// </code>
        public static bool HasUsbMouse()
        {
            bool found = false;
            try
            {
                if (DetectUSBMouse())
                {
                    return true;
                }
                
                // WMI fallback; a null collection means the searcher could not be created, and the
                // method then returns false.
                using var mos = WMIInfo();
                if (mos == null)
                    return found;
                foreach (var md in mos)
                {
                    var DeviceInterface = md.Properties["DeviceInterface"].Value;
                    var HardwareType = md.Properties["HardwareType"].Value;
                    var PointingType = md.Properties["PointingType"].Value;

                    var MOUSE_HID = "162";
                    // A device counts only when its DeviceInterface text equals MOUSE_HID and its
                    // HardwareType text contains "USB"; the first such device ends the scan.
                    if (DeviceInterface?.ToString() == MOUSE_HID && HardwareType?.ToString().Contains("USB") == true)
                    {
                        found = true;
                        break;
                    }
                }
            }
            catch (Exception)
            {

            }
            // Stays false if the native call or the enumeration threw.
            return found;

        }

        /// <summary>
        /// BLEマウスが接続されているかどうかを判定します
        /// </summary>
        /// <returns></returns>
        /// <code>
        /// var isBLEMouseConnected= await SoldaZa.System.Mouse.IsBluetoothMouseConnectedAsync()
        /// </code>
        public static async Task<bool> IsBluetoothMouseConnectedAsync()
        {
            return await BluetoothTools.IsBluetoothMouseConnectedAsync();
        }

        /// <summary>
        /// BLEマウスの接続情報を取得します
        /// </summary>
        /// <returns></returns>
        /// <code>
        /// var bleInfo = await SoldaZa.System.Mouse.GetLEBluetoothMouseConnectedInfoAsync()
        /// </code>
        public static async Task<List<MouseInfo>> GetLEBluetoothMouseConnectedInfoAsync()
        {
            return await BluetoothTools.GetLEBluetoothMouseConnectedInfoAsync();
        }

        /// <summary>
        /// Returns null instead of throwing when the searcher cannot be constructed. The query only
        /// runs at Get(), and the caller disposes the returned collection.
        /// </summary>
        private static ManagementObjectCollection WMIInfo()
        {
            ManagementObjectSearcher moser = null;
            try
            {
                moser = new ManagementObjectSearcher("SELECT * FROM Win32_PointingDevice");
            }
            catch (Exception)
            {
            }
            return moser?.Get();
        }

        /// <summary>
        /// マウスバッテリー情報
        /// </summary>
        public struct MouseBatteryLevelInfo
        {
            public string Id;
            public string Name;
            public int BatteryLevel;
        }
    }
}
