using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LicenseEnums;

namespace LicenseValidation
{
    internal partial class HardwareLicenseProvider : LicenseProvider
    {
        // The standard xorshift seeds and the factors that scale a 31-bit or 32-bit draw to
        // 0..1.
        private const uint SeedA = 842502087u;
        private const uint SeedB = 3579807591u;
        private const uint SeedC = 273326509u;
        private const double ScaleToUnit = 4.656612873077393E-10;
        private const double ScaleToUnitLong = 2.3283064365386963E-10;
        private const uint genericReadAccess = 0x80000000u;
        private const uint genericWriteAccess = 0x40000000u;

        private uint stateA;
        private uint stateB;
        private uint stateC;
        private uint stateD;
        private uint bitMask = 1;
        private uint lastBits;

        internal static object SyncRoot;
        // The licence's store name and its AES key and IV are hidden data; they stay unset, so no
        // stored licence can be read or written.
        internal static object DefaultName;
        internal static byte[] SaltBytes;
        internal static byte[] IvBytes;
        internal static object AlternateName;
        internal static object ProductPrefix;
        private static object cachedMachineKey;
        private static DateTime lastCheck;
        private static bool TaLjTwmaXs;
        private static bool TimerEnabled;
        private static int TimerDueTime;
        private static bool CleanupPending;
        private static object knownHashes;
        private static object knownKeys;
        private static bool serialLoaded;
        private static object cachedWmiSerial;
        private static bool biosLoaded;
        private static object cchjaJ8NpE;
        private static bool boardLoaded;
        private static object cachedBoardCode;
        private static bool macLoaded;
        private static object cachedMacCode;
        private static bool cpuLoaded;
        private static object cachedCpuId;
        private static bool uuidLoaded;
        private static object cachedUuid;
        private static bool qQ3jA8Sjve;
        private static object rm5jmwNPDE;
        private static bool fallbackLoaded;
        private static object cachedFallbackSerial;

        [DllImport("user32.dll", EntryPoint = "EnableWindow")]
        internal static extern bool EnableWindow(IntPtr windowHandle, bool enable);

