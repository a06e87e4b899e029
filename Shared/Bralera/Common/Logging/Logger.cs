using System;
using System.IO;

namespace Bralera.Common.Logging
{
    /// <summary>
    /// Appends log lines to Log.txt in a folder under the user's local application data folder.
    /// </summary>
    public class Logger : ILogger
    {
        private const string FileName = "Log.txt";

        // One lock for all instances: several loggers may share a file.
        private static readonly object fileLock = new object();

        private readonly string folder;
        private readonly string path;

        /// <summary>
        /// The name is the folder under local application data; backslashes separate its parts,
        /// e.g. @"Software\ObdeVex".
        /// </summary>
        public Logger(string name)
        {
            // DoNotVerify: on Unix a folder that does not exist yet would be answered as "".
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            folder = Path.Combine(localAppData, name.Replace('\\', Path.DirectorySeparatorChar));
            path = Path.Combine(folder, FileName);
        }

        public void Log(LogType type, string message)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{Environment.NewLine}";
            lock (fileLock)
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(path, line);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // Logging must not bring the program down (it runs in the unhandled-exception
                    // handler too); a line that cannot be written is lost.
                }
            }
        }
    }
}
