using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The tests share one process's machine description (STUBS_MACHINE), IPC broker and
    /// service, so they run one at a time; the service runs for the whole collection, and the
    /// test root is removed at its end.
    /// </summary>
    [CollectionDefinition("Machine")]
    public class MachineCollection : ICollectionFixture<ServiceFixture>, ICollectionFixture<SigningFixture>
    {
    }

    internal static class MachineDescription
    {
        /// <summary>
        /// Every description keeps these Bluetooth devices: SoldaZa keeps its first enumeration.
        /// </summary>
        private const string Base = @"{
            'currentPackage': { 'familyName': 'B3CD3740.VersaAIPlus_md25j3s46526j' },
            'radios': [ { 'kind': 'Bluetooth', 'state': 'On' }, { 'kind': 'WiFi', 'state': 'On' } ],
            'bluetoothDevices': [
                { 'id': 'BLE#mouse', 'name': 'Mouse', 'glyphIcon': 'x-3074', 'le': true, 'connected': true, 'paired': true, 'batteryLevel': 12 },
                { 'id': 'BT#headset', 'name': 'Headset', 'glyphIcon': 'x-1000', 'le': false, 'connected': true, 'paired': true }
            ]
        }";

        /// <summary>
        /// Writes the base description merged with the given JSON and points STUBS_MACHINE at it.
        /// </summary>
        public static void Use(string json)
        {
            var machine = JObject.Parse(Base);
            machine.Merge(JObject.Parse(json));
            var path = Path.Combine(Path.GetTempPath(), "aicm-machine-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, machine.ToString());
            Environment.SetEnvironmentVariable("STUBS_MACHINE", path);
        }
    }
}
