/*
 * Reports pending-update and installed-module information by reading two JSON files at fixed
 * ProgramData paths with Newtonsoft.Json. Each public method delegates to one private reader. The
 * reader parses its file, maps the known keys, and swallows every exception. A missing or
 * malformed file therefore yields zero or an empty or partial result instead of an error. The two
 * path fields are the only state they share.
 */
using SoldaZa.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace SoldaZa.User
{
    public class AppUpdate
    {
        [Logging]
        public static int GetUpdateModuleCount()
        {
            return GetNotInstalledList();
        }

        [Logging]
        public static InstalledModules GetInstalledModules()
        {
            return GetInstalledList();
        }

        private static string NotInstalledJsonPath = @"C:\ProgramData\CALTETIX\DRANOVIO Wiz\SUWORK\Data\UpdaterInfo.json";        // アップデートファイルに含まれるモジュールの件数を算出（まだインストールされていないモジュールの数）
        private static string InstalledJsonPath = @"C:\ProgramData\CALTETIX\DRANOVIO Wiz\mlcore.updater.log.settings.json";      // アップデートが完了してインストール済みのモジュールを確認

        /// <summary>
        /// アップデートファイルに含まれるモジュールの件数を算出
        /// (=まだインストールされていないモジュールの数。インストール済みのものでも、アップデートファイルに含まれるものは含む。算出時点に存在しているアップデートファイルから計算。)
        /// </summary>
        /// <returns>モジュールの件数</returns>
        private static int GetNotInstalledList()
        {
            // Stays 0 if reading, parsing or any cast fails, because the sum is only stored after
            // all four keys are read.
            int nCount = 0;


            try
            {
                // JSONファイルを読み込む
                JObject jsonData = JObject.Parse(File.ReadAllText(NotInstalledJsonPath));
                // A missing key counts as 0, but a non-numeric value makes the cast throw, so the
                // whole result is 0; for example 2, 1, 0 and 3 give 6.
                int AutoRecommendedUpdaterCount = jsonData["AutoRecommendedUpdaterCount"] != null ? (int)jsonData["AutoRecommendedUpdaterCount"] : 0;
                int AutoImportantUpdaterCount = jsonData["AutoImportantUpdaterCount"] != null ? (int)jsonData["AutoImportantUpdaterCount"] : 0;
                int ManualImportantUpdaterCount = jsonData["ManualImportantUpdaterCount"] != null ? (int)jsonData["ManualImportantUpdaterCount"] : 0;
                int ManualRecommendedUpdaterCount = jsonData["ManualRecommendedUpdaterCount"] != null ? (int)jsonData["ManualRecommendedUpdaterCount"] : 0;
                nCount = AutoRecommendedUpdaterCount + AutoImportantUpdaterCount + ManualImportantUpdaterCount + ManualRecommendedUpdaterCount;
            }
            catch
            {
            }

            return nCount;
        }

        private static InstalledModules GetInstalledList()
        {
            // Returned even when reading fails: CheckDate is then still null and Modules empty,
            // and a failure partway through the loop keeps the modules added so far.
            InstalledModules installedModules = new InstalledModules();

            try
            {
                // JSONファイルを読み込む
                JObject jsonData = JObject.Parse(File.ReadAllText(InstalledJsonPath));
                // If "Results" is missing the foreach below iterates null and throws, leaving
                // CheckDate set but the list empty.
                installedModules.CheckDate = jsonData["LastCheckDate"] != null ? (string)jsonData["LastCheckDate"] : "";

                // "Results"の配列を取り出す
                foreach (JToken moduleResult  in jsonData["Results"])
                {
                    // A non-object element makes this cast throw, which ends the loop early.
                    JObject moduleResultObj = (JObject)moduleResult;
                    ModuleInfo moduleInfo = new ModuleInfo();
                    // Version is never set here, so it stays null for every module read.
                    moduleInfo.InstallDate = moduleResultObj["LastStateChanged"] != null ? (string)moduleResultObj["LastStateChanged"] : "";
                    moduleInfo.Title = moduleResultObj["Title"] != null ? (string)moduleResultObj["Title"] : "";

                    // タイトルが存在するもののみ表示
                    if (moduleInfo.Title != "")
                    {
                        // A "Title" key holding JSON null converts to null rather than "", so such
                        // an entry passes the check and is added with a null title.
                        installedModules.Modules.Add(moduleInfo);
                    }
                }
                
            }
            catch (Exception)
            {
            }

            return installedModules;
        }
        /// <summary>
        /// 各モジュールの情報を保持するクラス
        /// </summary>
        public class ModuleInfo
        {
            public string Title { get; set; }
            public string Version { get; set; }
            public string InstallDate { get; set; }
        }

        public class InstalledModules
        {
            public string CheckDate { get; set; }
            /// <summary>
            /// Initialized so callers can enumerate it even when the file could not be read.
            /// </summary>
            public IList<ModuleInfo> Modules { get; set; } = new List<ModuleInfo>();
        }


    }
}
