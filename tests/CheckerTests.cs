/*
 * Covers the library update helpers: the package checker's talk with the store app's update
 * service over its pipe, the library checker's handling of the silent-install event, and the
 * single-instance guard. ServeStoreApp answers one pipe connection in the background and records
 * the commands it gets, so a test can assert both the checker's result and which commands it sent.
 * SetInstalledLibraryVersion writes or removes the uninstall key's DisplayVersion, which decides
 * whether the checker asks for an extraction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using BelroVan.IPC;
using BelroVan.IPC.Protocol.Update;
using BelroVan.Util;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using VersaAIPlusPackageChecker.Core;
using Xunit;

namespace Tests
{
    [Collection("Machine")]
    public class CheckerTests
    {
        /// <summary>
        /// Plays the store app's update service on the relay's pipe: answers each command with the
        /// path it is given, and records the commands.
        /// </summary>
        private static List<string> ServeStoreApp(Dictionary<string, string> paths)
        {
            var commands = new List<string>();
            // The pipe name must be the one the checker connects to; one instance at a time,
            // opened asynchronous.
            var server = new NamedPipeServerStream("B3CD3740.VersaAIPlus_md25j3s46526j_nec.versaaiplus.appupdate", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            // The background task serves exactly one connection and disposes the server when
            // ReadLine returns null, that is when the client closes its end.
            Task.Run(() =>
            {
                using (server)
                {
                    server.WaitForConnection();
                    var reader = new StreamReader(server);
                    var writer = new StreamWriter(server) { AutoFlush = true };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Each line is a JSON frame; the reply echoes the frame's id so the caller
                        // can match it, and takes its Path from the dictionary, so a command
                        // missing from it throws and ends the loop.
                        var frame = JObject.Parse(line);
                        var command = (string)frame["message"]["Command"];
                        // The list is read on the test thread while this task adds to it, hence
                        // the lock.
                        lock (commands)
                        {
                            commands.Add(command);
                        }
                        writer.WriteLine(new JObject { ["id"] = frame["id"], ["kind"] = "response", ["status"] = "Success", ["message"] = new JObject { ["Path"] = paths[command] } }.ToString(Newtonsoft.Json.Formatting.None));
                    }
                }
            });
            // The list fills as commands arrive; the test reads it after awaiting the checker,
            // when all its commands have been answered.
            return commands;
        }

        private static void SetInstalledLibraryVersion(string version)
        {
            // Clears the key first; a null version leaves no library installed.
            Registry.LocalMachine.DeleteSubKeyTree(LibraryVersionUtil.LibraryUninstallKeyPath, false);
            if (version != null)
            {
                using (var key = Registry.LocalMachine.CreateSubKey(LibraryVersionUtil.LibraryUninstallKeyPath))
                {
                    key.SetValue("DisplayVersion", version);
                }
            }
        }

        [Fact]
        public async Task PackageCheckerExtractsOnlyANewerInstaller()
        {
            // The package's file version is Newtonsoft.Json's own.
            var package = typeof(JObject).Assembly.Location;
            var version = FileVersionInfo.GetVersionInfo(package).FileVersion;
            var paths = new Dictionary<string, string> { ["GetLibraryInstallerPath"] = package, ["ExtractLibraryInstaller"] = "/tmp/extracted.exe" };
            try
            {
                SetInstalledLibraryVersion("1.0.0.0");
                var commands = ServeStoreApp(paths);
                Assert.Equal("/tmp/extracted.exe", await AppServiceManager.Instance.HandleLibraryInstallerAsync());
                Assert.Equal(new[] { "GetLibraryInstallerPath", "ExtractLibraryInstaller" }, commands);

                // With the installed version equal to the package's, the checker stops after
                // asking for the path and returns an empty string.
                SetInstalledLibraryVersion(version);
                // A fresh server is needed because each one serves a single connection.
                commands = ServeStoreApp(paths);
                Assert.Equal("", await AppServiceManager.Instance.HandleLibraryInstallerAsync());
                Assert.Equal(new[] { "GetLibraryInstallerPath" }, commands);
            }
            finally
            {
                SetInstalledLibraryVersion(null);
            }
        }

        private static async Task<bool> SendInstallEvent(string installerPath)
        {
            IpcTests.JoinChannels();
            var payload = JsonConverter.ToJson(new LibrarySilentInstallEvent { LibraryInstallerPath = installerPath });
            // The handler runs before the event is acknowledged, so the install is done on return.
            return await IPCBroker.Instance.SendEventAsync("TestB", new IPCEvent(IPCEventType.LibrarySilentUpgrade, payload));
        }

        [Fact]
        public async Task LibraryCheckerRunsOnlyASignedInstallerSilently()
        {
            var installer = Programs.BuildInstaller();
            var signed = Signing.Copy(installer, "VersaAIPlusLibrary_x64.exe", true);
            // The event is acknowledged in both cases; only the ".args" file shows whether the
            // installer ran.
            Assert.True(await SendInstallEvent(signed));
            Assert.Equal("/SP- /VERYSILENT /NORESTART /SUPPRESSMSGBOXES /SILENTUPDATE /NOCLOSEAPPLICATIONS /LOG", File.ReadAllText(signed + ".args"));

            var unsigned = Signing.Copy(installer, "VersaAIPlusLibrary_x64.exe", false);
            Assert.True(await SendInstallEvent(unsigned));
            Assert.False(File.Exists(unsigned + ".args"));
        }

        [Fact]
        public void SingleInstanceRefusesASecondInstance()
        {
            // A fresh GUID keeps other runs from holding the same id; the second call in the same
            // process must be refused.
            var id = "{" + Guid.NewGuid() + "}";
            Assert.True(SingleInstance.Initialize(id, null));
            Assert.False(SingleInstance.Initialize(id, null));
        }
    }
}
