using SoldaZa.Utils;
using VersaAIPlusLog;

namespace VersaAIPlusService.Util
{
    /// <summary>
    /// Writes SoldaZa's log lines to the service's log.
    /// </summary>
    public class SoldaZaLogger : ILogger
    {
        public void OnLogging(string log)
        {
            Logger.Log(Logger.LogSeverity.Debug, log);
        }
    }
}
