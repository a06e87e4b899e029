/*
 * Reads and checks licenses for the assembly, keeps a small random number generator and checks
 * licenses online with license servers. The message builders pair a folder, found by
 * GetLicenseDirectory or taken from the temporary path, with a file name built from the assembly
 * name. The generator methods all advance the same four state words, so any call changes what
 * later calls return. TryValidateLicense and TryActivateOnline each send a request with a fresh
 * random nonce and a machine id, accept only a signed reply that echoes that nonce, and then start
 * a timer-driven session. A failed check sets the status and, unless silent, goes through
 * HandleInvalidLicense or HandleExpiredLicense, which can show a message, call
 * ServiceHost.Instance.OnSessionExpired and end the process.
 */
namespace LicenseValidation
{
    #region Configuration and Engine for Runtime Protection
    internal partial class HardwareLicenseProvider : System.ComponentModel.LicenseProvider
    {
        /// <summary>
        /// Formats the resource format string with two arguments. The first is the folder that
        /// GetLicenseDirectory finds for the current LicenseManager context. The second joins the
        /// name of the resolved type's assembly, a resource separator and fileName.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string BuildLicenseMessage(object fileName)
        {
            string directory = GetLicenseDirectory(System.ComponentModel.LicenseManager.CurrentContext);
            return string.Format(ResourceStrings.AesProvider.gkoeM1ldU(56146), directory, string.Concat(System.Type.GetTypeFromHandle(MetadataResolution.MetadataResolver.ResolveTypeHandle(33554467)).Assembly.GetName().Name, ResourceStrings.AesProvider.gkoeM1ldU(56172), (string)fileName));
        }

        /// <summary>
        /// Builds the same two arguments as BuildLicenseMessage but uses a different format string.
        /// fileName must be a string or null, or the cast throws InvalidCastException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string BuildErrorMessage(object fileName)
        {
            string directory = GetLicenseDirectory(System.ComponentModel.LicenseManager.CurrentContext);
            return string.Format(ResourceStrings.AesProvider.gkoeM1ldU(56178), directory, string.Concat(System.Type.GetTypeFromHandle(MetadataResolution.MetadataResolver.ResolveTypeHandle(33554467)).Assembly.GetName().Name, ResourceStrings.AesProvider.gkoeM1ldU(56172), (string)fileName));
        }

        /// <summary>
        /// Uses the same format string and file name as BuildLicenseMessage, but the folder is the
        /// user's temporary folder from Path.GetTempPath instead of the assembly's folder.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string BuildTempPathMessage(object fileName)
        {
            return string.Format(ResourceStrings.AesProvider.gkoeM1ldU(56146), System.IO.Path.GetTempPath(), string.Concat(System.Type.GetTypeFromHandle(MetadataResolution.MetadataResolver.ResolveTypeHandle(33554467)).Assembly.GetName().Name, ResourceStrings.AesProvider.gkoeM1ldU(56172), (string)fileName));
        }

        /// <summary>
        /// Null or empty text gives an empty string, not a hash of zero bytes. Text is encoded with
        /// the system default code page, so the same text can hash differently on machines whose
        /// code pages differ.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string ComputeHexHash(object text)
        {
            if (text == null || ((string)text).Length == 0)
            {
                return string.Empty;
            }
            byte[] bytes = System.Text.Encoding.Default.GetBytes((string)text);
            byte[] hash = ResourceStrings.AesProvider.QWtocWPwk(bytes);
            // BitConverter.ToString writes each byte as two uppercase hex digits with hyphens
            // between them. Replace then removes every occurrence of the resource string from that
            // text.
            return System.BitConverter.ToString(hash).Replace(ResourceStrings.AesProvider.gkoeM1ldU(56206), "");
        }

