/*
 * Sends byte payloads to LicenseHelper.CheckLicense under the shared SyncLock, and separately
 * encrypts or decrypts bytes in CBC mode. TryVerify and GetCachedBytes make the same call and
 * differ only in the last three flags. TryVerify turns CheckLicense's return value into a boolean.
 * GetCachedBytes ignores that value and returns the static cachedOutput field, so its result
 * depends on CheckLicense storing bytes there. EncryptBytes and DecryptBytes build their
 * transforms from CryptoHelper.CreateSymmetricAlgorithm with the same key and IV fields.
 * GetKeyBytes hashes the UTF-16 bytes of a resource string.
 */
namespace CryptoHelpers {
    /// <summary>
    /// Byte helpers: licence checks through LicenseHelper.CheckLicense, plus AES-CBC encrypt and
    /// decrypt keyed by LicenseHelper.KeyMaterial with KeyBlockA as the IV.
    /// </summary>
    internal class AesCipherHelper {
        /// <summary>
        /// Starts as an empty array, set by the static constructor, and GetCachedBytes resets it to
        /// one on each call, so callers get an empty array rather than null when nothing is stored.
        /// </summary>
        internal static object cachedOutput;
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool TryVerify(object data) {
            unchecked {
                lock (global::Licensing2.LicenseHelper.SyncLock) {
                    bool result = default;
                    // The data argument must be a byte array or null, or the cast throws
                    // InvalidCastException. The trailing flags here are true, false, false, where
                    // GetCachedBytes passes false, false, true.
                    object obj = new global::Licensing2.LicenseHelper().CheckLicense(null, global::System.Type.GetTypeFromHandle(global::Runtime.Handles.HandleResolver.GetTypeHandle(33554490)), null, true, false, false, false, "", "", ((byte[])(data)), false, true, false);
                    if (!(obj == null)) {
                        result = true;
                    } else {
                        result = false;
                    }
                    return result;
                }
            }
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] GetCachedBytes(object data) {
            unchecked {
                // Cleared before the lock is taken, so a concurrent call can reset the field while
                // another thread is still inside CheckLicense.
                cachedOutput = new byte[0];
                lock (global::Licensing2.LicenseHelper.SyncLock) {
                    new global::Licensing2.LicenseHelper().CheckLicense(null, global::System.Type.GetTypeFromHandle(global::Runtime.Handles.HandleResolver.GetTypeHandle(33554490)), null, true, false, false, false, "", "", ((byte[])(data)), false, false, true);
                }
                // The cast assumes CheckLicense stored a byte array or left the empty one; any
                // other object type throws InvalidCastException.
                return ((byte[])(cachedOutput));
            }
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] EncryptBytes(object data) {
            unchecked {
                byte[] result = default;
                // The data argument must be a non-null byte array; a null reaches input.Length
                // below and throws NullReferenceException outside any catch.
                result = ((byte[])(data));
                byte[] input = result;
                global::System.Security.Cryptography.SymmetricAlgorithm alg = default;
                alg = global::App.Hashing.CryptoHelper.CreateSymmetricAlgorithm();
                alg.Mode = global::System.Security.Cryptography.CipherMode.CBC;
                global::System.Security.Cryptography.ICryptoTransform encryptor = default;
                // KeyMaterial is the key and KeyBlockA the CBC initialization vector; both must
                // fit the algorithm's key and block sizes or CreateEncryptor throws.
                encryptor = alg.CreateEncryptor(((byte[])(Licensing2.LicenseHelper.KeyMaterial)), ((byte[])(Licensing2.LicenseHelper.KeyBlockA)));
                global::System.IO.MemoryStream ms = default;
                ms = new global::System.IO.MemoryStream();
                global::System.Security.Cryptography.CryptoStream cs = new global::System.Security.Cryptography.CryptoStream(ms, encryptor, global::System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(input, 0, input.Length);
                // FlushFinalBlock writes the padded last block; without it the final partial block
                // never reaches ms. With 16-byte blocks and PKCS7 padding, 20 input bytes give 32
                // output bytes, and a 16-byte input also gives 32 because a full pad block is
                // added.
                cs.FlushFinalBlock();
                result = ms.ToArray();
                ms.Close();
                return result;
            }
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] DecryptBytes(object data) {
            unchecked {
                // Any failure is caught and turned into a null return, so callers must check for
                // null. This covers input that is not a byte array, null input, and ciphertext
                // with bad padding from a different key or corruption.
                try {
                    byte[] input = ((byte[])(data));
                    global::System.Security.Cryptography.SymmetricAlgorithm alg = default;
                    alg = global::App.Hashing.CryptoHelper.CreateSymmetricAlgorithm();
                    alg.Mode = global::System.Security.Cryptography.CipherMode.CBC;
                    global::System.Security.Cryptography.ICryptoTransform decryptor = default;
                    decryptor = alg.CreateDecryptor(((byte[])(Licensing2.LicenseHelper.KeyMaterial)), ((byte[])(Licensing2.LicenseHelper.KeyBlockA)));
                    global::System.IO.MemoryStream ms = new global::System.IO.MemoryStream();
                    global::System.Security.Cryptography.CryptoStream cs = new global::System.Security.Cryptography.CryptoStream(ms, decryptor, global::System.Security.Cryptography.CryptoStreamMode.Write);
                    cs.Write(input, 0, input.Length);
                    cs.FlushFinalBlock();
                    byte[] result = ms.ToArray();
                    ms.Close();
                    cs.Close();
                    return result;
                } catch {
                    return null;
                }
            }
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] GetKeyBytes() {
            // Chains GetUnicodeBytes into ComputeHash2; the output length is set by that hash, not
            // by the string's length.
            return global::App.Hashing.CryptoHelper.ComputeHash2(GetUnicodeBytes());
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static byte[] GetUnicodeBytes() {
            // Encoding.Unicode is UTF-16 little-endian with no byte-order mark. Each character
            // takes two bytes, so a 10-character string gives 20 bytes.
            return global::System.Text.Encoding.Unicode.GetBytes(global::App.Hashing.CryptoHelper.LoadResourceString(46982));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AesCipherHelper() {
            global::Runtime.Bootstrap.Bootstrapper.Initialize();
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static AesCipherHelper() {
            global::Runtime.Bootstrap.Bootstrapper.Initialize();
            // Runs after Bootstrapper.Initialize so the field holds an empty array, not null,
            // before any static method reads it.
            cachedOutput = new byte[0];
        }
        internal static bool IsEnabled() {
            return true;
        }
        internal static bool IsDisabled() {
            return false;
        }
    }
}
