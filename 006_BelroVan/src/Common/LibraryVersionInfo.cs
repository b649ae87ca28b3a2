/*
 * Carries a single version string, which is null until assigned.
 */
namespace BelroVan.Common
{
    public class LibraryVersionInfo
    {
        public string Version { get; set; }
    }
}
