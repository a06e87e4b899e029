/*
 * Keeps licensed sessions alive by sending challenge requests to a license server on timer ticks
 * and treating a reply as proof of contact only when it gives back the random challenge just sent.
 * When no accepted reply has arrived within the timeout, the session marks the licensed component
 * ServerUnreachable, stops its own timer, restarts the primary timer and passes the license state
 * to HandleExpiry. Depending on the state's flags, HandleExpiry may show a message, disable the
 * main window, stop all timers and end the process. HeartbeatSession reaches the server through
 * LicenseServiceClient and decrypts replies with a CBC cipher. ServiceSession keeps a locked
 * static dictionary of WCF channel sessions and checks replies with LicenseState.IsLicenseValid
 * plus the challenge and session id carried inside them. TimerHolder runs a shutdown at most once,
 * and AssemblyMonitor and TimeoutSettings hold timer and timeout data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Licensing;
using Timer = System.Threading.Timer;

namespace Licensing2
{
    partial class LicenseKeyProvider : LicenseProvider
    {
        partial class ByteArrayCompletedEventArgs : AsyncCompletedEventArgs
        {
            /// <summary>
            /// Result gives back the byte array produced by the asynchronous call, taken from the
            /// first slot of the object array in resultObject.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            [SpecialName]
            public byte[] Result()
            {
                // Throws if the operation was cancelled or ended with an error, so a failed call
                // surfaces its exception instead of returning a result.
                base.RaiseExceptionIfNecessary();
                // If resultObject is not an object array with a byte array at index 0, the casts
                // throw InvalidCastException.
                return
                       ((byte[])((object[])resultObject)[0]);
            }
        }

        /// <summary>
        /// Static state for a timer callback that performs the shutdown at most once.
        /// </summary>
        private class TimerHolder
        {
            /// <summary>
            /// Held as object and cast to Timer only when it is disposed in StopTimer.
            /// </summary>
            internal static object timer;

            /// <summary>
            /// Set to false only by the static constructor and to true before Shutdown, so later
            /// ticks skip the shutdown even if Shutdown throws.
            /// </summary>
            private static bool started;

            /// <summary>
            /// Serializes OnTimer callbacks, which a Timer can run at the same time on separate
            /// thread-pool threads.
            /// </summary>
            private static object syncLock;

            /// <summary>
            /// Timer callback; it does nothing until the outer shutdownRequested flag is true, and
            /// the state argument is ignored.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void OnTimer(object state)
            {
                // The ref overload of Monitor.Enter sets lockTaken only once the lock is held, so
                // the finally block releases only a lock that was really acquired.
                bool lockTaken = false;

                object lockObject = default;

                try
                {
                    Monitor.Enter(lockObject = syncLock, ref lockTaken);

                    // Both flags are tested under the lock, so a second tick arriving during
                    // Shutdown waits, then sees started set and returns.
                    if (!started && shutdownRequested)
                    {
                        started = true;

                        // Runs while syncLock is held, so every other OnTimer call blocks until
                        // Shutdown returns.
                        Shutdown(true);

                        // Disposing the timer after Shutdown stops further ticks; ticks already
                        // queued still find started set.
                        StopTimer();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            /// <summary>
            /// Disposes the shared timer if there is one and clears the reference; calling it when
            /// timer is already null just leaves it null.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public static void StopTimer()
            {
                if (timer != null)
                {
                    ((Timer)timer).Dispose();
                }

                timer = null;
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public TimerHolder()
            {
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            static TimerHolder()
            {
                // Runs before any static member is used, so syncLock exists before the first
                // OnTimer call.
                started = false;

                syncLock =
                        new object();
            }
        }

        /// <summary>
        /// One heartbeat session with a server, holding its client id, session key, session id,
        /// timeout and URL; CheckHeartbeat acts as the timer callback and SendHeartbeat as a
        /// one-off request.
        /// </summary>
        internal class HeartbeatSession
        {
            /// <summary>
            /// Shared reference to the active heartbeat; StopHeartbeat sets it to null.
            /// </summary>
            internal static object currentHeartbeat;

            /// <summary>
            /// Held as object and cast to Timer in StopHeartbeat.
            /// </summary>
            internal object heartbeatTimer;

            private ulong clientId;

            private object sessionKey;

            /// <summary>
            /// Compared in CheckHeartbeat with the seconds elapsed since lastResponse.
            /// </summary>
            private int timeoutSeconds;

            private object serverUrl;

            /// <summary>
            /// Advanced only when a decrypted reply matches the challenge just sent, so failed or
            /// forged replies let the timeout run on.
            /// </summary>
            private DateTime lastResponse;

            private Guid sessionId;

            private int maxRetries;

            private object licenseInfo;

            /// <summary>
            /// Ends a licensed session; state must be a LicenseState or the casts throw. The
            /// message is shown only when AllowTelemetry is set, while the process is ended
            /// whenever AllowRestore is set.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void HandleExpiry(object state)
            {
                if (((LicenseState)state).AllowTelemetry)
                {
                    // HelpUrl is cast to string and used as the text shown by ShowMessage.
                    string message = (string)((LicenseState)state).HelpUrl;

                    if (((LicenseState)state).AllowRestore)
                    {
                        if (isActivated)
                        {
                            // Only when the session is activated: stores a new timer in the static
                            // ExpiryTimer with a due time of retryCount milliseconds that then
                            // repeats every 30000 ms (30 seconds).
                            ExpiryTimerHandler.ExpiryTimer =
                                   new Timer(new TimerCallback(new ExpiryTimerHandler().OnExpired), null, retryCount, 30000);
                        }

                        try
                        {
                            // Disables input to the main window before the message appears; any
                            // exception is ignored so the message is still shown.
                            EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
                        }
                        catch 
                        {
                        }
                    }

                    ShowMessage(message);
                }

                // Runs whether or not a message was shown.
                LicenseStore.StopAllTimers();

                if (((LicenseState)state).AllowRestore)
                {
                    try
                    {
                        // Ends the current process with exit code 1; this depends only on
                        // AllowRestore, not on AllowTelemetry, and any exception is ignored.
                        TerminateProcess(GetCurrentProcess(), 1);
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// Stores the arguments as given; sessionKey and serverUrl are kept as object and cast
            /// back when a request is built.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public HeartbeatSession(ulong clientId, byte[] sessionKey, Guid sessionId, int timeoutSeconds, string serverUrl, int maxRetries, LicenseState licenseInfo)
            {
                this.clientId = clientId;

                this.sessionKey = sessionKey;

                this.sessionId = sessionId;

                this.timeoutSeconds = timeoutSeconds;

                this.serverUrl = serverUrl;

                this.maxRetries = maxRetries;

                this.licenseInfo = licenseInfo;

                // The timeout window starts at construction, so a session that never gets a reply
                // expires timeoutSeconds after it is created.
                lastResponse = DateTime.Now;
            }

            /// <summary>
            /// Change(-1, -1) disables the timer (Timeout.Infinite) before Dispose so no new
            /// callback is scheduled, and exceptions are ignored.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public void StopHeartbeat()
            {
                if (heartbeatTimer != null)
                {
                    try
                    {
                        ((Timer)heartbeatTimer).Change(-1, -1);

                        ((Timer)heartbeatTimer).Dispose();

                        heartbeatTimer = null;
                    }
                    catch
                    {
                    }
                }

                // Cleared even when there was no timer to stop.
                currentHeartbeat = null;
            }

            /// <summary>
            /// Sends one request with type byte 2 and advances lastResponse if the reply proves it
            /// saw this request's challenge; every error is swallowed.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal void SendHeartbeat()
            {
                try
                {
                    // BitConverter writes the 8 bytes of the ulong in the platform's byte order.
                    byte[] clientBytes = BitConverter.GetBytes(clientId);

                    RandomNumberGenerator random = RandomNumberGenerator.Create();

                    // A fresh 8-byte random challenge for each request, so a reply to an earlier
                    // request cannot match.
                    byte[] challenge = new byte[8];

                    random.GetBytes(challenge);

                    // Layout: byte 0 type, bytes 1 to 8 client id, 9 to 16 challenge, 17 to 32
                    // session Guid, 33 onward session key; a 16-byte key gives a 49-byte request.
                    byte[] request = new byte[33 + ((Array)sessionKey).Length];

                    request[0] = 2;

                    Array.Copy(clientBytes, 0, request, 1, 8);

                    Array.Copy(challenge, 0, request, 9, 8);

                    Array.Copy(sessionId.ToByteArray(), 0, request, 17, 16);

                    Array.Copy((Array)sessionKey, 0, request, 33, ((Array)sessionKey).Length);

                    LicenseServiceClient client =
                          new LicenseServiceClient((string)serverUrl);

                    byte[] response = client.SendRequest(request);

                    // A null reply or one shorter than 8 bytes is ignored and lastResponse stays
                    // as it was.
                    if (response != null && response.Length >= 8)
                    {
                        byte[] decrypted = new byte[0];

                        SymmetricAlgorithm cipher =
                               Environment2.Checks.CreateCipher();

                        cipher.Mode = CipherMode.CBC;

                        // CreateDecryptor takes EncodedKeyBytes as the key and KeyMaterial as the
                        // IV for CBC mode.
                        ICryptoTransform decryptor =
                               cipher.CreateDecryptor((byte[])EncodedKeyBytes, (byte[])KeyMaterial);

                        MemoryStream output = new MemoryStream();

                        CryptoStream cryptoStream =
                               new CryptoStream(output, decryptor, CryptoStreamMode.Write);

                        cryptoStream.Write(response, 0, response.Length);

                        // FlushFinalBlock processes the last block and strips padding; bad padding
                        // throws CryptographicException, which the outer catch swallows.
                        cryptoStream.FlushFinalBlock();

                        decrypted = output.ToArray();

                        output.Close();

                        cryptoStream.Close();

                        // Only a plaintext of exactly 8 bytes that equals the challenge counts as
                        // a live server.
                        if (decrypted != null && decrypted.Length == 8 && BytesEqual(decrypted, challenge, 0, 0, 8))
                        {
                            lastResponse = DateTime.Now;
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Timer callback that first checks for a timeout and, if none, sends a type 1 request
            /// built the same way as in SendHeartbeat.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal void CheckHeartbeat(object state)
            {
                // A strict comparison: with timeoutSeconds 60, a last good reply 61 seconds ago
                // starts expiry, while one exactly 60 seconds ago does not.
                if ((DateTime.Now - lastResponse).TotalSeconds > timeoutSeconds)
                {
                    // An in-memory component gets the status set on the object; otherwise the
                    // status is written to disk or to an external assembly, and other storage
                    // kinds get no write.
                    if (LicenseStore.GetLicensedComponent().IsInMemory)
                    {
                        LicenseStore.GetLicensedComponent().Status = ActivationEnums.ActivationStatus.ServerUnreachable;
                    }
                    else
                    {
                        if (LicenseStore.GetLicensedComponent().GetStorageKind() ==
                                   Resources.StorageKind.HDD)
                        {
                            LicenseStore.GetLicensedComponent().WriteStatusToDisk(ActivationEnums.ActivationStatus.ServerUnreachable);
                        }

                        if (LicenseStore.GetLicensedComponent().GetStorageKind() ==
                                   Resources.StorageKind.ExternalAssembly)
                        {
                            LicenseStore.GetLicensedComponent().WriteStatusToAssembly(ActivationEnums.ActivationStatus.ServerUnreachable);
                        }
                    }

                    // The heartbeat is stopped before the primary timer starts and before
                    // HandleExpiry, which may end the process.
                    StopHeartbeat();

                    LicenseStore.StartPrimaryTimer();

                    HandleExpiry(licenseInfo);

                    // After expiry no request is sent on this tick.
                    return;
                }

                try
                {
                    byte[] clientBytes = BitConverter.GetBytes(clientId);

                    RandomNumberGenerator random = RandomNumberGenerator.Create();

                    byte[] challenge = new byte[8];

                    random.GetBytes(challenge);

                    byte[] request =
                           new byte[33 + ((Array)sessionKey).Length];

                    // Type 1 here, against type 2 in SendHeartbeat; the rest of the layout is the
                    // same.
                    request[0] = 1;

                    Array.Copy(clientBytes, 0, request, 1, 8);

                    Array.Copy(challenge, 0, request, 9, 8);

                    Array.Copy(sessionId.ToByteArray(), 0, request, 17, 16);

                    Array.Copy((Array)sessionKey, 0, request, 33, ((Array)sessionKey).Length);

                    LicenseServiceClient client =
                           new LicenseServiceClient((string)serverUrl);

                    byte[] response = client.SendRequest(request);

                    if (response != null && response.Length >= 8)
                    {
                        byte[] decrypted = new byte[0];

                        SymmetricAlgorithm cipher =
                               Environment2.Checks.CreateCipher();

                        cipher.Mode = CipherMode.CBC;

                        ICryptoTransform decryptor =
                               cipher.CreateDecryptor((byte[])EncodedKeyBytes, (byte[])KeyMaterial);

                        MemoryStream output = new MemoryStream();

                        CryptoStream cryptoStream =
                               new CryptoStream(output, decryptor, CryptoStreamMode.Write);

                        cryptoStream.Write(response, 0, response.Length);

                        cryptoStream.FlushFinalBlock();

                        decrypted = output.ToArray();

                        output.Close();

                        cryptoStream.Close();

                        if (decrypted != null && decrypted.Length == 8 && BytesEqual(decrypted, challenge, 0, 0, 8))
                        {
                            lastResponse = DateTime.Now;
                        }
                    }
                }
                catch
                {
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            static HeartbeatSession()
            {
            }
        }

        /// <summary>
        /// Session over a WCF IByteTransform channel; all instances are kept in a static dictionary
        /// keyed by string, and most static helpers hold a lock on it while they work.
        /// </summary>
        internal class ServiceSession
        {
            /// <summary>
            /// Created in the static constructor; this same dictionary object is the lock target
            /// for the locked helpers.
            /// </summary>
            private static Dictionary<string, ServiceSession> sessions;

            internal object pingTimer;

            private ulong clientId;

            private object sessionKey;

            private int timeoutSeconds;

            private object serverUrl;

            private DateTime lastResponse;

            private Guid sessionId;

            private int maxRetries;

            /// <summary>
            /// Held as object and cast to IByteTransform for requests and to IChannel for closing.
            /// </summary>
            private object channel;

            private object licenseInfo;

            /// <summary>
            /// May be replaced by OpenChannel when creating a channel from it fails.
            /// </summary>
            private ChannelFactory<IByteTransform> channelFactory;

            /// <summary>
            /// binding, credentials and endpointAddress are used only to build a new factory after
            /// CreateChannel on the current factory throws.
            /// </summary>
            internal object binding;

            internal object credentials;

            internal object endpointAddress;

            /// <summary>
            /// A new Guid string for each instance, passed to LicenseStore.NotifyConnections when
            /// this session times out.
            /// </summary>
            internal object sessionToken;

            /// <summary>
            /// While set, SendPing returns at once instead of opening a second channel.
            /// </summary>
            private bool isConnecting;

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            private static void NotifyExpiry(object state)
            {
                // The ServiceSession path to the same expiry handling used by HeartbeatSession.
                HeartbeatSession.HandleExpiry(state);
            }

            /// <summary>
            /// Stops every session's timer but keeps the entries and their channels.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void StopAllPings()
            {
                bool lockTaken = false;

                Dictionary<string, ServiceSession> lockObject = default;

                try
                {
                    Monitor.Enter(lockObject = sessions, ref lockTaken);

                    foreach (KeyValuePair<string, ServiceSession> entry in sessions)
                    {
                        entry.Value.StopPing();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void StopSessionPing(object key)
            {
                bool lockTaken = false;

                Dictionary<string, ServiceSession> lockObject = default;

                try
                {
                    Monitor.Enter(lockObject = sessions, ref lockTaken);

                    if (sessions.ContainsKey((string)key))
                    {
                        sessions[(string)key].StopPing();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static int SessionCount()
            {
                return sessions.Count;
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void CloseAll()
            {
                bool lockTaken = false;

                Dictionary<string, ServiceSession> lockObject = default;

                try
                {
                    Monitor.Enter(lockObject = sessions, ref lockTaken);

                    foreach (KeyValuePair<string, ServiceSession> entry in sessions)
                    {
                        entry.Value.CloseChannel();
                    }

                    sessions.Clear();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void CloseSession(object key)
            {
                bool lockTaken = false;

                Dictionary<string, ServiceSession> lockObject = default;

                try
                {
                    Monitor.Enter(lockObject = sessions, ref lockTaken);

                    if (sessions.ContainsKey((string)key))
                    {
                        sessions[(string)key].CloseChannel();

                        sessions.Remove((string)key);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void Clear()
            {
                bool lockTaken = false;

                Dictionary<string, ServiceSession> lockObject = default;

                try
                {
                    Monitor.Enter(lockObject = sessions, ref lockTaken);

                    sessions.Clear();
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void Register(object key, object session)
            {
                sessions.Add((string)key, (ServiceSession)session);
            }

            /// <summary>
            /// Copies the arguments, gives the instance a new token and starts the timeout window
            /// at construction.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public ServiceSession(ulong clientId, byte[] sessionKey, Guid sessionId, int timeoutSeconds, string serverUrl, int maxRetries, LicenseState licenseInfo, IByteTransform channel, ChannelFactory<IByteTransform> channelFactory)
            {
                sessionToken = Guid.NewGuid().ToString();

                this.clientId = clientId;

                this.sessionKey = sessionKey;

                this.sessionId = sessionId;

                this.timeoutSeconds = timeoutSeconds;

                this.serverUrl = serverUrl;

                this.maxRetries = maxRetries;

                this.licenseInfo = licenseInfo;

                this.channel = channel;

                lastResponse = DateTime.Now;

                this.channelFactory = channelFactory;
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public void StopPing()
            {
                if (pingTimer != null)
                {
                    try
                    {
                        ((Timer)pingTimer).Change(-1, -1);

                        ((Timer)pingTimer).Dispose();

                        pingTimer = null;
                    }
                    catch
                    {
                    }
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal void CloseChannel()
            {
                IChannel openChannel = null;

                try
                {
                    try
                    {
                        if (channel != null)
                        {
                            openChannel = (IChannel)channel;

                            if (openChannel.State != CommunicationState.Faulted)
                            {
                                openChannel.Close();
                            }
                            else
                            {
                                openChannel.Abort();
                            }
                        }
                    }
                    catch
                    {
                        if (openChannel != null)
                        {
                            openChannel.Abort();
                        }
                    }
                    finally
                    {
                        channel = null;
                    }
                }
                catch
                {
                }
                finally
                {
                    channel = null;
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal void OpenChannel()
            {
                isConnecting = true;

                try
                {
                    channel = channelFactory.CreateChannel();
                }
                catch
                {
                    try
                    {
                        ChannelFactory<IByteTransform> factory =
                                      new ChannelFactory<IByteTransform>((Binding)binding, new EndpointAddress(new Uri((string)endpointAddress)));

                        if (credentials != null)
                        {
                            factory.Credentials.Windows.ClientCredential =
                                         (NetworkCredential)credentials;
                        }

                        // The new factory is kept so later reopenings use it directly.
                        channelFactory = factory;

                        channel = channelFactory.CreateChannel();
                    }
                    catch
                    {
                    }
                }

                // Both catch blocks swallow errors, so the flag is reset after either attempt.
                isConnecting = false;
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void NotifyAll(object state)
            {
                bool lockTaken = false;

                Dictionary<string, ServiceSession> lockObject = default;

                try
                {
                    Monitor.Enter(lockObject = sessions, ref lockTaken);

                    foreach (KeyValuePair<string, ServiceSession> entry in sessions)
                    {
                        entry.Value.SendPing(state);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal static void NotifySession(object state, object key)
            {
                bool lockTaken = false;

                Dictionary<string, ServiceSession> lockObject = default;

                try
                {
                    Monitor.Enter(lockObject = sessions, ref lockTaken);

                    if (sessions.ContainsKey((string)key))
                    {
                        sessions[(string)key].SendPing(state);
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            internal void SendPing(object state)
            {
                // Skips the tick while OpenChannel is running for this session.
                if (isConnecting)
                {
                    return;
                }

                if (channel == null)
                {
                    OpenChannel();
                }

                if (channel != null)
                {
                    try
                    {
                        byte[] clientBytes = BitConverter.GetBytes(clientId);

                        RandomNumberGenerator random = RandomNumberGenerator.Create();

                        byte[] challenge = new byte[8];

                        random.GetBytes(challenge);

                        byte[] request =
                               new byte[33 + ((Array)sessionKey).Length];

                        // A boxed true gives type 2; false, null or any non-bool gives type 1.
                        if (state is bool && (bool)state)
                        {
                            request[0] = 2;
                        }
                        else
                        {
                            request[0] = 1;
                        }

                        Array.Copy(clientBytes, 0, request, 1, 8);

                        Array.Copy(challenge, 0, request, 9, 8);

                        Array.Copy(sessionId.ToByteArray(), 0, request, 17, 16);

                        Array.Copy((Array)sessionKey, 0, request, 33, ((Array)sessionKey).Length);

                        byte[] response = ((IByteTransform)channel).TransformBytes(request);

                        if (response != null && response.Length >= 8)
                        {
                            // Only replies accepted by LicenseState.IsLicenseValid are parsed
                            // further.
                            if (LicenseState.IsLicenseValid(response))
                            {
                                MemoryStream stream = new MemoryStream(response);

                                BinaryReader reader = new BinaryReader(stream);

                                stream.Position = 0L;

                                // Reply layout: an Int32 length N, then N signature bytes, then
                                // the data; with a 100-byte reply and N of 64 the data is 100 - 4
                                // - 64 = 32 bytes.
                                byte[] signature = reader.ReadBytes(reader.ReadInt32());

                                byte[] data =
                                       reader.ReadBytes((int)(stream.Length - 4L - signature.Length));

                                reader.Close();

                                // The data must carry both the challenge and the session id bytes,
                                // so a reply to another session or to an earlier ping does not
                                // refresh lastResponse.
                                if (BytesEqual(challenge, data, 0, 0, 8) &&
                                           BytesEqual(sessionId.ToByteArray(), data, 0, 8, 16))
                                {
                                    lastResponse = DateTime.Now;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // On any error the channel is closed and reopened in separate try blocks,
                        // so a failed close still lets the reopen run.
                        try
                        {
                            CloseChannel();
                        }
                        catch
                        {
                        }

                        try
                        {
                            OpenChannel();
                        }
                        catch
                        {
                        }
                    }
                }

                // Runs even when no channel could be opened, which is how an unreachable server
                // leads to expiry.
                if ((DateTime.Now - lastResponse).TotalSeconds > timeoutSeconds)
                {
                    if (LicenseStore.GetLicensedComponent().IsInMemory)
                    {
                        LicenseStore.GetLicensedComponent().Status = ActivationEnums.ActivationStatus.ServerUnreachable;
                    }
                    else
                    {
                        if (LicenseStore.GetLicensedComponent().GetStorageKind() ==
                                   Resources.StorageKind.HDD)
                        {
                            LicenseStore.GetLicensedComponent().WriteStatusToDisk(ActivationEnums.ActivationStatus.ServerUnreachable);
                        }

                        if (LicenseStore.GetLicensedComponent().GetStorageKind() ==
                                   Resources.StorageKind.ExternalAssembly)
                        {
                            LicenseStore.GetLicensedComponent().WriteStatusToAssembly(ActivationEnums.ActivationStatus.ServerUnreachable);
                        }
                    }

                    // Stops this session's timer, passes its token to NotifyConnections and
                    // restarts the primary timer before NotifyExpiry, which may end the process.
                    StopPing();

                    LicenseStore.NotifyConnections(sessionToken);

                    LicenseStore.StartPrimaryTimer();

                    NotifyExpiry(licenseInfo);
                }
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            static ServiceSession()
            {
                // The dictionary exists before any static helper uses it or locks on it.
                sessions =
                       new Dictionary<string, ServiceSession>();
            }
        }

        /// <summary>
        /// Holds two timeout values, both zero until set.
        /// </summary>
        private class TimeoutSettings
        {
            internal int connectTimeout;

            internal int readTimeout;

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public TimeoutSettings()
            {
            }
        }

        private partial class AssemblyMonitor
        {
            /// <summary>
            /// Shared reference to the active monitor; StopMonitor sets it to null.
            /// </summary>
            internal static object activeMonitor;

            internal Timer checkTimer;

            internal TimeoutSettings usage;

            private bool counted;

            private LicenseState licenseInfo;

            private object assembly;

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public AssemblyMonitor(LicenseState licenseInfo, Assembly assembly)
            {
                this.assembly = assembly;

                this.licenseInfo = licenseInfo;
            }

            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            public void StopMonitor()
            {
                if (checkTimer != null)
                {
                    ((Timer)checkTimer).Dispose();
                }

                activeMonitor = null;
            }
        }
    }
}
