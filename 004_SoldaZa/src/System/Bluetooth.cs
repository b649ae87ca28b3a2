using System.Collections.Generic;
using System.Threading.Tasks;
using SoldaZa.Utils;
using Windows.Devices.Radios;

namespace SoldaZa.System
{
    /// <summary>
    /// The class to get Bluetooth info..
    /// </summary>
    public class Bluetooth
    {
        /// <summary>
        /// Numeric values are fixed so callers can rely on them. Unknown covers any RadioState not
        /// listed, including a failure to map.
        /// </summary>
        public enum BluetoothState
        {
            Unknown = 0x00,
            On = 0x01,
            Off = 0x02,
            Disabled = 0x03,
        }

        public struct BluetoothDeviceInfo
        {
            public string Id;
            public string Name;
            public string IconNum;
            public int BatteryLevel;
        }
        /// <summary>
        /// Get bluetooth state..
        /// </summary>
        /// <returns>Bluetooth state.</returns>
        public static async Task<BluetoothState> GetBluetoothState()
        {
            RadioState radioState = await BluetoothTools.GetBluetoothRadioState();
            BluetoothState state = BluetoothState.Unknown;
            switch (radioState)
            {
                case RadioState.On:
                    state = BluetoothState.On;
                    break;
                case RadioState.Off:
                    state = BluetoothState.Off;
                    break;
                case RadioState.Disabled:
                    state = BluetoothState.Disabled;
                    break;
            }
            return state;
        }

        /// <summary>
        /// Get bluetooth device connect to this pc info..
        /// </summary>
        /// <returns>The list of Bluetooth device, include id, name, icon_num and battery</returns>
        public static async Task<List<BluetoothDeviceInfo>> GetBluetoothDeviceConnectedInfo()
        {
            return await BluetoothTools.GetBluetoothDeviceConnectedInfo();
        }
    }
}
