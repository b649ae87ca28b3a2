/*
 * Holds one install flag, false until something sets it.
 */
namespace BelroVan.Common
{
    public class PCSettingInstallState
    {
        public bool IsInstalled { get; set; }
    }
}
