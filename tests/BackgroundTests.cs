/*
 * Drives the background app's IPC handlers end to end: each test sets up machine state (registry
 * values, files, started processes or a MachineDescription JSON), sends a request to channel TestB
 * through IpcTests.Request, and checks the returned error code or decoded payload. The DeviceInfo
 * helper wraps GetDeviceInfo so tests can compare the values as a positional array. The tests
 * change machine-wide state such as the registry and the app's local data folder, and xUnit's
 * "Machine" collection keeps them from running in parallel with the other classes in that
 * collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BelroVan.Common;
using BelroVan.Defines;
using BelroVan.IPC;
using BelroVan.IPC.Protocol.AppInfo;
using BelroVan.IPC.Protocol.DeviceInfo;
using BelroVan.Util;
using Microsoft.Win32;
using Windows.Storage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The background app's handlers, asked by the store app's stand-in peer (TestA).
    /// </summary>
    [Collection("Machine")]
    public class BackgroundTests
    {
        /// <summary>
        /// Registry key whose values switch the background app into test behaviour, such as
        /// IsTestFileEnable; Registry.SetValue needs the hive prefix, so the full path is kept
        /// here.
        /// </summary>
        private const string TestModeKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\AICM\TestMode";

        [Fact]
        public async Task AppIsAvailableOnlyWhereItsRegistryKeyExists()
        {
            // Registry.SetValue creates any missing keys, so this alone makes the app's root key
            // exist for the first availability check.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + AppInfo.AppRegistryRootPath, "Installed", 1);
            var response = await IpcTests.Request(IPCRequestType.GetAppAvailability, "");
            Assert.True(response.Payload.FromJson<GetAppAvailabilityResponse>().IsAppAvailableOnCurrentDevice);

            // The false argument makes the delete succeed even when the key is already gone;
            // removing it must turn the answer to false.
            Registry.LocalMachine.DeleteSubKeyTree(AppInfo.AppRegistryRootPath, false);
            try
            {
                response = await IpcTests.Request(IPCRequestType.GetAppAvailability, "");
                Assert.False(response.Payload.FromJson<GetAppAvailabilityResponse>().IsAppAvailableOnCurrentDevice);
            }
            finally
            {
                Registry.SetValue(TestModeKey, "IsServicePipeSecurityEnable", 0);
            }
        }

        [Fact]
        public async Task LogXmlSwitchIsSetThenReadAndABadValueFails()
        {
            // Only the strings "True" and "False" are shown to be accepted; the read-backs confirm
            // each set took effect, and the last line checks that an unparsable "yes" yields
            // ErrorUnknown rather than being read as true.
            Assert.Equal(IPCError.NoError, (await IpcTests.Request(IPCRequestType.SetLogXmlFileEnabled, "True")).Error);
            Assert.Equal("True", (await IpcTests.Request(IPCRequestType.GetLogXmlFileEnabled, "")).Payload);
            await IpcTests.Request(IPCRequestType.SetLogXmlFileEnabled, "False");
            Assert.Equal("False", (await IpcTests.Request(IPCRequestType.GetLogXmlFileEnabled, "")).Payload);
            Assert.Equal(IPCError.ErrorUnknown, (await IpcTests.Request(IPCRequestType.SetLogXmlFileEnabled, "yes")).Error);
        }

        [Fact]
        public async Task ProcessExistenceIsAskedByName()
        {
            // The test kills the child inside the using block so it does not outlive the check;
            // disposing only releases the Process handle.
            using (var process = Programs.StartNamed("VersaAIPlusTestProcess"))
            {
                Assert.Equal("True", (await IpcTests.Request(IPCRequestType.IsProcessExistsByName, "VersaAIPlusTestProcess")).Payload);
                process.Kill();
            }
            // A name that matches no running process is answered with the payload "False", not
            // with an error.
            Assert.Equal("False", (await IpcTests.Request(IPCRequestType.IsProcessExistsByName, "VersaAIPlusNoSuchProcess")).Payload);
        }

        [Fact]
        public async Task LibraryInstallRunsOnlyASignedInstallerFromTheDependencyFolderSilently()
        {
            // origin is the Dependency folder one level above the test binaries, where the handler
            // takes the installer from; copy is where the installer ends up under the app's local
            // data, and the test reads the arguments it ran with from copy + ".args".
            var origin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Dependency", "VersaAIPlusLibrary_x64.exe");
            var copy = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Dependency", "VersaAIPlusLibrary_x64.exe");
            var installer = Programs.BuildInstaller();
            try
            {
                // First pass uses a signed copy, and the stale ".args" file is deleted first so an
                // earlier run's output cannot satisfy the assertion.
                File.Copy(Signing.Copy(installer, "VersaAIPlusLibrary_x64.exe", true), origin, true);
                File.Delete(copy + ".args");
                // No library is installed afterwards, so a reboot is asked for.
                Assert.Equal(IPCError.RebootRequired, (await IpcTests.Request(IPCRequestType.LibraryInstall, "")).Error);
                // The handler must pass exactly this silent, no-restart, logging argument string.
                Assert.Equal("/SP- /VERYSILENT /NORESTART /SUPPRESSMSGBOXES /SILENTUPDATE /NOCLOSEAPPLICATIONS /LOG", File.ReadAllText(copy + ".args"));

                // Second pass puts the unsigned build in place; the handler must refuse to run it,
                // so no ".args" file appears.
                File.Copy(installer, origin, true);
                File.Delete(copy + ".args");
                await IpcTests.Request(IPCRequestType.LibraryInstall, "");
                Assert.False(File.Exists(copy + ".args"));
            }
            finally
            {
                // Removes the planted installer so later tests do not pick it up.
                File.Delete(origin);
            }
        }

        [Fact]
        public async Task CompanionAppsAreInstalledWhenTheirPackageIs()
        {
            // The description lists one package whose family name equals the configured
            // DranovioSupport one, so that state reads installed while PCSettingTool2, absent from
            // the list, reads not installed.
            MachineDescription.Use("{ 'packages': [ { 'name': 'B3CD3740.DranovioSupport', 'familyName': '" + Settings.DranovioSupportPackageFamilyName + "' } ] }");
            var response = await IpcTests.Request(IPCRequestType.GetDranovioSupportInstallState, "");
            Assert.True(response.Payload.FromJson<GetDRANOVIOSupportInstallStateResponse>().IsInstalled);
            response = await IpcTests.Request(IPCRequestType.GetPCSettingTool2InstallState, "");
            Assert.False(response.Payload.FromJson<GetPCSettingToolInstallStateResponse>().IsInstalled);
        }

        [Fact]
        public async Task CloseChildProcessEndsTheNamedChild()
        {
            using (var child = Programs.StartNamed("VersaAIPlusChild"))
            {
                var parent = Process.GetCurrentProcess().Id;
                // The Win32_Process row links the child's real id to this process as its parent,
                // which is how the handler finds the child by name; the backslash is escaped
                // twice, once for C# and once for the JSON, so the namespace parses as root\cimv2.
                MachineDescription.Use("{ 'wmi': { 'root\\\\cimv2': { 'Win32_Process': [ { 'ProcessId': " + child.Id + ", 'Name': 'VersaAIPlusChild.exe', 'ParentProcessId': " + parent + " } ] } } }");
                var request = new CloseChildProcessRequest { ParentProcessId = parent, ChildProcessName = "VersaAIPlusChild" };
                Assert.Equal(IPCError.NoError, (await IpcTests.Request(IPCRequestType.CloseChildProcess, JsonConverter.ToJson(request))).Error);
                // WaitForExit(5000) is true only if the child ended within five seconds of the
                // request.
                Assert.True(child.WaitForExit(5000));
            }
        }

        [Fact]
        public async Task HelpPageShippedBesideTheProgramIsOpened()
        {
            // An empty payload is enough; only the error code is checked.
            Assert.Equal(IPCError.NoError, (await IpcTests.Request(IPCRequestType.OpenLocalHtmlFile, "")).Error);
        }

        /// <summary>
        /// Sends one GetDeviceInfo request for all names, asserts NoError and that the items come
        /// back with the same names in the same order, then returns their values in that order so
        /// callers compare them positionally.
        /// </summary>
        private static async Task<object[]> DeviceInfo(params string[] names)
        {
            var response = await IpcTests.Request(IPCRequestType.GetDeviceInfo, JsonConverter.ToJson(new GetDeviceInfoRequest { DeviceInfoNames = names.ToList() }));
            Assert.Equal(IPCError.NoError, response.Error);
            var items = response.Payload.FromJson<GetDeviceInfoResponse>().DeviceInfos;
            Assert.Equal(names, items.Select(item => item.InfoName));
            return items.Select(item => item.GetValue()).ToArray();
        }

        [Fact]
        public async Task DeviceInfoComesFromTheTestFileWhenEnabled()
        {
            // The handler reads DeviceInfo.json from a Test folder under the app's local data.
            var testFolder = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Test");
            Directory.CreateDirectory(testFolder);
            File.WriteAllText(Path.Combine(testFolder, "DeviceInfo.json"), JsonConverter.ToJson(new TestDeviceInfo { Model1 = "PC-TEST", VolumeLevel = 33, AppNameList = new[] { "A" } }));
            // The file is used only while IsTestFileEnable is 1; the finally block resets it to 0
            // so later tests read the real sources.
            Registry.SetValue(TestModeKey, "IsTestFileEnable", 1);
            try
            {
                // Values keep their types through the round trip: a string, an int and a string
                // array.
                Assert.Equal(new object[] { "PC-TEST", 33, new[] { "A" } }, await DeviceInfo("Model1", "VolumeLevel", "AppNameList"));
            }
            finally
            {
                Registry.SetValue(TestModeKey, "IsTestFileEnable", 0);
            }
        }

        [Fact]
        public async Task DeviceInfoIsReadLocallyAndSystemNamesAskTheService()
        {
            // A master volume of 0.4 is reported as VolumeLevel 40, so the scalar is scaled by
            // 100.
            MachineDescription.Use("{ 'native': { 'GetMasterVolumeLevel': 0.4, 'IsConnectedToInternet': true } }");
            // Local readings come first, then the service's.
            Assert.Equal(new object[] { 40, true }, await DeviceInfo("VolumeLevel", "IsConnectToInternet"));
            // Chassis type 7 is a tower.
            MachineDescription.Use("{ 'wmi': { 'root\\\\cimv2': { 'Win32_SystemEnclosure': [ { 'ChassisTypes': [ 7 ] } ] } } }");
            Assert.Equal(new object[] { "Desktop" }, await DeviceInfo("DeviceType"));
        }

        [Fact]
        public async Task EscIsSimulatedAndLockKeysFollowTheDescription()
        {
            // Only the error code of the simulated Esc press is checked.
            Assert.Equal(IPCError.NoError, (await IpcTests.Request(IPCRequestType.SimulatorEsc, "")).Error);
            var names = new[] { "NumLockState", "CapsLockState", "IsScrollLockOn" };
            // Listed lock keys read as on; NumLock and CapsLock report "ON" or "OFF" strings,
            // while IsScrollLockOn is a boolean.
            MachineDescription.Use("{ 'lockKeys': [ 'NumLock' ] }");
            Assert.Equal(new object[] { "ON", "OFF", false }, await DeviceInfo(names));
            MachineDescription.Use("{ 'lockKeys': [ 'CapsLock', 'ScrollLock' ] }");
            Assert.Equal(new object[] { "OFF", "ON", true }, await DeviceInfo(names));
        }

        [Fact]
        public async Task PreinstalledAppsComeFromTheExportedFile()
        {
            // With the exported file present, the handler returns its list as written.
            Directory.CreateDirectory(Path.GetDirectoryName(Settings.PreinstalledAppsPath));
            File.WriteAllText(Settings.PreinstalledAppsPath, JsonConverter.ToJson(new InstalledApps { PreinstalledApps = { "App One", "App Two" } }));
            var response = await IpcTests.Request(IPCRequestType.GetPreinstalledApps, "");
            Assert.Equal(new[] { "App One", "App Two" }, response.Payload.FromJson<GetPreinstalledAppsResponse>().PreinstalledApps);

            // Without the file, the signed reader writes it, here after much output.
            var reader = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Dependency", "AppNaviDBReader.exe");
            // The program writes 1 << 20, which is 1,048,576 characters, to standard output before
            // writing the file, so the handler must keep reading its output for the program to
            // finish.
            var program = Programs.BuildProgram("System.Console.Out.Write(new string('x', 1 << 20)); System.IO.File.WriteAllText(@\"" + Settings.PreinstalledAppsPath + "\", \"{ 'preinstalledApp': [ 'App Three' ] }\");");
            // The reader built with the product is moved aside and moved back in the finally
            // block.
            File.Move(reader, reader + ".built");
            try
            {
                File.Copy(Signing.Copy(program, "AppNaviDBReader.exe", true), reader);
                // Deleting the file forces the handler to run the reader.
                File.Delete(Settings.PreinstalledAppsPath);
                var request = IpcTests.Request(IPCRequestType.GetPreinstalledApps, "");
                // A reader blocked on its output would hold the request forever.
                Assert.Same(request, await Task.WhenAny(request, Task.Delay(30000)));
                response = await request;
                Assert.Equal(new[] { "App Three" }, response.Payload.FromJson<GetPreinstalledAppsResponse>().PreinstalledApps);
            }
            finally
            {
                // Restores the product's reader in place of the planted one.
                File.Delete(reader);
                File.Move(reader + ".built", reader);
            }
        }
    }
}
