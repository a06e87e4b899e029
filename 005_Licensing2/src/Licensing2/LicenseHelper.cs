/*
 * Implements a LicenseProvider that answers the component model's license requests by running
 * CheckLicense, either inline or on a BackgroundWorker. It also provides a start-up check and a
 * message formatter. GetLicense records the request in EngineState and uses IsValidating to block
 * re-entry, so a call made while a check is in progress gets a PendingLicense instead of starting
 * a second check. SyncLock serializes the background check, its completion handler and
 * ValidateAtStartup. Each path that runs a check to the end finishes by calling
 * EngineState.Complete.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Licensing2
{
	[global::System.ComponentModel.DesignTimeVisible(false)]
	internal partial class LicenseHelper : LicenseProvider
	{
		private const int ValidationKey = 1718264361;

		private const double ScaleFactorLow = 4.656612873077393E-10;

		private const double ScaleFactorHigh = 2.3283064365386963E-10;

		private const uint InitialSeedB = 842502087u;

		private const uint InitialSeedC = 3579807591u;

		private const uint InitialSeedD = 273326509u;

		private const uint FlagBit30 = 1073741824u;

		private const uint FlagSignBit = 2147483648u;

		private const uint StateReady = 1u;

		private const uint StateBusy = 2u;

		private const uint StateOne = 1u;

		private const uint StateTwo = 2u;

		private const uint StateThree = 3u;

		private const uint StateFour = 4u;

		/// <summary>
		/// Shared monitor for OnValidateWork, OnValidateCompleted and ValidateAtStartup, so a
		/// background check, its completion and the start-up check run one at a time.
		/// </summary>
		internal static object SyncLock;

		internal static object ValidationLock;

		private static object ProviderCache;

		private static object ContextCache;

		/// <summary>
		/// Re-entry guard that GetLicense sets before any check starts. While it is true, every
		/// further GetLicense call returns a PendingLicense at once. Only the inline path clears it
		/// again.
		/// </summary>
		private static bool IsValidating;

		/// <summary>
		/// Set only by ValidateAtStartup after its check returns. Once it is true, later start-up
		/// calls return immediately without taking SyncLock.
		/// </summary>
		private static bool IsInitialized;

		internal static object EmptyBytes;

		private uint SeedA;

		private uint SeedB;

		private uint SeedC;

		private uint SeedD;

		private uint SeedE;

		internal static object KeyMaterial;

		internal static object KeyBlockA;

		internal static object KeyPrefix;

		internal static object ProductVersion;

		private static object ExpiryMarker;

		private static DateTime LastCheckTime;

		private static object ChallengeBytes;

		private static bool HasChallenge;

		private static object UserNameText;

		private static object MachineNameText;

		private static object PathText;

		private static object VersionText;

		private static bool IsTrialBlocked;

		private static bool IsFirstRun;

		private static object RuntimeSyncObject;

		private static bool IsDataLoaded;

		internal static bool IsCacheValid;

		internal static int CacheIndex;

		internal static object CachedLicense;

		private static object PendingSource;

		internal static object LastKey;

		internal static object LastValue;

		private static object ProfileText;

		private static bool IsRegistered;

		private static object RegistryKeyText;

		private static bool IsRevoked;

		private static object HostNameText;

		private static bool IsHostNameSet;

		private static object AddressText;

		private static bool IsAddressKnown;

		private static object ProviderTable;

		private static object ProviderNameText;

		private static bool IsProviderSet;

		private static object ContextNameText;

		private static bool IsContextSet;

		private static object ScopeText;

		private static bool IsScopeSet;

		private static object ScopeTable;

		private static object ScopeNameText;

		private static bool IsScopeNameSet;

		private static object SourceText;

		private static bool IsSourceSet;

		[DllImport("user32.dll", EntryPoint = "EnableWindow")]
		internal static extern bool EnableWindow(IntPtr windowHandle, bool enable);

		[DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		public static extern uint GetModuleFileName([In] IntPtr module, [Out] StringBuilder fileName, [In][MarshalAs(UnmanagedType.U4)] int size);

		[DllImport("kernel32.dll", EntryPoint = "TerminateProcess", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool TerminateProcess(IntPtr process, int exitCode);

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess", CharSet = CharSet.Ansi, SetLastError = true)]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32", EntryPoint = "GetFileSize", SetLastError = true)]
		private static extern uint GetFileSize(uint file, IntPtr fileSizeHigh);

		[DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
		private static extern uint ReadFile(uint file, byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped);

		[DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
		private static extern uint CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", EntryPoint = "CreateFile")]
		private static extern IntPtr CreateFileHandle(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
		private static extern bool WriteFile(uint file, byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped);

		[DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		private static extern bool CloseHandle(uint handle);

		[DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
		internal static extern int GetAdaptersInfo(IntPtr adapterInfo, ref long bufferLength);

		[MethodImpl(MethodImplOptions.NoInlining)]
		static LicenseHelper()
		{
			SyncLock = new object();
			ValidationLock = new object();
			ProviderCache = new SortedList();
			ContextCache = new SortedList();
			IsValidating = false;
			IsInitialized = false;
			EmptyBytes = new byte[0];
			// placeholder key material
			KeyMaterial = new byte[32];
			// placeholder key material
			KeyBlockA = new byte[16];
			KeyPrefix = "";
			ProductVersion = "";
			ChallengeBytes = new byte[0];
			HasChallenge = false;
			UserNameText = string.Empty;
			MachineNameText = string.Empty;
			PathText = string.Empty;
			VersionText = string.Empty;
			IsTrialBlocked = false;
			IsFirstRun = false;
			RuntimeSyncObject = new object();
			IsDataLoaded = false;
			IsCacheValid = false;
			// -1 marks that no cache entry has been chosen yet, because 0 would be a valid index.
			CacheIndex = -1;
			CachedLicense = null;
			PendingSource = null;
			LastKey = "";
			LastValue = "";
			ProfileText = "";
			IsRegistered = false;
			RegistryKeyText = "";
			IsRevoked = false;
			HostNameText = "";
			IsHostNameSet = false;
			AddressText = "";
			IsAddressKnown = false;
			ProviderTable = new Hashtable();
			ProviderNameText = "";
			IsProviderSet = false;
			ContextNameText = "";
			IsContextSet = false;
			ScopeText = "";
			IsScopeSet = false;
			ScopeTable = new Hashtable();
			ScopeNameText = "";
			IsScopeNameSet = false;
			SourceText = "";
			IsSourceSet = false;
		}

		/// <summary>
		/// Returns the same number as the ValidationKey constant. GetLicense compares this result
		/// with the literal 1718264361 and starts a background check only when the two differ.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetValidationKey()
		{
			return 1718264361;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnValidateWork(object sender, DoWorkEventArgs e)
		{
			// The order of this array must match the one GetLicense builds: context, type,
			// instance, then the bool. The casts fail if a slot moves or the last slot is not a
			// bool.
			object[] array = (object[])e.Argument;
			LicenseContext licenseContext = array[0] as LicenseContext;
			Type type = array[1] as Type;
			object instance = array[2];
			bool allowExceptions = (bool)array[3];
			bool lockTaken = false;
			object obj = default(object);
			try
			{
				// Monitor.Enter sets lockTaken only once the lock is actually held, so the finally
				// block releases SyncLock only if it was acquired. The same pattern is repeated in
				// the other two locked methods.
				Monitor.Enter(obj = SyncLock, ref lockTaken);
				// The result goes back through e.Result to the completion handler. The check runs
				// under the same SyncLock that ValidateAtStartup uses, so the two never overlap.
				e.Result = CheckLicense(licenseContext, type, instance, allowExceptions, false, false, false, "", "", null, false, false, false);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnValidateCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bool lockTaken = false;
			object obj = default(object);
			try
			{
				// Completing the engine state takes SyncLock as well, so it cannot interleave with a
				// check still running on another thread.
				Monitor.Enter(obj = SyncLock, ref lockTaken);
				LicenseRuntime.EngineState.Complete();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			// Recorded before the re-entry test, so a nested or repeated call still marks a check
			// as requested even though it returns a PendingLicense.
			LicenseRuntime.EngineState.IsCheckRequested = true;
			if (IsValidating)
			{
				return new PendingLicense(this, "");
			}
			IsValidating = true;
			bool flag = true;
			// A null context counts as run time. Only LicenseUsageMode.Designtime clears the flag,
			// so design-time requests always take the inline path below.
			if (context != null && context.UsageMode == LicenseUsageMode.Designtime)
			{
				flag = false;
			}
			// Both conditions must hold for the background path. A design-time request, or a key
			// equal to the literal, goes straight to the inline check.
			if (GetValidationKey() != 1718264361 && flag)
			{
				BackgroundWorker backgroundWorker = new BackgroundWorker();
				backgroundWorker.DoWork += OnValidateWork;
				backgroundWorker.RunWorkerCompleted += OnValidateCompleted;
				// The four-slot array is the only way the arguments reach OnValidateWork. The
				// caller gets a PendingLicense right away, while the real result is produced later
				// on the worker thread.
				backgroundWorker.RunWorkerAsync(new object[4] { context, type, instance, allowExceptions });
				return new PendingLicense(this, "");
			}
			// The inline check uses the same fixed trailing arguments as the background one. If
			// CheckLicense throws, the two lines after it are skipped, so IsValidating stays true
			// and Complete is not called.
			License result = CheckLicense(context, type, instance, allowExceptions, false, false, false, "", "", null, false, false, false);
			IsValidating = false;
			LicenseRuntime.EngineState.Complete();
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ValidateAtStartup()
		{
			// The flag is set only once the check has run without throwing, so a start-up check
			// that fails is tried again by the next call.
			if (IsInitialized)
			{
				return;
			}
			bool lockTaken = false;
			object obj = default(object);
			try
			{
				Monitor.Enter(obj = SyncLock, ref lockTaken);
				// CheckLicense is an instance method, so a fresh LicenseHelper is created just for
				// this call. It gets a null context, the boxed value true as the instance, and a
				// type resolved from a handle. A throw here skips both the flag and Complete, and
				// the finally block still releases SyncLock.
				new LicenseHelper().CheckLicense(null, Type.GetTypeFromHandle(Runtime.Handles.HandleResolver.GetTypeHandle(33554449)), true, true, false, false, false, "", "", null, false, false, false);
				IsInitialized = true;
				LicenseRuntime.EngineState.Complete();
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(obj);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string FormatLicenseMessage(object detail)
		{
			// The directory is looked up for LicenseManager.CurrentContext at the time of the
			// call, not for any context that was passed to GetLicense.
			string text = GetApplicationDirectory(LicenseManager.CurrentContext);
			// The first resource string is the format and receives two values: the directory, and
			// the name of a resolved type's assembly joined by a second resource string to detail.
			// A detail that is not a string throws InvalidCastException, while a null detail adds
			// nothing to the text.
			return string.Format(App.Hashing.CryptoHelper.LoadResourceString(46648), text, Type.GetTypeFromHandle(Runtime.Handles.HandleResolver.GetTypeHandle(33554442)).Assembly.GetName().Name + App.Hashing.CryptoHelper.LoadResourceString(46674) + (string)detail);
		}
	}
}
