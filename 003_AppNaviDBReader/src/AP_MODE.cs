/*
 * Four display modes numbered 0 to 3, held by DBAppInfo.AppMode.
 */
namespace AppNaviDBReader
{
    public enum AP_MODE
    {
        HIDE        = 0,
        BOTH        = 1,
        NAMESELECT  = 2,
        OBJSELECT   = 3
    }
}
