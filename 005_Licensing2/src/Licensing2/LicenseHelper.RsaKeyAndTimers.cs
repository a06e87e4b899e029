/*
 * Verifies RSA signatures over license data using its own big-number arithmetic, and reacts when a
 * license runs out. RsaKeyPair keeps the key as BigNumber parts, applies the public exponent to a
 * signature, and checks the recovered block against a fixed 18-byte table followed by a 16-byte
 * digest. The three ValidationState classes each pair a license state, a record, a type and the
 * signed bytes with an instance timer and a static shared timer, which their release methods
 * clear. When the expiry timer fires, AssemblyWatcher advances a probe counter, records an expired
 * status and saves it to the configured storage. It may then warn the user and schedule
 * ExpiryNotifier, after which it shuts the engine down and may end the process.
 */
using System;
using System.Security.Cryptography;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using App.Hashing;
using Runtime.Handles;
using StorageModels;

namespace Licensing2
{
    internal partial class LicenseHelper : LicenseProvider
    {
        /// <summary>
        /// RSA implementation whose key parts are held as BigNumber objects in untyped fields and
        /// cast back on each use. Every block operation requires input exactly KeySizeBytes long
        /// and returns output left-padded to that same length.
        /// </summary>
        internal class RsaKeyPair : RSA
        {
            private const int PrivateBlockType = 1;
            private const int PublicBlockType = 2;
            /// <summary>
            /// Byte table compared against the 18 bytes that precede the digest in a recovered
            /// signature block; it is filled once by the static constructor.
            /// </summary>
            internal static object Md5DigestInfoPrefix;

            /// <summary>
            /// Key length in bytes, not bits; KeySize multiplies it by 8.
            /// </summary>
            internal int KeySizeBytes;
            internal object Modulus;
            internal object Exponent;
            internal object P;
            internal object Q;
            internal object DP;
            internal object DQ;
            internal object InverseQ;
            internal object D;

            static RsaKeyPair()
            {
                Md5DigestInfoPrefix = new byte[]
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
            }

            /// <summary>
            /// The default length of 256 bytes corresponds to a 2048-bit key.
            /// </summary>
            public RsaKeyPair()
            {
                KeySizeBytes = 256;
            }

            public RsaKeyPair(int keySize)
            {
                // Integer division truncates, so 1024 gives 128 bytes, while 1020 gives 127.
                KeySizeBytes = keySize / 8;
            }

            /// <summary>
            /// Modulus and Exponent are always wrapped. Each private part stays null when it is
            /// absent from the parameters, so a public-only import makes DecryptBlock reject input
            /// because D is null.
            /// </summary>
            public override void ImportParameters(RSAParameters parameters)
            {
                Modulus = new BigNumber(parameters.Modulus);
                Exponent = new BigNumber(parameters.Exponent);
                P = !object.ReferenceEquals(parameters.P, null) ? new BigNumber(parameters.P) : null;
                Q = !object.ReferenceEquals(parameters.Q, null) ? new BigNumber(parameters.Q) : null;
                DP = !object.ReferenceEquals(parameters.DP, null) ? new BigNumber(parameters.DP) : null;
                DQ = !object.ReferenceEquals(parameters.DQ, null) ? new BigNumber(parameters.DQ) : null;
                InverseQ = !object.ReferenceEquals(parameters.InverseQ, null) ? new BigNumber(parameters.InverseQ) : null;
                D = !object.ReferenceEquals(parameters.D, null) ? new BigNumber(parameters.D) : null;
            }

            /// <summary>
            /// The public parts are always exported; the six private parts are added only on
            /// request and are read from whatever ImportParameters stored.
            /// </summary>
            public override RSAParameters ExportParameters(bool includePrivateParameters)
            {
                RSAParameters parameters;
                parameters = new RSAParameters();
                parameters.Modulus = ((BigNumber)Modulus).ToByteArray();
                parameters.Exponent = ((BigNumber)Exponent).ToByteArray();
                if (includePrivateParameters)
                {
                    parameters.P = ((BigNumber)P).ToByteArray();
                    parameters.Q = ((BigNumber)Q).ToByteArray();
                    parameters.DP = ((BigNumber)DP).ToByteArray();
                    parameters.DQ = ((BigNumber)DQ).ToByteArray();
                    parameters.InverseQ = ((BigNumber)InverseQ).ToByteArray();
                    parameters.D = ((BigNumber)D).ToByteArray();
                }

                return parameters;
            }

