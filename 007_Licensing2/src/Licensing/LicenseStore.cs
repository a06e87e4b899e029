/*
 * Keeps the process-wide license state and runs the license checks. GetLicensedComponent,
 * LoadLicenseFile and ProcessLicenseBytes each call LicenseKeyProvider.ValidateLicense and then
 * ScanTypeAttributes, all while holding LicenseKeyProvider.SyncLock. The three timer pairs share
 * one pattern. If the handler is already set, any running timer is stopped and the handler runs at
 * once. Otherwise a two-second repeating timer is started, and its tick runs the handler once that
 * handler is present. WriteLicenseFiles saves license bytes to the license context and to files
 * whose paths come from a hash.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Environment2;
using Licensing2;
using MetadataHandles;
using NoOps;

namespace Licensing
{
  internal partial class LicenseStore
  {
    /// <summary>
    /// Created once in the static constructor and returned by GetLicensedComponent; this file never
    /// replaces it.
    /// </summary>
    private static LicenseComponents.LicensedComponent licensedComponent;
    /// <summary>
    /// GetLicensedComponent validates only while both this flag and LicenseValid are false; nothing
    /// in this file sets either flag to true.
    /// </summary>
    internal static bool LicenseChecked;
    internal static bool LicenseValid;
    /// <summary>
    /// Each timer is stored as object and cast to Timer before Change is called; null means no
    /// timer is running.
    /// </summary>
    internal static object SecondaryTimer;
    internal static object TertiaryTimer;
    internal static object PrimaryTimer;
    private static ResetHandler secondaryResetHandler;
    private static ResetHandler resetHandler;
    private static ExpiryHandler expiryHandler;
    private static ClearHandler clearHandler;
    private static FlushHandler flushHandler;
    private static ConnectedHandler connectedHandler;
    private static DisconnectedHandler disconnectedHandler;
    internal static bool IsInitialized;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void NotifyConnections(object connectionId)
    {
      // The connected handler runs before the disconnected one, and both get the same id; a
      // non-string connectionId throws InvalidCastException.
      if (connectedHandler != null)
        connectedHandler((string) connectionId);
      if (disconnectedHandler != null)
        disconnectedHandler((string) connectionId);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void StartPrimaryTimer()
    {
      // This lock is shared with LicenseKeyProvider, so starting or stopping a timer cannot
      // interleave with validation or with a tick.
      lock (LicenseKeyProvider.SyncLock)
      {
        if (clearHandler != null || flushHandler != null)
        {
          // Change(-1, -1) stops the timer, and clearing the reference lets a later call start a
          // new one.
          if (PrimaryTimer != null)
          {
            ((Timer) PrimaryTimer).Change(-1, -1);
            PrimaryTimer = null;
          }
          if (clearHandler != null)
            clearHandler();
          if (flushHandler != null)
            flushHandler();
        }
        else if (PrimaryTimer == null)
        {
          // With a due time of 2000 ms and a period of 2000 ms, the timer fires every two seconds
          // until a handler appears.
          PrimaryTimer = new Timer(OnPrimaryTimerTick, null, 2000, 2000);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void OnPrimaryTimerTick(object state)
    {
      lock (LicenseKeyProvider.SyncLock)
      {
        // While no handler is set, the tick returns and the timer keeps firing.
        if (clearHandler == null && flushHandler == null)
          return;
        // A null timer means another path has already stopped it and run the handlers, so they are
        // not run a second time.
        if (PrimaryTimer == null)
          return;
        ((Timer) PrimaryTimer).Change(-1, -1);
        PrimaryTimer = null;
        if (clearHandler != null)
          clearHandler();
        if (flushHandler != null)
          flushHandler();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ScanTypeAttributes()
    {
      // When Checks.XYMghYAFp(88) returns true, the scan and the secondary timer step are both
      // skipped.
      if (Checks.XYMghYAFp(88))
        return;
      if (!IsInitialized)
      {
        // The flag is set before the scan, so a reentrant call from resetHandler or from an
        // invoked method does not run the scan again.
        IsInitialized = true;
        if (resetHandler != null)
          resetHandler();
        string attributeName = Checks.iAUn48U4J(57048);
        string feature = Checks.iAUn48U4J(57128);
        try
        {
          // Scans every type in the assembly that holds the type resolved through HandleResolver.
          Type[] types = Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554449)).Assembly.GetTypes();
          for (int typeIndex = 0; typeIndex < types.Length; typeIndex++)
          {
            object[] attributes = types[typeIndex].GetCustomAttributes(false);
            bool marked = false;
            for (int attributeIndex = 0; attributeIndex < attributes.Length; attributeIndex++)
            {
              // A type matches only when its attribute's full type name equals attributeName and
              // its Feature equals feature. A failed cast is swallowed by the empty catch below.
              if (attributes[attributeIndex].GetType().FullName == attributeName && ((ObfuscationAttribute) attributes[attributeIndex]).Feature == feature)
              {
                marked = true;
                break;
              }
            }
            if (!marked)
              continue;
            // GetMethods returns public methods only. Invoke passes a null target and no
            // arguments, so an instance method or one that takes parameters throws, and the catch
            // then ends the whole scan.
            MethodInfo[] methods = types[typeIndex].GetMethods();
            for (int methodIndex = 0; methodIndex < methods.Length; methodIndex++)
            {
              MethodInfo method = methods[methodIndex];
              object[] methodAttributes = method.GetCustomAttributes(false);
              for (int attributeIndex = 0; attributeIndex < methodAttributes.Length; attributeIndex++)
              {
                // There is no break here, so a method that carries the matching attribute twice is
                // invoked twice.
                if (methodAttributes[attributeIndex].GetType().FullName == attributeName && ((ObfuscationAttribute) methodAttributes[attributeIndex]).Feature == feature)
                  method.Invoke(null, new object[0]);
              }
            }
          }
        }
        catch
        {
        }
      }
      // This step runs on every call, not just the first one.
      lock (LicenseKeyProvider.SyncLock)
      {
        if (secondaryResetHandler != null)
        {
          if (SecondaryTimer != null)
          {
            ((Timer) SecondaryTimer).Change(-1, -1);
            SecondaryTimer = null;
          }
          secondaryResetHandler();
        }
        else if (SecondaryTimer == null)
        {
          SecondaryTimer = new Timer(OnSecondaryTimerTick, null, 2000, 2000);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void OnSecondaryTimerTick(object state)
    {
      lock (LicenseKeyProvider.SyncLock)
      {
        if (secondaryResetHandler == null || SecondaryTimer == null)
          return;
        ((Timer) SecondaryTimer).Change(-1, -1);
        SecondaryTimer = null;
        secondaryResetHandler();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void StartTertiaryTimer()
    {
      lock (LicenseKeyProvider.SyncLock)
      {
        if (expiryHandler != null)
        {
          if (TertiaryTimer != null)
          {
            ((Timer) TertiaryTimer).Change(-1, -1);
            TertiaryTimer = null;
          }
          expiryHandler();
        }
        else if (TertiaryTimer == null)
        {
          TertiaryTimer = new Timer(OnTertiaryTimerTick, null, 2000, 2000);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void OnTertiaryTimerTick(object state)
    {
      lock (LicenseKeyProvider.SyncLock)
      {
        if (expiryHandler == null || TertiaryTimer == null)
          return;
        ((Timer) TertiaryTimer).Change(-1, -1);
        TertiaryTimer = null;
        expiryHandler();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static LicenseComponents.LicensedComponent GetLicensedComponent()
    {
      LicenseComponents.LicensedComponent result;
      lock (LicenseKeyProvider.SyncLock)
      {
        // The first call validates and scans. After that, the same component object is returned
        // under the lock.
        if (!LicenseChecked && !LicenseValid)
        {
          new LicenseKeyProvider().ValidateLicense(LicenseManager.CurrentContext, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554483)), null, true, false, false, false, "", "", null, false, false, false);
          ScanTypeAttributes();
        }
        result = licensedComponent;
      }
      return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SaveLicenseWithKey(object licenseData) => WriteLicenseFiles(LicenseKeyProvider.CpQL8lJCx1(licenseData), licenseData);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SaveLicense(object licenseData) => WriteLicenseFiles(licenseData, null);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void WriteLicenseFiles(object licenseData, object key)
    {
      // When Checks.XYMghYAFp(92) returns true, nothing is written.
      if (Checks.XYMghYAFp(92))
        return;
      try
      {
        LicenseContext context = LicenseManager.CurrentContext;
        // The context stores the bytes as Base64. A non-byte[] argument or a context failure is
        // ignored, and the file writes still go ahead.
        if (context != null)
          context.SetSavedLicenseKey(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)), Convert.ToBase64String((byte[]) licenseData));
      }
      catch
      {
      }
      // One hash feeds the license, key and temp paths alike.
      string hash = LicenseKeyProvider.ComputeHashHex(Checks.iAUn48U4J(47508));
      try
      {
        string licensePath = LicenseKeyProvider.BuildLicensePath(hash);
        LicenseKeyProvider.WriteLicenseFile(licensePath, licenseData);
        if (key != null)
        {
          string keyPath = LicenseKeyProvider.BuildKeyPath(hash);
          // The key file has two lines: the key, then the Base64 of Checks.YFQGhp0xp applied to
          // the license data.
          string[] lines = new string[2];
          lines[0] = (string) key;
          lines[1] = Convert.ToBase64String(Checks.YFQGhp0xp(licenseData));
          File.WriteAllLines(keyPath, lines);
        }
      }
      catch (Exception)
      {
        // If the license file or the key file fails, the license is written to the temp path
        // instead. This also happens when only the key write failed, and failures here are
        // ignored.
        try
        {
          string tempPath = LicenseKeyProvider.BuildTempPath(hash);
          LicenseKeyProvider.WriteLicenseFile(tempPath, licenseData);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Returns null when ResultBuffer is null and throws when it holds something other than a byte
    /// array.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static byte[] GetLicenseData() => (byte[]) LicenseKeyProvider.ResultBuffer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadLicenseFile(object path)
    {
      // An existing file is read and handled as raw bytes. Otherwise the path itself goes to
      // ValidateLicense as a string argument.
      if (File.Exists((string) path))
      {
        ProcessLicenseBytes(File.ReadAllBytes((string) path));
        return;
      }
      lock (LicenseKeyProvider.SyncLock)
      {
        new LicenseKeyProvider().ValidateLicense(LicenseManager.CurrentContext, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554490)), null, true, true, false, false, "", (string) path, null, false, false, false);
        ScanTypeAttributes();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ProcessLicenseBytes(object licenseData)
    {
      lock (LicenseKeyProvider.SyncLock)
      {
        new LicenseKeyProvider().ValidateLicense(LicenseManager.CurrentContext, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554490)), null, true, true, false, false, "", "", (byte[]) licenseData, false, false, false);
        ScanTypeAttributes();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public LicenseStore()
    {
      NoOpHooks.Reset();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static LicenseStore()
    {
      NoOpHooks.Reset();
      // Runs once, before first use, so every field starts out reset: no timers, not initialized,
      // not checked.
      licensedComponent = new LicenseComponents.LicensedComponent();
      LicenseChecked = false;
      LicenseValid = false;
      SecondaryTimer = null;
      TertiaryTimer = null;
      PrimaryTimer = null;
      IsInitialized = false;
    }

    internal delegate void ExpiryHandler();

    public delegate void ConnectedHandler(string connectionID);

    public delegate void FlushHandler();

    internal delegate void ResetHandler();

    public delegate void DisconnectedHandler(string connectionID);

    public delegate void ClearHandler();
  }
}
