using System.Runtime.CompilerServices;
using System.Threading;
using Licensing2;

namespace Licensing
{
  internal partial class LicenseStore
  {
    /// <summary>
    /// Stops and clears the three polls, so no listener is notified after this.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void StopAllTimers()
    {
      lock (LicenseKeyProvider.SyncLock)
      {
        if (PrimaryTimer != null)
          ((Timer) PrimaryTimer).Dispose();
        if (SecondaryTimer != null)
          ((Timer) SecondaryTimer).Dispose();
        if (TertiaryTimer != null)
          ((Timer) TertiaryTimer).Dispose();
        PrimaryTimer = null;
        SecondaryTimer = null;
        TertiaryTimer = null;
      }
    }

    /// <summary>
    /// Stops the polls and the provider's sessions.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Shutdown()
    {
      StopAllTimers();
      LicenseKeyProvider.Shutdown(true);
    }
  }
}
