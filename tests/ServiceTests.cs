/*
 * Starts the service inside the test process and checks it through its named-pipe IPC. The device
 * info answers, the start-up flag files and the SMART disk error rules are all checked against a
 * faked machine description. ServiceFixture prepares the shared state before the service starts:
 * the description, the pipe switch, a cleared setup key, deleted flag files and a process named
 * explorer. Send nests a payload as JSON inside an IPCRequest, then inside a Base64 IPCMessage,
 * and sends it as a pipe packet. It unwraps the reply in reverse order and checks that the message
 * ids match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BelroVan.Common;
using BelroVan.Defines;
using BelroVan.IPC;
using BelroVan.IPC.NamedPipe;
using BelroVan.IPC.Protocol.DeviceInfo;
using BelroVan.Util;
using Microsoft.Win32;
using VersaAIPlusService.Device;
using VersaAIPlusService.Device.Monitor;
using VersaAIPlusService.Util;
using Xunit;
using static SoldaZa.System.Storage;

namespace Tests
{
    /// <summary>
    /// The service started as the service host starts it, with its pipe's test switch set, an
    /// explorer running and Windows setup done.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Exposes OnStart and OnStop as public calls, so the fixture can run the service in this
        /// process.
        /// </summary>
        private class TestService : VersaAIPlusService.VersaAIPlusService
        {
            public void StartAsHost()
            {
                OnStart(null);
            }

            public void StopAsHost()
            {
                OnStop();
            }
        }

        /// <summary>
        /// Holds the flag files: the fixture deletes them, and the start-up test writes FirstLaunch
        /// here.
        /// </summary>
        public static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALTETIX", "AICM");
        private readonly TestService _service = new TestService();
        private readonly Process _explorer;

        public ServiceFixture()
        {
            // Uses only the base description, with its BLE mouse at battery 12, so the service
            // starts against a known machine.
            MachineDescription.Use("{}");
            // Set to 0 before StartAsHost, so the value is already in place when the service
            // starts.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\AICM\TestMode", "IsServicePipeSecurityEnable", 0);
            // Removes the setup key; false keeps this from throwing when the key is already
            // absent.
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\Setup", false);
            Directory.CreateDirectory(DataFolder);
            // File.Delete does not throw on a missing file, so each run starts with no flag files
            // left over from earlier runs.
            File.Delete(Path.Combine(DataFolder, "OOBECompleted"));
            File.Delete(Path.Combine(DataFolder, "OOBECompletedFlag"));
            File.Delete(Path.Combine(DataFolder, "FirstLaunch"));
            // Runs a sleeping copy named explorer until Dispose kills it.
            _explorer = Programs.StartNamed("explorer");
            // Started last, after every piece of shared state is prepared.
            _service.StartAsHost();
        }

        public void Dispose()
        {
            _service.StopAsHost();
            _explorer.Kill();
        }
    }

    [Collection("Machine")]
    public class ServiceTests
    {
        private static IPCResponse Send(IPCRequestType type, object payload)
        {
            var request = new IPCRequest(type, JsonConverter.ToJson(payload));
            var message = new IPCMessage(IPCMessageType.Request, Base64Converter.ToBase64(JsonConverter.ToJson(request)));
            var client = new PipeClient();
            client.Initialize(IPCAppIDs.IPCAppID_Service);
            var packet = client.SendRequestAsync(PipePacket.GenerateRequestPacket(Encoding.UTF8.GetBytes(JsonConverter.ToJson(message)))).Result;
            var reply = JsonConverter.FromJson<IPCMessage>(Encoding.UTF8.GetString(packet.Body));
            var response = JsonConverter.FromJson<IPCResponse>(Base64Converter.FromBase64(reply.Payload));
            Assert.Equal(request.MsgId, response.MsgId);
            return response;
        }

        [Fact]
        public void DeviceInfoComesFromTheMachineForKnownNamesOnly()
        {
            MachineDescription.Use(@"{ 'native': { 'IsConnectedToInternet': true },
                'wmi': { 'root\\cimv2': { 'Win32_Keyboard': [ { 'Name': 'Keyboard' } ] }, 'root\\wmi': { 'WmiMonitorBrightness': [ { 'CurrentBrightness': 15 } ] } } }");
            // NoSuchInfo is an unknown name and is expected to be left out of the reply, not to
            // cause an error.
            var response = Send(IPCRequestType.GetDeviceInfo, new GetDeviceInfoRequest { DeviceInfoNames = { "HasKeyboardDevice", "IsConnectToInternet", "Brightness", "IsBrightnessTooLow", "BLEMouseBatteryLevelInfo", "NoSuchInfo" } });
            Assert.Equal(IPCError.NoError, response.Error);
            var items = response.Payload.FromJson<GetDeviceInfoResponse>().DeviceInfos.ToDictionary(item => item.InfoName, item => item.GetValue());
            // A brightness of 15 is expected to count as too low, and the mouse battery value
            // comes from the base description.
            Assert.Equal(new Dictionary<string, object> { ["HasKeyboardDevice"] = true, ["IsConnectToInternet"] = true, ["Brightness"] = 15, ["IsBrightnessTooLow"] = true, ["BLEMouseBatteryLevelInfo"] = 12 }, items);
        }

        [Fact]
        public void StartMonitorIsAnsweredSuccess()
        {
            Assert.Equal(IPCError.NoError, Send(IPCRequestType.StartMonitor, "").Error);
        }

        /// <summary>
        /// Polls every 200 ms for up to 30 seconds, then checks once more. It returns false on a
        /// timeout instead of throwing.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < deadline)
            {
                Thread.Sleep(200);
            }
            return condition();
        }

        [Fact]
        public void StartUpWorkWaitsForTheFirstLaunchFileThenCreatesItsFlag()
        {
            // The fixture deleted this file, so the service is expected to create it by itself
            // after start.
            Assert.True(WaitFor(FlagChecker.Instance.IsOOBECompletedFileExisted));
            // Waits 1.5 s to show that the flag file does not appear while FirstLaunch is still
            // missing.
            Thread.Sleep(1500);
            Assert.False(FlagChecker.Instance.IsOOBECompletedFlagFileExisted());
            File.WriteAllText(Path.Combine(ServiceFixture.DataFolder, "FirstLaunch"), "");
            Assert.True(WaitFor(FlagChecker.Instance.IsOOBECompletedFlagFileExisted));
        }

        /// <summary>
        /// Every entry built here shares the serial HDD-1.
        /// </summary>
        private static DiskSmartInfo Hdd(long reallocated, long powerOnHours, long calibrationRetries, long writes)
        {
            return new DiskSmartInfo { DiskType = DiskType.HDD, SerialNumber = "HDD-1", HDDSmartInfo = new HDDSmartInfo { ReallocatedSectorCount = reallocated, PowerOnHoursCount = powerOnHours, CalibrationRetryCount = calibrationRetries, TotalWriteCount = writes } };
        }

        [Fact]
        public void DiskErrorsComeFromThresholdsAndGrowthOverTheDayOldBaseline()
        {
            // Stores one snapshot queued 23 hours ago: 10 reallocated sectors, 100 hours, 0
            // retries and 5 writes.
            var baseline = new List<DiskSmartInfo> { Hdd(10, 100, 0, 5) };
            var history = new DiskScanInfo { oldDiskSmartInfo = baseline, UpdateTime = DateTime.Now };
            history.diskSmartInfoQueue.Enqueue((baseline, DateTime.Now.AddHours(-23)));
            DiskScanInfoHelper.Write(history);
            var read = DiskScanInfoHelper.Read();
            // Reads the history back to show the queue survives a write and a read.
            Assert.Equal(10, read.diskSmartInfoQueue.Single().Item1.Single().HDDSmartInfo.ReallocatedSectorCount);

            // Restarts the monitor after the history is written, then leaves it stopped while
            // GetDiskError is called directly.
            DiskMonitor.Instance.Stop();
            DiskMonitor.Instance.Start();
            DiskMonitor.Instance.Stop();
            // Against the baseline, sectors rising from 10 to 16 and retries from 0 to 20 are
            // expected to count as growth errors. The values 16, 10001 and 1000000000 are expected
            // to stay inside their absolute limits.
            var grown = DiskMonitor.Instance.GetDiskError(new List<DiskSmartInfo> { Hdd(16, 10001, 20, 1000000000) });
            Assert.True(grown.HDDReallocatedSectorAddError);
            Assert.True(grown.HDDCalibrationRetryAddError);
            Assert.False(grown.HDDReallocatedSectorError);
            Assert.False(grown.HDDPowerOnHoursError);
            Assert.False(grown.HDDWriteCountError);
            // One more on each limit is expected to be over it. 19 retries, one fewer than the
            // first call, is expected not to count as growth.
            var over = DiskMonitor.Instance.GetDiskError(new List<DiskSmartInfo> { Hdd(52, 10002, 19, 1000000001) });
            Assert.True(over.HDDReallocatedSectorError);
            Assert.True(over.HDDPowerOnHoursError);
            Assert.True(over.HDDWriteCountError);
            Assert.False(over.HDDCalibrationRetryAddError);
        }
    }
}
