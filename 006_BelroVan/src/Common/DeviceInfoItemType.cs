/*
 * Lists value kinds for device info items; Undefine is 0, the default value.
 */
namespace BelroVan.Common
{
	public enum DeviceInfoItemType
    {
        Undefine = 0,
        String,
        Bool,
        Int,
        UInt,
        Float,
        Double,
        BatteryChargeThreshold,
        StringArray,
    }
}
