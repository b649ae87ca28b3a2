/*
 * Wraps the Windows WLAN API to list the machine's wireless interfaces and read each one's current
 * connection. A WlanClient opens one client handle in its constructor and keeps it until
 * finalization. The Interfaces getter enumerates adapters with that handle and copies each item
 * into a WlanInterface, which keeps a reference back to the client so CurrentConnection can query
 * with the same handle. Blocks the API allocates are copied into managed structures and then
 * freed, and a nonzero return code becomes a Win32Exception.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace SoldaZa.Utils
{
    /// <summary>
    /// Types of the Windows WLAN API (wlanapi.dll) that WlanClient reads.
    /// </summary>
    public static class Wlan
    {
        /// <summary>
        /// Values follow the native WLAN_INTERFACE_STATE numbering, so the marshaled int maps
        /// straight onto a member; the numbers must not change.
        /// </summary>
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] SSID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public int dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public int dot11PhyType;
            public uint dot11PhyIndex;
            public uint wlanSignalQuality;
            public uint rxRate;
            public uint txRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WlanSecurityAttributes
        {
            public int securityEnabled;
            public int oneXEnabled;
            public int dot11AuthAlgorithm;
            public int dot11CipherAlgorithm;
        }

        /// <summary>
        /// Laid out as WLAN_CONNECTION_ATTRIBUTES so PtrToStructure can copy the block the query
        /// returns; with the Unicode charset the 256-character profile name takes 512 bytes inline.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public int wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
            public WlanSecurityAttributes wlanSecurityAttributes;
        }

        /// <summary>
        /// One element of WLAN_INTERFACE_INFO_LIST: a 16-byte GUID, 256 UTF-16 characters (512
        /// bytes) and a 4-byte state, 532 bytes in all, which is the stride Interfaces uses.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public WlanInterfaceState isState;
        }

        [DllImport("wlanapi.dll")]
        internal static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanQueryInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, int opCode, IntPtr reserved, out int dataSize, out IntPtr data, out int opcodeValueType);

        [DllImport("wlanapi.dll")]
        internal static extern void WlanFreeMemory(IntPtr memory);

        internal const int wlan_intf_opcode_current_connection = 7;

        /// <summary>
        /// The WLAN functions return a Win32 error code instead of setting the last error; 0 is
        /// success and any other value is thrown with the system's message for it.
        /// </summary>
        internal static void ThrowIfError(int win32Error)
        {
            if (win32Error != 0)
            {
                throw new global::System.ComponentModel.Win32Exception(win32Error);
            }
        }
    }

    /// <summary>
    /// The machine's WLAN interfaces, over the Windows WLAN API.
    /// </summary>
    public class WlanClient
    {
        private readonly IntPtr _clientHandle;

        /// <summary>
        /// Opens the handle that every later call uses; the negotiated version is discarded, and a
        /// failed open throws instead of leaving a client without a handle.
        /// </summary>
        public WlanClient()
        {
            Wlan.ThrowIfError(Wlan.WlanOpenHandle(2, IntPtr.Zero, out uint negotiatedVersion, out _clientHandle));
        }

        /// <summary>
        /// The handle is closed only here, when the object is finalized; because each WlanInterface
        /// references its client, the handle stays open while any of them is reachable.
        /// </summary>
        ~WlanClient()
        {
            if (_clientHandle != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(_clientHandle, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Enumerates afresh on each read, so states and descriptions are a snapshot of that
        /// moment; a count of 0 gives an empty array.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get
            {
                Wlan.ThrowIfError(Wlan.WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out IntPtr list));
                try
                {
                    // WLAN_INTERFACE_INFO_LIST: item count, current index, then the items.
                    int count = Marshal.ReadInt32(list);
                    var itemSize = Marshal.SizeOf(typeof(Wlan.WlanInterfaceInfo));
                    var interfaces = new WlanInterface[count];
                    for (int i = 0; i < count; i++)
                    {
                        // Items start 8 bytes in, after the count and current-index fields; with
                        // 532-byte items, interface 1 is read at list + 540. PtrToStructure copies
                        // each item, so the array stays valid after the list is freed.
                        var info = (Wlan.WlanInterfaceInfo)Marshal.PtrToStructure(new IntPtr(list.ToInt64() + 8 + i * itemSize), typeof(Wlan.WlanInterfaceInfo));
                        interfaces[i] = new WlanInterface(this, info);
                    }
                    return interfaces;
                }
                finally
                {
                    // Runs even when marshaling throws, so the list from WlanEnumInterfaces is
                    // handed back to the API.
                    Wlan.WlanFreeMemory(list);
                }
            }
        }

        public class WlanInterface
        {
            private readonly WlanClient _client;
            private readonly Wlan.WlanInterfaceInfo _info;

            internal WlanInterface(WlanClient client, Wlan.WlanInterfaceInfo info)
            {
                _client = client;
                _info = info;
            }

            public Guid InterfaceGuid
            {
                get { return _info.interfaceGuid; }
            }

            public string InterfaceDescription
            {
                get { return _info.interfaceDescription; }
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { return _info.isState; }
            }

            /// <summary>
            /// Scans all adapters on each call for the one whose Id parses to this interface's
            /// GUID; null when none matches.
            /// </summary>
            public NetworkInterface NetworkInterface
            {
                get
                {
                    return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => new Guid(n.Id) == _info.interfaceGuid);
                }
            }

            public string InterfaceName
            {
                get { return NetworkInterface.Name; }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    var guid = _info.interfaceGuid;
                    // A failed query throws here, before the try, so the finally frees only a
                    // block the API actually returned.
                    Wlan.ThrowIfError(Wlan.WlanQueryInterface(_client._clientHandle, ref guid, Wlan.wlan_intf_opcode_current_connection, IntPtr.Zero, out int size, out IntPtr data, out int valueType));
                    try
                    {
                        return (Wlan.WlanConnectionAttributes)Marshal.PtrToStructure(data, typeof(Wlan.WlanConnectionAttributes));
                    }
                    finally
                    {
                        Wlan.WlanFreeMemory(data);
                    }
                }
            }
        }
    }
}
