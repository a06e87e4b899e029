using System;
using System.Diagnostics;
using System.IO;

namespace ObdeVex.Modules.Common.Tools
{
    /// <summary>
    /// Helpers shared by the ObdeVex client apps.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// File name of the product manual, shipped in the program's folder.
        /// </summary>
        public const string ManualFileName = "Manual.pdf";

        /// <summary>
        /// Opens the product manual beside the program with the system's default viewer.
        /// </summary>
        public static void OpenManual()
        {
            Process.Start(new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, ManualFileName)) { UseShellExecute = true });
        }
    }
}
