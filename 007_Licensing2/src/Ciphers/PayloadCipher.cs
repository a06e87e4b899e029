using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

using MetadataHandles;

namespace Ciphers {
	/// <summary>
	/// Encrypts and decrypts protected data and reads protected blobs through the licence key
	/// provider.
	/// </summary>
	internal class PayloadCipher
	{
		/// <summary>
		/// ValidateLicense stores its output here. ReadBlob clears it first so that a call that
		/// stores nothing returns an empty array rather than an older result.
		/// </summary>
		internal static object readBuffer = new byte[0];

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool CheckBlobExists(object blob)
		{
			// Uses the same lock as every other ValidateLicense caller, because ValidateLicense works
			// through shared static fields.
			lock (Licensing2.LicenseKeyProvider.SyncLock)
			{
				// True only when ValidateLicense returns a non-null result for this blob.
				if (new Licensing2.LicenseKeyProvider().ValidateLicense(null, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554490)), null, true, false, false, false, "", "", (byte[])blob, false, true, false) == null)
				{
					return false;
				}
				return true;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ReadBlob(object blob)
		{
			// Reset before the call so the result reflects only this read.
			readBuffer = new byte[0];
			lock (Licensing2.LicenseKeyProvider.SyncLock)
			{
				new Licensing2.LicenseKeyProvider().ValidateLicense(null, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554490)), null, true, false, false, false, "", "", (byte[])blob, false, false, true);
			}
			// Returns whatever ValidateLicense left in the shared buffer, or the empty array.
			return (byte[])readBuffer;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] EncryptData(object data)
		{
			byte[] array = (byte[])data;
			SymmetricAlgorithm symmetricAlgorithm = Environment2.Checks.CreateAlgorithm();
			// CBC mode with the provider's key and IV. Decryption must use the same mode and the
			// same two arrays.
			symmetricAlgorithm.Mode = CipherMode.CBC;
			ICryptoTransform transform = symmetricAlgorithm.CreateEncryptor((byte[])Licensing2.LicenseKeyProvider.EncodedKeyBytes, (byte[])Licensing2.LicenseKeyProvider.KeyMaterial);
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			cryptoStream.Write(array, 0, array.Length);
			// Writes the final padded block. Without it the last block would be missing from the
			// output.
			cryptoStream.FlushFinalBlock();
			byte[] result = memoryStream.ToArray();
			memoryStream.Close();
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] DecryptData(object data)
		{
			byte[] result;
			// Any failure returns null instead of throwing. This covers null input, a wrong key
			// and bad padding.
			try
			{
				byte[] array = (byte[])data;
				SymmetricAlgorithm symmetricAlgorithm = Environment2.Checks.CreateAlgorithm();
				symmetricAlgorithm.Mode = CipherMode.CBC;
				ICryptoTransform transform = symmetricAlgorithm.CreateDecryptor((byte[])Licensing2.LicenseKeyProvider.EncodedKeyBytes, (byte[])Licensing2.LicenseKeyProvider.KeyMaterial);
				MemoryStream memoryStream = new MemoryStream();
				CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
				cryptoStream.Write(array, 0, array.Length);
				cryptoStream.FlushFinalBlock();
				byte[] array2 = memoryStream.ToArray();
				memoryStream.Close();
				cryptoStream.Close();
				result = array2;
			}
			catch
			{
				result = null;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ComputeUnicodeDigest()
		{
			return Environment2.Checks.ComputeHash(PayloadCipher.GetUnicodeBytes());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte[] GetUnicodeBytes()
		{
			// UTF-16 little-endian, two bytes per character, so the digest differs from one taken
			// over UTF-8 bytes.
			return Encoding.Unicode.GetBytes(Environment2.Checks.GetString(47508));
		}
	}
}
