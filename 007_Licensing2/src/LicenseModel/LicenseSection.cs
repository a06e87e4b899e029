namespace LicenseModel {
	internal enum LicenseSection
	{
		SharedValue,
		EntryValidation
	}
}
