/*
 * Reads ACPI thermal zone temperatures from WMI and returns them in degrees Celsius, keyed by zone
 * instance name.
 */
using System.Collections.Generic;
using System.Management;

namespace SoldaZa.Utils
{
    class ThermalTools
    {
        internal static IReadOnlyDictionary<string, float> GetCurrentThermal()
        {
            var output = new Dictionary<string, float>();

            using (var searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSAcpi_ThermalZoneTemperature"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    float current = global::System.Convert.ToSingle(obj["CurrentTemperature"].ToString());
                    // Readings are in tenths of a kelvin, so 3032 gives (3032 - 2732) / 10 = 30.0.
                    current = (current - 2732) / 10.0f;
                    var name = obj["InstanceName"].ToString();
                    output.Add(name, current);
                }
            }
            return output;
        }
    }
}
