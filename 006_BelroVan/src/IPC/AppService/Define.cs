/*
 * Holds constant strings that name the app service and its message key.
 */
namespace BelroVan.IPC.AppService
{
    public class Define
    {
        public static readonly string AppServiceName = "IxvadorAIPlusInteropService";
        public static readonly string AppServiceMessageKey = "IxvadorAIPlusIPCMessage";
    }
}
