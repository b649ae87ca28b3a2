// Part of the stand-ins for Windows hosts: the one machine description they all report from, a
// JSON file named by the environment variable STUBS_MACHINE (read anew on each call). With none,
// the machine has none of the things the stand-ins report.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Machine
    {
        public static JObject Load()
        {
            var path = Environment.GetEnvironmentVariable("STUBS_MACHINE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new JObject();
            }
            return JObject.Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// The array under the given key, empty when absent.
        /// </summary>
        public static JArray List(string key)
        {
            return Load()[key] as JArray ?? new JArray();
        }

        /// <summary>
        /// Changes the description on disk, as a setting changed on the machine.
        /// </summary>
        public static void Save(JObject machine)
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("STUBS_MACHINE"), machine.ToString());
        }
    }
}
