/*
 * Part of LicenseHelper that finds license file paths, runs a seeded xorshift number generator,
 * and checks a license with a remote server. Both validation methods build a request from a zero
 * byte, an 8-byte random nonce and the machine key, plus a payload or the machine name. They send
 * it and treat a reply starting with 1 as denial and an empty reply as failure. Otherwise they
 * verify the signed reply, check that the nonce comes back, and start a timer from the session
 * values in the reply. The generator methods share SeedA to SeedD, and each draw advances them, so
 * the order of calls fixes the sequence.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using App.Hashing;
using Licensing2;
using Runtime.Handles;

namespace Licensing2
{
    internal partial class LicenseHelper : LicenseProvider
    {
        /// <summary>
        /// Passes the application directory, then the executing type's assembly name, a loaded
        /// separator and the given name, into a loaded format string; the name is cast to string,
        /// so a non-string argument throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetLicenseFilePath(object name)
        {
            string text = GetApplicationDirectory(LicenseManager.CurrentContext);
            return string.Format(CryptoHelper.LoadResourceString(46680), text, Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.GetName().Name + CryptoHelper.LoadResourceString(46674) + (string)name);
        }

        /// <summary>
        /// Builds the path the same way as GetLicenseFilePath, but starts from the user's temp
        /// folder given by Path.GetTempPath instead of the application directory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetTempLicenseFilePath(object name)
        {
            return string.Format(CryptoHelper.LoadResourceString(46648), Path.GetTempPath(), Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.GetName().Name + CryptoHelper.LoadResourceString(46674) + (string)name);
        }

        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it hashes the string's bytes
        /// in the default encoding with ComputeHash2 and returns the hash as hex text.
        /// BitConverter.ToString joins the byte pairs with a separator, and every occurrence of a
        /// loaded string is removed from that text. Encoding.Default can differ by runtime and
        /// system, so non-ASCII input may hash differently on different machines.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string EncodeToHex(object value)
        {
            if (value == null || ((string)value).Length == 0)
            {
                return string.Empty;
            }

            byte[] bytes = Encoding.Default.GetBytes((string)value);
            byte[] array = CryptoHelper.ComputeHash2(bytes);
            return BitConverter.ToString(array).Replace(CryptoHelper.LoadResourceString(46708), "");
        }

        /// <summary>
        /// First uses the path that the license context's design-time type resolution service
        /// reports for the assembly. If there is no context, no service, or no path, it falls back
        /// to the assembly's CodeBase with a loaded prefix stripped. If CodeBase lacks that prefix,
        /// it uses the module's full file name. Returns the directory part of whichever path was
        /// chosen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetApplicationDirectory(object context)
        {
            string text = null;
            if (context != null)
            {
                System.ComponentModel.Design.ITypeResolutionService typeResolutionService = (System.ComponentModel.Design.ITypeResolutionService)((LicenseContext)context).GetService(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(16777405)));
                if (typeResolutionService != null)
                {
                    text = Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.GetName()));
                }
            }

            if (text != null)
            {
                return text;
            }

            text = Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.CodeBase;
            if (text.StartsWith(CryptoHelper.LoadResourceString(46714)))
            {
                text = text.Replace(CryptoHelper.LoadResourceString(46714), "");
            }
            else
            {
                text = Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Module.FullyQualifiedName;
            }

            return Path.GetDirectoryName(text);
        }

        /// <summary>
        /// Restarts the generator. Only SeedA takes the caller's seed and the other three words go
        /// back to their initial constants, so the same seed and the same call order give the same
        /// draws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Reseed(int seed)
        {
            SeedA = (uint)seed;
            SeedB = InitialSeedB;
            SeedC = InitialSeedC;
            SeedD = InitialSeedD;
        }

        /// <summary>
        /// Takes one xorshift step over the four state words, using shifts 11, 8 and 19, and the
        /// new SeedD is the output. The sign bit is masked off and a result of int.MaxValue
        /// triggers another draw, so the value lies in 0 to int.MaxValue - 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int NextPositiveInt()
        {
            uint num = SeedA ^ (SeedA << 11);
            SeedA = SeedB;
            SeedB = SeedC;
            SeedC = SeedD;
            SeedD = (SeedD ^ (SeedD >> 19)) ^ (num ^ (num >> 8));
            uint num2 = SeedD & 0x7FFFFFFF;
            if (num2 == 2147483647u) return NextPositiveInt();
            return (int)num2;
        }

        /// <summary>
        /// Throws for a negative bound. Multiplies the 31-bit output by ScaleFactorLow and maxValue
        /// and truncates toward zero, so a maxValue of 0 yields 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int NextIntBelow(int maxValue)
        {
            if (maxValue < 0)
            {
                throw new Exception(CryptoHelper.LoadResourceString(46734) + maxValue.ToString() + CryptoHelper.LoadResourceString(46760));
            }

            uint num = SeedA ^ (SeedA << 11);
            SeedA = SeedB;
            SeedB = SeedC;
            SeedC = SeedD;
            // The assignment inside the expression stores the new SeedD before it is masked and
            // scaled.
            return (int)(ScaleFactorLow * (int.MaxValue & (int)(SeedD = (SeedD ^ (SeedD >> 19)) ^ (num ^ (num >> 8)))) * (double)maxValue);
        }

        /// <summary>
        /// A raw result outside minValue..maxValue is replaced with maxValue rather than drawn
        /// again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int NextIntInRange(int minValue, int maxValue)
        {
            int num = NextRawInRange(minValue, maxValue);
            if (num < minValue || num > maxValue)
            {
                return maxValue;
            }

            return num;
        }

        /// <summary>
        /// Throws when minValue exceeds maxValue. Like the other draws, it advances the state by
        /// one step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int NextRawInRange(int minValue, int maxValue)
        {
            if (minValue > maxValue)
            {
                throw new Exception(CryptoHelper.LoadResourceString(46812));
            }

            uint num = SeedA ^ (SeedA << 11);
            SeedA = SeedB;
            SeedB = SeedC;
            SeedC = SeedD;
            // A span too large for int turns negative. For minValue -2,000,000,000 and maxValue
            // 2,000,000,000 the true span of 4,000,000,000 wraps, so the branch below recomputes
            // it as a long and scales the full unsigned 32-bit output by ScaleFactorHigh.
            int num2 = maxValue - minValue;
            if (num2 < 0)
            {
                return minValue + (int)(ScaleFactorHigh * (double)(SeedD = (SeedD ^ (SeedD >> 19)) ^ (num ^ (num >> 8))) * ((long)maxValue - (long)minValue));
            }

            // In the normal case the 31-bit output is scaled by ScaleFactorLow and the int span,
            // then offset by minValue.
            return minValue + (int)(ScaleFactorLow * (double)(int.MaxValue & (int)(SeedD = (SeedD ^ (SeedD >> 19)) ^ (num ^ (num >> 8)))) * (double)num2);
        }

        /// <summary>
        /// Returns the 31-bit output times ScaleFactorLow, so its range depends on that factor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal double NextDouble()
        {
            uint num = SeedA ^ (SeedA << 11);
            SeedA = SeedB;
            SeedB = SeedC;
            SeedC = SeedD;
            return ScaleFactorLow * (int.MaxValue & (int)(SeedD = (SeedD ^ (SeedD >> 19)) ^ (num ^ (num >> 8))));
        }

        /// <summary>
        /// Runs the step on local copies of the state and writes them back at the end. Each step is
        /// the same as one NextUInt call and fills four bytes, lowest byte first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void FillWithRandomBytes(byte[] buffer)
        {
            uint num = SeedA;
            uint num2 = SeedB;
            uint num3 = SeedC;
            uint num4 = SeedD;
            int i;
            // The bound Length - 3 stops the loop before a partial group: for a 10-byte buffer it
            // fills bytes 0–7 and leaves i at 8. An empty buffer skips both the loop and the tail
            // and leaves the state unchanged; a null buffer throws.
            for (i = 0; i < buffer.Length - 3; i += 4)
            {
                uint num5 = num ^ (num << 11);
                num = num2;
                num2 = num3;
                num3 = num4;
                num4 = (num4 ^ (num4 >> 19)) ^ (num5 ^ (num5 >> 8));
                buffer[i] = (byte)num4;
                buffer[i + 1] = (byte)(num4 >> 8);
                buffer[i + 2] = (byte)(num4 >> 16);
                buffer[i + 3] = (byte)(num4 >> 24);
            }

            // One more step covers the 1 to 3 leftover bytes, using the low bytes of the new word
            // in order. For the 10-byte case, bytes 8 and 9 get bits 0–7 and 8–15, and the state
            // still advances a full step.
            if (i < buffer.Length)
            {
                uint num5 = num ^ (num << 11);
                num = num2;
                num2 = num3;
                num3 = num4;
                num4 = (num4 ^ (num4 >> 19)) ^ (num5 ^ (num5 >> 8));
                if (i < buffer.Length)
                {
                    buffer[i] = (byte)num4;
                    i++;
                    if (i < buffer.Length)
                    {
                        buffer[i] = (byte)(num4 >> 8);
                        i++;
                        if (i < buffer.Length)
                        {
                            buffer[i] = (byte)(num4 >> 16);
                            i++;
                            if (i < buffer.Length)
                            {
                                buffer[i] = (byte)(num4 >> 24);
                            }
                        }
                    }
                }
            }

            SeedA = num;
            SeedB = num2;
            SeedC = num3;
            SeedD = num4;
        }

        /// <summary>
        /// Returns the full 32-bit output with no masking.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal uint NextUInt()
        {
            uint num = SeedA ^ (SeedA << 11);
            SeedA = SeedB;
            SeedB = SeedC;
            SeedC = SeedD;
            return SeedD = (SeedD ^ (SeedD >> 19)) ^ (num ^ (num >> 8));
        }

        /// <summary>
        /// Clears the sign bit, so unlike NextPositiveInt this can return int.MaxValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int NextNonNegativeInt()
        {
            uint num = SeedA ^ (SeedA << 11);
            SeedA = SeedB;
            SeedB = SeedC;
            SeedC = SeedD;
            return int.MaxValue & (int)(SeedD = (SeedD ^ (SeedD >> 19)) ^ (num ^ (num >> 8)));
        }

        /// <summary>
        /// Hands out bits from a word cached in SeedE. When bitMask has reached 1, it draws a fresh
        /// word into SeedE and resets the mask to FlagSignBit; otherwise it shifts the mask right
        /// one place. Returns true when the selected bit is clear. Other draws made between calls
        /// advance the state but leave SeedE alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool NextBit()
        {
            if (bitMask == 1)
            {
                uint num = SeedA ^ (SeedA << 11);
                SeedA = SeedB;
                SeedB = SeedC;
                SeedC = SeedD;
                SeedE = (SeedD = (SeedD ^ (SeedD >> 19)) ^ (num ^ (num >> 8)));
                bitMask = FlagSignBit;
                return (SeedE & bitMask) == 0;
            }

            return (SeedE & (bitMask >>= 1)) == 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoNothing()
        {
        }

        /// <summary>
        /// Compares now with LastCheckTime in 100 ns file-time units, where 500000000 / 50 is
        /// 10,000,000 units, or one second. If the two differ by less than a second in either
        /// direction, the process ends with exit code 1 before LastCheckTime is updated. Otherwise
        /// LastCheckTime moves to now.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckClockTampering(object sender, object state)
        {
            if (Math.Abs(DateTime.Now.ToFileTimeUtc() - LastCheckTime.ToFileTimeUtc()) < 500000000 / 50)
            {
                TerminateProcess(GetCurrentProcess(), 1);
            }
            LastCheckTime = DateTime.Now;
        }

        /// <summary>
        /// Returns false when either range would run past its array; negative offsets or counts are
        /// not checked. A count of 0 within bounds returns true. Called with offsets 0 and 1 and
        /// count 8, it compares nonce bytes 0–7 with reply bytes 1–8.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ByteRangesEqual(object first, object second, int firstOffset, int secondOffset, int count)
        {
            if (firstOffset + count > ((Array)first).Length || secondOffset + count > ((Array)second).Length)
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                if (((byte[])first)[firstOffset + i] != ((byte[])second)[secondOffset + i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When flag41 is set, shows text16. If flag30 is also set, it first starts the
        /// ExpiryNotifier timer when IsCacheValid (due after CacheIndex ms, then every 30,000 ms)
        /// and disables the main window, ignoring any error. It then cleans up the engine state,
        /// and when flag30 is set it ends the process with exit code 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void HandleLicenseFailure(object state)
        {
            if (((LicenseState)state).flag41)
            {
                string text = (string)((LicenseState)state).text16;
                if (((LicenseState)state).flag30)
                {
                    if (IsCacheValid)
                    {
                        ExpiryNotifier.CallbackTimer = new Timer(new ExpiryNotifier().OnTimerElapsed, null, CacheIndex, 30000);
                    }

                    try
                    {
                        EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
                    }
                    catch
                    {
                    }
                }

                ShowMessage(text);
            }

            LicenseRuntime.EngineState.Cleanup();
            if (((LicenseState)state).flag30)
            {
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
        /// Follows the same steps as HandleLicenseFailure, but the message and the check that gates
        /// it come from ShowDenialMessage and DenialMessage. flag30 still controls window disabling
        /// and termination.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void HandleLicenseDenial(object state)
        {
            if (((LicenseState)state).ShowDenialMessage)
            {
                string text = (string)((LicenseState)state).DenialMessage;
                if (((LicenseState)state).flag30)
                {
                    if (IsCacheValid)
                    {
                        ExpiryNotifier.CallbackTimer = new Timer(new ExpiryNotifier().OnTimerElapsed, null, CacheIndex, 30000);
                    }

                    try
                    {
                        EnableWindow(Process.GetCurrentProcess().MainWindowHandle, false);
                    }
                    catch
                    {
                    }
                }

                ShowMessage(text);
            }

            LicenseRuntime.EngineState.Cleanup();
            if (((LicenseState)state).flag30)
            {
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
        /// Sends the payload to the license server and accepts its signed, encrypted reply. status
        /// is set on every failure path, but the failure and denial handlers run only when silent
        /// is false. Any exception inside, such as a failed decryption or a reply too short to
        /// parse, is reported as Failed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TryValidateLicenseFile(object key, object iv, object payload, object serverConfig, object licenseState, ref LicenseEvents.LicenseStatus status, bool silent)
        {
            try
            {
                // These 8 random bytes form a nonce the server must echo back, and their 64-bit
                // value is passed to the heartbeat session.
                RandomNumberGenerator random = RandomNumberGenerator.Create();
                byte[] array = new byte[8];
                random.GetBytes(array);
                ulong seedKey = BitConverter.ToUInt64(array, 0);
                byte[] bytes = Encoding.Unicode.GetBytes(BuildMachineKey(true, true, true, true, true, true, true));
                // A machine key override replaces the computed key unless it is empty or equals a
                // loaded string.
                string s2 = GetMachineKeyOverride();
                if (s2 != null && s2.Length > 0 && s2 != CryptoHelper.LoadResourceString(46878))
                {
                    bytes = Encoding.Unicode.GetBytes(s2);
                }

                // The request holds 0 at byte 0, the nonce at bytes 1–8, the key length at byte 9,
                // the payload length at bytes 10–13 in BitConverter's byte order, then the key and
                // the payload. A 40-byte key and a 100-byte payload give 154 bytes, with the
                // payload at 54. Convert.ToByte throws for keys over 255 bytes, and the catch
                // reports that as Failed.
                byte[] array2 = BitConverter.GetBytes(((Array)payload).Length);
                byte[] array3 = new byte[14 + bytes.Length + ((Array)payload).Length];
                array3[0] = 0;
                Array.Copy(array, 0, array3, 1, 8);
                array3[9] = Convert.ToByte(bytes.Length);
                Array.Copy(array2, 0, array3, 10, 4);
                Array.Copy(bytes, 0, array3, 14, bytes.Length);
                Array.Copy((Array)payload, 0, array3, 14 + bytes.Length, ((Array)payload).Length);
                byte[] array4 = null;
                string serverString = (string)((LicenseState)serverConfig).ServerAddresses;
                // The addresses count as a list only when the loaded marker occurs after the first
                // character. The list is then split on semicolons and each address is tried in
                // order.
                if (((string)((LicenseState)serverConfig).ServerAddresses).IndexOf(CryptoHelper.LoadResourceString(46932)) > 0)
                {
                    string[] array5 = ((string)((LicenseState)serverConfig).ServerAddresses).Split(';');
                    Exception ex = null;
                    string[] array6 = array5;
                    foreach (string text in array6)
                    {
                        try
                        {
                            string address = text.Trim();
                            LicenseServiceClient client = new LicenseServiceClient(address);
                            // The first non-empty reply ends the loop, and its address is kept for
                            // the heartbeat. An exception is stored and the next address is tried.
                            array4 = client.SendRequest(array3);
                            if (array4 != null && array4.Length > 0)
                            {
                                serverString = address;
                                break;
                            }
                        }
                        catch (Exception ex2)
                        {
                            ex = ex2;
                        }
                    }

                    // The last exception is rethrown only when no address produced a reply. If
                    // every server returned empty without throwing, the empty reply falls through
                    // to Failed below.
                    if ((array4 == null || array4.Length == 0) && ex != null)
                    {
                        throw ex;
                    }
                }
                else
                {
                    LicenseServiceClient client = new LicenseServiceClient((string)((LicenseState)serverConfig).ServerAddresses);
                    array4 = client.SendRequest(array3);
                }

                // A leading 1 in the raw reply, checked before decryption, means the server
                // refused the license.
                if (array4 != null && array4.Length > 0 && array4[0] == 1)
                {
                    status = LicenseEvents.LicenseStatus.Denied;
                    if (!silent)
                    {
                        HandleLicenseDenial(licenseState);
                    }

                    return false;
                }

                if (array4 == null || array4.Length == 0)
                {
                    status = LicenseEvents.LicenseStatus.Failed;
                    if (!silent)
                    {
                        HandleLicenseFailure(licenseState);
                    }

                    return false;
                }

                // The reply is decrypted in CBC mode with the caller's key and IV. A wrong key or
                // bad padding may throw, which ends as Failed.
                byte[] array7 = new byte[0];
                SymmetricAlgorithm symmetricAlgorithm = CryptoHelper.CreateSymmetricAlgorithm();
                symmetricAlgorithm.Mode = CipherMode.CBC;
                ICryptoTransform cryptoTransform = symmetricAlgorithm.CreateDecryptor((byte[])key, (byte[])iv);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
                cryptoStream.Write(array4, 0, array4.Length);
                cryptoStream.FlushFinalBlock();
                array7 = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();
                // Only data accepted by VerifyData is parsed: a 4-byte length, a signature of that
                // length, and the rest as the body.
                if (((LicenseState)licenseState).VerifyData(array7))
                {
                    MemoryStream memoryStream2 = new MemoryStream(array7);
                    BinaryReader binaryReader = new BinaryReader(memoryStream2);
                    memoryStream2.Position = 0L;
                    byte[] signature = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    byte[] array8 = binaryReader.ReadBytes((int)(memoryStream2.Length - 4 - signature.Length));
                    binaryReader.Close();
                    // Body byte 0 must be 0, otherwise the result is Denied, and bytes 1–8 must
                    // repeat the nonce, otherwise Failed. Bytes 9–24 hold the session GUID, 25–28
                    // an int passed to the session, and 29–32 the heartbeat interval in seconds.
                    if (array8.Length > 0 && array8[0] == 0)
                    {
                        if (ByteRangesEqual(array, array8, 0, 1, 8))
                        {
                            byte[] array9 = new byte[16];
                            Array.Copy(array8, 9, array9, 0, 16);
                            Guid sessionID = new Guid(array9);
                            int milliseconds = BitConverter.ToInt32(array8, 25);
                            int num = BitConverter.ToInt32(array8, 29);
                            // Only one heartbeat session is kept, and the old session's timer is
                            // stopped before it is replaced.
                            if (HeartbeatSession.ActiveTimer != null)
                            {
                                ((HeartbeatSession)HeartbeatSession.ActiveTimer).StopTimer();
                            }

                            // The new session's CheckHeartbeat timer first fires after the
                            // interval and then repeats at it; for example, 60 seconds gives
                            // 60,000 ms for both.
                            HeartbeatSession.ActiveTimer = new HeartbeatSession(seedKey, bytes, sessionID, milliseconds, serverString, num, (LicenseState)licenseState);
                            ((HeartbeatSession)HeartbeatSession.ActiveTimer).ProbeTimer = new Timer(((HeartbeatSession)HeartbeatSession.ActiveTimer).CheckHeartbeat, null, num * 1000, num * 1000);
                            return true;
                        }

                        status = LicenseEvents.LicenseStatus.Failed;
                        if (!silent)
                        {
                            HandleLicenseFailure(licenseState);
                        }

                        return false;
                    }

                    status = LicenseEvents.LicenseStatus.Denied;
                    if (!silent)
                    {
                        HandleLicenseDenial(licenseState);
                    }

                    return false;
                }

                status = LicenseEvents.LicenseStatus.Failed;
                if (!silent)
                {
                    HandleLicenseFailure(licenseState);
                }

                return false;
            }
            catch (Exception)
            {
                status = LicenseEvents.LicenseStatus.Failed;
                if (!silent)
                {
                    HandleLicenseFailure(licenseState);
                }

                return false;
            }
        }

        /// <summary>
        /// Runs when the process exits. It notifies every registered client with true and ignores
        /// any error, so an error here does not interrupt shutdown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnProcessExit(object sender, object args)
        {
            try
            {
                ClientRegistry.NotifyAll(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Validates over a WCF net.tcp channel. The reply is not decrypted but checked with the
        /// embedded key, and a successful session is added to ClientRegistry. connectionId stays
        /// empty on every failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TryValidateRemoteLicense(object key, object iv, object serviceConfig, object licenseState, ref LicenseEvents.LicenseStatus status, bool silent, bool resetExisting, out string connectionId, SecurityMode securityMode, object credential)
        {
            connectionId = "";
            try
            {
                // HasChallenge guards the ProcessExit subscription, so repeated calls register
                // OnProcessExit only once.
                if (!HasChallenge)
                {
                    HasChallenge = true;
                    AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
                }

                RandomNumberGenerator random = RandomNumberGenerator.Create();
                byte[] array = new byte[8];
                random.GetBytes(array);
                ulong seedKey = BitConverter.ToUInt64(array, 0);
                byte[] bytes = Encoding.Unicode.GetBytes(BuildMachineKey(true, true, true, true, true, true, true));
                string s2 = GetMachineKeyOverride();
                if (s2 != null && s2.Length > 0 && s2 != CryptoHelper.LoadResourceString(46878))
                {
                    bytes = Encoding.Unicode.GetBytes(s2);
                }

                // The request holds 0 at byte 0, the nonce at bytes 1–8, the key length at byte 9
                // and the key from byte 10. After the key comes one byte for the machine-name
                // length, then the UTF-16 name. A 40-byte key and the name HOST1 (10 bytes) give
                // 61 bytes, with the name length at 50 and the name at 51–60.
                byte[] bytes2 = Encoding.Unicode.GetBytes(Environment.MachineName);
                byte[] array2 = new byte[11 + bytes.Length + bytes2.Length];
                array2[0] = 0;
                Array.Copy(array, 0, array2, 1, 8);
                array2[9] = Convert.ToByte(bytes.Length);
                Array.Copy(bytes, 0, array2, 10, bytes.Length);
                array2[10 + bytes.Length] = Convert.ToByte(bytes2.Length);
                Array.Copy(bytes2, 0, array2, 11 + bytes.Length, bytes2.Length);
                EndpointAddress address = new EndpointAddress(new Uri((string)((LicenseState)serviceConfig).ServiceUri));
                // The binding uses the caller's security mode and allows 4500 connections. Windows
                // credentials are attached only when one is given.
                NetTcpBinding netTcpBinding = new NetTcpBinding(securityMode);
                netTcpBinding.MaxConnections = 4500;
                ChannelFactory<IDataEncryptor> channelFactory = new ChannelFactory<IDataEncryptor>(netTcpBinding, address);
                if (credential != null)
                {
                    ((ChannelFactory)channelFactory).Credentials.Windows.ClientCredential = (System.Net.NetworkCredential)credential;
                }

                IDataEncryptor client = channelFactory.CreateChannel();
                byte[] array3 = client.Encrypt(array2);
                if (array3 != null && array3.Length > 0 && array3[0] == 1)
                {
                    status = LicenseEvents.LicenseStatus.Denied;
                    if (!silent)
                    {
                        HandleLicenseDenial(licenseState);
                    }

                    return false;
                }

                if (array3 == null || array3.Length == 0)
                {
                    status = LicenseEvents.LicenseStatus.Failed;
                    if (!silent)
                    {
                        HandleLicenseFailure(licenseState);
                    }

                    return false;
                }

                byte[] result = array3;
                // The reply is verified with the embedded key, then parsed with the same layout
                // and checks as in TryValidateLicenseFile.
                if (LicenseState.VerifyWithEmbeddedKey(result))
                {
                    MemoryStream memoryStream = new MemoryStream(result);
                    BinaryReader binaryReader = new BinaryReader(memoryStream);
                    memoryStream.Position = 0L;
                    byte[] signature = binaryReader.ReadBytes(binaryReader.ReadInt32());
                    byte[] array4 = binaryReader.ReadBytes((int)(memoryStream.Length - 4 - signature.Length));
                    binaryReader.Close();
                    if (array4.Length > 0 && array4[0] == 0)
                    {
                        if (ByteRangesEqual(array, array4, 0, 1, 8))
                        {
                            byte[] array5 = new byte[16];
                            Array.Copy(array4, 9, array5, 0, 16);
                            Guid sessionID = new Guid(array5);
                            int milliseconds = BitConverter.ToInt32(array4, 25);
                            int num = BitConverter.ToInt32(array4, 29);
                            // When resetExisting is true, all registered clients are pinged before
                            // the new one is added.
                            if (resetExisting)
                            {
                                ClientRegistry.PingAll();
                            }

                            // The registry entry keeps the channel, the factory, the address, a
                            // matching binding and the credential, and is stored under its
                            // ConnectionId. Its SendNotification timer runs every interval
                            // seconds.
                            ClientRegistry registry = new ClientRegistry(seedKey, bytes, sessionID, milliseconds, (string)((LicenseState)serviceConfig).ServiceUri, num, (LicenseState)licenseState, client, channelFactory);
                            registry.Address = ((LicenseState)serviceConfig).ServiceUri;
                            registry.Binding = new NetTcpBinding(securityMode);
                            ((NetTcpBinding)registry.Binding).MaxConnections = 4500;
                            registry.Credential = credential;
                            ClientRegistry.Add(registry.ConnectionId, registry);
                            registry.PingTimer = new Timer(registry.SendNotification, null, num * 1000, num * 1000);
                            connectionId = (string)registry.ConnectionId;
                            return true;
                        }

                        status = LicenseEvents.LicenseStatus.Failed;
                        if (!silent)
                        {
                            HandleLicenseFailure(licenseState);
                        }

                        return false;
                    }

                    status = LicenseEvents.LicenseStatus.Denied;
                    if (!silent)
                    {
                        HandleLicenseDenial(licenseState);
                    }

                    return false;
                }

                status = LicenseEvents.LicenseStatus.Failed;
                if (!silent)
                {
                    HandleLicenseFailure(licenseState);
                }

                return false;
            }
            catch (Exception)
            {
                status = LicenseEvents.LicenseStatus.Failed;
                if (!silent)
                {
                    HandleLicenseFailure(licenseState);
                }

                return false;
            }
        }

        /// <summary>
        /// Marks that shutdown was requested by calling SetShutdownRequested with true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnShutdown(object sender, object args)
        {
            SetShutdownRequested(true);
        }
    }
}
