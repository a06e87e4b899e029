using System;
using System.Diagnostics;
using System.Threading;
using ObdeVex.Common.Tools;
using Xunit;

namespace ObdeVex.Shared.Tests
{
    public class SingleGlobalInstanceTests
    {
        private const int TimeoutMs = 200;

        [Fact]
        public void SecondHolderWaitsTimeoutAndRunsCallback_NextTakesLockAfterDispose()
        {
            string guid = Guid.NewGuid().ToString();
            // The first holder must get the free lock at once; its callback runs only on a
            // timeout.
            var first = new SingleGlobalInstance(guid, () => Assert.Fail("the free lock was not taken"), TimeoutMs);

            (bool secondCallbackRan, long secondElapsedMs) = TakeOnOtherThread(guid, TimeoutMs);
            // The third waits while the first disposes: a lock nobody else has open would vanish
            // on Dispose even without being released.
            bool thirdCallbackRan = true;
            var third = new Thread(() => thirdCallbackRan = TakeOnOtherThread(guid, 5000).CallbackRan);
            third.Start();
            // 100 ms gives the third thread time to start waiting before the release.
            Thread.Sleep(100);
            first.Dispose();
            third.Join();

            Assert.True(secondCallbackRan);
            // 20 ms slack allows for timer resolution; the second holder must have waited about
            // the full timeout.
            Assert.True(secondElapsedMs >= TimeoutMs - 20, $"gave up after {secondElapsedMs} ms");
            Assert.False(thirdCallbackRan);
        }

        [Fact]
        public void AbandonedLockCountsAsTaken()
        {
            string guid = Guid.NewGuid().ToString();
            // The thread ends without Dispose, which leaves the lock abandoned.
            var abandoning = new Thread(() => new SingleGlobalInstance(guid, () => { }, TimeoutMs));
            abandoning.Start();
            abandoning.Join();

            (bool callbackRan, _) = TakeOnOtherThread(guid, TimeoutMs);

            // An abandoned lock must be taken by the next holder, not waited out.
            Assert.False(callbackRan);
        }

        // The lock is thread-affine, so each holder takes and releases it on its own thread.
        private static (bool CallbackRan, long ElapsedMs) TakeOnOtherThread(string guid, int timeoutMs)
        {
            bool callbackRan = false;
            long elapsedMs = 0;
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    var watch = Stopwatch.StartNew();
                    // The callback runs if the lock is not taken within timeoutMs; elapsedMs
                    // covers the wait.
                    using (new SingleGlobalInstance(guid, () => callbackRan = true, timeoutMs))
                    {
                        elapsedMs = watch.ElapsedMilliseconds;
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // A holder's exception is rethrown on the test thread, rather than ending the
                // process as an unhandled thread exception.
                throw new Exception("holder failed", error);
            }
            return (callbackRan, elapsedMs);
        }
    }
}
