using Licensing;
using Licensing2;

namespace LicenseRuntime
{
    /// <summary>
    /// Holds the engine's licence status for the process. Checks record their outcome here and
    /// LicenseAccess reads it back through GetLicenseInfo.
    /// </summary>
    internal class EngineState
    {
        internal static bool IsCheckRequested;
        private static EngineState instance;
        private static LicenseInfo licenseInfo = new LicenseInfo();
        private StorageModels.StorageKind storageKind;
        private byte[] licenseData = new byte[0];

        internal static EngineState GetInstance()
        {
            lock (LicenseHelper.SyncLock)
            {
                if (instance == null)
                {
                    instance = new EngineState();
                }
                return instance;
            }
        }

        internal static LicenseInfo GetLicenseInfo()
        {
            return licenseInfo;
        }

        /// <summary>
        /// A finished check makes the recorded status the one reported.
        /// </summary>
        internal static void Complete()
        {
            licenseInfo.isReady = true;
        }

        /// <summary>
        /// Stops the heartbeat after a failed or denied check.
        /// </summary>
        internal static void Cleanup()
        {
            if (LicenseHelper.HeartbeatSession.ActiveTimer != null)
            {
                ((LicenseHelper.HeartbeatSession)LicenseHelper.HeartbeatSession.ActiveTimer).StopTimer();
            }
        }

        internal static void Shutdown()
        {
            Cleanup();
            LicenseHelper.ClientRegistry.NotifyAll(true);
        }

        internal void SetStatus(LicenseEvents.LicenseStatus status)
        {
            licenseInfo.currentStatus = status == LicenseEvents.LicenseStatus.Denied ? LicenseStatus.Blocked : status == LicenseEvents.LicenseStatus.Failed ? LicenseStatus.Unlicensed : LicenseStatus.Expired;
        }

        internal StorageModels.StorageKind GetStorageKind()
        {
            return storageKind;
        }

        internal byte[] GetLicenseData()
        {
            return licenseData;
        }

        // Where the licence data is stored on disk or in an assembly, and what the sections
        // record, is named only by hidden data; these fail rather than guess.
        internal void SaveToDisk(byte[] data) { throw new System.NotSupportedException(); }

        internal void SaveToAssembly(byte[] data) { throw new System.NotSupportedException(); }

        internal void BeginSection(LicenseModels.LicenseStatus section) { throw new System.NotSupportedException(); }

        internal void CheckSection(LicenseModels.LicenseStatus section) { throw new System.NotSupportedException(); }

        internal void EndSection(LicenseModels.LicenseStatus section) { throw new System.NotSupportedException(); }
    }
}