            /// <summary>
            /// Raises the block to the public exponent modulo the modulus. VerifyDigest uses this
            /// to recover the padded block from a signature.
            /// </summary>
            public byte[] EncryptBlock(byte[] block)
            {
                if (block.Length != KeySizeBytes)
                {
                    throw new ArgumentException(CryptoHelper.LoadResourceString(55958));
                }

                if (object.ReferenceEquals(Modulus, null))
                {
                    throw new ArgumentException(CryptoHelper.LoadResourceString(56030));
                }

                // The block is rejected when its numeric value is not below the modulus, because
                // modular exponentiation would otherwise reduce it and change the data.
                BigNumber value = new BigNumber(block);
                if (value >= (BigNumber)Modulus)
                {
                    throw new ArgumentException(CryptoHelper.LoadResourceString(56056));
                }

                value = value.ModPow((BigNumber)Exponent, (BigNumber)Modulus);
                byte[] result = value.ToByteArray();

                // A result with fewer bytes than the key gains leading zeros; for example, 127
                // bytes becomes 128 with a zero at index 0.
                return PadToLength(result, KeySizeBytes);
            }

            /// <summary>
            /// Private-key counterpart of EncryptBlock. It uses D and the modulus only; P, Q, DP,
            /// DQ and InverseQ are not consulted.
            /// </summary>
            public byte[] DecryptBlock(byte[] block)
            {
                if (block.Length != KeySizeBytes)
                {
                    throw new ArgumentException(CryptoHelper.LoadResourceString(55958));
                }

                if (object.ReferenceEquals(D, null))
                {
                    throw new ArgumentException(CryptoHelper.LoadResourceString(56102));
                }

                BigNumber value = new BigNumber(block);
                if (value >= (BigNumber)Modulus)
                {
                    throw new ArgumentException(CryptoHelper.LoadResourceString(56056));
                }

                value = value.ModPow((BigNumber)D, (BigNumber)Modulus);
                byte[] result = value.ToByteArray();

                return PadToLength(result, KeySizeBytes);
            }

            /// <summary>
            /// Checks a PKCS#1 v1.5 style block. It must start with 0 and 1, continue with 255
            /// filler bytes, then have a 0 separator followed by exactly 34 bytes: the 18-byte
            /// table and then the 16-byte digest. With a 128-byte key, the separator must sit at
            /// index 93, leaving 128 − 94 = 34 bytes. Any other layout returns false rather than
            /// throwing.
            /// </summary>
            public bool VerifyDigest(byte[] digest, byte[] signature)
            {
                int signatureLength = signature.Length;
                // Returning false here, before EncryptBlock runs, keeps a wrong-length signature
                // from reaching EncryptBlock's length exception.
                if (signatureLength != KeySizeBytes)
                {
                    return false;
                }
                byte[] block = EncryptBlock(signature);
                if (block[0] != 0 || block[1] != 1)
                {
                    return false;
                }
                // The loop stops one byte short of the end, so a block with no separator falls
                // through to the final false.
                for (int total = block.Length, index = 2; index < total - 1; index++)
                {
                    byte current = block[index];
                    if (current == 0)
                    {
                        // Moves index past the separator so that it points at the first byte of
                        // the 18-byte table.
                        index++;
                        int remaining = total - index;
                        if (remaining == 34)
                        {
                            // The byte at offset 13 inside the table region must be 5; it is then
                            // zeroed before the table comparison runs over all 18 bytes.
                            if (block[index + 13] != 5)
                            {
                                return false;
                            }
                            block[index + 13] = 0;
                            if (!MatchBytes(block, index, (byte[])Md5DigestInfoPrefix, 0, 18))
                            {
                                return false;
                            }
                            // Only the first 16 bytes of digest are compared, so a longer digest
                            // array passes if its prefix matches.
                            return MatchBytes(block, index + 18, digest, 0, 16);
                        }
                        return false;
                    }
                    else
                    {
                        if (current != 255)
                        {
                            // Any byte other than 255 or 0 in the filler region ends the scan, and
                            // the method returns false.
                            break;
                        }
                    }
                }
                return false;
            }

