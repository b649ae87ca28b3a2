/*
 * The default is NotApplicabale (0); Success is 1 and Fail is 2.
 */
namespace BelroVan.IPC.NamedPipe
{
    public enum ResponseStatus
    {
        NotApplicabale = 0,
        Success,
        Fail
    }
}
