/*
 * Keeps a license alive by regularly exchanging heartbeat messages with a license service and
 * marking the license as timed out when valid replies stop. ActiveLicenseSession exchanges through
 * LocalLicenseChecker and checks replies by AES-CBC decryption. ChannelSession exchanges over a
 * WCF ILicenseService channel, checks replies with Outcome.VerifySignature, and keeps its
 * instances in a static dictionary. Both send the same request layout and refresh lastSeen only
 * when the reply echoes the random nonce just sent. When more than timeoutSeconds pass without
 * that, the status becomes ServerTimeout, the timer stops, and HandleExpired may show a message
 * and end the process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Timer = System.Threading.Timer;
using System.Runtime.CompilerServices;

namespace LicenseValidation {
	
	internal partial class HardwareLicenseProvider : LicenseProvider {
		internal partial class ByteArrayCompletedEventArgs : AsyncCompletedEventArgs {
			/// <summary>
			/// Before reading, RaiseExceptionIfNecessary rethrows a recorded error wrapped in
			/// TargetInvocationException, or throws InvalidOperationException when the operation
			/// was cancelled. Otherwise the first element of resultData is returned as a byte
			/// array.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			[SpecialName]
			public byte[] GetResultBytes() {
				base.RaiseExceptionIfNecessary();
				return (byte[])((object[])resultData)[0];
			}
		}
		/// <summary>
		/// Process-wide guard: syncLock serialises ticks, and cleanupScheduled lets the cleanup
		/// body run at most once, since nothing here sets it back to false.
		/// </summary>
		private class TimerGuard {
			internal static object cleanupTimer;
			private static bool cleanupScheduled = false;
			private static object syncLock = new object();
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void OnCleanupTick(object c) {
				bool e = false;
				object ab = default;
				try {
					Monitor.Enter(ab = syncLock, ref e);
					// Both conditions are tested under the lock so overlapping ticks cannot both
					// pass. While CleanupPending is false, the timer keeps running for a later
					// tick.
					if (!cleanupScheduled && CleanupPending) {
						cleanupScheduled = true;
						RunCleanup(true);
						// The timer is disposed from inside its own callback after cleanup. Ticks
						// already queued then find cleanupScheduled set and do nothing.
						StopCleanupTimer();
					}
				} finally {
					if (e) {
						Monitor.Exit(ab);
					}
				}
			}
			/// <summary>
			/// Takes no lock of its own; with no timer it only clears the field.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public static void StopCleanupTimer() {
				if (cleanupTimer != null) {
					((Timer)cleanupTimer).Dispose();
				}
				cleanupTimer = null;
			}
		}
		/// <summary>
		/// Heartbeat state for a session checked through LocalLicenseChecker. lastSeen moves
		/// forward only when a reply proves it answered this exact request.
		/// </summary>
		internal class ActiveLicenseSession {
			internal static object activeSessionTimer;
			internal object heartbeatTimer;
			private ulong sessionId;
			private object payload;
			private int timeoutSeconds;
			private object signingKey;
			private DateTime lastSeen;
			private Guid clientId;
			private int retryLimit;
			private object owner;
			/// <summary>
			/// Receives the session's Outcome. When TerminateOnFailure is set, the shutdown timer
			/// is created and the main window disabled before ShowMessage is called, and
			/// TerminateProcess with exit code 1 runs only after ShowMessage and OnSessionExpired
			/// return. With ShouldShowMessage false there is no message, timer or window change,
			/// but termination still follows TerminateOnFailure.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void HandleExpired(object c) {
				if (((Outcome)c).ShouldShowMessage) {
					string e = (string)((Outcome)c).Message;
					if (((Outcome)c).TerminateOnFailure) {
						if (TimerEnabled) {
							// The period is 30000 ms, so Tick repeats every 30 seconds after
							// TimerDueTime until the timer is disposed.
							ShutdownTimer.ActiveTimer = new Timer(new TimerCallback(new ShutdownTimer().Tick), null, TimerDueTime, 30000);
						}
						try {
							// Errors while disabling the window are ignored so the message and
							// expiry steps still run.
							EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
						}
						catch { }
					}
					ShowMessage(e);
				}
				ServiceHost.Instance.OnSessionExpired();
				if (((Outcome)c).TerminateOnFailure) {
					try {
						TerminateProcess(GetCurrentProcess(), 1);
					}
					catch { }
				}
			}
			/// <summary>
			/// lastSeen starts at construction, so the first timeoutSeconds pass before any reply
			/// is needed.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public ActiveLicenseSession(ulong c, byte[] e, Guid ab, int ac, string ad, int ae, Outcome af) {
				sessionId = c;
				payload = e;
				clientId = ab;
				timeoutSeconds = ac;
				signingKey = ad;
				retryLimit = ae;
				owner = af;
				lastSeen = DateTime.Now;
			}
			/// <summary>
			/// Change(-1, -1) disables callbacks before Dispose. The static activeSessionTimer is
			/// cleared even when this instance has no timer.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void StopHeartbeat() {
				if (heartbeatTimer != null) {
					try {
						((Timer)heartbeatTimer).Change(-1, -1);
						((Timer)heartbeatTimer).Dispose();
						heartbeatTimer = null;
					}
					catch { }
				}
				activeSessionTimer = null;
			}
			/// <summary>
			/// Sends a type 2 message and refreshes lastSeen on a valid reply, without the timeout
			/// test that CheckAlive makes.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void SendAliveMessage() {
				try {
					byte[] c = BitConverter.GetBytes(sessionId);
					RandomNumberGenerator e = RandomNumberGenerator.Create();
					byte[] ab = new byte[8];
					e.GetBytes(ab);
					// Request layout: byte 0 is the message type, bytes 1-8 the session id, 9-16 a
					// random nonce, 17-32 the client GUID, and 33 onward the payload. For example,
					// a 10-byte payload gives a 43-byte request.
					byte[] ac = new byte[33 + ((byte[])payload).Length];
					ac[0] = 2;
					Array.Copy(c, 0, ac, 1, 8);
					Array.Copy(ab, 0, ac, 9, 8);
					Array.Copy(clientId.ToByteArray(), 0, ac, 17, 16);
					Array.Copy((byte[])payload, 0, ac, 33, ((byte[])payload).Length);
					LocalLicenseChecker ad = new LocalLicenseChecker((string)signingKey);
					byte[] ae = ad.Exchange(ac);
					// A null reply or one shorter than 8 bytes is ignored, leaving lastSeen
					// unchanged.
					if (ae != null && ae.Length >= 8) {
						byte[] af = new byte[0];
						SymmetricAlgorithm ag = ResourceStrings.AesProvider.Create();
						ag.Mode = CipherMode.CBC;
						ICryptoTransform ah = ag.CreateDecryptor(SaltBytes, IvBytes);
						MemoryStream ai = new MemoryStream();
						CryptoStream aj = new CryptoStream(ai, ah, CryptoStreamMode.Write);
						aj.Write(ae, 0, ae.Length);
						// FlushFinalBlock strips CBC padding and throws on bad padding. The outer
						// catch swallows that, so lastSeen stays as it was.
						aj.FlushFinalBlock();
						af = ai.ToArray();
						ai.Close();
						aj.Close();
						// The decrypted reply must be exactly the 8 nonce bytes of this request,
						// so a reply to an earlier request fails.
						if (af != null && af.Length == 8 && MatchBytes(af, ab, 0, 0, 8)) {
							lastSeen = DateTime.Now;
						}
					}
				}
				catch { }
			}
			/// <summary>
			/// Timer callback. The timeout test runs before this tick's exchange, so expiry is
			/// judged on earlier replies. For example, with timeoutSeconds 60 and the last good
			/// reply 61 seconds ago, the session expires without another attempt.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void CheckAlive(object c) {
				if ((DateTime.Now - lastSeen).TotalSeconds > timeoutSeconds) {
					// An in-memory license only has its Status changed. Otherwise ServerTimeout is
					// saved to disk or to an external assembly by location kind, and other
					// location kinds are not saved.
					if (ServiceHost.Instance.GetLicense().IsInMemory) {
						ServiceHost.Instance.GetLicense().Status = StatusCodes.StatusCode.ServerTimeout;
					}
					else {
						if (ServiceHost.Instance.GetLicense().GetLocationKind() == AssetSources.AssetSource.HDD) {
							ServiceHost.Instance.GetLicense().SaveStatusToDisk(StatusCodes.StatusCode.ServerTimeout);
						}
						if (ServiceHost.Instance.GetLicense().GetLocationKind() == AssetSources.AssetSource.ExternalAssembly) {
							ServiceHost.Instance.GetLicense().SaveStatusToAssembly(StatusCodes.StatusCode.ServerTimeout);
						}
					}
					// The timer is stopped and listeners are notified before HandleExpired, which
					// may end the process.
					StopHeartbeat();
					ServiceHost.Instance.RaiseLicenseChanged();
					HandleExpired(owner);
					return;
				}
				// Any network or decryption failure is swallowed here. Only the timeout test on a
				// later tick reacts to it.
				try {
					byte[] e = BitConverter.GetBytes(sessionId);
					RandomNumberGenerator ab = RandomNumberGenerator.Create();
					byte[] ac = new byte[8];
					ab.GetBytes(ac);
					byte[] ad = new byte[33 + ((byte[])payload).Length];
					// Type 1 marks the routine check, as opposed to type 2 from SendAliveMessage.
					ad[0] = 1;
					Array.Copy(e, 0, ad, 1, 8);
					Array.Copy(ac, 0, ad, 9, 8);
					Array.Copy(clientId.ToByteArray(), 0, ad, 17, 16);
					Array.Copy((byte[])payload, 0, ad, 33, ((byte[])payload).Length);
					LocalLicenseChecker ae = new LocalLicenseChecker((string)signingKey);
					byte[] af = ae.Exchange(ad);
					if (af != null && af.Length >= 8) {
						byte[] ag = new byte[0];
						SymmetricAlgorithm ah = ResourceStrings.AesProvider.Create();
						ah.Mode = CipherMode.CBC;
						ICryptoTransform ai = ah.CreateDecryptor(SaltBytes, IvBytes);
						MemoryStream aj = new MemoryStream();
						CryptoStream ak = new CryptoStream(aj, ai, CryptoStreamMode.Write);
						ak.Write(af, 0, af.Length);
						ak.FlushFinalBlock();
						ag = aj.ToArray();
						aj.Close();
						ak.Close();
						if (ag != null && ag.Length == 8 && MatchBytes(ag, ac, 0, 0, 8)) {
							lastSeen = DateTime.Now;
						}
					}
				}
				catch { }
			}
		}
		/// <summary>
		/// Same request protocol over a WCF channel. The static methods that walk, remove from or
		/// clear the sessions dictionary lock on the dictionary itself.
		/// </summary>
		internal class ChannelSession {
			/// <summary>
			/// Shared by all instances. Entries leave through RemoveSession, ClearSessions or
			/// CloseAndClearAll.
			/// </summary>
			private static Dictionary<string, ChannelSession> sessions = new Dictionary<string, ChannelSession>();
			internal object timer;
			private ulong sessionNumber;
			private object payloadBytes;
			private int timeoutSeconds;
			private object endpointName;
			private DateTime lastSeen;
			private Guid clientId;
			private int retryLimit;
			private object channel;
			private object owner;
			private ChannelFactory<ILicenseService> channelFactory;
			internal object binding;
			internal object credentials;
			internal object serviceUrl;
			internal object sessionToken;
			/// <summary>
			/// Set while CreateChannel runs, so a heartbeat arriving meanwhile returns at once
			/// instead of opening a second channel.
			/// </summary>
			private bool isConnecting;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private static void NotifyOwner(object c) {
				ActiveLicenseSession.HandleExpired(c);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void StopAllTimers() {
				bool e = false;
				Dictionary<string, ChannelSession> ab = default;
				try {
					Monitor.Enter((Dictionary<string, ChannelSession>)(ab = sessions), ref e);
					foreach (KeyValuePair<string, ChannelSession> c in sessions) {
						c.Value.StopTimer();
					}
				} finally {
					if (e) {
						Monitor.Exit((Dictionary<string, ChannelSession>)ab);
					}
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void StopSessionTimer(object c) {
				bool e = false;
				Dictionary<string, ChannelSession> ab = default;
				try {
					Monitor.Enter((Dictionary<string, ChannelSession>)(ab = sessions), ref e);
					if (sessions.ContainsKey((string)c)) {
						sessions[(string)c].StopTimer();
					}
				} finally {
					if (e) {
						Monitor.Exit((Dictionary<string, ChannelSession>)ab);
					}
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetSessionCount() {
				return sessions.Count;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void CloseAndClearAll() {
				bool e = false;
				Dictionary<string, ChannelSession> ab = default;
				try {
					Monitor.Enter((Dictionary<string, ChannelSession>)(ab = sessions), ref e);
					foreach (KeyValuePair<string, ChannelSession> c in sessions) {
						c.Value.CloseChannel();
					}
					sessions.Clear();
				} finally {
					if (e) {
						Monitor.Exit((Dictionary<string, ChannelSession>)ab);
					}
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void RemoveSession(object c) {
				bool e = false;
				Dictionary<string, ChannelSession> ab = default;
				try {
					Monitor.Enter((Dictionary<string, ChannelSession>)(ab = sessions), ref e);
					if (sessions.ContainsKey((string)c)) {
						sessions[(string)c].CloseChannel();
						sessions.Remove((string)c);
					}
				} finally {
					if (e) {
						Monitor.Exit((Dictionary<string, ChannelSession>)ab);
					}
				}
			}
			/// <summary>
			/// Unlike CloseAndClearAll, this drops the entries without closing their channels or
			/// stopping their timers.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ClearSessions() {
				bool c = false;
				Dictionary<string, ChannelSession> e = default;
				try {
					Monitor.Enter((Dictionary<string, ChannelSession>)(e = sessions), ref c);
					sessions.Clear();
				} finally {
					if (c) {
						Monitor.Exit((Dictionary<string, ChannelSession>)e);
					}
				}
			}
			/// <summary>
			/// Dictionary.Add throws ArgumentException for a key already present.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void AddSession(object c, object e) {
				sessions.Add((string)c, (ChannelSession)e);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			public ChannelSession(ulong c, byte[] e, Guid ab, int ac, string ad, int ae, Outcome af, ILicenseService ag, ChannelFactory<ILicenseService> ah) {
				// Each instance gets a fresh GUID string as its token, which expiry passes to
				// ServiceHost.Instance.RemoveSession.
				sessionToken = Guid.NewGuid().ToString();
				sessionNumber = c;
				payloadBytes = e;
				clientId = ab;
				timeoutSeconds = ac;
				endpointName = ad;
				retryLimit = ae;
				owner = af;
				channel = ag;
				lastSeen = DateTime.Now;
				channelFactory = ah;
			}
			/// <summary>
			/// If Change or Dispose throws, the exception is ignored and timer keeps its reference.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void StopTimer() {
				if (timer != null) {
					try {
						((Timer)timer).Change(-1, -1);
						((Timer)timer).Dispose();
						timer = null;
					}
					catch { }
				}
			}
			/// <summary>
			/// A channel that is not Faulted is closed; a faulted one, or one whose Close throws,
			/// is aborted. channel becomes null in every case, so the next SendHeartbeat builds a
			/// new one.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void CloseChannel() {
				IChannel c = null;
				try {
					try {
						if (channel != null) {
							c = (IChannel)channel;
							if (c.State != CommunicationState.Faulted) {
								c.Close();
							}
							else {
								c.Abort();
							}
						}
					}
					catch {
						if (c != null) {
							c.Abort();
						}
					}
				}
				catch { }
				finally {
					channel = null;
				}
			}
			/// <summary>
			/// First tries the existing factory. If that throws, a new factory is built from
			/// binding and serviceUrl, given the Windows credentials when set, and kept for later
			/// calls. All errors are swallowed, so isConnecting is always reset and channel keeps
			/// its previous value on failure.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void CreateChannel() {
				isConnecting = true;
				try {
					channel = channelFactory.CreateChannel();
				}
				catch {
					try {
						ChannelFactory<ILicenseService> c = new ChannelFactory<ILicenseService>((Binding)binding, new EndpointAddress(new Uri((string)serviceUrl)));
						if (credentials != null) {
							c.Credentials.Windows.ClientCredential = (NetworkCredential)credentials;
						}
						channelFactory = c;
						channel = channelFactory.CreateChannel();
					}
					catch { }
				}
				isConnecting = false;
			}
			/// <summary>
			/// Sends one heartbeat per registered session while holding the lock, so other locking
			/// callers wait until every send has finished.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void NotifyAllSessions(object c) {
				bool ab = false;
				Dictionary<string, ChannelSession> ac = default;
				try {
					Monitor.Enter((Dictionary<string, ChannelSession>)(ac = sessions), ref ab);
					foreach (KeyValuePair<string, ChannelSession> e in sessions) {
						e.Value.SendHeartbeat(c);
					}
				} finally {
					if (ab) {
						Monitor.Exit((Dictionary<string, ChannelSession>)ac);
					}
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void NotifySession(object c, object e) {
				bool ab = false;
				Dictionary<string, ChannelSession> ac = default;
				try {
					Monitor.Enter((Dictionary<string, ChannelSession>)(ac = sessions), ref ab);
					if (sessions.ContainsKey((string)e)) {
						sessions[(string)e].SendHeartbeat(c);
					}
				} finally {
					if (ab) {
						Monitor.Exit((Dictionary<string, ChannelSession>)ac);
					}
				}
			}
			/// <summary>
			/// c equal to true sends type 2; anything else, including null, sends type 1. Unlike
			/// CheckAlive, the timeout test runs after the exchange, so a good reply on this tick
			/// prevents expiry.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void SendHeartbeat(object c) {
				if (isConnecting) {
					return;
				}
				if (channel == null) {
					CreateChannel();
				}
				if (channel != null) {
					try {
						byte[] e = BitConverter.GetBytes(sessionNumber);
						RandomNumberGenerator ab = RandomNumberGenerator.Create();
						byte[] ac = new byte[8];
						ab.GetBytes(ac);
						byte[] ad = new byte[33 + ((byte[])payloadBytes).Length];
						if (c is bool && (bool)c) {
							ad[0] = 2;
						}
						else {
							ad[0] = 1;
						}
						Array.Copy(e, 0, ad, 1, 8);
						Array.Copy(ac, 0, ad, 9, 8);
						Array.Copy(clientId.ToByteArray(), 0, ad, 17, 16);
						Array.Copy((byte[])payloadBytes, 0, ad, 33, ((byte[])payloadBytes).Length);
						byte[] ae = ((ILicenseService)channel).Exchange(ad);
						if (ae != null && ae.Length >= 8) {
							byte[] af = ae;
							// A reply counts only if its signature verifies. It is read as a
							// 4-byte length n, then n bytes, then the rest as aj. For example, a
							// 40-byte reply with n = 12 gives an aj of 40 - 4 - 12 = 24 bytes.
							if (Outcome.VerifySignature(af)) {
								MemoryStream ag = new MemoryStream(af);
								BinaryReader ah = new BinaryReader(ag);
								ag.Position = 0;
								byte[] ai = ah.ReadBytes(ah.ReadInt32());
								byte[] aj = ah.ReadBytes((int)(ag.Length - 4 - ai.Length));
								ah.Close();
								// The calls compare the 8 sent nonce bytes and the 16 client GUID
								// bytes against aj at offsets 0 and 8; both must match before
								// lastSeen moves.
								if (MatchBytes(ac, aj, 0, 0, 8) && MatchBytes(clientId.ToByteArray(), aj, 0, 8, 16)) {
									lastSeen = DateTime.Now;
								}
							}
						}
					}
					catch {
						try {
							CloseChannel();
						}
						catch { }
						try {
							CreateChannel();
						}
						catch { }
					}
				}
				// With timeoutSeconds 30, a last accepted reply 31 seconds ago gives 31 > 30 and
				// the session expires; exactly 30 seconds does not.
				if ((DateTime.Now - lastSeen).TotalSeconds > timeoutSeconds) {
					if (ServiceHost.Instance.GetLicense().IsInMemory) {
						ServiceHost.Instance.GetLicense().Status = StatusCodes.StatusCode.ServerTimeout;
					}
					else {
						if (ServiceHost.Instance.GetLicense().GetLocationKind() == AssetSources.AssetSource.HDD) {
							ServiceHost.Instance.GetLicense().SaveStatusToDisk(StatusCodes.StatusCode.ServerTimeout);
						}
						if (ServiceHost.Instance.GetLicense().GetLocationKind() == AssetSources.AssetSource.ExternalAssembly) {
							ServiceHost.Instance.GetLicense().SaveStatusToAssembly(StatusCodes.StatusCode.ServerTimeout);
						}
					}
					// After the timer stops, the session is removed by token, listeners are told,
					// and the owner's Outcome goes to HandleExpired, which may end the process.
					StopTimer();
					ServiceHost.Instance.RemoveSession(sessionToken);
					ServiceHost.Instance.RaiseLicenseChanged();
					NotifyOwner(owner);
				}
			}
		}
		/// <summary>
		/// Holds two counters with no logic of its own.
		/// </summary>
		private class RetryCounters {
			internal int failureCount;
			internal int attemptCount;
		}
		private partial class AssemblyWatcher {
			/// <summary>
			/// Static and shared by every watcher; Dispose2 on any instance clears it.
			/// </summary>
			internal static object loadedAssembly;
			internal object timer;
			internal object owner;
			private bool isDisposed;
			private object config;
			private object assembly;
			[MethodImpl(MethodImplOptions.NoInlining)]
			public AssemblyWatcher(Outcome c, Assembly e) {
				assembly = e;
				config = c;
			}
			/// <summary>
			/// Disposes the instance timer if present, and clears the shared loadedAssembly even
			/// when there is no timer.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Dispose2() {
				if (timer != null) {
					((Timer)timer).Dispose();
				}
				loadedAssembly = null;
			}
		}
	}
}
