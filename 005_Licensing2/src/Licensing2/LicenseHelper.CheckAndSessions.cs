using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using App.Hashing;

namespace Licensing2
{
    internal partial class LicenseHelper : LicenseProvider
    {
        private static bool shutdownRequested;

        /// <summary>
        /// The core check behind GetLicense, ValidateAtStartup and the MessageGate and
        /// AesCipherHelper requests. Each request switch picks one job: textRequest fills
        /// MessageGate.cachedText, keyRequest checks key against this machine, verifyRequest
        /// checks the signature on data and bytesRequest fills AesCipherHelper.cachedOutput. With none set it checks the stored
        /// licence record. Nothing here throws: a refusal returns null, and LicenseManager turns
        /// that into a LicenseException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal License CheckLicense(LicenseContext context, Type type, object instance, bool allowExceptions, bool designTime, bool textRequest, bool keyRequest, string key, string fileName, byte[] data, bool silent, bool verifyRequest, bool bytesRequest)
        {
            License license = null;
            try
            {
                // The integrity answer and the licence settings are hidden values. Without them
                // the check stops here and nothing is granted.
                if (CryptoHelper.VerifyIntegrity(ValidationKey))
                {
                    LicenseState state = new LicenseState();
                    if (textRequest)
                    {
                        SecureMessaging.MessageGate.cachedText = BuildMachineKey(state.UseSegment1, state.UseSegment2, state.UseSegment3, state.UseSegment4, state.UseSegment0, state.UseSegment5, true);
                    }
                    else if (bytesRequest)
                    {
                        CryptoHelpers.AesCipherHelper.cachedOutput = CryptoHelpers.AesCipherHelper.DecryptBytes(data);
                    }
                    else if (verifyRequest)
                    {
                        license = LicenseState.VerifyWithEmbeddedKey(data) ? new PendingLicense(this, "") : null;
                    }
                    else if (keyRequest)
                    {
                        bool s0 = false, s1 = false, s2 = false, s3 = false, s4 = false, s5 = false;
                        state.MachineKey = key;
                        license = TryMatchSegments(state.AllowedMismatches, state, ref s1, ref s2, ref s3, ref s4, ref s0, ref s5) ? new PendingLicense(this, key) : null;
                    }
                    else
                    {
                        LicenseRecord record = null;
                        CollectFromRegistry(ref record, null, true);
                        CollectFromAssemblyAndDrives(ref record, type, fileName);
                        CollectFromFiles(ref record, null, true);
                        if (record != null && record.IsValid && record.ExpiresAt >= DateTime.Now)
                        {
                            LicenseRuntime.EngineState.GetLicenseInfo().currentStatus = Licensing.LicenseStatus.Licensed;
                            license = new PendingLicense(this, (string)LastKey);
                        }
                    }
                }
            }
            catch
            {
                license = null;
            }
            return license;
        }

