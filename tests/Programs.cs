using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    internal static class Programs
    {
        /// <summary>
        /// A running process of the given name (a copy of sleep): Mono names a process after its
        /// binary, so a program run by mono would be named "mono-sgen".
        /// </summary>
        public static Process StartNamed(string name)
        {
            var folder = Path.Combine(Path.GetTempPath(), "aicm-process-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.Copy("/bin/sleep", path);
            return Process.Start(new ProcessStartInfo(path, "300") { UseShellExecute = false });
        }

        /// <summary>
        /// Compiles an installer program that records its arguments in a file beside itself,
        /// named after it with ".args" added.
        /// </summary>
        public static string BuildInstaller()
        {
            return BuildProgram("System.IO.File.WriteAllText(System.Reflection.Assembly.GetExecutingAssembly().Location + \".args\", string.Join(\" \", args));");
        }

        /// <summary>
        /// Compiles a program.exe whose Main runs the given statements.
        /// </summary>
        public static string BuildProgram(string statements)
        {
            const string name = "program";
            var folder = Path.Combine(Path.GetTempPath(), "aicm-program-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var source = Path.Combine(folder, name + ".cs");
            var program = Path.Combine(folder, name + ".exe");
            File.WriteAllText(source, "class Program { static void Main(string[] args) { " + statements + " } }");
            using (var mcs = Process.Start(new ProcessStartInfo("mcs", "-out:\"" + program + "\" \"" + source + "\"") { UseShellExecute = false }))
            {
                mcs.WaitForExit();
            }
            return program;
        }
    }
}
