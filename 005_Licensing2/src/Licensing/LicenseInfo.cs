using App.Hashing;
using Licensing2;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
namespace Licensing
{
	/// <summary>
	/// Holds one program's licence state as plain fields, plus the two methods that read and write
	/// the stored licence key. Apart from those two, every member only gets or sets a field, with
	/// no checks and no locking. Callers that touch the same instance from several threads must
	/// order their own access.
	/// </summary>
	internal class LicenseInfo
	{
		private DateTime expirationDate;
		private bool activated;
		private bool perpetual;
		private int expirationDays;
		private int activationCount;
		private int executions;
		private int seats;
		private int sessionLimit;
		private bool expired;
		private bool verified;
		private int runtime;
		private bool licensed;
		private int globalTime;
		private int maxInstances;
		private int instances;
		private bool shared;
		private bool persistent;
		private bool online;
		private object hardwareId;
		private object metadata;
		private LicenseStatus defaultStatus;
		private LicenseStatus tier;
		private LicenseStatus edition;
		private StorageModels.StorageKind features;
		private bool locked;
		private object licenseServer;
		private bool floatingLicense;
		private object licenseKey;
		private bool signed;
		private bool revoked;
		private bool transferable;
		private bool reserved;
		private bool validated;
		private bool debug;
		private bool inGracePeriod;
		internal bool isReady;
		internal LicenseStatus currentStatus;
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool GetFloatingLicense()
		{
			return FloatingLicense;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetFloatingLicense(bool value)
		{
			FloatingLicense = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string GetLicenseKey()
		{
			// This cast throws if licenseKey was ever set to something other than a string.
			// SetLicenseKey only accepts strings, so through this class the field is a string or
			// null.
			return (string)licenseKey;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetLicenseKey(string value)
		{
			licenseKey = value;
		}
		/// <summary>
		/// Gives the status the rest of the program should act on. Until isReady is set,
		/// defaultStatus is always returned, whatever currentStatus holds.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public LicenseStatus ResolveStatus()
		{
			if (!isReady)
			{
				return defaultStatus;
			}
			// Only these four statuses are reported as they stand. Any other value of
			// currentStatus falls through to defaultStatus. A new status added to LicenseStatus is
			// therefore hidden until it is listed here.
			if (currentStatus == LicenseStatus.Licensed
				|| currentStatus == LicenseStatus.Expired
				|| currentStatus == LicenseStatus.Blocked
				|| currentStatus == LicenseStatus.Deactivated)
			{
				return currentStatus;
			}
			return defaultStatus;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetDefaultStatus(LicenseStatus value)
		{
			defaultStatus = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public LicenseStatus GetTier()
		{
			return tier;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetTier(LicenseStatus value)
		{
			tier = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public LicenseStatus GetEdition()
		{
			return edition;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetEdition(LicenseStatus value)
		{
			edition = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public StorageModels.StorageKind GetFeatures()
		{
			return features;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetFeatures(StorageModels.StorageKind value)
		{
			features = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsLocked()
		{
			return locked;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetLocked(bool value)
		{
			locked = value;
		}
		public bool FloatingLicense
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return floatingLicense;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				floatingLicense = value;
			}
		}
		public string LicenseServer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (string)licenseServer;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				licenseServer = value;
			}
		}
		public DateTime ExpirationDate
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return expirationDate;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				expirationDate = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsActivated()
		{
			return activated;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetActivated(bool value)
		{
			activated = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsPerpetual()
		{
			return perpetual;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetPerpetual(bool value)
		{
			perpetual = value;
		}
		public int ExpirationDays
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return expirationDays;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				expirationDays = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int GetActivationCount()
		{
			return activationCount;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetActivationCount(int value)
		{
			activationCount = value;
		}
		public int Executions
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return executions;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				executions = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int GetSessionLimit()
		{
			return sessionLimit;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetSessionLimit(int value)
		{
			sessionLimit = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsExpired()
		{
			return expired;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetExpired(bool value)
		{
			expired = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsVerified()
		{
			return verified;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetVerified(bool value)
		{
			verified = value;
		}
		public int Runtime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return runtime;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				runtime = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsLicensed()
		{
			return licensed;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetLicensed(bool value)
		{
			licensed = value;
		}
		public int GlobalTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return globalTime;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				globalTime = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int GetMaxInstances()
		{
			return maxInstances;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetMaxInstances(int value)
		{
			maxInstances = value;
		}
		public int Instances
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return instances;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				instances = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsShared()
		{
			return shared;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetShared(bool value)
		{
			shared = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsPersistent()
		{
			return persistent;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetPersistent(bool value)
		{
			persistent = value;
		}
		/// <summary>
		/// Reads the stored key under the shared lock and maps one resource string to another on
		/// the way out. StoreLicenseKey applies the reverse mapping, so a key saved there and
		/// loaded here should come back with those substrings as they were.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public string LoadLicenseKey()
		{
			try
			{
				// LicenseHelper.SyncLock is shared with StoreLicenseKey. Holding it across the
				// whole prepare, load and read sequence keeps a concurrent store from writing
				// between these steps.
				lock (LicenseHelper.SyncLock)
				{
					// These steps run in this order on every access, matching StoreLicenseKey.
					// Keep the two sequences identical when changing either one.
					LicenseHelper.GenerateLicenseKey(true);
					LicenseHelper.LicenseRecord record = null;
					LicenseHelper.CollectFromRegistry(ref record, null, true);
					LicenseHelper.CollectFromAssemblyAndDrives(ref record, GetType(), null);
					LicenseHelper.CollectFromFiles(ref record, null, true);
					// A missing record is replaced by a new, empty one rather than returning
					// early. Then the replace below runs on that record's Value.
					if (record == null)
					{
						record = new LicenseHelper.LicenseRecord();
					}
					// If Value is null or not a string, this line throws. The catch below turns
					// that into an empty string.
					return ((string)record.Value).Replace(CryptoHelper.LoadResourceString(55836), CryptoHelper.LoadResourceString(50848));
				}
			}
			catch
			{
			}
			// Any failure, including a missing or unreadable record, yields an empty string, never
			// null. Callers cannot tell "no key stored" from "read failed".
			return "";
		}
		/// <summary>
		/// Writes the key to the shared store. It does this only when the integrity check passes;
		/// otherwise it returns silently and stores nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void StoreLicenseKey(string key)
		{
			if (CryptoHelper.VerifyIntegrity(84))
			{
				try
				{
					// Takes the same lock as LoadLicenseKey. The existing record is read first so
					// that Save writes back into that record rather than a fresh one, where one
					// exists.
					lock (LicenseHelper.SyncLock)
					{
						LicenseHelper.GenerateLicenseKey(true);
						LicenseHelper.LicenseRecord record = null;
						LicenseHelper.CollectFromRegistry(ref record, null, true);
						LicenseHelper.CollectFromAssemblyAndDrives(ref record, GetType(), null);
						LicenseHelper.CollectFromFiles(ref record, null, true);
						if (record == null)
						{
							record = new LicenseHelper.LicenseRecord();
						}
						// A null key throws here and is swallowed by the catch, so nothing is
						// saved and the caller is not told.
						record.Value = key.Replace(CryptoHelper.LoadResourceString(50848), CryptoHelper.LoadResourceString(55836));
						LicenseHelper.PersistCandidate(ref record, GetType(), true, null);
					}
				}
				catch
				{
				}
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsOnline()
		{
			return online;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetOnline(bool value)
		{
			online = value;
		}
		public string HardwareID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return (string)hardwareId;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				hardwareId = value;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public SortedList GetMetadata()
		{
			// The cast throws if metadata holds anything other than a SortedList. SetMetadata only
			// stores SortedList values, so through this class it is one or null.
			return (SortedList)metadata;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetMetadata(SortedList value)
		{
			metadata = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsSigned()
		{
			return signed;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetSigned(bool value)
		{
			signed = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsRevoked()
		{
			return revoked;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetRevoked(bool value)
		{
			revoked = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsTransferable()
		{
			return transferable;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetTransferable(bool value)
		{
			transferable = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsReserved()
		{
			return reserved;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetReserved(bool value)
		{
			reserved = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsValidated()
		{
			return validated;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetValidated(bool value)
		{
			validated = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsDebug()
		{
			return debug;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetDebug(bool value)
		{
			debug = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public bool IsInGracePeriod()
		{
			return inGracePeriod;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetInGracePeriod(bool value)
		{
			inGracePeriod = value;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public int GetSeats()
		{
			return seats;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public void SetSeats(int value)
		{
			seats = value;
		}
	}
}
