/*
 * Names ten install categories with explicit values 0 through 9; DBAppInfo keeps one in its
 * AppType field, though the shown reader never assigns it.
 */
namespace AppNaviDBReader
{
    public enum APLINST_TYPE
    {
        APLINST_TYPE_PREINST        = 0,
        APLINST_TYPE_WINAP          = 1,
        APLINST_TYPE_CHOICE         = 2,
        APLINST_TYPE_GENERAL        = 3,
        APLINST_TYPE_ISP            = 4,
        APLINST_TYPE_SPECIAL        = 5,
        APLINST_TYPE_STD            = 6,
        APLINST_TYPE_USE            = 7,
        APLINST_TYPE_UTILIZATION    = 8,
        APLINST_TYPE_WEBSERVISE     = 9,
    }
}
