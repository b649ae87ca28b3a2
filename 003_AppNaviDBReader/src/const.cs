/*
 * Two numbering schemes: LIMIT_TYPE starts at 1, so LIMIT_BOTH is 3 and DBAppInfo's default 0
 * names no member; SETUP_TYPE starts at -1, making SETUP_TYPE_NUM 11.
 */
namespace AppNaviDBReader
{
    public enum LIMIT_TYPE
    {
        LIMIT_PERIOD    = 1,
        LIMIT_FUNC,
        LIMIT_BOTH
    }

    public enum SETUP_TYPE
    {
        SETUP_TYPE_NORMAL = -1,
        SETUP_TYPE_NOCTRL =  0,
        SETUP_TYPE_V3,
        SETUP_TYPE_IFILT,
        SETUP_TYPE_VIRUS,
        SETUP_TYPE_DUMMY4,
        SETUP_TYPE_DUMMY5,
        SETUP_TYPE_DUMMY6,
        SETUP_TYPE_DUMMY7,
        SETUP_TYPE_DUMMY8,
        SETUP_TYPE_MFEE,
        SETUP_TYPE_MFPS,
        SETUP_TYPE_NUM
    }
}
