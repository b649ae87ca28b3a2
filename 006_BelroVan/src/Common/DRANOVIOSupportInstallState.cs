/*
 * Holds one install flag, false until something sets it.
 */
namespace BelroVan.Common
{
    public class DRANOVIOSupportInstallState
    {
        public bool IsInstalled { get; set; }
    }
}
