using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Environment2 {
	/// <summary>
	/// Numbered string lookups, the integrity check and the crypto factories of the licence
	/// engine. The strings behind the numbers are hidden data that this build does not carry, so
	/// those lookups fail and the integrity check keeps the licence refused.
	/// </summary>
	internal class Checks
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string GetString(int id)
		{
			throw new NotSupportedException();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string DecryptString(int id)
		{
			throw new NotSupportedException();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string iAUn48U4J(int id)
		{
			throw new NotSupportedException();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte[] YFQGhp0xp(object data)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// True tells the caller to stop: the store's scan and licence writes do not run.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool XYMghYAFp(int id)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static SymmetricAlgorithm CreateAlgorithm()
		{
			return Aes.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static SymmetricAlgorithm CreateCipher()
		{
			return Aes.Create();
		}

		/// <summary>
		/// MD5, the digest named by ManagedRsa's DigestInfo prefix.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte[] ComputeHash(byte[] data)
		{
			return MD5.HashData(data);
		}
	}
}
