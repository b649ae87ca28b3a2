/*
 * Carries the path of a library installer as an event payload.
 */
namespace BelroVan.IPC.Protocol.Update
{
    public class LibrarySilentInstallEvent
    {
        public string LibraryInstallerPath { get; set; }
    }
}
