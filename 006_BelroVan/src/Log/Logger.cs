/*
 * Writes timestamped lines to one file, with all state behind a single lock: Setup fixes the path
 * and roll-over size, and each write checks the size, rotates if needed and appends.
 */
using System;
using System.IO;
using System.Threading;

namespace VersaAIPlusLog
{
    /// <summary>
    /// Process-wide log file: one line per entry, written under ApplicationDataPath and rolled
    /// over to a ".1" file once it passes FileSizeRollOverKb. Nothing is written before Setup.
    /// </summary>
    public static class Logger
    {
        public enum LogSeverity
        {
            Debug,
            Info,
            warn,
            error,
            Exp
        }

        public class Configuration
        {
            public string LogIdentifier { get; set; }
            public string FileNameEnding { get; set; }
            public int FileSizeRollOverKb { get; set; }
            public string ApplicationDataPath { get; set; }
        }

        private static readonly object _lock = new object();
        private static string _logFilePath;
        private static long _rollOverBytes;

        public static void Setup(Configuration configuration)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(configuration.ApplicationDataPath);
                // A null FileNameEnding concatenates as empty, so identifier "X" gives X.log.
                _logFilePath = Path.Combine(configuration.ApplicationDataPath, configuration.LogIdentifier + configuration.FileNameEnding + ".log");
                // Multiplied as long; 5120 KB gives 5,242,880 bytes.
                _rollOverBytes = configuration.FileSizeRollOverKb * 1024L;
            }
        }

        public static void Log(LogSeverity severity, string text)
        {
            Write(severity.ToString(), text);
        }

        public static void Log(LogSeverity severity, string format, params object[] args)
        {
            Write(severity.ToString(), string.Format(format, args));
        }

        /// <summary>
        /// Exception entries use the "Exp" tag and the exception's ToString, which includes its
        /// stack trace.
        /// </summary>
        public static void Log(Exception exception, string text)
        {
            Write("Exp", text + ": " + exception);
        }

        private static void Write(string severity, string text)
        {
            lock (_lock)
            {
                // Before Setup there is no path, so entries are dropped.
                if (_logFilePath == null)
                {
                    return;
                }
                try
                {
                    var file = new FileInfo(_logFilePath);
                    // Zero or negative disables rotation; the size is checked before appending, so
                    // the file can pass the limit by one entry.
                    if (_rollOverBytes > 0 && file.Exists && file.Length >= _rollOverBytes)
                    {
                        // Overwrites any earlier .1 file, so only one old file is kept.
                        File.Copy(_logFilePath, _logFilePath + ".1", true);
                        File.Delete(_logFilePath);
                    }
                    // Each line holds local time to the millisecond, managed thread id, severity
                    // name and text.
                    File.AppendAllText(_logFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, severity, text, Environment.NewLine));
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
