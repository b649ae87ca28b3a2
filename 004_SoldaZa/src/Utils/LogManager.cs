/*
 * Sends log text to whichever ILogger is assigned to Logger. While Logger is null, every message
 * is dropped without error.
 */
using System.Runtime.CompilerServices;
using System.IO;

namespace SoldaZa.Utils
{
    public static class LogManager
    {
        public static ILogger Logger { get; set; }

        internal static void LogWithInfo(string message, [CallerMemberName] string memberName = "", [CallerFilePath] string callerFilePath = "")
        {
            // The caller attributes supply the defaults. A call from Foo.cs inside Run therefore
            // logs "Foo.Run message".
            var fileNameOnly = Path.GetFileNameWithoutExtension(callerFilePath);
            var log = $"{fileNameOnly}.{memberName} {message}";
            Logger?.OnLogging(log);
        }

        internal static void Log(string message)
        {
            Logger?.OnLogging(message);
        }
    }
}
