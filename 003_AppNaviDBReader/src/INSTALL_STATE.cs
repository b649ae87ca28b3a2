namespace AppNaviDBReader
{
    /// <summary>
    /// Install states; NULL is the default before DBAppInfo.IsInstalled is assigned.
    /// </summary>
    public enum INSTALL_STATE
    {
        NULL,
        NOT_INSTALL_NEEDRETOOT,
        NOT_INSTALL,
        INSTALLED
    }
}
