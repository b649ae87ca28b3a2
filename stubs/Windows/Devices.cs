// Stand-in for WinRT's Windows.Devices (Radios, Enumeration, Bluetooth, GenericAttributeProfile,
// Power), Windows.System.Power, Windows.Storage.Streams and Windows.Security.Cryptography. Radios,
// Bluetooth devices with their battery level, and the battery report come from the machine
// description (Stubs.Machine): "radios", "bluetoothDevices", "battery".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    public enum RadioKind
    {
        Other = 0,
        WiFi,
        MobileBroadband,
        Bluetooth,
        FM,
    }

    public enum RadioState
    {
        Unknown = 0,
        On,
        Off,
        Disabled,
    }

    public enum RadioAccessStatus
    {
        Unspecified = 0,
        Allowed,
        DeniedByUser,
        DeniedBySystem,
    }

    public class Radio
    {
        private readonly int _index;

        private Radio(int index, JToken radio)
        {
            _index = index;
            Kind = (RadioKind)Enum.Parse(typeof(RadioKind), (string)radio["kind"]);
            State = (RadioState)Enum.Parse(typeof(RadioState), (string)radio["state"]);
        }

        public RadioKind Kind { get; }
        public RadioState State { get; private set; }

        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            IReadOnlyList<Radio> radios = Machine.List("radios").Select((radio, index) => new Radio(index, radio)).ToList();
            return new AsyncOperation<IReadOnlyList<Radio>>(Task.FromResult(radios));
        }

        public IAsyncOperation<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            var machine = Machine.Load();
            machine["radios"][_index]["state"] = value.ToString();
            Machine.Save(machine);
            State = value;
            // Always Allowed here, and the new state is written to the machine description; WinRT
            // can return a denied status and then leaves the radio unchanged.
            return new AsyncOperation<RadioAccessStatus>(Task.FromResult(RadioAccessStatus.Allowed));
        }
    }
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceWatcherStatus
    {
        Created = 0,
        Started,
        EnumerationCompleted,
        Stopping,
        Stopped,
        Aborted,
    }

    public enum DeviceAccessStatus
    {
        Unspecified = 0,
        Allowed,
        DeniedByUser,
        DeniedBySystem,
    }

    public class DeviceInformation
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public IReadOnlyDictionary<string, object> Properties { get; internal set; }

        /// <summary>
        /// The selectors are those of BluetoothDevice and BluetoothLEDevice: "bluetooth" or
        /// "bluetoothle", then ":connected" or ":paired".
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter)
        {
            return new DeviceWatcher(aqsFilter);
        }
    }

    public class DeviceInformationUpdate
    {
        public string Id { get; internal set; }
    }

    public class DeviceWatcher
    {
        private readonly string _selector;

        internal DeviceWatcher(string selector)
        {
            _selector = selector ?? "";
        }

        public DeviceWatcherStatus Status { get; private set; }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        /// <summary>
        /// Never raised in this stub either.
        /// </summary>
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        // Never raised: the watcher reports nothing after its enumeration, and does not stop.
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        /// <summary>
        /// Never raised in this stub, which has no Stop method; WinRT raises Stopped after Stop()
        /// is called.
        /// </summary>
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        /// <summary>
        /// Enumerates the matching devices on a worker thread, then reports the enumeration done.
        /// </summary>
        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            Task.Run(() =>
            {
                var parts = _selector.Split(':');
                foreach (var device in Machine.List("bluetoothDevices"))
                {
                    if (parts.Length == 2 && (bool?)device["le"] == (parts[0] == "bluetoothle") && (bool?)device[parts[1]] == true)
                    {
                        Added?.Invoke(this, new DeviceInformation
                        {
                            Id = (string)device["id"],
                            Name = (string)device["name"],
                            Properties = new Dictionary<string, object> { ["System.Devices.GlyphIcon"] = (string)device["glyphIcon"] },
                        });
                    }
                }
                Status = DeviceWatcherStatus.EnumerationCompleted;
                EnumerationCompleted?.Invoke(this, null);
            });
        }
    }
}