        /// <summary>
        /// The library has no window of its own, so notices go to the standard error stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowMessage(string message)
        {
            Console.Error.WriteLine(message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetShutdownRequested(bool value)
        {
            shutdownRequested = value;
        }

        /// <summary>
        /// A stored key of at least 29 characters stands in for the computed fingerprint.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetMachineKeyOverride()
        {
            return (string)PathText;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAlternateSegmentA(object code)
        {
            return ((Hashtable)ProviderTable).Contains(code);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAlternateSegmentB(object code)
        {
            return ((Hashtable)ScopeTable).Contains(code);
        }

        // The members below would read values that only the hidden data names (hardware query
        // names, key prefix, flag). They fail instead of guessing, so no check can pass on them.
        private static Exception HiddenValue()
        {
            return new NotSupportedException("The value is held in hidden data that is not available.");
        }

        private static string GetFirstIdentifier() { throw HiddenValue(); }

        private static string GetSecondIdentifier() { throw HiddenValue(); }

        private static string GetThirdIdentifier() { throw HiddenValue(); }

        private static string GetFourthIdentifier() { throw HiddenValue(); }

        private static string GetFifthIdentifier() { throw HiddenValue(); }

        private static string GetSixthIdentifier() { throw HiddenValue(); }

        private static string GetFallbackKey() { throw HiddenValue(); }

        private static void LoadKeyPrefix() { throw HiddenValue(); }

        internal static void CFeprlnSgB(bool value) { throw HiddenValue(); }

        internal static string FormatFlags(bool option1, bool option2, bool option3, bool option4, bool option5, bool option6) { throw HiddenValue(); }

        private static void ValidateStoredKey(object storedKey, bool useSecond, bool useThird, bool useFourth, bool useFifth, bool useFirst, bool useSixth) { throw HiddenValue(); }

        internal static string BuildMachineKeyFallback(bool useSecond, bool useThird, bool useFourth, bool useFifth, bool useFirst, bool useSixth, bool validateStored) { throw HiddenValue(); }

        internal static string BuildMachineKeyLegacy(bool useSecond, bool useThird, bool useFourth, bool useFifth, bool useFirst, bool useSixth, bool validateStored) { throw HiddenValue(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RsaKeyPair ParseKey(object keyXml, int keySize)
        {
            RsaKeyPair key = new RsaKeyPair(keySize);
            key.FromXmlString((string)keyXml);
            return key;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool VerifySignature(object key, object data, object signature)
        {
            return ((RsaKeyPair)key).VerifyData((byte[])data, (byte[])signature);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte[] ReadFileBytes(object path)
        {
            return File.ReadAllBytes((string)path);
        }

        /// <summary>
        /// A missing file or a read error gives an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadLicenseFile(object folder, object fileName)
        {
            try
            {
                return File.ReadAllText(Path.Combine((string)folder, (string)fileName), System.Text.Encoding.Unicode);
            }
            catch
            {
                return "";
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteLicenseFile(object folder, object fileName, object content)
        {
            File.WriteAllText(Path.Combine((string)folder, (string)fileName), (string)content, System.Text.Encoding.Unicode);
        }

        /// <summary>
        /// The string-keyed decryptor behind CipherFacade. Its key names a hidden value, so
        /// decrypting fails.
        /// </summary>
        internal class Decryptor
        {
            private object key;

            public Decryptor(string key)
            {
                this.key = key;
            }

            public byte[] Decrypt(byte[] data)
            {
                throw HiddenValue();
            }
        }

        partial class ResourceNames
        {
            internal static object DefaultName
            {
                get { throw HiddenValue(); }
            }
        }

        partial class LicenseRecord
        {
            internal object Value;
        }

        partial class LicenseState
        {
            // Read by the machine-key check and the server requests. None of the declared fields
            // is known to hold these, so they stand on their own and start empty.
            internal bool UseSegment0;
            internal bool UseSegment1;
            internal bool UseSegment2;
            internal bool UseSegment3;
            internal bool UseSegment4;
            internal bool UseSegment5;
            internal object MachineKey;
            internal int AllowedMismatches;
            internal object ServerAddresses;
            internal object ServiceUri;
            internal bool ShowDenialMessage;
            internal object DenialMessage;
        }

        private class ProbeWindow
        {
            internal int StartIndex;
            internal int EndIndex;
        }

        private partial class AssemblyWatcher
        {
            internal object ExpiryTimer;
            internal object CounterState;
            private bool counterIncremented;
            private object licenseContext;
        }

        /// <summary>
        /// Leading part of the Win32 IP_ADAPTER_INFO record, up to the adapter address.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        internal struct IpAdapterInfo
        {
            internal IntPtr Next;
            internal int ComboIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            internal string AdapterName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            internal string Description;
            internal uint AddressLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            internal byte[] Address;
        }

        /// <summary>
        /// Request layout shared by the heartbeat and the registry pings: the kind, the 8-byte
        /// client id, an 8-byte challenge, the 16-byte session Guid, then the machine key.
        /// </summary>
        private static byte[] BuildSessionRequest(byte kind, ulong clientId, byte[] challenge, Guid sessionId, byte[] machineKey)
        {
            byte[] request = new byte[33 + machineKey.Length];
            request[0] = kind;
            Array.Copy(BitConverter.GetBytes(clientId), 0, request, 1, 8);
            Array.Copy(challenge, 0, request, 9, 8);
            Array.Copy(sessionId.ToByteArray(), 0, request, 17, 16);
            Array.Copy(machineKey, 0, request, 33, machineKey.Length);
            return request;
        }

        /// <summary>
        /// Keeps a granted file licence alive: each probe asks the server to echo a challenge, and
        /// a session the server has not answered within the timeout ends as a failure.
        /// </summary>
        internal class HeartbeatSession
        {
            internal static object ActiveTimer;
            internal object ProbeTimer;
            private ulong clientId;
            private byte[] machineKey;
            private Guid sessionId;
            private int timeoutSeconds;
            private string serverAddress;
            private LicenseState licenseState;
            private DateTime lastResponse;

            public HeartbeatSession(ulong clientId, byte[] machineKey, Guid sessionId, int milliseconds, string serverAddress, int intervalSeconds, LicenseState licenseState)
            {
                this.clientId = clientId;
                this.machineKey = machineKey;
                this.sessionId = sessionId;
                this.timeoutSeconds = milliseconds / 1000;
                this.serverAddress = serverAddress;
                this.licenseState = licenseState;
                lastResponse = DateTime.Now;
            }

            public void StopTimer()
            {
                if (ProbeTimer != null)
                {
                    ((Timer)ProbeTimer).Dispose();
                    ProbeTimer = null;
                }
                ActiveTimer = null;
            }

            internal void CheckHeartbeat(object state)
            {
                if ((DateTime.Now - lastResponse).TotalSeconds > timeoutSeconds)
                {
                    StopTimer();
                    HandleLicenseFailure(licenseState);
                    return;
                }
                try
                {
                    byte[] challenge = RandomNumberGenerator.GetBytes(8);
                    byte[] reply = new LicenseServiceClient(serverAddress).SendRequest(BuildSessionRequest(1, clientId, challenge, sessionId, machineKey));
                    SymmetricAlgorithm algorithm = CryptoHelper.CreateSymmetricAlgorithm();
                    algorithm.Mode = CipherMode.CBC;
                    byte[] echo = algorithm.CreateDecryptor((byte[])KeyMaterial, (byte[])KeyBlockA).TransformFinalBlock(reply, 0, reply.Length);
                    if (echo.Length == 8 && ByteRangesEqual(echo, challenge, 0, 0, 8))
                    {
                        lastResponse = DateTime.Now;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Open licence-service connections by id. Each pings its server on a timer and ends as a
        /// failure once the server stops answering within the timeout.
        /// </summary>
        internal class ClientRegistry
        {
            private static Dictionary<string, ClientRegistry> clients = new Dictionary<string, ClientRegistry>();
            internal object ConnectionId;
            internal object PingTimer;
            internal object Address;
            internal object Binding;
            internal object Credential;
            private ulong clientId;
            private byte[] machineKey;
            private Guid sessionId;
            private int timeoutSeconds;
            private LicenseState licenseState;
            private IDataEncryptor channel;
            private ChannelFactory<IDataEncryptor> channelFactory;
            private DateTime lastResponse;

            public ClientRegistry(ulong clientId, byte[] machineKey, Guid sessionId, int milliseconds, string serverAddress, int intervalSeconds, LicenseState licenseState, IDataEncryptor channel, ChannelFactory<IDataEncryptor> channelFactory)
            {
                ConnectionId = Guid.NewGuid().ToString();
                this.clientId = clientId;
                this.machineKey = machineKey;
                this.sessionId = sessionId;
                this.timeoutSeconds = milliseconds / 1000;
                this.licenseState = licenseState;
                this.channel = channel;
                this.channelFactory = channelFactory;
                lastResponse = DateTime.Now;
            }

            internal static void Add(object key, ClientRegistry client)
            {
                lock (clients)
                {
                    clients.Add((string)key, client);
                }
            }

            /// <summary>
            /// Stops every ping timer; the connections stay registered.
            /// </summary>
            internal static void PingAll()
            {
                lock (clients)
                {
                    foreach (ClientRegistry client in clients.Values)
                    {
                        client.StopPing();
                    }
                }
            }

            /// <summary>
            /// Sends one ping on every connection; true marks a closing ping.
            /// </summary>
            internal static void NotifyAll(bool closing)
            {
                lock (clients)
                {
                    foreach (ClientRegistry client in clients.Values)
                    {
                        client.SendNotification(closing);
                    }
                }
            }

            private void StopPing()
            {
                if (PingTimer != null)
                {
                    ((Timer)PingTimer).Dispose();
                    PingTimer = null;
                }
            }

            internal void SendNotification(object state)
            {
                try
                {
                    byte[] challenge = RandomNumberGenerator.GetBytes(8);
                    byte kind = (byte)(state is bool && (bool)state ? 2 : 1);
                    byte[] reply = channel.Encrypt(BuildSessionRequest(kind, clientId, challenge, sessionId, machineKey));
                    if (LicenseState.VerifyWithEmbeddedKey(reply))
                    {
                        // The signed body starts after the length prefix and the signature.
                        int bodyStart = 4 + BitConverter.ToInt32(reply, 0);
                        if (ByteRangesEqual(challenge, reply, 0, bodyStart, 8) && ByteRangesEqual(sessionId.ToByteArray(), reply, 0, bodyStart + 8, 16))
                        {
                            lastResponse = DateTime.Now;
                        }
                    }
                }
                catch
                {
                }
                if ((DateTime.Now - lastResponse).TotalSeconds > timeoutSeconds)
                {
                    StopPing();
                    HandleLicenseFailure(licenseState);
                }
            }
        }
    }
}
