/*
 * Builds a pipe name from a fixed prefix plus the local and then the remote app ID; for example,
 * IDs A and B give LAVIEAIPlusPipe_A_B.
 */
namespace BelroVan.IPC.NamedPipe
{
    public class Utils
    {
        public static string GeneratePipeName(string localAppId, string remoteAppId)
        {
            string pipeName = $"LAVIEAIPlusPipe_{localAppId}_{remoteAppId}";
            return pipeName;
        }
    }
}
