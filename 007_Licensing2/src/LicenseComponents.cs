using System;
using System.Runtime.CompilerServices;

internal class LicenseComponents
{
	/// <summary>
	/// The licence component that LicenseStore hands out: its activation status, where its
	/// licence is stored, and the guarded sections entered around a check.
	/// </summary>
	internal class LicensedComponent
	{
		private Resources.StorageKind storageKind;
		private object enteredSection;

		internal ActivationEnums.ActivationStatus Status;

		/// <summary>
		/// An inbuilt licence lives only in memory; nothing is written for it.
		/// </summary>
		internal bool IsInMemory
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return storageKind == Resources.StorageKind.Inbuilt; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Resources.StorageKind GetStorageKind()
		{
			return storageKind;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetActivationStatus(ActivationEnums.ActivationStatus status)
		{
			Status = status;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal byte[] GetLicenseData()
		{
			return Licensing.LicenseStore.GetLicenseData();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SaveToDisk(byte[] data)
		{
			Licensing.LicenseStore.SaveLicense(data);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void WriteStatusToDisk(ActivationEnums.ActivationStatus status)
		{
			Status = status;
			SaveToDisk(GetLicenseData());
		}

		/// <summary>
		/// The layout of a licence kept in an external assembly is hidden data, so these fail.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SaveToAssembly(byte[] data)
		{
			throw new NotSupportedException();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void WriteStatusToAssembly(ActivationEnums.ActivationStatus status)
		{
			throw new NotSupportedException();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void EnterSection(LicenseModel.LicenseSection section)
		{
			enteredSection = section;
		}

		/// <summary>
		/// Fails unless the same section was entered and not yet left.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void VerifySection(LicenseModel.LicenseSection section)
		{
			if (!object.Equals(enteredSection, section))
			{
				throw new InvalidOperationException();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void LeaveSection(LicenseModel.LicenseSection section)
		{
			enteredSection = null;
		}
	}
}
