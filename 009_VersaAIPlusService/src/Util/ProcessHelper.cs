using System.Diagnostics;
using System.Linq;

namespace VersaAIPlusService.Util
{
    public static class ProcessHelper
    {
        public const int ERROR_CODE = -1;

        /// <summary>
        /// The id of the running explorer.exe (the user's shell), or ERROR_CODE when none runs.
        /// </summary>
        public static int GetExplorerProcessId()
        {
            var explorer = Process.GetProcessesByName("explorer").FirstOrDefault();
            return explorer?.Id ?? ERROR_CODE;
        }
    }
}
