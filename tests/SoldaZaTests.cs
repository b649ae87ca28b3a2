/*
 * Checks the SoldaZa system and user helpers against registry values and the faked machine
 * description: peak shift, Windows Update counts and history, battery level, touchpad switching
 * and BLE mouse battery. The class is in the Machine collection, so its tests run one at a time
 * and share the process-wide STUBS_MACHINE setting. Each test that depends on the description sets
 * it first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using SoldaZa.System;
using SoldaZa.User;
using Xunit;

namespace Tests
{
    [Collection("Machine")]
    public class SoldaZaTests
    {
        /// <summary>
        /// The date window covers whole days, from 00:00:00 on start to 23:59:59 on end; the
        /// no-charge times are passed as strings.
        /// </summary>
        private static void SetPeakShift(int use, DateTime start, DateTime end, string nonChargeStart, string nonChargeEnd)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\NEC\PeakShiftTool\Setting"))
            {
                key.SetValue("UsePeakShift", use);
                key.SetValue("StartDate", start.ToString("yyyy-MM-dd"));
                key.SetValue("StartTime", "00:00:00");
                key.SetValue("EndDate", end.ToString("yyyy-MM-dd"));
                key.SetValue("EndTime", "23:59:59");
                key.SetValue("NonChargeStartTime", nonChargeStart);
                key.SetValue("NonChargeEndTime", nonChargeEnd);
            }
        }

        [Fact]
        public void PeakShiftIsActiveOnlyWhenEnabledInsideBothWindows()
        {
            var today = DateTime.Today;
            // Enabled, with dates from yesterday to tomorrow and a no-charge window covering the
            // whole day, so it is active now.
            SetPeakShift(1, today.AddDays(-1), today.AddDays(1), "00:00:00", "23:59:59");
            Assert.True(PowerBattery.IsPeakShiftActived());
            // The same windows with use set to 0 must read as inactive.
            SetPeakShift(0, today.AddDays(-1), today.AddDays(1), "00:00:00", "23:59:59");
            Assert.False(PowerBattery.IsPeakShiftActived());
            // The date window ended yesterday.
            SetPeakShift(1, today.AddDays(-3), today.AddDays(-1), "00:00:00", "23:59:59");
            Assert.False(PowerBattery.IsPeakShiftActived());
            // With the whole key removed, the missing settings are expected to read as inactive
            // and not throw.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\NEC\PeakShiftTool", false);
            Assert.False(PowerBattery.IsPeakShiftActived());
        }

        [Fact]
        public void UpdateCountLeavesOutHiddenAndBrowseOnlyUpdates()
        {
            // Of the three pending updates, one is browse-only and one is hidden. The history
            // holds one success, one failure and one uninstallation.
            MachineDescription.Use(@"{ 'pendingUpdates': [
                { 'title': 'Security update (KB5001)', 'isDownloaded': true },
                { 'title': 'Optional driver', 'browseOnly': true },
                { 'title': 'Hidden update', 'isHidden': true } ],
                'installedUpdates': [ { 'title': 'Update (KB4000)', 'date': '2026-01-01T00:00:00Z' },
                { 'title': 'Update (KB4001)', 'date': '2026-01-02T00:00:00Z', 'resultCode': 'orcFailed' },
                { 'title': 'Update (KB4002)', 'date': '2026-01-03T00:00:00Z', 'operation': 'uoUninstallation' } ] }");
            // Only the downloaded security update is counted.
            Assert.Equal(1, WindowsUpdate.GetUpdateModuleCount());
            Assert.True(WindowsUpdate.IsWindowsUpdating());
            // Only the installation that succeeded is an installed hotfix.
            Assert.Equal(new[] { "KB4000" }, WindowsUpdate.GetInstalledUpdates().Select(hotfix => hotfix.HotFixId));
        }

        [Fact]
        public void BatteryLevelIsTheRemainingShareOfTheFullCharge()
        {
            MachineDescription.Use("{ 'battery': { 'status': 'Discharging', 'remainingCapacityInMilliwattHours': 30000, 'fullChargeCapacityInMilliwattHours': 40000 } }");
            // 30000 / 40000 = 0.75, so the level is 75.
            Assert.Equal(75, PowerBattery.GetBatteryLevel());
        }

        [Fact]
        public void TouchpadIsSwitchedOnlyFromAKnownState()
        {
            const string status = @"SOFTWARE\Microsoft\Windows\CurrentVersion\PrecisionTouchPad\Status";
            using (var key = Registry.CurrentUser.CreateSubKey(status))
            {
                // Enabled 0 is a known off state, so switching the touchpad on is expected to
                // succeed.
                key.SetValue("Enabled", 0);
            }
            Assert.True(TouchPad.EnableTouchpadState());
            // Removing the key leaves the touchpad state unknown.
            Registry.CurrentUser.DeleteSubKeyTree(status, false);
            // Unknown: the toggle keys could switch an enabled touchpad off.
            Assert.False(TouchPad.EnableTouchpadState());
        }

        [Fact]
        public async Task BleMouseBatteryIsReadOverGattAndLowAtThreshold()
        {
            MachineDescription.Use("{}");
            // The headset is not LE, so only the mouse is expected in the list.
            var mice = await Mouse.GetBLEMouseBatteryLevelInfoAsync();
            Assert.Equal(12, mice.Single().BatteryLevel);
            // 12 is under the default low-battery threshold of 15.
            Assert.True(await Mouse.HasLowBatteryMouseAsync());
        }
    }
}
