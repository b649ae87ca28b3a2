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
            Process.Start(new ProcessStartInfo(LocalHtmlFilePath) { UseShellExecute = true }).Dispose();
        }
    }
}