        [DllImport("kernel32.dll", EntryPoint = "TerminateProcess", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool TerminateProcess(IntPtr process, int exitCode);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32", EntryPoint = "GetFileSize", SetLastError = true)]
        private static extern uint GetFileSize(uint file, IntPtr fileSizeHigh);

        [DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
        private static extern uint ReadFile(uint file, byte[] buffer, uint bytesToRead, ref uint bytesRead, IntPtr overlapped);

        [DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
        private static extern uint CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private static extern bool WriteFile(uint file, byte[] buffer, uint bytesToWrite, ref uint bytesWritten, IntPtr overlapped);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(uint handle);

        [MethodImpl(MethodImplOptions.NoInlining)]
        static HardwareLicenseProvider()
        {
            SyncRoot = new object();
            AlternateName = "";
            ProductPrefix = "";
            knownHashes = new Hashtable();
            knownKeys = new Hashtable();
            cachedWmiSerial = "";
            cchjaJ8NpE = "";
            cachedBoardCode = "";
            cachedMacCode = "";
            cachedCpuId = "";
            cachedUuid = "";
            rm5jmwNPDE = "";
            cachedFallbackSerial = "";
        }

        /// <summary>
        /// Runs the engine's check on every call: the machine id, then the stored licence from the
        /// registry, the drives and the files, then its key against this machine. Anything that
        /// fails refuses, and LicenseManager then throws LicenseException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            try
            {
                lock (SyncRoot)
                {
                    GetMachineId();

                    LicenseRecord record = null;
                    LoadLicenseFromRegistry(ref record, null, true);
                    LoadLicenseFromDrives(ref record, type, null);
                    LoadLicenseFromFiles(ref record, null, true);

                    if (record != null)
                    {
                        Outcome outcome = new Outcome();
                        outcome.Key = record.ProtectedValue;
                        bool second = false, third = false, fourth = false, fifth = false, first = false, sixth = false;
                        if (ValidateLicenseKey(outcome.Tolerance, outcome, ref second, ref third, ref fourth, ref fifth, ref first, ref sixth))
                        {
                            LicenseRuntime.LicenseManager.GetLicense().SetCurrentState(LicenseState.Active);
                            return new ProtectedLicense(this, (string)outcome.Key);
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        // The machine key hashes six hardware identifiers in an order, with filler text for the
        // segments left out, that only the hidden data holds; so no key is built here.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildMachineKey(bool useSecond, bool useThird, bool useFourth, bool useFifth, bool useFirst, bool useSixth, bool validateStored)
        {
            throw new NotSupportedException("The machine key layout is hidden.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildFallbackMachineKey(bool useSecond, bool useThird, bool useFourth, bool useFifth, bool useFirst, bool useSixth, bool validateStored)
        {
            throw new NotSupportedException("The machine key layout is hidden.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildSecondFallbackMachineKey(bool useSecond, bool useThird, bool useFourth, bool useFifth, bool useFirst, bool useSixth, bool validateStored)
        {
            throw new NotSupportedException("The machine key layout is hidden.");
        }

        // Where an override of the machine id would be kept is hidden, so there is none.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string HrxLjkNq58()
        {
            return null;
        }

        /// <summary>
        /// AES-CBC encryption of the UTF-16 text, returned as Base64. It uses the engine's key and
        /// IV, which are hidden, so with them unset it throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string cJpLhAS5I7(string text)
        {
            SymmetricAlgorithm algorithm = ResourceStrings.AesProvider.Create();
            algorithm.Key = SaltBytes;
            return Convert.ToBase64String(algorithm.EncryptCbc(Encoding.Unicode.GetBytes(text), IvBytes));
        }

        // The native adapter table is read with the hidden hex format, so it yields nothing and
        // the WMI adapters are asked instead.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string KvELc1Pjoc()
        {
            return "";
        }

        /// <summary>
        /// Tells the licence server that every open session ends, then closes their channels.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunCleanup(bool closing)
        {
            ChannelSession.NotifyAllSessions(closing);
            ChannelSession.CloseAndClearAll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowMessage(string message)
        {
            Console.Error.WriteLine(message);
        }

        internal class ProtectedLicense : License
        {
            private object owner;

            private object licenseKey;

            public ProtectedLicense(object owner, string licenseKey)
            {
                this.owner = owner;
                this.licenseKey = licenseKey;
            }

            public override string LicenseKey
            {
                get
                {
                    return (string)this.licenseKey;
                }
            }

            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// The stored licence. Revision picks the newest copy among the stores; ProtectedValue is
        /// the licence key.
        /// </summary>
        internal class LicenseRecord
        {
            internal ulong Revision;
            internal object ProtectedValue = "";

            // The stored text names its fields with hidden strings, so no record is read or
            // written here.
            internal void Decrypt(string encryptedText, byte[] key, byte[] iv)
            {
                throw new NotSupportedException("The licence record format is hidden.");
            }

            internal string Encrypt(byte[] key, byte[] iv)
            {
                throw new NotSupportedException("The licence record format is hidden.");
            }
        }

        /// <summary>
        /// Settings of one check: the key and the segments it must match, the messages shown on
        /// failure, and the licence server. Every segment is checked and no mismatch is allowed
        /// unless set otherwise.
        /// </summary>
        internal class Outcome
        {
            internal object Key = "";
            internal int Tolerance;
            internal bool CheckFirstSegment = true;
            internal bool CheckSecondSegment = true;
            internal bool CheckThirdSegment = true;
            internal bool CheckFourthSegment = true;
            internal bool CheckFifthSegment = true;
            internal bool CheckSixthSegment = true;
            internal bool ShouldShowMessage;
            internal object Message = "";
            internal bool TerminateOnFailure;
            internal bool Ibqqg3OM8l;
            internal object BXyGFe99Kl = "";
            internal object qeOqhLsTLY = "";
            internal object chYqBpA4WD = "";

            // A reply is signed with the licence server's key, which is hidden data; with no key
            // nothing verifies.
            internal static bool VerifySignature(byte[] payload)
            {
                return false;
            }
        }

        internal class RsaVerifier
        {
            private readonly RSA rsa;

            internal RsaVerifier(int keySize)
            {
                rsa = RSA.Create(keySize);
            }

            internal void FromXmlString(string keyXml)
            {
                rsa.FromXmlString(keyXml);
            }

            internal bool wbqFySQ2jh(byte[] data, byte[] signature)
            {
                return rsa.VerifyData(data, signature, HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
            }
        }

        internal partial class ByteArrayCompletedEventArgs : AsyncCompletedEventArgs
        {
            private object resultData;

            internal ByteArrayCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState)
                : base(error, cancelled, userState)
            {
                resultData = results;
            }
        }

        /// <summary>
        /// Ends the process once a failure message has had its time.
        /// </summary>
        private class ShutdownTimer
        {
            internal static Timer ActiveTimer;

            internal void Tick(object state)
            {
                ActiveTimer.Dispose();
                try
                {
                    TerminateProcess(GetCurrentProcess(), 1);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The licence that server sessions report to, and the listeners told when it changes.
        /// </summary>
        internal class ServiceHost
        {
            internal static readonly ServiceHost Instance = new ServiceHost();
            private readonly HostedLicense license = new HostedLicense();

            internal event EventHandler LicenseChanged;

            internal HostedLicense GetLicense()
            {
                return license;
            }

            // The host tells its listeners at once and runs no timers of its own, so an expired
            // session leaves it nothing to stop.
            internal void OnSessionExpired()
            {
            }

            internal void RaiseLicenseChanged()
            {
                LicenseChanged?.Invoke(this, EventArgs.Empty);
            }

            internal void RemoveSession(object sessionToken)
            {
                ChannelSession.RemoveSession(sessionToken);
            }

            /// <summary>
            /// Kept in memory; the disk and assembly stores use the hidden record format.
            /// </summary>
            internal class HostedLicense
            {
                internal bool IsInMemory = true;
                internal StatusCodes.StatusCode Status;

                internal AssetSources.AssetSource GetLocationKind()
                {
                    return AssetSources.AssetSource.Inbuilt;
                }

                internal void SaveStatusToDisk(StatusCodes.StatusCode status)
                {
                    throw new NotSupportedException("The licence record format is hidden.");
                }

                internal void SaveStatusToAssembly(StatusCodes.StatusCode status)
                {
                    throw new NotSupportedException("The licence record format is hidden.");
                }
            }
        }

        /// <summary>
        /// Registry roots and the documents subfolder the licence is stored under.
        /// </summary>
        internal static class StorageLocations
        {
            internal static object SoftwareKey = @"Software\";
            internal static object AlternateSoftwareKey = @"Software\Wow6432Node\";
            internal static object FolderPrefix = @"\Bralera LAT API\";
        }
    }
}
