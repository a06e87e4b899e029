/*
 * Provides the licensing layer's RSA signature check and the timer-driven states and callbacks
 * that enforce a license once its checks fail. BigNumber holds a big integer as an array of 32-bit
 * words plus a count of the words in use. ManagedRsa builds on BigNumber to run raw modular
 * exponentiation and to check that a signature block decodes to a fixed digest prefix followed by
 * a 16-byte digest. AssemblyMonitor.OnTrialCheck counts a use, and once the configured limit is
 * reached it records an activation status, saves license data, may show a message, and may end the
 * process. ExpiryTimerHandler and the three state classes each keep a static slot that a release
 * method clears.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Threading;
using System.Diagnostics;
using System.Windows;
using System.Security.Cryptography;
using System.Management;
using Microsoft.Win32;
using System.ComponentModel;

namespace Licensing2
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        internal partial class BigNumber
        {
            /// <summary>
            /// Number of words in digits that hold the value; it can be smaller than digits.Length,
            /// which is only the capacity.
            /// </summary>
            private uint length;

            /// <summary>
            /// Storage words of the number, of which only the first length entries hold the value.
            /// </summary>
            private uint[] digits;

            /// <summary>
            /// Allocates size zeroed words and counts all of them as in use, so the new number has
            /// the value zero and a length of size.
            /// </summary>
            public BigNumber(LicenseKeyProvider.BigNumber.Sign sign, uint size)
            {
                this.length = 1u;
                this.digits = new uint[size];
                this.length = size;
            }

            /// <summary>
            /// Makes an independent copy: the digits array is cloned, so later changes to either
            /// number do not affect the other.
            /// </summary>
            public BigNumber(BigNumber other)
            {
                this.length = 1u;
                this.digits = (uint[])other.digits.Clone();
                this.length = other.length;
            }

            /// <summary>
            /// Copies the used words of other into a fresh array of the requested capacity. size
            /// must be at least other.length, or the copy runs past the end of the new array and
            /// throws.
            /// </summary>
            public BigNumber(BigNumber other, uint size)
            {
                this.length = 1u;
                this.digits = new uint[size];
                checked
                {
                    for (uint num = 0u; num < other.length; num += 1u)
                    {
                        this.digits[num] = other.digits[num];
                    }
                    this.length = other.length;
                }
            }
        }

        /// <summary>
        /// RSA implementation that works directly on BigNumber. It supports raw public and private
        /// block operations and one signature-verification path over a 16-byte digest.
        /// </summary>
        internal class ManagedRsa : RSA
        {
            /// <summary>
            /// Expected bytes that sit just before the digest in a decoded signature block. Its 18
            /// bytes plus the 16-byte digest give the 34 bytes that VerifyPaddedDigest requires
            /// after the zero separator.
            /// </summary>
            internal static byte[] DigestInfoPrefix = new byte[]
            {
                48,
                32,
                48,
                12,
                6,
                8,
                42,
                134,
                72,
                134,
                247,
                13,
                2,
                0,
                5,
                0,
                4,
                16
            };

            /// <summary>
            /// Size of one RSA block in bytes. EncryptBlock, DecryptBlock and VerifyPaddedDigest
            /// accept only inputs of exactly this length.
            /// </summary>
            internal int keyByteLength;

            internal LicenseKeyProvider.BigNumber modulus;

            internal LicenseKeyProvider.BigNumber exponent;

            internal LicenseKeyProvider.BigNumber prime1;

            internal LicenseKeyProvider.BigNumber prime2;

            internal LicenseKeyProvider.BigNumber exponent1;

            internal LicenseKeyProvider.BigNumber exponent2;

            internal LicenseKeyProvider.BigNumber coefficient;

            internal LicenseKeyProvider.BigNumber privateExponent;

            private const int BlockTypePrivate = 1;

            private const int BlockTypePublic = 2;

            /// <summary>
            /// Defaults to 256-byte blocks, which KeySize reports as 2048 bits.
            /// </summary>
            public ManagedRsa()
            {
                this.keyByteLength = 256;
            }

            /// <summary>
            /// Uses whole bytes only, because keySize is divided by 8 with integer division. For
            /// example, 1024 becomes 128, and 1020 would become 127.
            /// </summary>
            public ManagedRsa(int keySize)
            {
                checked
                {
                    this.keyByteLength = keySize / 8;
                }
            }

            /// <summary>
            /// Modulus and Exponent are always converted. Each private part is converted only when
            /// present, so a public-only key leaves those fields null and DecryptBlock later
            /// rejects it.
            /// </summary>
            public override void ImportParameters(RSAParameters parameters)
            {
                this.modulus = new LicenseKeyProvider.BigNumber(parameters.Modulus);
                this.exponent = new LicenseKeyProvider.BigNumber(parameters.Exponent);
                this.prime1 = (!object.ReferenceEquals(parameters.P, null) ? new LicenseKeyProvider.BigNumber(parameters.P) : null);
                this.prime2 = (!object.ReferenceEquals(parameters.Q, null) ? new LicenseKeyProvider.BigNumber(parameters.Q) : null);
                this.exponent1 = (!object.ReferenceEquals(parameters.DP, null) ? new LicenseKeyProvider.BigNumber(parameters.DP) : null);
                this.exponent2 = (!object.ReferenceEquals(parameters.DQ, null) ? new LicenseKeyProvider.BigNumber(parameters.DQ) : null);
                this.coefficient = (!object.ReferenceEquals(parameters.InverseQ, null) ? new LicenseKeyProvider.BigNumber(parameters.InverseQ) : null);
                this.privateExponent = (!object.ReferenceEquals(parameters.D, null) ? new LicenseKeyProvider.BigNumber(parameters.D) : null);
            }

            /// <summary>
            /// When private parameters are requested, every private field must have been imported.
            /// A key imported without them fails here on the null fields.
            /// </summary>
            public override RSAParameters ExportParameters(bool includePrivateParameters)
            {
                RSAParameters result = default(RSAParameters);
                result.Modulus = this.modulus.GetBytes();
                result.Exponent = this.exponent.GetBytes();
                if (includePrivateParameters)
                {
                    result.P = this.prime1.GetBytes();
                    result.Q = this.prime2.GetBytes();
                    result.DP = this.exponent1.GetBytes();
                    result.DQ = this.exponent2.GetBytes();
                    result.InverseQ = this.coefficient.GetBytes();
                    result.D = this.privateExponent.GetBytes();
                }
                return result;
            }

            /// <summary>
            /// Raw public-key operation: data^exponent mod modulus. Its checks require the input to
            /// be one full block whose value is below the modulus.
            /// </summary>
            public byte[] EncryptBlock(byte[] data)
            {
                checked
                {
                    if (data.Length != this.keyByteLength)
                    {
                        throw new ArgumentException("Data length is incorrect.");
                    }
                    if (object.ReferenceEquals(this.modulus, null))
                    {
                        throw new ArgumentException("Key has no modulus property.");
                    }
                    LicenseKeyProvider.BigNumber right = new LicenseKeyProvider.BigNumber(data);
                    if (right >= this.modulus)
                    {
                        throw new ArgumentException("Input data is not in range (less than Key Modulus).");
                    }
                    right = right.ModPow(this.exponent, this.modulus);

                    // The result is left-padded with zeros to keyByteLength, so callers get a
                    // full-width block even when the numeric result has leading zero bytes.
                    return this.PadToLength(right.GetBytes(), this.keyByteLength);
                }
            }

            /// <summary>
            /// Raw private-key operation: data^privateExponent mod modulus. It has the same length
            /// and range rules as EncryptBlock but needs a private exponent.
            /// </summary>
            public byte[] DecryptBlock(byte[] data)
            {
                checked
                {
                    if (data.Length != this.keyByteLength)
                    {
                        throw new ArgumentException("Data length is incorrect.");
                    }
                    if (object.ReferenceEquals(this.privateExponent, null))
                    {
                        throw new ArgumentException("Key has no private exponent.");
                    }
                    LicenseKeyProvider.BigNumber right = new LicenseKeyProvider.BigNumber(data);
                    if (right >= this.modulus)
                    {
                        throw new ArgumentException("Input data is not in range (less than Key Modulus).");
                    }
                    right = right.ModPow(this.privateExponent, this.modulus);

                    return this.PadToLength(right.GetBytes(), this.keyByteLength);
                }
            }

            /// <summary>
            /// Applies the public key to the signature and walks the padding. The layout expected
            /// is 00 01, then FF bytes, then a 00 separator, then exactly 34 bytes made of
            /// DigestInfoPrefix and the 16-byte digest. Any other shape returns false rather than
            /// throwing, unless EncryptBlock itself throws.
            /// </summary>
            public bool VerifyPaddedDigest(byte[] digest, byte[] signature)
            {
                checked
                {
                    int num = signature.Length;
                    if (num != this.keyByteLength)
                    {
                        return false;
                    }
                    byte[] array = this.EncryptBlock(signature);
                    // The first two bytes of the decoded block must be 00 01.
                    if (array[0] != 0 || array[1] != 1)
                    {
                        return false;
                    }
                    int length = array.Length;
                    // Steps over the FF filler. A zero byte ends the filler and starts the tail
                    // check, and any byte other than 00 or FF stops the loop, which leads to
                    // false.
                    for (int index = 2; index < length - 1; index++)
                    {
                        byte b = array[index];
                        if (b == 0)
                        {
                            index++;
                            int remaining = length - index;
                            // With a 256-byte block, the separator must sit at index 221 so that
                            // 256 - 222 leaves 34 bytes.
                            if (remaining == 34)
                            {
                                // The tail must hold 5 at offset 13. That byte is then zeroed so
                                // that the comparison against DigestInfoPrefix, which has 0 at
                                // that position, can match.
                                if (array[index + 13] != 5)
                                {
                                    return false;
                                }
                                array[index + 13] = 0;
                                if (!this.ByteSequenceEquals(array, index, LicenseKeyProvider.ManagedRsa.DigestInfoPrefix, 0, LicenseKeyProvider.ManagedRsa.DigestInfoPrefix.Length))
                                {
                                    return false;
                                }
                                // The last 16 bytes must equal the first 16 bytes of the supplied
                                // digest.
                                return this.ByteSequenceEquals(array, index + LicenseKeyProvider.ManagedRsa.DigestInfoPrefix.Length, digest, 0, 16);
                            }
                            return false;
                        }
                        if (b != 255)
                        {
                            break;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Hashes data with Environment2.Checks.ComputeHash and checks the signature against
            /// the result. Only the first 16 bytes of that hash are compared.
            /// </summary>
            public bool VerifyHash(byte[] data, byte[] signature)
            {
                byte[] value = Environment2.Checks.ComputeHash(data);
                return this.VerifyPaddedDigest(value, signature);
            }

            public override byte[] EncryptValue(byte[] data)
            {
                return this.EncryptBlock(data);
            }

            public override byte[] DecryptValue(byte[] data)
            {
                return this.DecryptBlock(data);
            }

            public override string KeyExchangeAlgorithm
            {
                get
                {
                    return "RSA";
                }
            }

            public override string SignatureAlgorithm
            {
                get
                {
                    return "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
                }
            }

            /// <summary>
            /// The key size is fixed by the constructor. The setter always throws, and the getter
            /// converts the stored byte count back to bits.
            /// </summary>
            public override int KeySize
            {
                get
                {
                    // checked makes an overflowing multiplication throw instead of wrapping.
                    return checked(this.keyByteLength * 8);
                }
                set
                {
                    throw new ArgumentException();
                }
            }

            /// <summary>
            /// Drops the references to every key component. The disposing flag is not consulted.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                this.privateExponent = (this.coefficient = (this.exponent2 = (this.exponent1 = (this.prime2 = (this.prime1 = (this.exponent = (this.modulus = null)))))));
            }

            /// <summary>
            /// Compares count bytes starting at the two offsets. The caller must make sure both
            /// ranges lie inside their arrays, or indexing throws.
            /// </summary>
            private bool ByteSequenceEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
            {
                checked
                {
                    bool result;
                    for (int i = 0; i < count; i++)
                    {
                        if (first[i + firstOffset] != second[i + secondOffset])
                        {
                            result = false;
                            return result;
                        }
                    }
                    result = true;
                    return result;
                }
            }

            /// <summary>
            /// Returns data itself when it is already size bytes or longer, without trimming it.
            /// Otherwise it right-aligns data in a new array, so 3 bytes padded to 5 become 00 00
            /// b0 b1 b2.
            /// </summary>
            internal byte[] PadToLength(byte[] data, int size)
            {
                checked
                {
                    int length = data.Length;
                    byte[] result;
                    if (length >= size)
                    {
                        result = data;
                    }
                    else
                    {
                        byte[] array = new byte[size];
                        int num = size - length;
                        for (int i = 0; i < num; i++)
                        {
                            array[i] = 0;
                        }
                        Array.Copy(data, 0, array, num, length);
                        result = array;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Reads the current element's text as Base64 into value, but only when elementName
            /// matches expectedName, ignoring case. On a mismatch it leaves value and the reader
            /// untouched and returns false.
            /// </summary>
            private bool ReadXmlBigNumber(XmlReader reader, string elementName, string expectedName, ref LicenseKeyProvider.BigNumber value)
            {
                bool result;
                if (string.Compare(elementName, expectedName, true) != 0)
                {
                    result = false;
                }
                else
                {
                    string text = reader.ReadString();
                    byte[] bytes = Convert.FromBase64String(text);
                    LicenseKeyProvider.BigNumber number = new LicenseKeyProvider.BigNumber(bytes);
                    value = number;
                    result = true;
                }
                return result;
            }
        }

        [LicenseProvider(typeof(LicenseKeyProvider))]
        private class LicenseValidator
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void ValidateLicense()
            {
                // Resolves a type through MetadataHandles.HandleResolver and hands it to
                // LicenseManager.Validate, which throws a LicenseException when no valid license
                // is granted for that type.
                LicenseManager.Validate(Type.GetTypeFromHandle(MetadataHandles.HandleResolver.GetTypeHandle(33554449)));
            }
        }

        /// <summary>
        /// License object that holds an owner and the key string. Dispose releases nothing.
        /// </summary>
        internal class ProtectedLicense : License
        {
            private object owner;

            private object licenseKey;

            internal object tag;

            public ProtectedLicense(object owner, string licenseKey)
            {
                this.owner = owner;
                this.licenseKey = licenseKey;
            }

            public override string LicenseKey
            {
                get
                {
                    // The key is stored as object and cast back, so only a string can have been
                    // stored through the constructor.
                    return (string)this.licenseKey;
                }
            }

            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// Bundles the data for an activation check with an optional timer. The static
        /// ActiveInstance slot is shared by all instances.
        /// </summary>
        private class ActivationState
        {
            public ActivationState(LicenseKeyProvider.LicenseState state, LicenseKeyProvider.LicenseData data, Type type, byte[] key, byte[] content)
            {
                // The empty arrays are placeholders that the key and content arguments replace a
                // few lines later.
                this.keyBytes = new byte[0];
                this.dataBytes = new byte[0];
                this.owner = state;
                this.license = data;
                this.targetType = type;
                this.keyBytes = key;
                this.dataBytes = content;
            }
            /// <summary>
            /// Stops the timer if one was set, then clears the shared ActiveInstance slot whether
            /// or not it refers to this instance.
            /// </summary>
            public void Release()
            {
                if (this.renewalTimer != null)
                {
                    this.renewalTimer.Dispose();
                }
                LicenseKeyProvider.ActivationState.ActiveInstance = null;
            }
            private bool disposed;
            private object owner;
            private object license;
            private Type targetType;
            private object keyBytes;
            private object dataBytes;
            public static object ActiveInstance;
            internal Timer renewalTimer;
            public object payload;
        }

        private partial class AssemblyMonitor
        {
            /// <summary>
            /// Timer callback that counts a use and, once the limit in licenseInfo is reached,
            /// records the activation status, saves the license data and, depending on flags, shows
            /// a message and ends the process. All exceptions are swallowed, so a failure at any
            /// step silently skips the steps after it.
            /// </summary>
            public void OnTrialCheck(object sender)
            {
                try
                {
                    // Disposes the check timer first so that the callback does not keep repeating.
                    // A failure here is ignored so that counting still happens.
                    this.checkTimer.Dispose();
                }
                catch (Exception)
                {
                }
                // counted ensures that repeated callbacks on the same monitor add at most one to
                // readTimeout.
                if (!this.counted)
                {
                    LicenseKeyProvider.TimeoutSettings settings = this.usage;
                    settings.readTimeout += 1;
                    this.counted = true;
                }
                try
                {
                    // With AllowDesigner set, enforcement starts once readTimeout reaches
                    // connectTimeout; for example, with connectTimeout 3, the third counted use
                    // triggers it. Without AllowDesigner, any count above zero triggers it. If
                    // licenseInfo is null, reading AllowDesigner throws and the outer catch skips
                    // everything.
                    if (this.licenseInfo.AllowDesigner && this.usage.connectTimeout <= this.usage.readTimeout || !this.licenseInfo.AllowDesigner && this.usage.readTimeout > 0)
                    {
                        // AllowExport chooses between the ServerClient and ClientOnly activation
                        // statuses.
                        if (this.licenseInfo != null && this.licenseInfo.AllowExport)
                        {
                            Licensing.LicenseStore.GetLicensedComponent().SetActivationStatus(ActivationEnums.ActivationStatus.ServerClient);
                        }
                        else
                        {
                            Licensing.LicenseStore.GetLicensedComponent().SetActivationStatus(ActivationEnums.ActivationStatus.ClientOnly);
                        }
                        // The license data is written back to wherever it is stored, either the
                        // disk or an external assembly. Any other storage kind saves nothing.
                        if (Licensing.LicenseStore.GetLicensedComponent().GetStorageKind() == Resources.StorageKind.HDD)
                        {
                            Licensing.LicenseStore.GetLicensedComponent().SaveToDisk(Licensing.LicenseStore.GetLicensedComponent().GetLicenseData());
                        }
                        if (Licensing.LicenseStore.GetLicensedComponent().GetStorageKind() == Resources.StorageKind.ExternalAssembly)
                        {
                            Licensing.LicenseStore.GetLicensedComponent().SaveToAssembly(Licensing.LicenseStore.GetLicensedComponent().GetLicenseData());
                        }
                        if (this.licenseInfo.AllowThemes)
                        {
                            if (this.licenseInfo.AllowRestore)
                            {
                                // When activated, starts a second timer that fires after
                                // retryCount milliseconds and then every 30 seconds, running
                                // ExpiryTimerHandler.OnExpired. The timer is kept in the static
                                // ExpiryTimer field so that the handler can dispose it.
                                if (LicenseKeyProvider.isActivated)
                                {
                                    LicenseKeyProvider.ExpiryTimerHandler.ExpiryTimer = new Timer(new TimerCallback(new LicenseKeyProvider.ExpiryTimerHandler().OnExpired), null, LicenseKeyProvider.retryCount, 30000);
                                }
                                try
                                {
                                    // Disables input to the process's main window. A failure, for
                                    // example when there is no main window, is ignored.
                                    LicenseKeyProvider.EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
                                }
                                catch (System.Exception ex)
                                {
                                }
                            }
                            // VendorName is cast to a string and used as the message text.
                            string message = (string)this.licenseInfo.VendorName;
                            LicenseKeyProvider.ShowMessage(message);
                        }
                        // Shuts down the license store before any termination, so it runs even
                        // when the process keeps going.
                        Licensing.LicenseStore.Shutdown();
                        if (this.licenseInfo.AllowRestore)
                        {
                            try
                            {
                                // Ends the process with exit code 1 when AllowRestore is set.
                                LicenseKeyProvider.TerminateProcess(LicenseKeyProvider.GetCurrentProcess(), 1);
                            }
                            catch (System.Exception ex2)
                            {
                            }
                        }
                    }
                }
                catch (System.Exception ex3)
                {
                }
            }
        }

        private class ExpiryTimerHandler
        {
            /// <summary>
            /// Runs when the expiry timer fires. It stops that timer, shuts down the license store
            /// and ends the process with exit code 1, ignoring any termination failure. It relies
            /// on ExpiryTimer having been assigned before the first callback.
            /// </summary>
            internal void OnExpired(object sender)
            {
                ExpiryTimer.Dispose();
                Licensing.LicenseStore.Shutdown();
                try
                {
                    LicenseKeyProvider.TerminateProcess(LicenseKeyProvider.GetCurrentProcess(), 1);
                }
                catch (Exception ex)
                {
                }
            }
            /// <summary>
            /// Shared between OnTrialCheck, which assigns it, and OnExpired, which disposes it.
            /// </summary>
            public static Timer ExpiryTimer;
        }

        /// <summary>
        /// Holds the data for a validation pass, with an optional timer and a static
        /// ValidationInstance slot shared by all instances.
        /// </summary>
        private class ValidationState
        {
            public ValidationState(LicenseKeyProvider.LicenseState state, LicenseKeyProvider.LicenseData data, Type type, byte[] key, byte[] content)
            {
                this.keyBytes = new byte[0];
                this.dataBytes = new byte[0];
                this.owner = state;
                this.license = data;
                this.targetType = type;
                this.keyBytes = key;
                this.dataBytes = content;
            }
            /// <summary>
            /// Disposes validationTimer if it is set, then clears ValidationInstance
            /// unconditionally.
            /// </summary>
            public void Release()
            {
                if (this.validationTimer != null)
                {
                    this.validationTimer.Dispose();
                }
                LicenseKeyProvider.ValidationState.ValidationInstance = null;
            }
            private bool released;
            private object owner;
            private object license;
            private Type targetType;
            private object keyBytes;
            private object dataBytes;
            public static object ValidationInstance;
            public Timer validationTimer;
            public object validationPayload;
        }

        /// <summary>
        /// Holds the data for an expiry check, with an optional timer and a static ExpiryInstance
        /// slot shared by all instances.
        /// </summary>
        private class ExpiryState
        {
            /// <summary>
            /// Disposes expiryTimer if it is set, then clears ExpiryInstance unconditionally.
            /// </summary>
            public void ReleaseExpiry()
            {
                if (this.expiryTimer != null)
                {
                    this.expiryTimer.Dispose();
                }
                LicenseKeyProvider.ExpiryState.ExpiryInstance = null;
            }
            /// <summary>
            /// As in the other state classes, the empty arrays are immediately replaced by the key
            /// and content arguments.
            /// </summary>
            public ExpiryState(LicenseKeyProvider.LicenseState state, LicenseKeyProvider.LicenseData data, Type type, byte[] key, byte[] content)
            {
                this.keyBytes = new byte[0];
                this.dataBytes = new byte[0];
                this.owner = state;
                this.license = data;
                this.targetType = type;
                this.keyBytes = key;
                this.dataBytes = content;
            }
            private bool expiryDisposed;
            private object owner;
            private object license;
            private Type targetType;
            private object keyBytes;
            private object dataBytes;
            public static object ExpiryInstance;
            public Timer expiryTimer;
            public object expiryPayload;
        }
    }
}
