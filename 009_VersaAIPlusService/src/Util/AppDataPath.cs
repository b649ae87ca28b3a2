using System;
using System.IO;

namespace VersaAIPlusService.Util
{
    /// <summary>
    /// The service's data folder, the one it logs in: CommonApplicationData\CALTETIX\AICM.
    /// </summary>
    internal static class AppDataPath
    {
        internal static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CALTETIX", "AICM");
    }
}
