namespace BelroVan.Defines
{
    /// <summary>
    /// Sender and receiver ids of the programs; the channels' pipe names are made from them.
    /// </summary>
    public static class IPCAppIDs
    {
        public const string IPCAppID_Service = "VersaAIPlusService";
        public const string IPCAppID_Background = "VersaAIPlusBackground";
        public const string IPCAppID_UWP = "VersaAIPlusUWP";
        public const string IPCAppID_LibraryChecker = "VersaAIPlusLibraryChecker";
        public const string IPCAppID_PackageChecker = "VersaAIPlusPackageChecker";
    }
}
