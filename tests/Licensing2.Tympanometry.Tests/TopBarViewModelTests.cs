using System;
using System.IO;
using System.Threading;
using App.Toolbar;
using Xunit;

namespace Licensing2.Tympanometry.Tests
{
    public class TopBarViewModelTests
    {
        [Fact]
        public void F1InputCommand_OpensManualBesideProgram()
        {
            // A stand-in default viewer on PATH records the file it is asked to open.
            string folder = Directory.CreateTempSubdirectory().FullName;
            string record = Path.Combine(folder, "opened.txt");
            string viewer = Path.Combine(folder, "xdg-open");
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$1\" > \"" + record + "\"\n");
            File.SetUnixFileMode(viewer, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            // Prepending the folder makes this script shadow any xdg-open already on PATH.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                new TopBarViewModel().F1InputCommand.Execute(null);
            }
            finally
            {
                // Restored even if Execute throws, so later tests see the original PATH.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // The viewer is a separate process, so the record may appear late; this waits up to
            // 100 × 50 ms = 5 s.
            for (int i = 0; i < 100 && !File.Exists(record); i++)
                Thread.Sleep(50);
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Manual.pdf"), File.ReadAllText(record).Trim());
        }
    }
}
