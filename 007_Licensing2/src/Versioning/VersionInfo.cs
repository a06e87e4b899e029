namespace Versioning {
	internal class VersionInfo
	{
		/// <summary>
		/// Const values are copied into every assembly that uses them, so after changing them,
		/// rebuild the dependent assemblies too.
		/// </summary>
		internal const string SchemaVersion = "2.1.2";

		internal const string BuildVersion = "1.6.2.0";
	}
}
