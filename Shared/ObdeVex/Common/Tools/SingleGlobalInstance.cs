using System;
using System.Threading;

namespace ObdeVex.Common.Tools
{
    /// <summary>
    /// A machine-wide lock named after a Guid, held until Dispose; when another holder keeps it past
    /// the timeout, the given callback runs.
    /// </summary>
    public class SingleGlobalInstance : IDisposable
    {
        private readonly Mutex mutex;
        private bool hasHandle;

        /// <summary>
        /// Waits up to timeoutMs for the lock; runs onTaken when it is not obtained.
        /// </summary>
        public SingleGlobalInstance(string guid, Action onTaken, int timeoutMs)
        {
            mutex = new Mutex(false, $@"Global\{{{guid}}}");
            try
            {
                hasHandle = mutex.WaitOne(timeoutMs, false);
            }
            catch (AbandonedMutexException)
            {
                // The previous holder ended without releasing it; the lock is ours now.
                hasHandle = true;
            }

            if (!hasHandle)
            {
                onTaken();
            }
        }

        /// <summary>
        /// Releases the lock if it was taken. Must run on the thread that took it.
        /// </summary>
        public void Dispose()
        {
            if (hasHandle)
            {
                mutex.ReleaseMutex();
                hasHandle = false;
            }
            mutex.Dispose();
        }
    }
}
