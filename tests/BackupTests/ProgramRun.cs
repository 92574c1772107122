using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace BackupTests
{
    /// <summary>
    /// Runs a built program as its users do: from a temporary copy of its build output, with a config
    /// that the test writes beside it and the ticket number on standard input.
    /// </summary>
    class ProgramRun : IDisposable
    {
        public string Root { get; } = Directory.CreateTempSubdirectory("backup-tests-").FullName;
        public string AppPath => Path.Combine(Root, "app");
        public string BackupPath => Path.Combine(Root, "backup");

        public (string Output, int ExitCode) Run(string project, string config, string ticket)
        {
            // This assembly is built to tests/BackupTests/bin/<Configuration>/<framework>/, and each
            // program to the same place under src/<project>/.
            string buildOutput = AppContext.BaseDirectory.Replace(Path.Combine("tests", "BackupTests"), Path.Combine("src", project));
            string bin = Directory.CreateDirectory(Path.Combine(Root, "bin-" + project)).FullName;
            foreach (string file in Directory.GetFiles(buildOutput))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            }
            File.WriteAllText(Path.Combine(bin, project + ".dll.config"), config);

            var start = new ProcessStartInfo("dotnet", Path.Combine(bin, project + ".dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Root,
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.WriteLine(ticket);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (output, process.ExitCode);
            }
        }

        public static string[] Entries(string zipPath)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                return archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
