using System.Reflection;
using System.Security.Cryptography;

namespace App.Hashing
{
    /// <summary>
    /// Crypto and lookup helpers of the licensing engine. The numbered string lookup and the
    /// integrity answer come from hidden data that is not available, so the lookup throws and the
    /// integrity check refuses.
    /// </summary>
    internal class CryptoHelper
    {
        internal static string LoadResourceString(int id)
        {
            throw new System.NotSupportedException("Hidden string " + id + " is not available.");
        }

        internal static bool VerifyIntegrity(int id)
        {
            return false;
        }

        internal static SymmetricAlgorithm CreateSymmetricAlgorithm()
        {
            return Aes.Create();
        }

        /// <summary>
        /// MD5, the 16-byte digest whose DigestInfo RsaKeyPair.VerifyDigest checks.
        /// </summary>
        internal static byte[] ComputeHash2(byte[] data)
        {
            return MD5.HashData(data);
        }

        internal static object FindAssemblyPath(Assembly assembly)
        {
            return assembly.Location;
        }
    }
}
