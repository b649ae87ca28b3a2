using System;
using System.IO;
using BelroVan.Util;
using VersaAIPlusLog;
using VersaAIPlusService.Device;

namespace VersaAIPlusService.Util
{
    /// <summary>
    /// Keeps the SMART history as a JSON file in the data folder.
    /// </summary>
    public static class DiskScanInfoHelper
    {
        private static readonly string DiskScanInfoPath = Path.Combine(AppDataPath.Folder, "DiskScanInfo.json");

        /// <summary>
        /// An empty history when the file is missing or unreadable.
        /// </summary>
        public static DiskScanInfo Read()
        {
            try
            {
                if (File.Exists(DiskScanInfoPath))
                {
                    return JsonConverter.FromJson<DiskScanInfo>(File.ReadAllText(DiskScanInfoPath)) ?? new DiskScanInfo();
                }
            }
            catch (Exception e)
            {
                Logger.Log(e, "method exception");
            }
            return new DiskScanInfo();
        }

        public static void Write(DiskScanInfo diskScanInfo)
        {
            Directory.CreateDirectory(AppDataPath.Folder);
            File.WriteAllText(DiskScanInfoPath, JsonConverter.ToJson(diskScanInfo));
        }
    }
}
