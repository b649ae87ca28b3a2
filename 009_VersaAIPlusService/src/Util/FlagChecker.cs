using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VersaAIPlusLog;

namespace VersaAIPlusService.Util
{
    /// <summary>
    /// The start-up flag files in the data folder: OOBECompleted once Windows setup is done,
    /// OOBECompletedFlag once the store app has been launched for the first time after it (it
    /// leaves FirstLaunch there); the library checker is started only after the latter.
    /// </summary>
    public class FlagChecker
    {
        public static FlagChecker Instance { get; } = new FlagChecker();

        private static readonly string OOBECompletedFilePath = Path.Combine(AppDataPath.Folder, "OOBECompleted");
        private static readonly string OOBECompletedFlagFilePath = Path.Combine(AppDataPath.Folder, "OOBECompletedFlag");
        private static readonly string FirstLaunchFilePath = Path.Combine(AppDataPath.Folder, "FirstLaunch");

        private FlagChecker()
        {
        }

        public bool IsOOBECompletedFileExisted()
        {
            return File.Exists(OOBECompletedFilePath);
        }

        public bool IsOOBECompletedFlagFileExisted()
        {
            return File.Exists(OOBECompletedFlagFilePath);
        }

        public void CreateOOBECompletedFile()
        {
            CreateFlagFile(OOBECompletedFilePath);
        }

        public void CreateOOBECompletedFlagFile()
        {
            CreateFlagFile(OOBECompletedFlagFilePath);
        }

        /// <summary>
        /// Waits until the store app has left its first-launch file, then reports it and when.
        /// Cancellation surfaces as an exception from Task.Delay.
        /// </summary>
        public async Task<bool> MonitorFirstLaunchFileTime(CancellationToken cancellationToken)
        {
            if (!File.Exists(FirstLaunchFilePath))
            {
                Logger.Log(Logger.LogSeverity.Debug, "first launch file not existed");
                do
                {
                    await Task.Delay(1000, cancellationToken);
                }
                while (!File.Exists(FirstLaunchFilePath));
            }
            Logger.Log(Logger.LogSeverity.Debug, $"first launch file time:{File.GetLastWriteTime(FirstLaunchFilePath)}");
            return true;
        }

        public void VerifyStartupLogFlags()
        {
            Logger.Log(Logger.LogSeverity.Debug, $"OOBECompleted file:{IsOOBECompletedFileExisted()}, OOBECompletedFlag file:{IsOOBECompletedFlagFileExisted()}, FirstLaunch file:{File.Exists(FirstLaunchFilePath)}");
        }

        private static void CreateFlagFile(string path)
        {
            Directory.CreateDirectory(AppDataPath.Folder);
            File.WriteAllText(path, DateTime.Now.ToString("o"));
        }
    }
}