            public bool VerifyData(byte[] data, byte[] signature)
            {
                // The digest from CryptoHelper.ComputeHash2 must be at least 16 bytes long for the
                // comparison in VerifyDigest.
                byte[] digest = CryptoHelper.ComputeHash2(data);
                return VerifyDigest(digest, signature);
            }

            public override byte[] EncryptValue(byte[] rgb)
            {
                return EncryptBlock(rgb);
            }

            public override byte[] DecryptValue(byte[] rgb)
            {
                return DecryptBlock(rgb);
            }

            public override string KeyExchangeAlgorithm
            {
                get
                {
                    return CryptoHelper.LoadResourceString(56144);
                }
            }

            public override string SignatureAlgorithm
            {
                get
                {
                    return CryptoHelper.LoadResourceString(56178);
                }
            }

            public override int KeySize
            {
                get
                {
                    return KeySizeBytes * 8;
                }

                set
                {
                    // The key length is fixed by the constructor, and any attempt to change it
                    // throws.
                    throw new ArgumentException();
                }
            }

            /// <summary>
            /// Drops the references to all eight key parts so they can no longer be used;
            /// KeySizeBytes is left as it was.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                D = null;
                InverseQ = null;
                DQ = null;
                DP = null;
                Q = null;
                P = null;
                Exponent = null;
                Modulus = null;
            }

            /// <summary>
            /// Compares count bytes at the two offsets and stops at the first mismatch. The caller
            /// must make sure both ranges are in bounds.
            /// </summary>
            private bool MatchBytes(byte[] source, int sourceOffset, byte[] expected, int expectedOffset, int count)
            {
                for (int index = 0; index < count; index++)
                {
                    if (source[index + sourceOffset] != expected[index + expectedOffset])
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Returns the input array itself, not a copy, when it is already at least length bytes
            /// long; longer input is not truncated.
            /// </summary>
            internal byte[] PadToLength(byte[] data, int length)
            {
                int dataLength = data.Length;
                if (dataLength >= length)
                {
                    return data;
                }
                byte[] padded = new byte[length];
                int padding = length - dataLength;
                for (int index = 0; index < padding; index++)
                {
                    padded[index] = 0;
                }
                Array.Copy(data, 0, padded, padding, dataLength);
                return padded;
            }

            /// <summary>
            /// Reads the element text only when the names match, ignoring case. It then
            /// Base64-decodes the text into a BigNumber; value is left untouched when it returns
            /// false.
            /// </summary>
            private bool TryReadNumberElement(XmlReader reader, string elementName, string expectedName, ref BigNumber value)
            {
                if (string.Compare(elementName, expectedName, true) != 0)
                {
                    return false;
                }
                string text = reader.ReadString();
                byte[] bytes = Convert.FromBase64String(text);
                BigNumber number = new BigNumber(bytes);
                value = number;
                return true;
            }
        }

        internal partial class BigNumber
        {
            /// <summary>
            /// Number of words in use, which can be smaller than the length of the Words array.
            /// </summary>
            private uint WordCount;
            private object Words;

            public BigNumber(BigNumber.BigNumberSign sign, uint size)
            {
                WordCount = 1u;
                Words = new uint[size];
                WordCount = size;
            }

            public BigNumber(BigNumber other)
            {
                WordCount = 1u;
                // Cloning gives the new number its own array, so later changes to one number do
                // not affect the other.
                Words = (uint[])((Array)other.Words).Clone();
                WordCount = other.WordCount;
            }

            /// <summary>
            /// Copies only the used words of other into a new array of size words. size must be at
            /// least other.WordCount, or the copy runs past the end of the array.
            /// </summary>
            public BigNumber(BigNumber other, uint size)
            {
                WordCount = 1u;
                Words = new uint[size];
                for (uint index = 0u; index < other.WordCount; index++)
                {
                    ((uint[])Words)[index] = ((uint[])other.Words)[index];
                }
                WordCount = other.WordCount;
            }
        }

        /// <summary>
        /// Names LicenseHelper as the provider that LicenseManager consults for this class.
        /// </summary>
        [LicenseProvider(typeof(LicenseHelper))]
        private class LicenseValidator
        {
            private void ValidateLicense()
            {
                // The licensed type comes from a runtime type handle rather than a typeof
                // expression; LicenseManager.Validate throws when validation does not produce a
                // license.
                LicenseManager.Validate(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554449)));
            }
        }

