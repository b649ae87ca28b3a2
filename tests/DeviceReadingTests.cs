/*
 * Checks the device reading functions against machine descriptions the test writes: WMI instances
 * by namespace and class, results of native calls, and WLAN interfaces, plus registry thresholds
 * that change the verdicts. Each test calls MachineDescription.Use before reading, so the readings
 * reflect only the JSON given there, and registry keys the tests create are removed in finally
 * blocks.
 */
using System;
using System.Linq;
using SoldaZa.System;
using SoldaZa.User;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SoldaZa's WMI and native readings, from a description the test writes.
    /// </summary>
    [Collection("Machine")]
    public class DeviceReadingTests
    {
        /// <summary>
        /// Two physical disks; values wrapped as { 'UInt16': n } carry their WMI type. Only the
        /// first disk, HDD-1, comes back from the smart info reading.
        /// </summary>
        private const string Storage = @"'wmi': { 'root\\Microsoft\\Windows\\Storage': { 'MSFT_PhysicalDisk': [
            { 'DeviceId': '0', 'SerialNumber': 'HDD-1', 'BusType': { 'UInt16': 11 } },
            { 'DeviceId': '1', 'SerialNumber': 'USB-1', 'BusType': { 'UInt16': 7 } } ] } }";

        [Fact]
        public void SmartInfoComesFromStorageWmiAndTheNativeReader()
        {
            // The native row's first field is read as the reallocated sector count, 60.
            MachineDescription.Use("{" + Storage + ", 'native': { 'GetHDDSmartInfo': [ [ 60, 10002, 5, 7 ] ] } }");
            var disk = SoldaZa.System.Storage.GetDiskSmartInfo().Single();
            Assert.Equal("HDD-1", disk.SerialNumber);
            Assert.Equal(SoldaZa.System.Storage.DiskType.HDD, disk.DiskType);
            Assert.Equal(60, disk.HDDSmartInfo.ReallocatedSectorCount);
            Assert.True(SoldaZa.System.Storage.IsHDDPowerOnHoursTooLong());

            // Only the second field changes, from 10002 to 10001, and the verdict flips from true
            // to false, so the limit lies between those two values.
            MachineDescription.Use("{" + Storage + ", 'native': { 'GetHDDSmartInfo': [ [ 60, 10001, 5, 7 ] ] } }");
            Assert.False(SoldaZa.System.Storage.IsHDDPowerOnHoursTooLong());
        }

        [Fact]
        public void RemovableDiskPartitionIsNotTheSystemVolume()
        {
            // Nested __related lists let the reader follow disk drive to partition to logical
            // disk; properties set to null are present but empty.
            MachineDescription.Use(@"{ 'wmi': { 'root\\cimv2': { 'Win32_DiskDrive': [ { 'DeviceID': 'USB1', 'PNPDeviceID': null, 'Manufacturer': null, 'Model': 'Stick', 'Size': null,
                'Capabilities': [ 3, 4, 7 ], '__related': { 'Win32_DiskPartition': [ { '__related': { 'Win32_LogicalDisk': [
                    { 'DeviceID': 'E:', 'DriveType': 3, 'FileSystem': 'NTFS', 'VolumeName': null, 'VolumeSerialNumber': null, 'Size': null, 'FreeSpace': null } ] } } ] } } ] } } }");
            var volume = SoldaZa.System.Storage.GetAllRemovableDisks().Single().Volumes.Single();
            Assert.Equal("E:", volume.DriveLetter);
            Assert.False(volume.IsSystemVolume);
        }

        [Fact]
        public void HdmiMonitorWithoutAFriendlyNameIsListed()
        {
            MachineDescription.Use(@"{ 'wmi': { 'root\\wmi': { 'WmiMonitorConnectionParams': [ { 'InstanceName': 'M1', 'VideoOutputTechnology': { 'UInt32': 5 } } ],
                'WmiMonitorID': [ { 'InstanceName': 'M1', 'UserFriendlyName': null, 'ManufacturerName': [ 78, 69, 67, 0 ], 'ProductCodeID': [ 49 ], 'SerialNumberID': [ 50 ] } ] } } }");
            var monitor = HdmiDevice.GetHDMIDevices().Single();
            // A null UserFriendlyName comes back as an empty string, and the monitor is still
            // listed.
            Assert.Equal("", monitor.UserFriendlyName);
            Assert.Equal("NEC", monitor.ManufacturerName);
        }

        [Fact]
        public void KeyboardAndCDRomFollowTheirWmiInstances()
        {
            MachineDescription.Use(@"{ 'wmi': { 'root\\cimv2': { 'Win32_Keyboard': [ { 'Name': 'Keyboard' } ], 'Win32_CDROMDrive': [ { 'Drive': 'D:' } ] } } }");
            Assert.True(Keyboard.HasKeyboardDevice());
            Assert.True(OpticalDrive.HasCDRomDrive());
            // An empty description has no instances, so both checks turn false.
            MachineDescription.Use("{}");
            Assert.False(Keyboard.HasKeyboardDevice());
            Assert.False(OpticalDrive.HasCDRomDrive());
        }

        [Fact]
        public void WlanQualitiesComeFromEachInterfaceAndNoWlanServiceLeavesThemOut()
        {
            // Qualities are listed per interface in order; the 30 on the second interface makes
            // the signal count as poor.
            MachineDescription.Use(@"{ 'wlan': [ { 'description': 'Wi-Fi A', 'state': 'Connected', 'signalQuality': 80, 'rxRate': 866700 },
                { 'description': 'Wi-Fi B', 'state': 'Connected', 'signalQuality': 30, 'rxRate': 6000 } ] }");
            Assert.Equal(new uint[] { 80, 30 }, Network.GetWlanSignalQuality());
            Assert.True(Network.IsPoorWlanSignal());
            // The receive rate threshold comes from the registry: 866700 is under 900000.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NEC\DranovioSupport\ThresholdValue"))
            {
                // The threshold is read from HKEY_LOCAL_MACHINE; 866700 is under 900000, so the
                // link is too slow, while a quality of 80 is not weak, giving (true, false).
                key.SetValue("RxRateThreshold", 900000);
            }
            MachineDescription.Use(@"{ 'wlan': [ { 'description': 'Wi-Fi A', 'state': 'Connected', 'signalQuality': 80, 'rxRate': 866700 } ] }");
            try
            {
                Assert.Equal((true, false), Network.IsWlanTooSlowAndSignalTooWeak());
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\NEC\DranovioSupport", false);
            }

            // With no WLAN interfaces the quality list is empty and the signal is not reported as
            // poor.
            MachineDescription.Use("{}");
            Assert.Empty(Network.GetWlanSignalQuality());
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(Network.IsPoorWlanSignal());
        }

        [Fact]
        public void CatErrIsReportedOnceThenCleared()
        {
            // 4294967295 is the largest 32-bit unsigned value, so every capability bit is set;
            // with a CATERR reading of 2 the first call reports it and the second does not, so
            // reading it clears it.
            MachineDescription.Use("{ 'native': { 'EcfcGetCapabilities': 4294967295, 'EcfcReadCATERR': 2 } }");
            Assert.True(BiosExtIF.HasCATERR());
            Assert.False(BiosExtIF.HasCATERR());
            // A reading of 1 is not reported as CATERR.
            MachineDescription.Use("{ 'native': { 'EcfcGetCapabilities': 4294967295, 'EcfcReadCATERR': 1 } }");
            Assert.False(BiosExtIF.HasCATERR());
        }

        [Fact]
        public void VolumeIsTooHighAboveTheRegistryThreshold()
        {
            // The native 0.75 becomes 75.
            MachineDescription.Use("{ 'native': { 'GetMasterVolumeLevel': 0.75 } }");
            Assert.Equal(75, Sound.GetVolumeLevel());
            // The default upper threshold is 70.
            Assert.True(Sound.IsVolumeTooHigh());
            // This threshold lives under HKEY_CURRENT_USER, unlike the WLAN one; raising it to 80
            // puts 75 below it.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\NEC\DranovioSupport\ThresholdValue"))
            {
                key.SetValue("VolumeUpperThresholdValue", 80);
            }
            try
            {
                Assert.False(Sound.IsVolumeTooHigh());
            }
            finally
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\NEC\DranovioSupport", false);
            }
        }
    }
}
