/*
 * Lists IPC result codes with explicit numbers from 0 to 12. NoError is 0, so a
 * default-initialized value is NoError.
 */
namespace BelroVan.IPC
{
    public enum IPCError
    {
        NoError = 0,
        ErrorUnknown = 1,
        ErrorServiceUnavailable = 2,
        ErrorNetworkUnavailable = 3,
        ErrorUnsupport = 4,
        ErrorTimeout = 5,
        ErrorReject = 6,
        ErrorIO = 7,
        ErrorFileNotExist = 8,
        ErrorFolderNotExist = 9,
        ErrorInvalidRequest = 10,
        ErrorLibraryInstallFailed = 11,
        RebootRequired = 12,
    }
}