        /// <summary>
        /// License object carrying the owner and key passed at construction, plus a separate
        /// LicenseData slot set from outside.
        /// </summary>
        internal class PendingLicense : License
        {
            private object owner;
            private object key;
            internal object LicenseData;

            public PendingLicense(object owner, string key)
            {
                this.owner = owner;
                this.key = key;
            }

            public override string LicenseKey
            {
                get
                {
                    return (string)key;
                }
            }

            /// <summary>
            /// Holds no resources of its own to release.
            /// </summary>
            public override void Dispose()
            {
            }
        }

        private class ValidationStateC
        {
            /// <summary>
            /// Static, so every ValidationStateC instance shares this single timer slot, which the
            /// release method clears.
            /// </summary>
            internal static object SharedTimerC;
            internal object Timer;
            private object state;
            private object record;
            internal object Payload;
            private bool disposed;
            private Type licensedType;
            private object data;
            private object signature;

            /// <summary>
            /// Disposes only this instance's timer but clears the shared static slot for all
            /// instances.
            /// </summary>
            public void ReleaseValidationStateC()
            {
                if (Timer != null)
                {
                    ((Timer)Timer).Dispose();
                }
                SharedTimerC = null;
            }

            public ValidationStateC(LicenseState state, LicenseRecord record, Type licensedType, byte[] data, byte[] signature)
            {
                // These empty arrays are replaced at once by the arguments, so a null argument
                // still leaves the field null.
                this.data = new byte[0];
                this.signature = new byte[0];
                this.state = state;
                this.record = record;
                this.licensedType = licensedType;
                this.data = data;
                this.signature = signature;
            }
        }

        private class ValidationStateA
        {
            /// <summary>
            /// Static slot shared by all ValidationStateA instances and cleared by
            /// ReleaseValidationStateA.
            /// </summary>
            internal static object SharedTimerA;
            internal object Timer;
            internal object Payload;
            private bool disposed;
            private object state;
            private object record;
            private Type licensedType;
            private object data;
            private object signature;

            /// <summary>
            /// Same layout as ValidationStateC; the initial empty arrays are overwritten by the
            /// data and signature arguments.
            /// </summary>
            public ValidationStateA(LicenseState state, LicenseRecord record, Type licensedType, byte[] data, byte[] signature)
            {
                this.data = new byte[0];
                this.signature = new byte[0];
                this.state = state;
                this.record = record;
                this.licensedType = licensedType;
                this.data = data;
                this.signature = signature;
            }

            public void ReleaseValidationStateA()
            {
                if (Timer != null)
                {
                    ((Timer)Timer).Dispose();
                }
                SharedTimerA = null;
            }
        }

        private class ExpiryNotifier
        {
            /// <summary>
            /// Static timer that fires OnTimerElapsed; AssemblyWatcher assigns it when it schedules
            /// a forced exit.
            /// </summary>
            internal static object CallbackTimer;

            /// <summary>
            /// Disposes the static timer first so the 30-second period does not fire again. It then
            /// shuts down the engine state and ends the current process with exit code 1, ignoring
            /// any exception from that last call.
            /// </summary>
            internal void OnTimerElapsed(object state)
            {
                ((Timer)CallbackTimer).Dispose();
                LicenseRuntime.EngineState.Shutdown();
                try
                {
                    TerminateProcess(GetCurrentProcess(), 1);
                }
                catch { }
            }
        }

        private class ValidationStateB
        {
            /// <summary>
            /// Static slot shared by all ValidationStateB instances and cleared by
            /// ReleaseValidationStateB.
            /// </summary>
            internal static object SharedTimerB;
            internal object Timer;
            private object state;
            private object record;
            internal object Payload;
            private bool disposed;
            private Type licensedType;
            private object data;
            private object signature;

