/*
 * Reads two folder paths from the app settings, asks at the console for a number, and creates a
 * subfolder of that name under the backup path. A Compressor bound to the application path and
 * that subfolder then zips three fixed names, each into its own "<name>.zip". For each name it
 * makes a single-file archive, a whole-folder archive, or prints a notice when nothing exists
 * there. Any exception raised along the way, including a missing setting, reaches Main, which
 * prints its message and exits with code 1.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace BackupFile
{
    class AppConfig
    {
        public string BackupPath { get; }
        public string ApplicationPath { get; }

        public AppConfig()
        {
            BackupPath = System.Configuration.ConfigurationManager.AppSettings["backupPath"];
            ApplicationPath = System.Configuration.ConfigurationManager.AppSettings["applicationPath"];

            // Both settings are required, and an empty or absent value stops construction, so
            // later code never sees a null path.
            if (string.IsNullOrEmpty(BackupPath) || string.IsNullOrEmpty(ApplicationPath))
            {
                throw new Exception("Please set backupPath and applicationPath in the app.config file.");
            }
        }
    }

    class Compressor
    {
        private readonly string _applicationPath;
        private readonly string _destinationFolder;

        public Compressor(string applicationPath, string destinationFolder)
        {
            _applicationPath = applicationPath;
            _destinationFolder = destinationFolder;
        }

        /// <summary>
        /// target is relative to the application path: "e5.exe" reads
        /// &lt;applicationPath&gt;\e5.exe and writes &lt;destination&gt;\e5.exe.zip. A file is
        /// checked before a folder, and a name that is neither only logs.
        /// </summary>
        public void Compress(string target)
        {
            string sourcePath = Path.Combine(_applicationPath, target);
            string destPath = Path.Combine(_destinationFolder, target + ".zip");

            if (File.Exists(sourcePath))
            {
                Console.WriteLine($"Compressing file: {target}");
                // FileMode.Create overwrites an existing archive, so a repeated run replaces it
                // rather than adding to it.
                using (var fs = new FileStream(destPath, FileMode.Create))
                using (var archive = new ZipArchive(fs, ZipArchiveMode.Create))
                {
                    // The entry uses just the file name, so the archive holds one top-level entry.
                    archive.CreateEntryFromFile(sourcePath, Path.GetFileName(sourcePath));
                }
            }
            else if (Directory.Exists(sourcePath))
            {
                Console.WriteLine($"Compressing folder: {target}");
                // Replaces an archive of the same name from an earlier run for this ticket.
                File.Delete(destPath);
                // CreateFromDirectory throws if destPath already exists, so the delete above must
                // come first.
                ZipFile.CreateFromDirectory(sourcePath, destPath);
            }
            else
            {
                Console.WriteLine($"Target does not exist: {target}");
            }
        }
    }

    class BackupManager
    {
        private readonly AppConfig _config;
        private string _ticketNumber;
        private string _folderPath;

        public BackupManager(AppConfig config)
        {
            _config = config;
        }

        public void Run()
        {
            Console.WriteLine($"backupPath: {_config.BackupPath}");
            Console.WriteLine($"applicationPath: {_config.ApplicationPath}");

            Console.WriteLine("What is the ticket number?");
            _ticketNumber = Console.ReadLine();

            // An empty reply combines to the backup path itself, so archives land directly there.
            // A null from ReadLine at end of input makes Combine throw, which Main reports.
            _folderPath = Path.Combine(_config.BackupPath, _ticketNumber);
            if (!Directory.Exists(_folderPath))
            {
                Directory.CreateDirectory(_folderPath);
            }

            // Names are handled in this order, and one that exists nowhere prints a notice without
            // stopping the run.
            var compressor = new Compressor(_config.ApplicationPath, _folderPath);
            compressor.Compress("api-gw");
            compressor.Compress("e5.exe");
            compressor.Compress("nothing");
        }
    }

    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                var config = new AppConfig();
                var backupManager = new BackupManager(config);
                backupManager.Run();
            }
            catch (Exception ex)
            {
                // Only the message is shown, and exit code 1 signals failure to the calling
                // process.
                Console.WriteLine("Error: " + ex.Message);
                Environment.Exit(1);
            }
        }
    }
}
