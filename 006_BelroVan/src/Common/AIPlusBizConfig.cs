/*
 * Holds one Enabled flag, which defaults to false when nothing sets it.
 */
namespace BelroVan.Common
{
    public class AIPlusBizConfig
    {
        public bool Enabled { get; set; }
    }
}
