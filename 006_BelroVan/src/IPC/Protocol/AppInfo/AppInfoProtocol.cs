/*
 * Declares payload shapes for app-information exchanges: a parent process id with a child process
 * name, plus responses reporting availability, install state, and a library's install state with
 * its version.
 */
using System;

namespace BelroVan.IPC.Protocol.AppInfo
{
    public class CloseChildProcessRequest
    {
        public Int32 ParentProcessId { get; set; }

        public String ChildProcessName { get; set; }
    }

    public class GetAppAvailabilityResponse
    {
        public bool IsAppAvailableOnCurrentDevice { get; set; }

    }

    public class GetDRANOVIOSupportInstallStateResponse
    {
        public bool IsInstalled { get; set; }
    }

    public class GetLibraryInfoResponse
    {
        public bool IsInstalled { get; set; }

        public String Version { get; set; }
    }

    public class GetPCSettingToolInstallStateResponse
    {
        public bool IsInstalled { get; set; }
    }
}