            public void ReleaseValidationStateB()
            {
                if (Timer != null)
                {
                    ((Timer)Timer).Dispose();
                }
                SharedTimerB = null;
            }

            public ValidationStateB(LicenseState state, LicenseRecord record, Type licensedType, byte[] data, byte[] signature)
            {
                this.data = new byte[0];
                this.signature = new byte[0];
                this.state = state;
                this.record = record;
                this.licensedType = licensedType;
                this.data = data;
                this.signature = signature;
            }
        }

        private partial class AssemblyWatcher
        {
            /// <summary>
            /// Any exception from disposing the timer is swallowed, so the expiry handling still
            /// runs if the timer is null or already disposed.
            /// </summary>
            internal void OnExpiryTimerElapsed(object timerState)
            {
                try
                {
                    ((Timer)ExpiryTimer).Dispose();
                }
                catch { }
                // The flag makes repeated firings advance EndIndex only once per watcher.
                if (!counterIncremented)
                {
                    ProbeWindow counter = (ProbeWindow)CounterState;
                    counter.EndIndex = counter.EndIndex + 1;
                    counterIncremented = true;
                }
                try
                {
                    LicenseState state = (LicenseState)licenseContext;
                    ProbeWindow probe = (ProbeWindow)CounterState;
                    // With flag27 set, expiry means StartIndex <= EndIndex; for example,
                    // StartIndex 3 and EndIndex 2 becomes 3 after the increment, which counts as
                    // expired. Without flag27, any positive EndIndex counts.
                    if ((state.flag27 && probe.StartIndex <= probe.EndIndex) || (!state.flag27 && probe.EndIndex > 0))
                    {
                        // flag14 selects the evaluation variant of the expired status.
                        if (state != null && state.flag14)
                        {
                            LicenseRuntime.EngineState.GetInstance().SetStatus(LicenseEvents.LicenseStatus.EvaluationExpired);
                        }
                        else
                        {
                            LicenseRuntime.EngineState.GetInstance().SetStatus(LicenseEvents.LicenseStatus.Expired);
                        }
                        // The new status is written to whichever storage kind the engine reports,
                        // and skipped for any other kind.
                        if (LicenseRuntime.EngineState.GetInstance().GetStorageKind() == StorageKind.HardDisk)
                        {
                            LicenseRuntime.EngineState.GetInstance().SaveToDisk(LicenseRuntime.EngineState.GetInstance().GetLicenseData());
                        }
                        if (LicenseRuntime.EngineState.GetInstance().GetStorageKind() == StorageKind.ExternalAssembly)
                        {
                            LicenseRuntime.EngineState.GetInstance().SaveToAssembly(LicenseRuntime.EngineState.GetInstance().GetLicenseData());
                        }
                        if (state.flag35)
                        {
                            if (state.flag30)
                            {
                                if (IsCacheValid)
                                {
                                    // When flag30 and IsCacheValid are both set, ExpiryNotifier
                                    // fires after CacheIndex milliseconds and every 30000 ms after
                                    // that, ending the process even if the message below is never
                                    // dismissed.
                                    ExpiryNotifier.CallbackTimer = new Timer(new TimerCallback(new ExpiryNotifier().OnTimerElapsed), null, CacheIndex, 30000);
                                }
                                try
                                {
                                    // Disabling the main window blocks input while the message is
                                    // shown; failures, such as a process without a window, are
                                    // ignored.
                                    EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
                                }
                                catch { }
                            }
                            string message = (string)state.text13;
                            ShowMessage(message);
                        }
                        // The engine state shuts down before the process is terminated. Without
                        // TerminateOnExpiry the process keeps running after the status has been
                        // saved.
                        LicenseRuntime.EngineState.Shutdown();
                        // flag30 is the same setting that armed the ExpiryNotifier timer above, so
                        // the process ends here if the message returns first.
                        if (state.flag30)
                        {
                            try
                            {
                                TerminateProcess(GetCurrentProcess(), 1);
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            }
        }
    }
}