namespace Windows.Devices.Bluetooth
{
    using Windows.Devices.Bluetooth.GenericAttributeProfile;

    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected,
    }

    public enum BluetoothCacheMode
    {
        Cached = 0,
        Uncached,
    }

    public class BluetoothDevice
    {
        public static string GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus connectionStatus)
        {
            // This stub returns a short token, not the AQS query string WinRT builds, and only
            // this stub's DeviceWatcher understands it. A selector of any other form matches no
            // device here.
            return connectionStatus == BluetoothConnectionStatus.Connected ? "bluetooth:connected" : "bluetooth:disconnected";
        }

        public static string GetDeviceSelectorFromPairingState(bool pairingState)
        {
            return pairingState ? "bluetooth:paired" : "bluetooth:unpaired";
        }
    }

    public class BluetoothLEDevice
    {
        private JToken _device;

        public static string GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus connectionStatus)
        {
            return connectionStatus == BluetoothConnectionStatus.Connected ? "bluetoothle:connected" : "bluetoothle:disconnected";
        }

        public static string GetDeviceSelectorFromPairingState(bool pairingState)
        {
            return pairingState ? "bluetoothle:paired" : "bluetoothle:unpaired";
        }

        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId)
        {
            var device = Machine.List("bluetoothDevices").FirstOrDefault(d => (string)d["id"] == deviceId && (bool?)d["le"] == true);
            return new AsyncOperation<BluetoothLEDevice>(Task.FromResult(device == null ? null : new BluetoothLEDevice { _device = device }));
        }

        /// <summary>
        /// A device with a "batteryLevel" offers the Battery service.
        /// </summary>
        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync(BluetoothCacheMode cacheMode)
        {
            var services = new List<GattDeviceService>();
            // Only the Battery service is ever returned, and the cache mode is ignored; WinRT
            // lists every GATT service the device offers.
            if (_device["batteryLevel"] != null)
            {
                services.Add(new GattDeviceService((byte)(int)_device["batteryLevel"]));
            }
            var result = new GattDeviceServicesResult { Status = GattCommunicationStatus.Success, Services = services };
            return new AsyncOperation<GattDeviceServicesResult>(Task.FromResult(result));
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    using Windows.Devices.Enumeration;
    using Windows.Storage.Streams;

    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable,
        ProtocolError,
        AccessDenied,
    }

    public static class GattCharacteristicUuids
    {
        public static Guid BatteryLevel { get; } = new Guid("00002a19-0000-1000-8000-00805f9b34fb");
    }

    public class GattDeviceServicesResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IReadOnlyList<GattDeviceService> Services { get; internal set; }
    }

    public class GattCharacteristicsResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IReadOnlyList<GattCharacteristic> Characteristics { get; internal set; }
    }

    public class GattReadResult
    {
        public GattCommunicationStatus Status { get; internal set; }
        public IBuffer Value { get; internal set; }
    }

    /// <summary>
    /// The Battery service, with its one Battery Level characteristic.
    /// </summary>
    public class GattDeviceService
    {
        private readonly byte _batteryLevel;

        internal GattDeviceService(byte batteryLevel)
        {
            _batteryLevel = batteryLevel;
        }

        public Guid Uuid { get; } = new Guid("0000180f-0000-1000-8000-00805f9b34fb");

        public IAsyncOperation<DeviceAccessStatus> RequestAccessAsync()
        {
            // Always Allowed here, unlike WinRT, where the user or the system can deny access.
            return new AsyncOperation<DeviceAccessStatus>(Task.FromResult(DeviceAccessStatus.Allowed));
        }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync(Windows.Devices.Bluetooth.BluetoothCacheMode cacheMode)
        {
            var result = new GattCharacteristicsResult
            {
                Status = GattCommunicationStatus.Success,
                Characteristics = new List<GattCharacteristic> { new GattCharacteristic(_batteryLevel) },
            };
            return new AsyncOperation<GattCharacteristicsResult>(Task.FromResult(result));
        }
    }

    public class GattCharacteristic
    {
        private readonly byte _value;

        internal GattCharacteristic(byte value)
        {
            _value = value;
        }

        public Guid Uuid { get; } = GattCharacteristicUuids.BatteryLevel;

        public IAsyncOperation<GattReadResult> ReadValueAsync(Windows.Devices.Bluetooth.BluetoothCacheMode cacheMode)
        {
            // Always Success with the stored byte, whatever the cache mode, unlike WinRT, where a
            // read can fail or be refused.
            var result = new GattReadResult { Status = GattCommunicationStatus.Success, Value = new Buffer(new[] { _value }) };
            return new AsyncOperation<GattReadResult>(Task.FromResult(result));
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    public class Buffer : IBuffer
    {
        internal readonly byte[] Data;

        public Buffer(byte[] data)
        {
            Data = data;
        }
    }
}

namespace Windows.Security.Cryptography
{
    using Windows.Storage.Streams;

    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = (byte[])((Windows.Storage.Streams.Buffer)buffer)?.Data.Clone();
        }
    }
}

namespace Windows.System.Power
{
    public enum BatteryStatus
    {
        NotPresent = 0,
        Discharging,
        Idle,
        Charging,
    }
}

namespace Windows.Devices.Power
{
    using Windows.System.Power;

    public class BatteryReport
    {
        public BatteryStatus Status { get; internal set; }
        public int? RemainingCapacityInMilliwattHours { get; internal set; }
        public int? FullChargeCapacityInMilliwattHours { get; internal set; }
    }

    /// <summary>
    /// The machine's batteries as one: the "battery" entry, with "status",
    /// "remainingCapacityInMilliwattHours" and "fullChargeCapacityInMilliwattHours"; no entry means
    /// no battery.
    /// </summary>
    public class Battery
    {
        public static Battery AggregateBattery { get; } = new Battery();

        public BatteryReport GetReport()
        {
            var battery = Machine.Load()["battery"];
            if (battery == null)
            {
                return new BatteryReport { Status = BatteryStatus.NotPresent };
            }
            return new BatteryReport
            {
                Status = (BatteryStatus)Enum.Parse(typeof(BatteryStatus), (string)battery["status"]),
                RemainingCapacityInMilliwattHours = (int?)battery["remainingCapacityInMilliwattHours"],
                FullChargeCapacityInMilliwattHours = (int?)battery["fullChargeCapacityInMilliwattHours"],
            };
        }
    }
}
