/*
 * Finds connected Bluetooth devices, mice in particular, through Windows Runtime radio and
 * device-watcher APIs. Each public query first checks that the Bluetooth radio is on. It then
 * pulls per-type device lists from GetBluetoothDeviceInfo, which starts one DeviceWatcher per
 * BluetoothType on first use and keeps it in the static DeviceInfos map. Watcher handlers maintain
 * a shared device list under a lock on that list. Callers wait for the first enumeration and then
 * receive a copy, which GetMouseInfo can filter by icon number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Windows.Devices.Radios;
using Windows.Devices.Bluetooth;

using Windows.Devices.Enumeration;

using static SoldaZa.System.Bluetooth;
using static SoldaZa.System.Mouse;

namespace SoldaZa.Utils
{
    class BluetoothTools
    {
        private enum BluetoothType
        {
            Connected = 0,
            Paired = 1,
            LEConnected = 2,
            LEPaired = 3
        }

        /// <summary>
        /// State for one watcher: the live device list, the watcher itself, and an event that
        /// becomes set once the first enumeration finishes or the watcher stops.
        /// </summary>
        public class DeviceInfo
        {
            public List<BluetoothDeviceInfo> Info { get; set; }
            public DeviceWatcher Watcher { get; set; }
            public ManualResetEvent WatcherCompletedEvent { get; set; }
        }
        /// <summary>
        /// Entries are added only in StartWatcher while _CreatLock is held. Once added, an entry is
        /// reused by every later call for that type.
        /// </summary>
        private static Dictionary<BluetoothType, DeviceInfo> DeviceInfos = new Dictionary<BluetoothType, DeviceInfo>();

        private const int TIMEOUT_BLUETOOTH_SCAN = 10000;
        private static object _CreatLock = new object();

        /// <summary>
        /// Icon numbers that mark a device as a mouse. They are compared as strings with the number
        /// taken from each device's glyph property.
        /// </summary>
        public static List<string> MouseIconNum = new List<string>()
        {
            "3074"
        };

        /// <summary>
        /// Takes the first radio of kind Bluetooth. When there is no such radio the state is
        /// Unknown, which every caller treats the same as off.
        /// </summary>
        internal static async Task<RadioState> GetBluetoothRadioState()
        {
            Radio result = (await Radio.GetRadiosAsync()).FirstOrDefault((Radio radio) => radio.Kind == RadioKind.Bluetooth);
            if (result == null)
            {
                return RadioState.Unknown;
            }
            return result.State;
        }

        /// <summary>
        /// Maps each type to a device selector for a watcher, either classic or LE, filtered by
        /// connection status or by pairing state. A value outside the four gives null.
        /// </summary>
        private static string GetBluetoothType(BluetoothType type)
        {
            string result = null;
            if (type != BluetoothType.Connected)
            {
                if (type != BluetoothType.Paired)
                {
                    if (type != BluetoothType.LEConnected)
                    {
                        if (type == BluetoothType.LEPaired)
                        {
                            result = BluetoothLEDevice.GetDeviceSelectorFromPairingState(true);
                        }
                    }
                    else
                    {
                        result = BluetoothLEDevice.GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.Connected);
                    }
                }
                else
                {
                    result = BluetoothDevice.GetDeviceSelectorFromPairingState(true);
                }
            }
            else
            {
                result = BluetoothDevice.GetDeviceSelectorFromConnectionStatus(BluetoothConnectionStatus.Connected);
            }
            return result;
        }

        /// <summary>
        /// An exception from the radio query or the watchers is swallowed and reported as false, as
        /// is a radio that is not on.
        /// </summary>
        public static async Task<bool> IsBluetoothMouseConnectedAsync()
        {
            try
            {
                RadioState radioState = await GetBluetoothRadioState();
                if (radioState != RadioState.On)
                {
                    return false;
                }

                List<MouseInfo> bluetoothMouse = await GetBluetoothMouseConnectedInfo();
                if (bluetoothMouse.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Covers LE devices only, and turns any failure into an empty list instead of an
        /// exception.
        /// </summary>
        public async static Task<List<MouseInfo>> GetLEBluetoothMouseConnectedInfoAsync()
        {
            List<MouseInfo> connectedMouseList;
            try
            {
                RadioState radioState = await GetBluetoothRadioState();
                if (radioState != RadioState.On)
                {
                    return new List<MouseInfo>();
                }

                List<BluetoothDeviceInfo> devicesInfo = new List<BluetoothDeviceInfo>();
                devicesInfo.AddRange(GetBluetoothDeviceInfo(BluetoothType.LEConnected));
                connectedMouseList = GetMouseInfo(devicesInfo);
            }
            catch (Exception)
            {
                connectedMouseList = new List<MouseInfo>();
            }

            return connectedMouseList;
        }

        /// <summary>
        /// Unlike the LE-only variant, exceptions reach the caller. LE entries come first in the
        /// combined list, followed by classic ones.
        /// </summary>
        public async static Task<List<MouseInfo>> GetBluetoothMouseConnectedInfo()
        {
            RadioState radioState = await GetBluetoothRadioState();
            if (radioState != RadioState.On)
            {
                return new List<MouseInfo>();
            }

            List<BluetoothDeviceInfo> devicesInfo = new List<BluetoothDeviceInfo>();
            devicesInfo.AddRange(GetBluetoothDeviceInfo(BluetoothType.LEConnected));
            devicesInfo.AddRange(GetBluetoothDeviceInfo(BluetoothType.Connected));
            return GetMouseInfo(devicesInfo);
        }

        /// <summary>
        /// Returns every connected device that had a usable glyph property, LE and classic, without
        /// filtering for mice.
        /// </summary>
        public async static Task<List<BluetoothDeviceInfo>> GetBluetoothDeviceConnectedInfo()
        {
            RadioState radioState = await GetBluetoothRadioState();
            if (radioState != RadioState.On)
            {
                return new List<BluetoothDeviceInfo>();
            }
            List<BluetoothDeviceInfo> devicesInfo = new List<BluetoothDeviceInfo>();
            devicesInfo.AddRange(GetBluetoothDeviceInfo(BluetoothType.LEConnected));
            devicesInfo.AddRange(GetBluetoothDeviceInfo(BluetoothType.Connected));
            return devicesInfo;
        }

        /// <summary>
        /// The lock covers creation and lookup, so two callers cannot start two watchers for one type.
        /// </summary>
        private static List<BluetoothDeviceInfo> GetBluetoothDeviceInfo(BluetoothType blueToothType)
        {
            DeviceInfo device;
            lock (_CreatLock)
            {
                if (!DeviceInfos.ContainsKey(blueToothType))
                {
                    // The first caller for a type creates and starts the watcher. StartWatcher
                    // adds the dictionary entry while this lock is still held.
                    StartWatcher(blueToothType);
                }
                device = DeviceInfos[blueToothType];
            }

            // Blocks the calling thread until the first enumeration completes or the watcher
            // stops; later calls return at once because the event stays set.
            device.WatcherCompletedEvent.WaitOne();
            // Returns a copy taken under the list's lock, as the watcher mutates the list.
            lock (device.Info)
            {
                return device.Info.ToList();
            }
        }

        /// <summary>
        /// Keeps each device whose IconNum equals a value in MouseIconNum. For example, a device
        /// with IconNum "3074" becomes a MouseInfo with its Id and Name, and any other device is
        /// dropped. The break stops one device from being added twice.
        /// </summary>
        private static List<MouseInfo> GetMouseInfo(List<BluetoothDeviceInfo> bluetoothDeviceInfos)
        {
            List<MouseInfo> mouseInfos = new List<MouseInfo>();
            foreach (BluetoothDeviceInfo b in bluetoothDeviceInfos)
            {
                foreach (string num in MouseIconNum)
                {
                    if (b.IconNum == num)
                    {
                        MouseInfo m = new MouseInfo
                        {
                            Id = b.Id,
                            Name = b.Name,
                        };
                        mouseInfos.Add(m);
                        break;
                    }
                }
            }
            return mouseInfos;
        }

        private static void StartWatcher(BluetoothType bluetoothType)
        {
            // The event starts unset, so GetBluetoothDeviceInfo waits for the first full
            // enumeration.
            var device = new DeviceInfo
            {
                Info = new List<BluetoothDeviceInfo>(),
                WatcherCompletedEvent = new ManualResetEvent(false)
            };
            var watcher = DeviceInformation.CreateWatcher(GetBluetoothType(bluetoothType));

            watcher.Added += (DeviceWatcher sender, DeviceInformation deviceInfo) =>
            {
                // Arrivals reported once the watcher has left the Started and EnumerationCompleted
                // states are ignored.
                if (IsWatcherStarted(sender))
                {
                    foreach (var property in deviceInfo.Properties)
                    {
                        if (property.Key == "System.Devices.GlyphIcon")
                        {
                            // The glyph value must split on '-' into exactly two parts, and the
                            // second part becomes IconNum. A value with no hyphen, or with more
                            // than one, is skipped, so that device never enters the list.
                            string[] arrays = ((string)property.Value).Split('-');
                            if (arrays.Length == 2)
                            {
                                string iconNum = arrays[1];
                                var info = new BluetoothDeviceInfo
                                {
                                    Id = deviceInfo.Id,
                                    Name = deviceInfo.Name,
                                    IconNum = iconNum
                                };
                                lock (device.Info)
                                {
                                    device.Info.Add(info);
                                }
                            }

                        }
                    }
                }
            };

            watcher.Removed += (DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate) =>
            {
                lock (device.Info)
                {
                    // Removes every entry with the departed Id. ToList copies the matches first,
                    // because removing from a list while enumerating it throws.
                    device.Info.Where(d => d.Id == deviceInfoUpdate.Id).ToList().ForEach(d =>
                    {
                        device.Info.Remove(d);
                    });
                }
            };

            // Without an Updated handler the watcher delivers no changes after its first
            // enumeration.
            watcher.Updated += (DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate) =>
            {
            };

            // A watcher that stops or aborts before completing its enumeration releases the waiters.
            watcher.Stopped += (DeviceWatcher sender, Object obj) =>
            {
                device.WatcherCompletedEvent.Set();
            };

            watcher.EnumerationCompleted += (DeviceWatcher sender, Object obj) =>
            {
                device.WatcherCompletedEvent.Set();
            };

            // The watcher starts before it is stored, so events can arrive before Watcher is set.
            // The handlers use only the captured device object and do not need it.
            watcher.Start();
            device.Watcher = watcher;
            DeviceInfos.Add(bluetoothType, device);
        }

        /// <summary>
        /// Started covers the initial enumeration and EnumerationCompleted covers later arrivals.
        /// Stopping, Stopped and Aborted all fail this test.
        /// </summary>
        private static bool IsWatcherStarted(DeviceWatcher watcher)
        {
            return watcher.Status == DeviceWatcherStatus.Started || watcher.Status == DeviceWatcherStatus.EnumerationCompleted;
        }
    }
}
