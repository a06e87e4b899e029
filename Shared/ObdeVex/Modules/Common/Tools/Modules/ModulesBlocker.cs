using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace ObdeVex.Modules.Common.Tools.Modules
{
    /// <summary>
    /// Lets one ObdeVex module run at a time: the running one keeps a named pipe server open.
    /// </summary>
    public static class ModulesBlocker
    {
        private const string PipeName = "ObdeVex.Modules.Blocker";

        // How long to try reaching another module's server before concluding none runs.
        private const int ConnectTimeoutMs = 100;

        /// <summary>
        /// Starts this module's pipe server and answers true, or answers false when another module's
        /// server already runs. The server listens in the background for the life of the process.
        /// </summary>
        public static bool RunPipeServerIfAppIsAllowToRun()
        {
            // On Unix a new server replaces another process's socket file instead of failing, so
            // another process's server is found by connecting to it first.
            if (IsServerRunning())
            {
                return false;
            }

            NamedPipeServerStream server;
            try
            {
                server = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // The only instance allowed is already open.
                return false;
            }

            new Thread(() => Listen(server)) { IsBackground = true, Name = nameof(ModulesBlocker) }.Start();
            return true;
        }

        private static bool IsServerRunning()
        {
            using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
            {
                try
                {
                    client.Connect(ConnectTimeoutMs);
                    return true;
                }
                catch (TimeoutException)
                {
                    return false;
                }
            }
        }

        private static void Listen(NamedPipeServerStream server)
        {
            while (true)
            {
                try
                {
                    server.WaitForConnection();
                    server.Disconnect();
                }
                catch (IOException)
                {
                    // On Windows a client that left before it was accepted leaves the pipe unusable:
                    // open it anew.
                    server.Dispose();
                    server = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1);
                }
            }
        }
    }
}
