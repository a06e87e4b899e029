using System.Reflection;

namespace Resources {
	/// <summary>
	/// Numbers are explicit so stored values keep their meaning. Do not renumber the members.
	/// </summary>
	internal enum StorageKind
	{
		[Obfuscation(Exclude = true, StripAfterObfuscation = false)]
		Inbuilt = 0,
		[Obfuscation(Exclude = true, StripAfterObfuscation = false)]
		ExternalAssembly = 1,
		[Obfuscation(Exclude = true, StripAfterObfuscation = false)]
		HDD = 2
	}
}
