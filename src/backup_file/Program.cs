/*
 * Builds one zip archive per run from entries listed in a configuration section. Main reads the
 * backup and application paths from the "settings" section and name-to-path pairs from
 * "SourceFiles". It then asks for a number and creates a folder of that name under the backup
 * path. CompressFolder opens "artefacts-<number>-<yyyyMMdd>.zip" in that folder and adds each
 * listed path found under the application path. A folder's top-level files go under a directory
 * named after the key, and a single file goes at the archive root. The static ticketNumber and
 * date fields form the archive name, so ticketNumber must be set before CompressFolder runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.IO.Compression;
using System.IO;
using Docker.DotNet;

namespace backup_file
{
    class Program
    {
        /// <summary>
        /// Read once when the type initialises, so the archive name carries the day the program
        /// started, not the day compression ends.
        /// </summary>
        public static readonly DateTime datetoday = DateTime.Now;
        public static readonly string todayDateInline = datetoday.ToString("yyyyMMdd");
        private static string ticketNumber;
        public static string FolderPath;

        private static void CompressFolder(string sourceFolder, string destinationFolder, Dictionary<string, string> sourceTargets)  //Compress the files in the source folder to the destination folder
        {
            // With the number 42 typed at the prompt, the archive is artefacts-42-<yyyyMMdd>.zip
            // inside destinationFolder.
            string zipFilePath = Path.Combine(destinationFolder, "artefacts-" + ticketNumber + "-" + todayDateInline + ".zip");
            // Update mode opens an existing archive or creates a new one, so a second run on the
            // same day with the same number adds to the earlier archive. Re-adding a name gives a
            // second entry with that name rather than replacing the first.
            using (ZipArchive archive = ZipFile.Open(zipFilePath, ZipArchiveMode.Update))
            {
                // sourceTargets is null when the SourceFiles section is absent, and iterating it
                // then throws a NullReferenceException.
                foreach (var item in sourceTargets)
                {
                    string source = Path.Combine(sourceFolder, item.Value);
                    // Path.Exists is true for both files and folders, and a missing path only
                    // prints an error before the loop moves on.
                    if (Path.Exists(source))
                    {
                        Console.WriteLine("==================================================");
                        Console.WriteLine("Compression of " + source + " to " + zipFilePath);
                        if (Directory.Exists(source)) //if the source is a folder we use get file then compress each file independetly
                        {
                            Console.WriteLine("This is a folder");
                            try
                            {
                                DirectoryInfo folderInfo = new DirectoryInfo(source);
                                // GetFiles("*") returns only the folder's top level, so subfolders
                                // are not archived. Key "api" with file a.dll becomes entry
                                // "api/a.dll".
                                foreach (FileInfo file in folderInfo.GetFiles("*"))
                                    archive.CreateEntryFromFile(file.FullName, item.Key + "/" + file.Name);
                            }
                            catch (Exception ex)
                            {
                                // A failure part way through keeps the entries already added from
                                // this folder and continues with the next item.
                                Console.WriteLine("Compression not possible for " + item.Key);
                                Console.WriteLine(ex.Message);
                            }
                        }
                        else //if it's a file we get will compress it
                        {
                            Console.WriteLine("This is a file");
                            FileInfo file = new FileInfo(source);
                            try
                            {
                                // A single file is stored at the archive root under its own name,
                                // and the key is used only in the error message.
                                archive.CreateEntryFromFile(file.FullName, file.Name);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Compression not possible for " + item.Key);
                                Console.WriteLine(ex.Message);
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("=================   ERROR  =========================");
                        Console.WriteLine(item.Value + " doesn't exist");
                    }
                }
            }
        }

        private static void dockerConnection()
        {
            var dockerClient = new DockerClientConfiguration(new Uri("unix:///var/run/docker.sock")).CreateClient();
        }

        static void Main(string[] args)
        {

            //Get values from configuration file
            var settings = ConfigurationManager.GetSection("settings") as System.Collections.Specialized.NameValueCollection;
            var backupPath = settings?["backupPath"];
            var appPath = settings?["applicationPath"];
            var SourceFiles = ConfigurationManager.GetSection("SourceFiles") as System.Collections.Specialized.NameValueCollection;
            // Keys become directory names inside the archive, and values are paths relative to
            // applicationPath.
            Dictionary<string, string> sourceTargets = SourceFiles?.AllKeys.ToDictionary(k => k, k => SourceFiles[k]);
            // settings?[...] yields null when the section is missing, so that case also ends here
            // with exit code 1.
            if (string.IsNullOrEmpty(backupPath) || string.IsNullOrEmpty(appPath))
            {
                Console.WriteLine("The required variables are not set, please set backupPath and applicationPath in the app.config file ");
                Environment.Exit(1);
            }
            Console.WriteLine("backupPath: " + backupPath);
            Console.WriteLine("application_path: " + appPath);
            Console.WriteLine("What is the ticket number ?");
            ticketNumber = Console.ReadLine();


            // An empty reply combines to backupPath itself, so the archive is written directly
            // there.
            FolderPath = Path.Combine(backupPath, ticketNumber);
            Console.WriteLine("Backup destination: " + FolderPath);
            if (!Directory.Exists(FolderPath)) //Create the ticket's folder on the backup drive
            {
                Directory.CreateDirectory(FolderPath);
            }

            CompressFolder(appPath, FolderPath, sourceTargets);  //Main Execution from the configuration files

            Console.WriteLine("==================================================");
            Console.WriteLine("Copy done");
            Console.WriteLine("==================================================");
            // Blocks until a line is entered, so the console output stays visible before the
            // program exits.
            Console.ReadLine();
        }
    }
}
