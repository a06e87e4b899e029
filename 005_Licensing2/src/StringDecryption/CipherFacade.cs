/*
 * Decrypts a byte array with a LicenseHelper.Decryptor built from a string key, one new decryptor
 * per call.
 */
namespace StringDecryption {
    internal class CipherFacade {
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] DecryptData(object key, object data) {
            // Throws InvalidCastException if the key is not a string or the data is not a byte
            // array; null values pass both casts unchanged.
            Licensing2.LicenseHelper.Decryptor result = new Licensing2.LicenseHelper.Decryptor(((string)(key)));
            return result.Decrypt(((byte[])(data)));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CipherFacade() {
            global::Runtime.Bootstrap.Bootstrapper.Initialize();
        }
        internal static bool IsEnabled() {
            return true;
        }
        internal static bool IsDisabled() {
            return false;
        }
    }
}
