using System;
using System.Diagnostics;
using System.IO;

namespace VersaAIPlusBackground.Utils
{
    public static class OpenLocalFileHelper
    {
        /// <summary>
        /// The local help page shipped beside the program.
        /// </summary>
        private static readonly string LocalHtmlFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "index.html");

        /// <summary>
        /// Opens the help page in the default browser.
        /// </summary>
        public static void OpenLocalHtmlFile()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                Process.Start(new ProcessStartInfo(LocalHtmlFilePath) { UseShellExecute = true })?.Dispose();
                return;
            }

            // Mono's shell execute of a document finds xdg-open but does not run it, so the opener
            // is run directly, after the check the shell makes.
            if (!File.Exists(LocalHtmlFilePath))
            {
                throw new FileNotFoundException("The help page is missing.", LocalHtmlFilePath);
            }
            Process.Start(new ProcessStartInfo("xdg-open", "\"" + LocalHtmlFilePath + "\"") { UseShellExecute = false }).Dispose();
        }
    }
}
