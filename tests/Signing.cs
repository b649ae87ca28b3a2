using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Makes a test root, trusts it, and signs copies of files with a certificate it issued, using
    /// Mono's makecert, cert2spc, certmgr and signcode.
    /// </summary>
    internal static class Signing
    {
        private static readonly object _lock = new object();
        private static string _folder;

        private static string Run(string tool, string arguments)
        {
            var info = new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true, WorkingDirectory = _folder };
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private static void MakeTrustedSigner()
        {
            lock (_lock)
            {
                if (_folder != null)
                {
                    return;
                }
                _folder = Path.Combine(Path.GetTempPath(), "aicm-signing-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(_folder);
                // A new root name each run: the chain is built by issuer name.
                Run("makecert", "-r -n \"CN=AICM Test Root " + Path.GetFileName(_folder) + "\" -sv root.pvk root.cer");
                Run("makecert", "-n \"CN=AICM Test Signer\" -iv root.pvk -ic root.cer -sv leaf.pvk leaf.cer");
                Run("cert2spc", "leaf.cer leaf.spc");
                Run("certmgr", "-add -c Trust root.cer");
            }
        }

        /// <summary>
        /// Takes the test root out of the Trust store and deletes its keys, so that nobody can sign
        /// code that this machine trusts once the tests end.
        /// </summary>
        public static void Remove()
        {
            lock (_lock)
            {
                if (_folder == null)
                {
                    return;
                }
                var subject = "CN=AICM Test Root " + Path.GetFileName(_folder);
                var hash = Regex.Match(Run("certmgr", "-list -c Trust"), "Subject Name:\\s*" + Regex.Escape(subject) + "\\s.*?Unique Hash:\\s*(\\w+)", RegexOptions.Singleline).Groups[1].Value;
                Run("certmgr", "-del -c Trust " + hash);
                Directory.Delete(_folder, true);
                _folder = null;
            }
        }

        /// <summary>
        /// Copies the file to a new path; signed when asked.
        /// </summary>
        public static string Copy(string sourcePath, string fileName, bool signed)
        {
            MakeTrustedSigner();
            var folder = Path.Combine(_folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, fileName);
            File.Copy(sourcePath, path);
            if (signed)
            {
                Run("signcode", "-spc leaf.spc -v leaf.pvk \"" + path + "\"");
            }
            return path;
        }
    }

    /// <summary>
    /// Removes the test root when the tests end.
    /// </summary>
    public class SigningFixture : IDisposable
    {
        public void Dispose()
        {
            Signing.Remove();
        }
    }
}
