/*
 * Supplies licences through the .NET LicenseProvider model by routing each request to
 * ValidateLicense and then calling Licensing.LicenseStore.ScanTypeAttributes. The static fields
 * are process-wide state, created once by the static constructor; the validation calls in the
 * shown code run under SyncLock. GetLicense uses isLicenseInProgress to hand concurrent or nested
 * callers a placeholder ProtectedLicense. Outside the design-time path, when the GetMagicValue
 * comparison differs, it queues the check on a BackgroundWorker; otherwise it runs the check
 * inline. EnsureInitialized performs a single validation per process. The helper methods build
 * file paths from the assembly name and hash text to a hex string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MetadataHandles;

namespace Licensing2
{
	[DesignTimeVisible(false)]
	internal partial class LicenseKeyProvider : LicenseProvider
	{
		private const int MagicValue = 1718264361;
		/// <summary>
		/// These two values are exactly 2^-31 and 2^-32, the factors that scale a 31-bit or 32-bit
		/// integer into the range [0, 1).
		/// </summary>
		private const double InverseTwoTo31 = 4.656612873077393e-10;
		private const double InverseTwoTo32 = 2.3283064365386963e-10;
		private const uint HashSeedA = 842502087u;
		private const uint HashSeedB = 3579807591u;
		private const uint HashSeedC = 273326509u;
		/// <summary>
		/// Single-bit masks: 2^30 (0x40000000) and 2^31 (0x80000000, the top bit of a uint).
		/// </summary>
		private const uint Bit30Mask = 1073741824u;
		private const uint Bit31Mask = 2147483648u;
		private const uint StateOne = 1u;
		private const uint StateTwo = 2u;
		private const uint StateOneAlt = 1u;
		private const uint StateTwoAlt = 2u;
		private const uint StateThree = 3u;
		private const uint StateFour = 4u;

		/// <summary>
		/// The shown validation paths enter this lock: OnDoWork, OnWorkerCompleted and
		/// EnsureInitialized.
		/// </summary>
		internal static object SyncLock;
		internal static object SecondaryLock;
		private static object ProviderCache;
		private static object ContextCache;
		private static bool isLicenseInProgress;
		private static bool isInitialized;
		internal static object ResultBuffer;
		private uint PartOne;
		private uint PartTwo;
		private uint PartThree;
		private uint PartFour;
		private uint PartFive;
		internal static object EncodedKeyBytes;
		internal static object KeyMaterial;
		internal static object KeyPrefix;
		internal static object LicenseSecret;
		private static object cachedLicense;
		private static DateTime lastCheckTime;
		private static object cachedPayload;
		private static bool isValid;
		private static object hostName;
		private static object userName;
		private static object Seed;
		private static object licenseOwner;
		private static bool isTrialExpired;
		private static bool isRevoked;
		private static object stateLock;
		private static bool isCheckPending;
		internal static bool isActivated;
		internal static int retryCount;
		internal static object lastError;
		private static object pendingRequest;
		internal static object productCode;
		internal static object installPath;
		private static object machineId;
		private static bool isMachineChecked;
		private static object companyName;
		private static bool isExpiryChecked;
		private static object supportEmail;
		private static bool isTampered;
		private static object featureList;
		private static bool isAdapterFound;
		private static object adapterTable;
		private static object headerValue;
		private static bool isHeaderValid;
		private static object macAddress;
		private static bool isMacValid;
		private static object activationCode;
		private static bool isActivationValid;
		private static object settingsTable;
		private static object settingsValue;
		private static bool isSettingsValid;
		private static object sessionToken;
		private static bool isSessionValid;

		[DllImport("user32.dll", EntryPoint = "EnableWindow")]
		internal static extern bool EnableWindow(IntPtr hWnd, bool enable);

		[DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
		public static extern uint GetModuleFileName([In] IntPtr module, [Out] StringBuilder fileName, [In] [MarshalAs(UnmanagedType.U4)] int size);

		[DllImport("kernel32.dll", EntryPoint = "TerminateProcess", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool TerminateProcess(IntPtr process, int exitCode);

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess", CharSet = CharSet.Ansi, SetLastError = true)]
		internal static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32", EntryPoint = "GetFileSize", SetLastError = true)]
		private static extern uint GetFileSize(uint file, IntPtr fileSizeHigh);

		[DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
		private static extern uint ReadFile(uint file, byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped);

		/// <summary>
		/// This overload returns the handle as a uint so that it matches the uint handle parameters
		/// of GetFileSize, ReadFile, WriteFile and CloseHandle; the IntPtr overload below is a
		/// separate entry point.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
		private static extern uint CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", EntryPoint = "CreateFile")]
		private static extern IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

		[DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
		private static extern bool WriteFile(uint file, byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped);

		[DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		private static extern bool CloseHandle(uint handle);

		[DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
		internal static extern int GetAdaptersInfo(IntPtr adapterInfo, ref long size);

		[MethodImpl(MethodImplOptions.NoInlining)]
		static LicenseKeyProvider()
		{
			// Every reference field gets a non-null value here (empty strings, empty or fixed-size
			// arrays, new collections), so readers can use them without null checks.
			SyncLock = new object();
			SecondaryLock = new object();
			ProviderCache = new SortedList();
			ContextCache = new SortedList();
			isLicenseInProgress = false;
			isInitialized = false;
			ResultBuffer = new byte[0];
			// These buffers are created zero-filled at fixed sizes of 32 and 16 bytes.
			EncodedKeyBytes = new byte[32];
			KeyMaterial = new byte[16];
			KeyPrefix = "";
			LicenseSecret = "";
			cachedPayload = new byte[0];
			isValid = false;
			hostName = string.Empty;
			userName = string.Empty;
			Seed = string.Empty;
			licenseOwner = string.Empty;
			isTrialExpired = false;
			isRevoked = false;
			stateLock = new object();
			isCheckPending = false;
			isActivated = false;
			// Unlike the other counters and flags, this starts at -1 rather than 0.
			retryCount = -1;
			lastError = null;
			pendingRequest = null;
			productCode = "";
			installPath = "";
			machineId = "";
			isMachineChecked = false;
			companyName = "";
			isExpiryChecked = false;
			supportEmail = "";
			isTampered = false;
			featureList = "";
			isAdapterFound = false;
			adapterTable = new Hashtable();
			headerValue = "";
			isHeaderValid = false;
			macAddress = "";
			isMacValid = false;
			activationCode = "";
			isActivationValid = false;
			settingsTable = new Hashtable();
			settingsValue = "";
			isSettingsValid = false;
			sessionToken = "";
			isSessionValid = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int GetMagicValue()
		{
			return MagicValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnDoWork(object sender, DoWorkEventArgs args)
		{
			// The array layout must match what GetLicense passes to RunWorkerAsync: context, type,
			// instance, allowExceptions. The unboxing cast on element 3 throws if that slot is not
			// a bool.
			object[] arg = (object[])args.Argument;
			LicenseContext licenseContext = arg[0] as LicenseContext;
			Type type = arg[1] as Type;
			object instance = arg[2];
			bool allowExceptions = (bool)arg[3];
			Monitor.Enter(LicenseKeyProvider.SyncLock);
			try
			{
				// The licence ends up only in args.Result on the worker, because the caller of
				// GetLicense already received a placeholder.
				args.Result = this.ValidateLicense(licenseContext, type, instance, allowExceptions, false, false, false, "", "", null, false, false, false);
			}
			finally
			{
				Monitor.Exit(LicenseKeyProvider.SyncLock);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
		{
			// The completion handler runs the same post-validation scan as the synchronous path,
			// under the same lock.
			Monitor.Enter(LicenseKeyProvider.SyncLock);
			try
			{
				Licensing.LicenseStore.ScanTypeAttributes();
			}
			finally
			{
				Monitor.Exit(LicenseKeyProvider.SyncLock);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			// This is set to true before any check runs, so it is already true on the early-return
			// and background paths.
			Licensing.LicenseStore.LicenseValid = true;
			// A call that arrives while another check is under way gets an empty-key placeholder
			// rather than starting a second validation.
			if (LicenseKeyProvider.isLicenseInProgress)
			{
				return new LicenseKeyProvider.ProtectedLicense(this, "");
			}
			LicenseKeyProvider.isLicenseInProgress = true;
			// The flag stays true for a runtime context and for a null context; only a design-time
			// context clears it.
			bool flag = true;
			if (context != null && context.UsageMode == LicenseUsageMode.Designtime)
			{
				flag = false;
			}
			// If the comparison differs in a design-time context, control falls through to the
			// synchronous check instead.
			if (LicenseKeyProvider.GetMagicValue() != LicenseKeyProvider.MagicValue)
			{
				if (flag)
				{
					// On this path the method returns at once with a placeholder. Validation and
					// ScanTypeAttributes run later on the worker, and the in-progress flag is not
					// cleared here.
					BackgroundWorker backgroundWorker = new BackgroundWorker();
					backgroundWorker.DoWork += this.OnDoWork;
					backgroundWorker.RunWorkerCompleted += this.OnWorkerCompleted;
					backgroundWorker.RunWorkerAsync(new object[]
					{
						context,
						type,
						instance,
						allowExceptions
					});
					return new LicenseKeyProvider.ProtectedLicense(this, "");
				}
			}
			// The in-progress flag is cleared on this synchronous path even when ValidateLicense
			// throws, so a refused check never leaves later calls the empty licence.
			License result;
			try
			{
				result = this.ValidateLicense(context, type, instance, allowExceptions, false, false, false, "", "", null, false, false, false);
			}
			finally
			{
				LicenseKeyProvider.isLicenseInProgress = false;
			}
			// The scan runs outside any lock, and only after the in-progress flag has been
			// cleared.
			Licensing.LicenseStore.ScanTypeAttributes();
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void EnsureInitialized()
		{
			if (!LicenseKeyProvider.isInitialized)
			{
				// The flag is set before validation, so a check that throws is not retried by
				// later calls.
				LicenseKeyProvider.isInitialized = true;
				Monitor.Enter(LicenseKeyProvider.SyncLock);
				try
				{
					// The third argument passes true as the licensed instance, and the fourth
					// enables exceptions. Any licence returned is discarded.
					new LicenseKeyProvider().ValidateLicense(null, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554449)), true, true, false, false, false, "", "", null, false, false, false);
					Licensing.LicenseStore.ScanTypeAttributes();
				}
				finally
				{
					Monitor.Exit(LicenseKeyProvider.SyncLock);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildLicensePath(object name)
		{
			// The key comes from whatever LicenseManager.CurrentContext is at the moment of the
			// call.
			string text = LicenseKeyProvider.GetContextKey(LicenseManager.CurrentContext);
			// The second format argument is the assembly name, a decrypted separator and the name.
			// A non-string name throws InvalidCastException; a null name is joined as empty text
			// by Concat.
			return string.Format(Environment2.Checks.DecryptString(47174), text, string.Concat(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.GetName().Name, Environment2.Checks.DecryptString(47200), (string)name));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildKeyPath(object name)
		{
			string text = LicenseKeyProvider.GetContextKey(LicenseManager.CurrentContext);
			// This differs from BuildLicensePath only in the decrypted format string.
			return string.Format(Environment2.Checks.DecryptString(47206), text, string.Concat(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.GetName().Name, Environment2.Checks.DecryptString(47200), (string)name));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string BuildTempPath(object name)
		{
			// This uses the same format as BuildLicensePath, but with the user's temp directory in
			// place of the context key.
			return string.Format(Environment2.Checks.DecryptString(47174), Path.GetTempPath(), string.Concat(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.GetName().Name, Environment2.Checks.DecryptString(47200), (string)name));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ComputeHashHex(object text)
		{
			// Both null and "" short-circuit to an empty string without hashing.
			if (text == null || ((string)text).Length == 0)
			{
				return string.Empty;
			}
			// Encoding.Default is the system ANSI code page on .NET Framework, so the same
			// non-ASCII text can hash differently on machines with different code pages.
			byte[] bytes = Encoding.Default.GetBytes((string)text);
			byte[] array = Environment2.Checks.ComputeHash(bytes);
			// BitConverter.ToString writes bytes as hyphen-joined uppercase pairs, so {0xAB, 0x01}
			// gives "AB-01". Every occurrence of the decrypted string is then removed from that
			// text.
			return BitConverter.ToString(array).Replace(Environment2.Checks.DecryptString(47234), "");
		}
	}
}
