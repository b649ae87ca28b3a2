namespace SoldaZa.User.InstalledApplication
{
    /// <summary>
    /// One installed app as PackageQueryTools reports it.
    /// </summary>
    public class AppInfo
    {
        public string AppName { get; set; }
        public string Version { get; set; }
        public string InstallDateTime { get; set; }
        public bool IsUWP { get; set; }
        public string FamilyName { get; set; }
        public string Architecture { get; set; }
    }
}
