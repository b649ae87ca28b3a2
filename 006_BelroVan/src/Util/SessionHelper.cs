using System.Diagnostics;

namespace BelroVan.Util
{
    public static class SessionHelper
    {
        /// <summary>
        /// The session of the user at the console: here, the caller's own session.
        /// </summary>
        public static uint GetActiveConsoleSessionId()
        {
            using (var process = Process.GetCurrentProcess())
            {
                return (uint)process.SessionId;
            }
        }
    }
}