        /// <summary>
        /// Asks the context first: if it offers the requested service, the result is the folder of
        /// the path that the service reports for the assembly. With no context or no service, the
        /// folder comes from the running assembly's own location.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetLicenseDirectory(object context)
        {
            string directory = null;
            if (context != null)
            {
                // The returned service is cast to ITypeResolutionService, so a context that
                // returns an object of another type throws here.
                System.ComponentModel.Design.ITypeResolutionService resolver = (System.ComponentModel.Design.ITypeResolutionService)((System.ComponentModel.LicenseContext)context).GetService(System.Type.GetTypeFromHandle(MetadataResolution.MetadataResolver.ResolveTypeHandle(16777446)));
                if (resolver != null)
                {
                    directory = System.IO.Path.GetDirectoryName(resolver.GetPathOfAssembly(System.Type.GetTypeFromHandle(MetadataResolution.MetadataResolver.ResolveTypeHandle(33554467)).Assembly.GetName()));
                }
            }
            if (directory != null)
            {
                return directory;
            }
            // If CodeBase begins with the resource prefix, Replace removes every occurrence of
            // that prefix, not only the leading one. Any other form of CodeBase falls back to the
            // module's fully qualified file name.
            directory = System.Type.GetTypeFromHandle(MetadataResolution.MetadataResolver.ResolveTypeHandle(33554467)).Assembly.CodeBase;
            if (directory.StartsWith(ResourceStrings.AesProvider.gkoeM1ldU(56212)))
            {
                directory = directory.Replace(ResourceStrings.AesProvider.gkoeM1ldU(56212), "");
            }
            else
            {
                directory = System.Type.GetTypeFromHandle(MetadataResolution.MetadataResolver.ResolveTypeHandle(33554467)).Module.FullyQualifiedName;
            }
            return System.IO.Path.GetDirectoryName(directory);
        }

        /// <summary>
        /// Only the first state word comes from the seed; the other three are the fixed SeedA,
        /// SeedB and SeedC. Equal seeds therefore give equal sequences, as long as no other Next
        /// call runs between Seed and the reads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void Seed(int seed)
        {
            stateA = (uint)seed;
            stateB = SeedA;
            stateC = SeedB;
            stateD = SeedC;
        }

        /// <summary>
        /// Does one xorshift128 step. t mixes the oldest word shifted left by 11, the words move
        /// down one place, and the new word joins itself shifted right by 19 with t shifted right
        /// by 8.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int NextInt()
        {
            uint t = stateA ^ (stateA << 11);
            stateA = stateB;
            stateB = stateC;
            stateC = stateD;
            stateD = (stateD ^ (stateD >> 19)) ^ (t ^ (t >> 8));
            // The mask keeps the low 31 bits. A result equal to Int32.MaxValue is thrown away and
            // a new one drawn, so NextInt returns 0 through Int32.MaxValue - 1.
            uint value = stateD & System.Int32.MaxValue;
            if (value == System.Int32.MaxValue)
            {
                return NextInt();
            }

            return (int)value;
        }

        /// <summary>
        /// A negative maxValue throws before the state advances. Otherwise the method takes one
        /// step and multiplies the low 31 bits by ScaleToUnit and by maxValue, truncating toward
        /// zero. A maxValue of 0 gives 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int NextIntBelow(int maxValue)
        {
            if (maxValue < 0)
            {
                throw new System.Exception(ResourceStrings.AesProvider.gkoeM1ldU(56232) + maxValue.ToString() + ResourceStrings.AesProvider.gkoeM1ldU(56258));
            }
            uint t = stateA ^ (stateA << 11);
            stateA = stateB;
            stateB = stateC;
            stateC = stateD;
            return (int)(ScaleToUnit * (System.Int32.MaxValue & (int)(stateD = stateD ^ (stateD >> 19) ^ (t ^ (t >> 8)))) * maxValue);
        }

        /// <summary>
        /// Any result from NextRangeRaw outside minValue..maxValue is replaced by maxValue, so
        /// callers always get a value in the inclusive range.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int NextIntInRange(int minValue
            , int maxValue)
        {
            int result = NextRangeRaw(minValue, maxValue);
            if (result < minValue || result > maxValue)
            {
                return maxValue;
            }

            return result;
        }

