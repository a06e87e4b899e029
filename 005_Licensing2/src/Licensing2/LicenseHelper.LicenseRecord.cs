/*
 * Turns a license record into an encrypted Base64 text and back, and reads two machine values that
 * can identify the host. LicenseRecord.Serialize writes the record's fields as key and value
 * pairs, with keys taken from ResourceNames, then encrypts the UTF-16 text in CBC mode.
 * LoadFromEncrypted reverses those steps and hands each value to ParseInt, ParseULong, ParseDate
 * or ParseBool according to its key. Both directions must get the same Key and IV, and they rely
 * on the same resource strings for keys, separators and the true and false tokens. ReadBoardSerial
 * queries WMI once per process and caches the answer, while ReadMacAddress reads the first network
 * adapter's address on each call.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using App.Hashing;

namespace Licensing2
{
    internal partial class LicenseHelper : LicenseProvider
    {
        private uint bitMask = 0x01;

        #region class ResourceNames

        internal partial class ResourceNames
        {
            /// <summary>
            /// Each field holds a string loaded from resources by numeric id; LoadFromEncrypted and
            /// Serialize cast them to string, so the record's keys match only while both sides load
            /// the same ids.
            /// </summary>
            internal static object StringKey01;
            internal static object StringKey02;
            internal static object StringKey03;
            internal static object StringKey04;
            internal static object StringKey05;
            internal static object StringKey06;
            internal static object StringKey07;
            internal static object StringKey08;
            internal static object StringKey09;
            internal static object StringKey10;
            internal static object StringKey11;
            internal static object StringKey12;
            internal static object StringKey13;
            internal static object StringKey14;
            internal static object StringKey15;
            internal static object StringKey16;
            internal static object StringKey17;
            internal static object StringKey18;
            internal static object StringKey19;
            internal static object StringKey20;
            internal static object StringKey21;
            internal static object StringKey22;
            internal static object StringKey23;
            internal static object StringKey24;
            internal static object StringKey25;
            internal static object StringKey26;
            internal static object EditionKey;
            internal static object DeviceLimitKey;
            internal static object FormatVersionKey;
            internal static object GraceDaysKey;
            internal static object LicenseIdKey;
            internal static object IssuedAtKey;
            internal static object CheckedAtKey;
            internal static object CustomerKey;
            internal static object ExpiresAtKey;
            internal static object IsValidKey;
            internal static object ProductKey;
            internal static object NotesKey;
            internal static object StringKey27;
            internal static object StringKey28;

            /// <summary>
            /// Runs once, before the first access to any of these fields, so every key is loaded
            /// before a record is serialized or parsed.
            /// </summary>
            static ResourceNames()
            {
                StringKey01 = CryptoHelper.LoadResourceString(49788);
                StringKey02 = CryptoHelper.LoadResourceString(49834);
                StringKey03 = CryptoHelper.LoadResourceString(49850);
                StringKey04 = CryptoHelper.LoadResourceString(49900);
                StringKey05 = CryptoHelper.LoadResourceString(49940);
                StringKey06 = CryptoHelper.LoadResourceString(49978);
                StringKey07 = CryptoHelper.LoadResourceString(50010);
                StringKey08 = CryptoHelper.LoadResourceString(50048);
                StringKey09 = CryptoHelper.LoadResourceString(50090);
                StringKey10 = CryptoHelper.LoadResourceString(50132);
                StringKey11 = CryptoHelper.LoadResourceString(50170);
                StringKey12 = CryptoHelper.LoadResourceString(50208);
                StringKey13 = CryptoHelper.LoadResourceString(50254);
                StringKey14 = CryptoHelper.LoadResourceString(50288);
                StringKey15 = CryptoHelper.LoadResourceString(50350);
                StringKey16 = CryptoHelper.LoadResourceString(50382);
                StringKey17 = CryptoHelper.LoadResourceString(50408);
                StringKey18 = CryptoHelper.LoadResourceString(50438);
                StringKey19 = CryptoHelper.LoadResourceString(50462);
                StringKey20 = CryptoHelper.LoadResourceString(50500);
                StringKey21 = CryptoHelper.LoadResourceString(50532);
                StringKey22 = CryptoHelper.LoadResourceString(50574);
                StringKey23 = CryptoHelper.LoadResourceString(50610);
                StringKey24 = CryptoHelper.LoadResourceString(50648);
                StringKey25 = CryptoHelper.LoadResourceString(50682);
                StringKey26 = CryptoHelper.LoadResourceString(50718);
                EditionKey = CryptoHelper.LoadResourceString(50746);
                DeviceLimitKey = CryptoHelper.LoadResourceString(50752);
                FormatVersionKey = CryptoHelper.LoadResourceString(50758);
                GraceDaysKey = CryptoHelper.LoadResourceString(50764);
                LicenseIdKey = CryptoHelper.LoadResourceString(50770);
                IssuedAtKey = CryptoHelper.LoadResourceString(50776);
                CheckedAtKey = CryptoHelper.LoadResourceString(50782);
                CustomerKey = CryptoHelper.LoadResourceString(50788);
                ExpiresAtKey = CryptoHelper.LoadResourceString(50794);
                IsValidKey = CryptoHelper.LoadResourceString(50800);
                ProductKey = CryptoHelper.LoadResourceString(50806);
                NotesKey = CryptoHelper.LoadResourceString(50812);
                StringKey27 = CryptoHelper.LoadResourceString(50818);
                StringKey28 = CryptoHelper.LoadResourceString(50826);
            }

        }

        #endregion

        #region class LicenseRecord

        internal partial class LicenseRecord
        {
            /// <summary>
            /// Defaults give a record that serializes without throwing: the three text fields start
            /// as strings, because AppendValue accepts only int, DateTime, ulong, string and bool,
            /// and the integer fields keep their zero defaults.
            /// </summary>
            public LicenseRecord()
            {
                IssuedAt = DateTime.Now;
                CheckedAt = DateTime.Now;
                // An expiry far in the past, so an expiry date that was never set cannot make the
                // record look current.
                ExpiresAt = new DateTime(1700, 1, 1);
                FormatVersion = 0x01;
                CustomerName = "";
                // Starts as true; a parsed payload replaces it only when it carries the IsValid
                // key.
                IsValid = true;
                ProductName = "";
                Notes = "";
                serializedPayload = "";
            }


            #region Decrypt string
            /// <summary>
            /// Returns false only when parsing a value throws; fields assigned before that failure
            /// keep their new values. Errors in Base64 decoding or decryption are thrown to the
            /// caller, because they happen before the try block.
            /// </summary>
            internal bool LoadFromEncrypted(string encryptedText, byte[] Key, byte[] IV)
            {
                // The text must be the Base64 output of Serialize, made with the same Key and IV.
                byte[] encrypted = Convert.FromBase64String(encryptedText);
                var des = CryptoHelper.CreateSymmetricAlgorithm();
                des.Mode = CipherMode.CBC;
                var decrypt = des.CreateDecryptor(Key, IV);
                MemoryStream fsDecrypt = new MemoryStream();
                CryptoStream encStream = new CryptoStream(fsDecrypt, decrypt, CryptoStreamMode.Write);
                encStream.Write(encrypted, 0, encrypted.Length);
                // FlushFinalBlock decrypts the last block and strips its padding, so it must run
                // before ToArray or the end of the plaintext would be lost.
                encStream.FlushFinalBlock();
                byte[] bytearrayinput = fsDecrypt.ToArray();
                fsDecrypt.Close();
                encStream.Close();
                // Decodes as UTF-16, the same encoding Serialize uses before it encrypts.
                encryptedText = Encoding.Unicode.GetString(bytearrayinput, 0, bytearrayinput.Length);
                try
                {
                    // The plaintext is read as key, value, key, value. An odd element at the end
                    // is dropped by the Length / 2 bound, keys that match no branch are ignored,
                    // and a key that appears twice ends with its last value.
                    string[] res = encryptedText.Split('|');
                    for (int i = 0; i < (res.Length / 2); i++)
                    {
                        string key = res[i * 2];
                        if (key == (string)ResourceNames.EditionKey)
                            Edition = ParseInt(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.DeviceLimitKey)
                            DeviceLimit = ParseInt(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.FormatVersionKey)
                            FormatVersion = ParseInt(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.GraceDaysKey)
                            GraceDays = ParseInt(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.LicenseIdKey)
                            LicenseId = ParseULong(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.IssuedAtKey)
                            IssuedAt = ParseDate(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.CheckedAtKey)
                            CheckedAt = ParseDate(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.ExpiresAtKey)
                            ExpiresAt = ParseDate(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.IsValidKey)
                            IsValid = ParseBool(res[i * 2 + 1]);
                        else if (key == (string)ResourceNames.CustomerKey)
                            CustomerName = res[i * 2 + 1];
                        else if (key == (string)ResourceNames.ProductKey)
                            ProductName = res[i * 2 + 1];
                        else if (key == (string)ResourceNames.NotesKey)
                            Notes = res[i * 2 + 1];
                    }
                }
                catch
                {
                    // Reached when ParseInt, ParseULong or ParseDate throws on a malformed value,
                    // such as a non-numeric number or a date shorter than eight characters.
                    return false;
                }
                return true;
            }


            #endregion

            #region Convert methods

            /// <summary>
            /// True only for an exact match with resource 46944, the same string AppendValue writes
            /// for true; any other text, the false token included, gives false.
            /// </summary>
            internal bool ParseBool(string str)
            {
                if (str == CryptoHelper.LoadResourceString(46944))
                    return true;
                return false;
            }

            /// <summary>
            /// Convert.ToInt32 throws on non-numeric or out-of-range text, and LoadFromEncrypted
            /// turns that into a false result.
            /// </summary>
            internal int ParseInt(string str)
            {
                return Convert.ToInt32(str);
            }

            internal ulong ParseULong(string str)
            {
                return Convert.ToUInt64(str);
            }

            /// <summary>
            /// Reads fixed positions: characters 0-3 are the year, 4-5 the month, 6-7 the day, then
            /// 8-9 the hour and 10-11 the minute when the text is longer than eight characters. A
            /// value of nine to eleven characters throws in Substring.
            /// </summary>
            internal DateTime ParseDate(string str)
            {
                string year = str.Substring(0, 4);
                string month = str.Substring(4, 2);
                string day = str.Substring(6, 2);
                // With only eight characters, the hour and minute come from resources 50832 and
                // 46944, the same strings AppendValue writes for false and true.
                string hour = CryptoHelper.LoadResourceString(50832);
                string min = CryptoHelper.LoadResourceString(46944);
                if (str.Length > 8)
                {
                    hour = str.Substring(8, 2);
                    min = str.Substring(10, 2);
                }
                // A value ending in the resource 50838 suffix is read as UTC and converted to
                // local time. Any other value is built with an unspecified kind, which Serialize's
                // own output always gets, since AppendValue writes no suffix.
                bool GMT = str.EndsWith(CryptoHelper.LoadResourceString(50838));
                if (GMT)
                    return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(min), 0, DateTimeKind.Utc).ToLocalTime();
                return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(min), 0);
            }
            #endregion

            #region Serialize
            /// <summary>
            /// Rebuilds serializedPayload from scratch on every call, writes the twelve fields in a
            /// fixed order, then encrypts and replaces the buffer with the Base64 ciphertext, which
            /// is also returned.
            /// </summary>
            internal string Serialize(byte[] Key, byte[] IV)
            {
                // Clearing the buffer first lets AppendField know the first key needs no separator
                // in front.
                serializedPayload = "";
                AppendField((string)ResourceNames.EditionKey); AppendValue(Edition);
                AppendField((string)ResourceNames.DeviceLimitKey); AppendValue(DeviceLimit);
                AppendField((string)ResourceNames.FormatVersionKey); AppendValue(FormatVersion);
                AppendField((string)ResourceNames.GraceDaysKey); AppendValue(GraceDays);
                AppendField((string)ResourceNames.LicenseIdKey); AppendValue(LicenseId);
                AppendField((string)ResourceNames.IssuedAtKey); AppendValue(IssuedAt);
                AppendField((string)ResourceNames.CheckedAtKey); AppendValue(CheckedAt);
                AppendField((string)ResourceNames.ExpiresAtKey); AppendValue(ExpiresAt);
                AppendField((string)ResourceNames.IsValidKey); AppendValue(IsValid);
                AppendField((string)ResourceNames.CustomerKey); AppendValue(CustomerName);
                AppendField((string)ResourceNames.ProductKey); AppendValue(ProductName);
                AppendField((string)ResourceNames.NotesKey); AppendValue(Notes);
                // UTF-16 bytes, matching the decoding in LoadFromEncrypted.
                byte[] encrypted = Encoding.Unicode.GetBytes(serializedPayload);
                var res = CryptoHelper.CreateSymmetricAlgorithm();
                res.Mode = CipherMode.CBC;
                var encrypt = res.CreateEncryptor(Key, IV);
                MemoryStream fsEncrypt = new MemoryStream();
                CryptoStream encStream = new CryptoStream(fsEncrypt, encrypt, CryptoStreamMode.Write);
                encStream.Write(encrypted, 0, encrypted.Length);
                // Pads and writes the last block; without it the ciphertext would be cut short and
                // fail to decrypt.
                encStream.FlushFinalBlock();
                byte[] bytearrayinput = fsEncrypt.ToArray();
                fsEncrypt.Close();
                encStream.Close();
                // From here the field holds ciphertext rather than plain pairs; the next Serialize
                // clears it again.
                serializedPayload = Convert.ToBase64String(bytearrayinput);
                return serializedPayload;
            }

            /// <summary>
            /// Puts the resource 50848 separator before every key except the first.
            /// LoadFromEncrypted splits on '|', so the two only line up while that separator and
            /// '|' agree and no value contains '|'.
            /// </summary>
            internal void AppendField(string val)
            {
                if (serializedPayload.Length > 0)
                    serializedPayload += CryptoHelper.LoadResourceString(50848);
                serializedPayload += val;
            }

            /// <summary>
            /// Writes the separator and then the value's text. The DateTime branch joins year,
            /// month, day, hour and minute using format strings from resources; those must give
            /// widths of 4, 2, 2, 2 and 2 characters for ParseDate to read the result back.
            /// </summary>
            internal void AppendValue(object o)
            {
                serializedPayload += CryptoHelper.LoadResourceString(50848);
                if (o is int)
                    serializedPayload += ((int)o).ToString();
                else if (o is DateTime)
                    serializedPayload += ((DateTime)o).Year.ToString(CryptoHelper.LoadResourceString(50854)) + ((DateTime)o).Month.ToString(CryptoHelper.LoadResourceString(50862)) + ((DateTime)o).Day.ToString(CryptoHelper.LoadResourceString(50862)) + ((DateTime)o).Hour.ToString(CryptoHelper.LoadResourceString(50862)) + ((DateTime)o).Minute.ToString(CryptoHelper.LoadResourceString(50862));
                else if (o is ulong)
                    serializedPayload += ((ulong)o).ToString();
                else if (o is string)
                    serializedPayload += o.ToString();
                else if (o is bool)
                {
                    // The true and false tokens are resources 46944 and 50832; ParseBool
                    // recognises only the first.
                    if ((bool)o)
                        serializedPayload += CryptoHelper.LoadResourceString(46944);
                    else
                        serializedPayload += CryptoHelper.LoadResourceString(50832);
                }
                else
                    throw new Exception(CryptoHelper.LoadResourceString(50870));
            }
            #endregion


            //Fields
            private string serializedPayload;
            /// <summary>
            /// The record's data, filled by LoadFromEncrypted or set directly before Serialize.
            /// CustomerName, ProductName and Notes are typed object, but AppendValue throws unless
            /// they hold strings.
            /// </summary>
            internal DateTime IssuedAt;
            internal int Edition;
            internal DateTime CheckedAt;
            internal int DeviceLimit;
            internal DateTime ExpiresAt;
            internal int FormatVersion;
            internal int GraceDays;
            internal ulong LicenseId;
            internal object CustomerName;
            internal bool IsValid;
            internal object ProductName;
            internal object Notes;
        }
        #endregion


        #region Internal tools
        /// <summary>
        /// Returns a board serial value read through WMI, computed once per process and then served
        /// from SourceText.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ReadBoardSerial()
        {
            // IsSourceSet is set before the query starts, so a query that throws is not retried,
            // and later calls return the cached empty string.
            if (!IsSourceSet)
            {
                IsSourceSet = true;
                try
                {
                    string ds = string.Empty;
                    // Enumerates every instance of a WMI class named by a resource; a missing
                    // class or a failed query falls through to the outer catch.
                    ManagementClass mgmtClass = new ManagementClass(CryptoHelper.LoadResourceString(49710));
                    ManagementObjectCollection objCol = mgmtClass.GetInstances();
                    foreach (ManagementObject obj in objCol)
                    {
                        try
                        {
                            // Only the first instance with a non-empty, accepted value is kept; an
                            // exception on one instance is swallowed and the loop moves on to the
                            // next.
                            if (ds == string.Empty)
                                if ((obj.Properties[CryptoHelper.LoadResourceString(49744)] != null) && (obj.Properties[CryptoHelper.LoadResourceString(49744)].Value != null))
                                {
                                    ds = obj.Properties[CryptoHelper.LoadResourceString(49744)].Value.ToString();
                                    // A value containing the resource 49770 text is rejected, and
                                    // the loop keeps looking.
                                    if ((ds.Length > 0) && (ds.IndexOf(CryptoHelper.LoadResourceString(49770)) >= 0))
                                        ds = "";
                                    // Another property is checked against two resource strings; a
                                    // match with either one rejects this instance's value.
                                    if ((obj.Properties[CryptoHelper.LoadResourceString(49476)] != null) && (obj.Properties[CryptoHelper.LoadResourceString(49476)].Value != null))
                                    {
                                        if (obj.Properties[CryptoHelper.LoadResourceString(49476)].Value.ToString() == CryptoHelper.LoadResourceString(49506))
                                            ds = "";
                                        if (obj.Properties[CryptoHelper.LoadResourceString(49476)].Value.ToString() == CryptoHelper.LoadResourceString(49516))
                                            ds = "";
                                    }
                                    // A non-empty value that passed every check ends the search.
                                    if (ds.Length == 0)
                                        ds = string.Empty;
                                    else
                                        break;
                                }
                        }
                        catch { }
                    }
                    if (ds == string.Empty)
                        ds = "";
                    SourceText = ds;
                    if (((string)SourceText).Length > 0)
                    {
                        // Keeps only the text after the last backslash. For a value with no
                        // backslash, Split gives one element, so the whole value is kept.
                        string[] vals = ((string)SourceText).Split('\\');
                        SourceText = vals[vals.Length - 1];
                    }
                }
                catch
                {
                    // Any failure in the query leaves an empty serial, and that empty value stays
                    // cached.
                    SourceText = "";
                }
            }
            return (string)SourceText;
        }


        /// <summary>
        /// Returns the hex form of the first adapter's hardware address, or an empty string when
        /// the native call or marshalling fails. Nothing is cached, so each call queries again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ReadMacAddress()
        {
            string macAddress = string.Empty;
            try
            {
                // Starts with room for one adapter structure; GetAdaptersInfo writes back the size
                // it needs through bufferSize.
                long bufferSize = Marshal.SizeOf(typeof(IpAdapterInfo));
                IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(bufferSize));
                int result = GetAdaptersInfo(buffer, ref bufferSize);
                // A result of 111 makes the code grow the buffer to the size written back into
                // bufferSize and call again, once.
                if (result == 111)
                {
                    buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(bufferSize));
                    result = GetAdaptersInfo(buffer, ref bufferSize);
                }
                // Only a zero result is parsed; any other code frees the buffer and returns an
                // empty string.
                if (result == 0)
                {
                    IntPtr current = buffer;
                    // Reads only the first structure in the buffer, so on a machine with several
                    // adapters the value comes from whichever one the call lists first.
                    IpAdapterInfo info = (IpAdapterInfo)Marshal.PtrToStructure(current, typeof(IpAdapterInfo));
                    // info.AddressLength gives how many bytes of Address are appended.
                    for (int i = 0; i < info.AddressLength; i++) macAddress += info.Address[i].ToString(CryptoHelper.LoadResourceString(48362));
                    Marshal.FreeHGlobal(buffer);
                }
                else
                    Marshal.FreeHGlobal(buffer);
            }
            catch { }
            // Any failure, or an adapter with a zero address length, gives the empty string.
            if (macAddress == string.Empty)
                macAddress = "";
            return macAddress;
        }

        #endregion


        /// <summary>
        /// Has no setup of its own; the cached board serial lives in static members that
        /// ReadBoardSerial fills on its first call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicenseHelper()
        {
        }
        /// <summary>
        /// These six helpers return fixed values. NoInlining keeps each one as a separate method
        /// call, so the JIT does not fold the constant into a caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrueA() { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalseA() { return false; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrueB() { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalseB() { return false; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrueC() { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalseC() { return false; }
    }
}
