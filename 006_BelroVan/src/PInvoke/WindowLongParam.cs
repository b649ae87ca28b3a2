/*
 * Index values named after the Win32 GWL/GWLP/DWLP constants. The negative GWL values need the
 * signed int base.
 */
namespace BelroVan.PInvoke
{
    public enum WindowLongParam : int
    {
        GWL_WNDPROC = -4,
        GWLP_HINSTANCE = -6,
        GWLP_HWNDPARENT = -8,
        GWL_ID = -12,
        GWL_STYLE = -16,
        GWL_EXSTYLE = -20,
        GWL_USERDATA = -21,
        DWLP_MSGRESULT = 0,
        DWLP_USER = 8,
        DWLP_DLGPROC = 4,
    }
}