        /// <summary>
        /// minValue greater than maxValue throws before any state word changes. Equal bounds give a
        /// range of 0, so the result is minValue.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int NextRangeRaw(int minValue
            , int maxValue)
        {
            if (minValue > maxValue)
            {
                throw new System.Exception(ResourceStrings.AesProvider.gkoeM1ldU(56310));
            }
            uint t = stateA ^ (stateA << 11);
            stateA = stateB;
            stateB = stateC;
            stateC = stateD;
            // This int subtraction wraps when the span exceeds Int32.MaxValue. For minValue
            // -2,000,000,000 and maxValue 2,000,000,000 it goes negative, so the first branch
            // scales the full 32-bit word by ScaleToUnitLong and the span 4,000,000,000 computed
            // as long.
            int range = (maxValue - minValue);
            if (range < 0)
            {
                return minValue + (int)((ScaleToUnitLong * (stateD = (stateD ^ (stateD >> 19)) ^ (t ^ (t >> 8)))) * ((long)maxValue - (long)minValue));
            }
            else
            {
                // For a normal span such as 10..20, range is 10. The scaled 31-bit value times 10
                // is truncated and added to 10.
                return minValue + (int)((ScaleToUnit * (System.Int32.MaxValue & (int)(stateD = (stateD ^ (stateD >> 19)) ^ (t ^ (t >> 8)))) * range));
            }
        }

        /// <summary>
        /// Returns ScaleToUnit times the non-negative low 31 bits of one generator step.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal double NextDouble()
        {
            uint t = stateA ^ (stateA << 11);
            stateA = stateB;
            stateB = stateC;
            stateC = stateD;
            return ScaleToUnit * (System.Int32.MaxValue & (int)(stateD = (stateD ^ (stateD >> 19)) ^ (t ^ (t >> 8))));
        }

        /// <summary>
        /// Works on local copies of the four state words and stores them back at the end. The
        /// shared state therefore advances once for every four bytes, rounded up. A null buffer
        /// throws at Length.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void NextBytes(byte[] buffer)
        {
            uint x = stateA;
            uint y = stateB;
            uint z = stateC;
            uint w = stateD;

            int index = 0;
            uint t;
            // With limit set to Length - 3, the loop runs only while at least four bytes remain.
            // Each step writes four bytes, lowest byte first. A 6-byte buffer gets bytes 0-3 from
            // one step and bytes 4-5 from a second.
            int limit = buffer.Length - 3;
            while (index < limit)
            {
                t = x ^ (x << 11);
                x = y; y = z; z = w;
                w ^= (w >> 19) ^ (t ^ (t >> 8));
                buffer[index++] = (byte)w;
                buffer[index++] = (byte)(w >> 8);
                buffer[index++] = (byte)(w >> 16);
                buffer[index++] = (byte)(w >> 24);
            }

            // One to three leftover bytes take one extra step and use only its low bytes. An empty
            // buffer skips both the loop and this tail, so the state stays the same.
            if (index < buffer.Length)
            {
                t = x ^ (x << 11);
                x = y; y = z; z = w;
                w ^= (w >> 19) ^ (t ^ (t >> 8));
                buffer[index++] = (byte)w;
                if (index < buffer.Length)
                {
                    buffer[index++] = (byte)(w >> 8);
                    if (index < buffer.Length)
                    {
                        buffer[index++] = (byte)(w >> 16);
                        if (index < buffer.Length)
                        {
                            buffer[index] = (byte)(w >> 24);
                        }
                    }
                }
            }

            stateA = x;
            stateB = y;
            stateC = z;
            stateD = w;
        }

        /// <summary>
        /// Returns the whole new 32-bit word, including values above Int32.MaxValue.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal uint NextUInt()
        {
            uint t = stateA ^ (stateA << 11);
            stateA = stateB;
            stateB = stateC;
            stateC = stateD;
            return stateD = (stateD ^ (stateD >> 19)) ^ (t ^ (t >> 8));
        }

        /// <summary>
        /// Works like NextInt but without the redraw, so Int32.MaxValue itself can be returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int NextNonNegativeInt()
        {
            uint t = stateA ^ (stateA << 11);
            stateA = stateB;
            stateB = stateC;
            stateC = stateD;
            return System.Int32.MaxValue & (int)(stateD = stateD ^ (stateD >> 19) ^ (t ^ (t >> 8)));
        }

        /// <summary>
        /// Serves single bits from one stored word. lastBits holds the word and bitMask the bit
        /// last tested; the mask moves right one place per call. Once the mask reaches bit 0, a new
        /// word is drawn and the mask restarts at genericReadAccess. The result is true when the
        /// tested bit is clear.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool NextBit()
        {
            if (bitMask == 1)
            {
                uint t = stateA ^ (stateA << 11);
                stateA = stateB;
                stateB = stateC;
                stateC = stateD;
                lastBits = stateD = (stateD ^ (stateD >> 19)) ^ (t ^ (t >> 8))
                    ; bitMask = genericReadAccess;
                return (lastBits & bitMask) == 0;
            }

            return (lastBits & (bitMask = (bitMask >> 1))) == 0;
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetState()
        {
        }

        /// <summary>
        /// ToFileTimeUtc counts 100-nanosecond intervals, the same unit as TimeSpan ticks. The test
        /// is therefore true when this call comes less than one second before or after lastCheck,
        /// and the process then ends with exit code 1. Otherwise the current time is stored for the
        /// next call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ExitIfRapidRestart(object sender
            , object args)
        {
            if (System.Math.Abs(System.DateTime.Now.ToFileTimeUtc() - lastCheck.ToFileTimeUtc()) < System.TimeSpan.TicksPerSecond)
            {
                TerminateProcess(GetCurrentProcess(), 1);
            }

            lastCheck = System.DateTime.Now;
        }

        /// <summary>
        /// Compares count bytes of first from firstOffset with count bytes of second from
        /// secondOffset. It returns false without reading if either range runs past the end of its
        /// array. A count of 0 inside the bounds gives true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool MatchBytes(object first
            , object second
            , int firstOffset
            , int secondOffset
            , int count)
        {
            if (firstOffset + count > ((byte[])first).Length || secondOffset + count > ((byte[])second).Length)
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
        /// The shutdown timer and the window disabling happen only on the message path and before
        /// ShowMessage, so both are already in effect when the message is shown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void HandleInvalidLicense(object outcome)
        {
            // ShouldShowMessage only decides whether a message is shown. TerminateOnFailure decides
            // whether the window is disabled and the process terminated, even when no message is
            // shown.
            if (((Outcome)outcome).ShouldShowMessage)
            {
                string message = (string)((Outcome)outcome).Message;
                if (((Outcome)outcome).TerminateOnFailure)
                {
                    // The timer first fires after TimerDueTime and then every 30000 ms. It is
                    // stored in ShutdownTimer.ActiveTimer, replacing any earlier reference.
                    if (TimerEnabled)
                        ShutdownTimer.ActiveTimer = new System.Threading.Timer(new ShutdownTimer().Tick, null, TimerDueTime, 30000);
                    // Any exception from disabling the main window is swallowed, so the message is
                    // still shown.
                    try { EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false); }
                    catch { }
                }
                ShowMessage(message);
            }
            ServiceHost.Instance.OnSessionExpired();
            // Termination comes after OnSessionExpired, so that call always runs first.
            if (((Outcome)outcome).TerminateOnFailure)
            {
                try { TerminateProcess(GetCurrentProcess(), 1); }
                catch { }
            }
        }

        /// <summary>
        /// Follows the same order as HandleInvalidLicense, but reads the show flag and the message
        /// text from the outcome's Ibqqg3OM8l and BXyGFe99Kl.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void HandleExpiredLicense(object outcome)
        {
            if (((Outcome)outcome).Ibqqg3OM8l)
            {
                string message = (string)((Outcome)outcome).BXyGFe99Kl;
                if (((Outcome)outcome).TerminateOnFailure)
                {
                    if (TimerEnabled)
                        ShutdownTimer.ActiveTimer = new System.Threading.Timer(new ShutdownTimer().Tick, null, TimerDueTime, 30000);
                    try { EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false); }
                    catch { }
                }
                ShowMessage(message);
            }
            // Runs whether or not a message was shown, and always before any termination.
            ServiceHost.Instance.OnSessionExpired();
            if (((Outcome)outcome).TerminateOnFailure)
            {
                try { TerminateProcess(GetCurrentProcess(), 1); }
                catch { }
            }
        }

        /// <summary>
        /// Returns true only for a decrypted, signed reply that echoes this call's nonce, and then
        /// starts the heartbeat session. Each failure sets status to Expired or Invalid and, unless
        /// silent, calls the matching handler. On success, status is left as it was.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool TryValidateLicense(object key
            , object iv
            , object licenseData
            , object serverInfo
            , object outcome
            , ref StatusCodes.StatusCode status
            , bool silent)
        {
            try
            {
                // Each call uses a fresh 8-byte random nonce that the reply must echo, so a reply
                // recorded for an earlier request fails the check.
                byte[] nonce = new byte[8];
                using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
                    random.GetBytes(nonce);
                ulong nonceValue = System.BitConverter.ToUInt64(nonce, 0);

                // The machine id is the UTF-16 text from BuildMachineKey with all seven flags set.
                // It is replaced by HrxLjkNq58's result when that is non-empty and differs from
                // the resource string.
                byte[] machineId = System.Text.Encoding.Unicode.GetBytes(BuildMachineKey(true, true, true, true, true, true, true));
                string overrideId = HrxLjkNq58();
                if (overrideId != null && overrideId.Length > 0 && overrideId != ResourceStrings.AesProvider.gkoeM1ldU(56376))
                    machineId = System.Text.Encoding.Unicode.GetBytes(overrideId);

                byte[] lengthBytes = System.BitConverter.GetBytes(((byte[])licenseData).Length);
                // Request layout: byte 0 is 0, bytes 1-8 hold the nonce, byte 9 the id length,
                // bytes 10-13 the license length as Int32, then the id and the license data. A
                // 40-byte id and 100-byte license give 154 bytes, with the license at 54. An id
                // over 255 bytes makes Convert.ToByte throw, and the outer catch reports Invalid.
                byte[] request = new byte[14 + machineId.Length + ((byte[])licenseData).Length];
                request[0] = 0;
                System.Array.Copy(nonce, 0, request, 1, 8);
                request[9] = System.Convert.ToByte(machineId.Length);
                System.Array.Copy(lengthBytes, 0, request, 10, 4);
                System.Array.Copy(machineId, 0, request, 14, machineId.Length);
                System.Array.Copy(((byte[])licenseData), 0, request, 14 + machineId.Length, ((byte[])licenseData).Length);


                byte[] response = null;
                string serverAddress = (string)((Outcome)serverInfo).qeOqhLsTLY;
                // The address is split on semicolons only when the resource string appears after
                // index 0. Addresses are tried in order, and the first non-empty reply wins and
                // keeps its address for the session. If none answers and one threw, the last
                // exception goes to the outer catch.
                if (((string)((Outcome)serverInfo).qeOqhLsTLY).IndexOf(ResourceStrings.AesProvider.gkoeM1ldU(56430)) > 0)
                {
                    string[] addresses = ((string)((Outcome)serverInfo).qeOqhLsTLY).Split(';');
                    System.Exception lastError = null;
                    foreach (string address in addresses)
                    {
                        try
                        {
                            string trimmedAddress = address.Trim();
                            LocalLicenseChecker checker = new LocalLicenseChecker(trimmedAddress);
                            response = checker.Exchange(request);
                            if (response != null && response.Length > 0)
                            {
                                serverAddress = trimmedAddress;
                                break;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            lastError = ex;
                        }
                    }
                    if ((response == null || response.Length == 0) && lastError != null)
                        throw lastError;
                }
                else
                {
                    LocalLicenseChecker checker = new LocalLicenseChecker((string)((Outcome)serverInfo).qeOqhLsTLY);
                    response = checker.Exchange(request);
                }

                // A reply whose first byte is 1 means expired and is not decrypted. A null or
                // empty reply is invalid.
                if (response != null && response.Length > 0 && response[0] == 1)
                {
                    status = StatusCodes.StatusCode.Expired;
                    if (!silent)
                        HandleExpiredLicense(outcome);
                    return false;
                }
                if (response == null || response.Length == 0)
                {
                    status = StatusCodes.StatusCode.Invalid;
                    if (!silent)
                        HandleInvalidLicense(outcome);
                    return false;
                }

                byte[] decrypted = new byte[0];
                // The reply is decrypted in CBC mode with the caller's key and IV. A wrong key or
                // bad padding throws at FlushFinalBlock, and the outer catch turns that into
                // Invalid.
                System.Security.Cryptography.SymmetricAlgorithm algorithm = ResourceStrings.AesProvider.Create();
                algorithm.Mode = System.Security.Cryptography.CipherMode.CBC;
                System.Security.Cryptography.ICryptoTransform decryptor = algorithm.CreateDecryptor((byte[])key, (byte[])iv);
                System.IO.MemoryStream output = new System.IO.MemoryStream();
                System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(output, decryptor, System.Security.Cryptography.CryptoStreamMode.Write);
                cryptoStream.Write(response, 0, response.Length);
                cryptoStream.FlushFinalBlock();
                decrypted = output.ToArray();
                output.Close();
                cryptoStream.Close();

                // Decrypted layout: an Int32 signature length, the signature, then the body. A
                // body starting with 0 carries the nonce echo in bytes 1-8, a Guid in 9-24, a slot
                // in 25-28 and the heartbeat interval in seconds in 29-32. A shorter body throws
                // and ends as Invalid. Any other first byte means Expired.
                if (Outcome.VerifySignature(decrypted))
                {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(decrypted);
                    System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
                    stream.Position = 0;
                    byte[] signature = reader.ReadBytes(reader.ReadInt32());
                    byte[] body = reader.ReadBytes((int)(stream.Length - 4 - signature.Length));
                    reader.Close();
                    if (body.Length > 0 && body[0] == 0)
                    {
                        if (!MatchBytes(nonce, body, 0, 1, 8))
                        {
                            status = StatusCodes.StatusCode.Invalid;
                            if (!silent)
                                HandleInvalidLicense(outcome);
                            return false;
                        }
                        byte[] guidBytes = new byte[16];
                        System.Array.Copy(body, 9, guidBytes, 0, 16);
                        System.Guid licenseId = new System.Guid(guidBytes);
                        int licenseSlot = System.BitConverter.ToInt32(body, 25);
                        int intervalSeconds = System.BitConverter.ToInt32(body, 29);
                        // The previous session's StopHeartbeat is called before the static
                        // reference is replaced by the new session.
                        if (ActiveLicenseSession.activeSessionTimer != null)
                            ((ActiveLicenseSession)ActiveLicenseSession.activeSessionTimer).StopHeartbeat();
                        // The timer is set after the session exists. An interval of 60 seconds
                        // gives a first CheckAlive after 60000 ms and then one every 60000 ms.
                        ActiveLicenseSession.activeSessionTimer = new ActiveLicenseSession(nonceValue, machineId, licenseId, licenseSlot, serverAddress, intervalSeconds, (Outcome)outcome);
                        ((ActiveLicenseSession)ActiveLicenseSession.activeSessionTimer).heartbeatTimer = new System.Threading.Timer(((ActiveLicenseSession)ActiveLicenseSession.activeSessionTimer).CheckAlive, null, intervalSeconds * 1000, intervalSeconds * 1000);
                        return true;
                    }
                    status = StatusCodes.StatusCode.Expired;
                    if (!silent)
                        HandleExpiredLicense(outcome);
                    return false;
                }

                status = StatusCodes.StatusCode.Invalid;
                if (!silent)
                    HandleInvalidLicense(outcome);
                return false;
            }
            catch (System.Exception) {}
            status = StatusCodes.StatusCode.Invalid;
            if (!silent)
                HandleInvalidLicense(outcome);
            return false;
        }

        /// <summary>
        /// Calls ChannelSession.NotifyAllSessions(true) as the process exits. Its exceptions are
        /// swallowed so that shutdown goes on.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnProcessExit(object sender, object args)
        {
            try
            {
                ChannelSession.NotifyAllSessions(true);
            }
            catch { }
        }

        /// <summary>
        /// Uses the same nonce and reply checks as TryValidateLicense, but over a NetTcp channel
        /// with no decryption step. Each success adds a session under its own token. sessionToken
        /// stays "" on every failure path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool TryActivateOnline(object key, object iv
            , object server
            , object outcome
            , ref StatusCodes.StatusCode status
            , bool silent
            , bool replaceSessions
            , out string sessionToken
            , System.ServiceModel.SecurityMode securityMode
            , object credentials)
        {
            sessionToken = "";
            try
            {

                // The static flag registers OnProcessExit once, on the first call, not once per
                // activation.
                if (!TaLjTwmaXs)
                {
                    TaLjTwmaXs = true;
                    System.AppDomain.CurrentDomain.ProcessExit += new System.EventHandler(OnProcessExit);
                }

                byte[] nonce = new byte[8];
                using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create())
                    random.GetBytes(nonce);
                ulong nonceValue = System.BitConverter.ToUInt64(nonce, 0);

                byte[] machineId = System.Text.Encoding.Unicode.GetBytes(BuildMachineKey(true, true, true, true, true, true, true));
                string overrideId = HrxLjkNq58();
                if (overrideId != null && overrideId.Length > 0 && overrideId != ResourceStrings.AesProvider.gkoeM1ldU(56376))
                    machineId = System.Text.Encoding.Unicode.GetBytes(overrideId);

                byte[] machineName = System.Text.Encoding.Unicode.GetBytes(System.Environment.MachineName);
                // Request layout: byte 0 is 0, bytes 1-8 hold the nonce, byte 9 the id length,
                // then the id, one byte for the name length and the UTF-16 machine name. A 40-byte
                // id and the name "PC01" (8 bytes) give 59 bytes, with the name length at 50 and
                // the name at 51-58. A length over 255 throws and ends as Invalid.
                byte[] request = new byte[11 + machineId.Length + machineName.Length];
                request[0] = 0;
                System.Array.Copy(nonce, 0, request, 1, 8);
                request[9] = System.Convert.ToByte(machineId.Length);
                System.Array.Copy(machineId, 0, request, 10, machineId.Length);
                request[10 + machineId.Length] = System.Convert.ToByte(machineName.Length);
                System.Array.Copy(machineName, 0, request, 11 + machineId.Length, machineName.Length);

                // An address from chYqBpA4WD that is not a valid URI throws into the outer catch.
                System.ServiceModel.EndpointAddress address = new System.ServiceModel.EndpointAddress(new System.Uri((string)((Outcome)server).chYqBpA4WD));
                System.ServiceModel.NetTcpBinding binding = new System.ServiceModel.NetTcpBinding(securityMode);
                binding.MaxConnections = 4500;
                System.ServiceModel.ChannelFactory<ILicenseService> factory = new System.ServiceModel.ChannelFactory<ILicenseService>(binding, address);
                // When credentials is given, it must be a NetworkCredential; it is used as the
                // Windows client credential.
                if (credentials != null)
                    factory.Credentials.Windows.ClientCredential = (System.Net.NetworkCredential)credentials;
                ILicenseService channel = factory.CreateChannel();

                byte[] response = channel.Exchange(request);
                if (response != null && response.Length > 0 && response[0] == 1)
                {
                    status = StatusCodes.StatusCode.Expired;
                    if (!silent)
                        HandleExpiredLicense(outcome);
                    return false;
                }
                else
                if (response == null || response.Length == 0)
                {
                    status = StatusCodes.StatusCode.Invalid;
                    if (!silent)
                        HandleInvalidLicense(outcome);
                    return false;
                }
                byte[] payload = response;
                // The signature is checked on the raw reply, with no decryption. The body layout
                // is the same as in TryValidateLicense.
                if (Outcome.VerifySignature(payload))
                {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(payload);
                    System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
                    stream.Position = 0;
                    byte[] signature = reader.ReadBytes(reader.ReadInt32());
                    byte[] body = reader.ReadBytes((int)(stream.Length - 4 - signature.Length));
                    reader.Close();
                    if (body.Length > 0 && body[0] == 0)
                    {
                        if (!MatchBytes(nonce, body, 0, 1, 8))
                        {
                            status = StatusCodes.StatusCode.Invalid;
                            if (!silent)
                                HandleInvalidLicense(outcome);
                            return false;
                        }
                        byte[] guidBytes = new byte[16];
                        System.Array.Copy(body, 9, guidBytes, 0, 16);
                        System.Guid licenseId = new System.Guid(guidBytes);
                        int licenseSlot = System.BitConverter.ToInt32(body, 25);
                        int intervalSeconds = System.BitConverter.ToInt32(body, 29);
                        // With replaceSessions set, the timers of all existing sessions are
                        // stopped first. Otherwise the new session runs alongside them.
                        if (replaceSessions)
                            ChannelSession.StopAllTimers();
                        ChannelSession session = new ChannelSession(nonceValue, machineId, licenseId, licenseSlot, (string)((Outcome)server).chYqBpA4WD, intervalSeconds, (Outcome)outcome, channel, factory);
                        session.serviceUrl = ((Outcome)server).chYqBpA4WD;
                        // The session stores its own URL, credentials and a new binding with the
                        // same security mode and connection limit.
                        session.binding = new System.ServiceModel.NetTcpBinding(securityMode);
                        ((System.ServiceModel.NetTcpBinding)session.binding).MaxConnections = 4500;
                        session.credentials = credentials;

                        // The session is added under its token before its timer is created. The
                        // timer then calls SendHeartbeat every intervalSeconds * 1000 ms.
                        ChannelSession.AddSession(session.sessionToken, session);
                        session.timer = new System.Threading.Timer(session.SendHeartbeat, null, intervalSeconds * 1000, intervalSeconds * 1000);
                        sessionToken = (string)session.sessionToken;
                        return true;
                    }
                    else
                    {
                        status = StatusCodes.StatusCode.Expired;
                        if (!silent)
                            HandleExpiredLicense(outcome);
                        return false;
                    }
                }

                status = StatusCodes.StatusCode.Invalid;
                if (!silent)
                    HandleInvalidLicense(outcome);
                return false;
            }
            catch (System.Exception) {}
            status = StatusCodes.StatusCode.Invalid;
            if (!silent)
                HandleInvalidLicense(outcome);
            return false;
        }

        /// <summary>
        /// On each event, calls RunCleanup(true).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnRefreshTick(object sender, object args)
        {
            RunCleanup(true);
        }
    }
    #endregion
}
