/*
 * These tests run the BackupFile program, whose config carries only backupPath and applicationPath
 * in appSettings, with its targets fixed inside the program. Each existing target lands in
 * <backup>/<ticket>/<target name>.zip, and the tests read those archives back through
 * ProgramRun.Entries.
 */
using System.IO;
using Xunit;

namespace BackupTests
{
    /// <summary>The BackupFile program: each fixed target into an archive of its own.</summary>
    public class BackupManagerTests
    {
        /// <summary>
        /// No target list is written here, so every target the tests expect comes from the program
        /// itself.
        /// </summary>
        static string Config(string backupPath, string applicationPath)
        {
            return $"<configuration><appSettings><add key=\"backupPath\" value=\"{backupPath}\" />"
                + $"<add key=\"applicationPath\" value=\"{applicationPath}\" /></appSettings></configuration>";
        }

        [Fact]
        public void ZipsEachFixedTargetIntoAnArchiveOfItsOwn()
        {
            using (var run = new ProgramRun())
            {
                Directory.CreateDirectory(Path.Combine(run.AppPath, "api-gw", "sub"));
                File.WriteAllText(Path.Combine(run.AppPath, "api-gw", "a.dll"), "a");
                File.WriteAllText(Path.Combine(run.AppPath, "api-gw", "sub", "c.txt"), "c");
                File.WriteAllText(Path.Combine(run.AppPath, "e5.exe"), "e5");

                // Only api-gw and e5.exe are created, so the program's own target named nothing is
                // expected to be reported as missing.
                var (output, exitCode) = run.Run("BackupFile", Config(run.BackupPath, run.AppPath), "5678");

                Assert.Equal(0, exitCode);
                Assert.Contains("Target does not exist: nothing", output);
                string ticketFolder = Path.Combine(run.BackupPath, "5678");
                // Unlike backup_file, entries here are relative to the target directory, with no
                // api-gw/ prefix, and subfolders are included, as sub/c.txt shows.
                Assert.Equal(new[] { "a.dll", "sub/c.txt" }, ProgramRun.Entries(Path.Combine(ticketFolder, "api-gw.zip")));
                // A single-file target gets an archive named after the file plus .zip, holding
                // just that file.
                Assert.Equal(new[] { "e5.exe" }, ProgramRun.Entries(Path.Combine(ticketFolder, "e5.exe.zip")));
            }
        }

        [Fact]
        public void ASecondRunForTheSameTicketReplacesTheArchives()
        {
            using (var run = new ProgramRun())
            {
                Directory.CreateDirectory(Path.Combine(run.AppPath, "api-gw"));
                File.WriteAllText(Path.Combine(run.AppPath, "api-gw", "a.dll"), "a");
                File.WriteAllText(Path.Combine(run.AppPath, "e5.exe"), "e5");
                run.Run("BackupFile", Config(run.BackupPath, run.AppPath), "5678");
                // b.dll is added only after the first run, so it can appear only in an archive
                // written by the second run.
                File.WriteAllText(Path.Combine(run.AppPath, "api-gw", "b.dll"), "b");

                var (output, exitCode) = run.Run("BackupFile", Config(run.BackupPath, run.AppPath), "5678");

                Assert.Equal(0, exitCode);
                Assert.Contains("Compressing file: e5.exe", output);
                // Exactly a.dll and b.dll shows the second run rebuilt api-gw.zip from the current
                // folder instead of failing on the existing file.
                Assert.Equal(new[] { "a.dll", "b.dll" }, ProgramRun.Entries(Path.Combine(run.BackupPath, "5678", "api-gw.zip")));
            }
        }

        [Fact]
        public void ABlankApplicationPathEndsWithExitCode1()
        {
            using (var run = new ProgramRun())
            {
                // The blank applicationPath alone is enough to end the run with exit code 1.
                var (output, exitCode) = run.Run("BackupFile", Config(run.BackupPath, ""), "5678");

                Assert.Equal(1, exitCode);
                Assert.Contains("Error: Please set backupPath and applicationPath in the app.config file.", output);
            }
        }
    }
}
