/*
 * Lists request kinds with values implicit from 0, so inserting a member shifts every later value.
 * For example, GetDeviceInfo is 3 and IsProcessExistsByName is 14.
 */
namespace BelroVan.IPC
{
    public enum IPCRequestType
    {
        GetAppAvailability = 0,
        GetLibraryInfo,
        CloseChildProcess,
        GetDeviceInfo,
        GetPreinstalledApps,
        LibraryInstall,
        GetDranovioSupportInstallState,    // DRANOVIO9.2Tでの挙動調査で一時的に利用
        SimulatorEsc,
        OpenLocalHtmlFile,
        StartMonitor,
        GetPCSettingTool2InstallState,
        GetPCSettingTool3InstallState,
        GetLogXmlFileEnabled,
        SetLogXmlFileEnabled,
        IsProcessExistsByName,
    }

    public delegate void IPCRequestHandler(IIPCChannel channel, IPCRequest ipcRequest);
}
