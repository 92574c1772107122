/*
 * These tests run the backup_file program through ProgramRun, which writes a config with a
 * settings section (backupPath, applicationPath) and a SourceFiles section of targets, then feeds
 * the ticket on standard input. Each test checks the exit code, the printed output and the sorted
 * entry names of the archive.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace BackupTests
{
    /// <summary>The backup_file program: every SourceFiles target into one dated archive per ticket.</summary>
    public class BackupFileProgramTests
    {
        static string Config(string backupPath, string applicationPath, params (string Key, string Value)[] targets)
        {
            // Each tuple becomes one add element, so ("e5", "e5.exe") yields <add key="e5"
            // value="e5.exe" />; passing no targets leaves SourceFiles empty.
            string sources = string.Concat(targets.Select(t => $"<add key=\"{t.Key}\" value=\"{t.Value}\" />"));
            return "<configuration><configSections>"
                + "<section name=\"settings\" type=\"System.Configuration.NameValueSectionHandler\" />"
                + "<section name=\"SourceFiles\" type=\"System.Configuration.NameValueSectionHandler\" />"
                + $"</configSections><settings><add key=\"backupPath\" value=\"{backupPath}\" />"
                + $"<add key=\"applicationPath\" value=\"{applicationPath}\" /></settings>"
                + $"<SourceFiles>{sources}</SourceFiles></configuration>";
        }

        static string Archive(ProgramRun run, string ticket)
        {
            // The date comes from the clock at assertion time, so ticket 1234 maps to
            // <backup>/1234/artefacts-1234-<today as yyyyMMdd>.zip.
            return Path.Combine(run.BackupPath, ticket, "artefacts-" + ticket + "-" + DateTime.Now.ToString("yyyyMMdd") + ".zip");
        }

        [Fact]
        public void ZipsEachTargetIntoTheTicketsDatedArchive()
        {
            using (var run = new ProgramRun())
            {
                Directory.CreateDirectory(Path.Combine(run.AppPath, "api-gw", "sub"));
                File.WriteAllText(Path.Combine(run.AppPath, "api-gw", "a.dll"), "a");
                File.WriteAllText(Path.Combine(run.AppPath, "api-gw", "b.json"), "b");
                File.WriteAllText(Path.Combine(run.AppPath, "api-gw", "sub", "c.txt"), "c");
                File.WriteAllText(Path.Combine(run.AppPath, "e5.exe"), "e5");

                // The three targets are a directory, a path that was never created, and a single
                // file, so one run covers all three cases.
                var (output, exitCode) = run.Run("backup_file", Config(run.BackupPath, run.AppPath, ("api-gw", "api-gw"), ("gone", "gone.log"), ("e5", "e5.exe")), "1234");

                Assert.Equal(0, exitCode);
                // A missing target is only reported; the run still exits with 0.
                Assert.Contains("gone.log doesn't exist", output);
                // Entries from the directory keep the api-gw/ prefix, and sub/c.txt is absent, so
                // only the directory's top-level files go in.
                Assert.Equal(new[] { "api-gw/a.dll", "api-gw/b.json", "e5.exe" }, ProgramRun.Entries(Archive(run, "1234")));
            }
        }

        [Fact]
        public void ASecondRunOnTheSameDayAddsToTheSameArchive()
        {
            using (var run = new ProgramRun())
            {
                Directory.CreateDirectory(run.AppPath);
                File.WriteAllText(Path.Combine(run.AppPath, "first.log"), "1");
                File.WriteAllText(Path.Combine(run.AppPath, "second.log"), "2");

                run.Run("backup_file", Config(run.BackupPath, run.AppPath, ("first", "first.log")), "77");
                // The second run uses the same ticket on the same day, so it resolves to the same
                // archive path as the first.
                run.Run("backup_file", Config(run.BackupPath, run.AppPath, ("second", "second.log")), "77");

                // Both entries present means the second run added to the existing archive rather
                // than replacing it.
                Assert.Equal(new[] { "first.log", "second.log" }, ProgramRun.Entries(Archive(run, "77")));
            }
        }

        [Fact]
        public void ABlankBackupPathEndsWithExitCode1()
        {
            using (var run = new ProgramRun())
            {
                // The blank value reaches the program because Config inserts backupPath as given.
                var (output, exitCode) = run.Run("backup_file", Config("", run.AppPath, ("e5", "e5.exe")), "1234");

                Assert.Equal(1, exitCode);
                Assert.Contains("The required variables are not set", output);
            }
        }
    }
}
