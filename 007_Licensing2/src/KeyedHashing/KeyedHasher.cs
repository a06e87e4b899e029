using System.Runtime.CompilerServices;

namespace KeyedHashing {
	internal class KeyedHasher
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeKeyedHash(object key, object data)
		{
			// The key string sets up the hash provider. The same key and data always give the same
			// hash.
			Licensing2.LicenseKeyProvider.HashProvider hashProvider = new Licensing2.LicenseKeyProvider.HashProvider((string)key);
			return hashProvider.ComputeHash((byte[])data);
		}
	}
}
