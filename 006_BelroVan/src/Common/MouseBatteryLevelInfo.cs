/*
 * Is a mutable value struct, so assignment copies it; the strings default to null and BatteryLevel
 * to 0.
 */
namespace BelroVan.Common
{
    public struct MouseBatteryLevelInfo
    {
        public string Id;
        public string Name;
        public int BatteryLevel;
    }
}
