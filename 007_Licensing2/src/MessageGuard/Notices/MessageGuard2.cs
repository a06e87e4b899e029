using System;
using System.Runtime.CompilerServices;

using MetadataHandles;

namespace MessageGuard.Notices {
	internal class MessageGuard2
	{
		/// <summary>
		/// ValidateLicense writes its output here, so it is only read while SyncLock is held.
		/// </summary>
		internal static object sharedValue = "";

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ShowDeniedNotice()
		{
			Licensing2.LicenseKeyProvider.ShowMessage(Environment2.Checks.GetString(57170));
			// Always returns false, so a failing check can return the call directly.
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ShowExpiredNotice()
		{
			Licensing2.LicenseKeyProvider.ShowMessage(Environment2.Checks.GetString(57302));
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ReadSharedString()
		{
			lock (Licensing2.LicenseKeyProvider.SyncLock)
			{
				// Cleared first so a run that sets nothing returns an empty string, not the last
				// caller's value.
				sharedValue = "";
				new Licensing2.LicenseKeyProvider().ValidateLicense(null, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554490)), null, true, false, true, false, "", "", null, false, false, false);
				// The section is entered, verified and left in this order, all inside the lock.
				Licensing.LicenseStore.GetLicensedComponent().EnterSection(LicenseModel.LicenseSection.SharedValue);
				Licensing.LicenseStore.GetLicensedComponent().VerifySection(LicenseModel.LicenseSection.SharedValue);
				Licensing.LicenseStore.GetLicensedComponent().LeaveSection(LicenseModel.LicenseSection.SharedValue);
				return (string)sharedValue;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ResolveLabel(bool option1, bool option2, bool option3, bool option4, bool option5, bool option6)
		{
			lock (Licensing2.LicenseKeyProvider.SyncLock)
			{
				sharedValue = "";
				// The six options are packed by FormatFlags. Their order must match its
				// parameters.
				new Licensing2.LicenseKeyProvider().ValidateLicense(null, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554490)), null, true, false, true, false, Licensing2.LicenseKeyProvider.FormatFlags(option1, option2, option3, option4, option5, option6), "", null, false, false, false);
				Licensing.LicenseStore.GetLicensedComponent().EnterSection(LicenseModel.LicenseSection.SharedValue);
				Licensing.LicenseStore.GetLicensedComponent().VerifySection(LicenseModel.LicenseSection.SharedValue);
				Licensing.LicenseStore.GetLicensedComponent().LeaveSection(LicenseModel.LicenseSection.SharedValue);
				return (string)sharedValue;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ValidateEntry(object entry)
		{
			lock (Licensing2.LicenseKeyProvider.SyncLock)
			{
				// A null result means the entry is rejected, and the section steps are skipped.
				if (new Licensing2.LicenseKeyProvider().ValidateLicense(null, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554490)), null, true, false, false, true, (string)entry, "", null, false, false, false) == null)
				{
					return false;
				}
				Licensing.LicenseStore.GetLicensedComponent().EnterSection(LicenseModel.LicenseSection.EntryValidation);
				Licensing.LicenseStore.GetLicensedComponent().VerifySection(LicenseModel.LicenseSection.EntryValidation);
				Licensing.LicenseStore.GetLicensedComponent().LeaveSection(LicenseModel.LicenseSection.EntryValidation);
				return true;
			}
		}
	}
}
