/*
 * Runs a library installer only after PipeCertificateValidator accepts its digital signature. It
 * reports true only when the installer process starts and exits with code 0. A rejected signature
 * or any exception gives false.
 */
using System.Diagnostics;
using VersaAIPlusCertificateValidator;
using VersaAIPlusLog;

namespace VersaAIPlusLibraryChecker.Utils
{
    internal class LibraryInstallUtil
    {
        internal static bool InstallLibrary(string installerPath)
        {
            Logger.Log(Logger.LogSeverity.Info, "method begin");
            bool result = false;
            try
            {
                var certificateValidator = new PipeCertificateValidator();
                if (!certificateValidator.AssertDigitalSignatureIsValid(installerPath))
                {
                    // result is still false here, so the caller learns the signature check failed
                    // and no process is started.
                    return result;
                }
               
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = installerPath;
                startInfo.Arguments = "/SP- /VERYSILENT /NORESTART /SUPPRESSMSGBOXES /SILENTUPDATE /NOCLOSEAPPLICATIONS /LOG";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardInput = true;
                startInfo.RedirectStandardOutput = true;

                // WaitForExit has no timeout, so the calling thread stays blocked until the
                // installer ends.
                using (Process exeProcess = new Process())
                {
                    exeProcess.StartInfo = startInfo;
                    var started = exeProcess.Start();
                    exeProcess.WaitForExit();
                    int exitCode = exeProcess.ExitCode;
                    // For example, a started installer that exits with code 1 yields false.
                    result = started && (exitCode == 0);
                }
            }
            catch (System.Exception e)
            {
                // The exception is logged and swallowed, so result keeps its last value, false
                // unless the installer already finished.
                Logger.Log(e, "LibraryInstallBroker.InstallLibraryHandler exception");
            }

            Logger.Log(Logger.LogSeverity.Info, 
                "method end");
            return result;
        }
    }
}
