/*
 * Holds a flat record of license settings, most of them given defaults when a LicenseState is
 * built, plus two checks that verify a byte blob laid out as a 4-byte little-endian length, that
 * many bytes of data, then the signature bytes. VerifySignedData checks the blob against a key
 * fetched through LoadKey on every call. IsLicenseValid first builds a key pair from an embedded
 * resource, which it decrypts and splits into one-byte-length-prefixed chunks with ReadNextChunk.
 * It stores that key in the static CachedKeyPair, which all instances share. Both checks turn any
 * exception into false.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.IO;

namespace Licensing2
{
    internal partial class LicenseKeyProvider : LicenseProvider
    {
        internal partial class LicenseState
        {
            /// <summary>
            /// Fields are plain mutable state with no validation; those the constructor skips keep
            /// CLR defaults, so IsTrial, IsRevoked and ShowLicenseNotice start false, counters
            /// start at 0 and the object fields start null.
            /// </summary>
            internal object LicensedProduct;
            internal object Licenses;
            internal bool AllowDesignTime;
            internal bool AllowRuntime;
            internal bool ShowLicenseNotice;
            internal bool IsTrial;
            internal bool IsEvaluation;
            internal object Organization;
            internal object UserName;
            internal bool IsHardwareLocked;
            internal bool AllowNetworkUse;
            internal bool IsLicensed;
            internal bool HasSupport;
            internal bool UseOfflineCheck;
            internal bool ShowSplash;
            internal bool EnableLogging;
            internal bool EnableUpdates;
            internal bool AllowExport;
            internal object ContactEmail;
            internal bool AllowCopy;
            internal bool AllowPrint;
            internal bool AllowImport;
            internal object Edition;
            internal bool IsPerpetual;
            internal int MaxUsers;
            internal object DefaultKey;
            internal int MaxRetries;
            internal int GracePeriodDays;
            internal bool AllowOffline;
            internal bool IsRevoked;
            internal int ValidityDays;
            internal bool ShowWarnings;
            /// <summary>
            /// Set relative to the moment of construction, not to anything read from a license.
            /// </summary>
            internal DateTime ExpiryDate;
            internal bool CheckClock;
            internal int ReminderDays;
            internal bool IsActivated;
            internal int ActivationLimit;
            internal bool AllowTrialReset;
            internal int CacheMinutes;
            internal bool IsSigned;
            internal int LicenseVersion;
            internal bool IsBeta;
            internal bool AllowDesigner;
            internal bool AllowBackup;
            internal bool AllowSettings;
            internal bool AllowRestore;
            internal bool AllowReporting;
            internal bool AllowApi;
            internal bool AllowPlugins;
            internal bool AllowScripting;
            internal bool AllowThemes;
            internal bool AllowLocalization;
            internal bool AllowSync;
            internal bool AllowEncryption;
            internal bool AllowExtensions;
            internal bool AllowAnalytics;
            internal bool AllowTelemetry;
            internal bool AllowAutoUpdate;
            internal object ProductName;
            internal object ProductVersion;
            internal object LicenseServerUrl;
            internal object LicenseFilePath;
            internal object PublicKeyToken;
            internal object SignatureFile;
            internal object VendorName;
            internal object SupportUrl;
            internal object ErrorMessage;
            internal object HelpUrl;
            internal object ResourceName;
            internal bool IsDesignMode;
            internal int RenewalDays;
            internal object Comments;
            internal object ExpectedHash;
            /// <summary>
            /// A Hashtable created empty in the constructor; nothing in this file reads or writes
            /// it.
            /// </summary>
            internal object Cache;
            /// <summary>
            /// Static, so it is shared by every LicenseState and lives for the process;
            /// IsLicenseValid fills it lazily on its first successful load and never replaces it
            /// after that.
            /// </summary>
            internal static object CachedKeyPair;
            [MethodImpl(MethodImplOptions.NoInlining)]
            public LicenseState()
            {
                // Text fields get empty strings here, so callers see "" rather than null.
                this.LicensedProduct = "";
                this.Licenses = new ArrayList();
                this.AllowDesignTime = true;
                this.AllowRuntime = true;
                this.Organization = "";
                this.UserName = "";
                this.IsLicensed = true;
                this.ShowSplash = true;
                this.ContactEmail = "";
                this.AllowCopy = true;
                // Several text defaults come from Environment2.Checks.GetString by numeric id; the
                // ids are passed through as given.
                this.Edition = Environment2.Checks.GetString(51432);
                this.MaxUsers = 28;
                this.DefaultKey = LicenseKeyProvider.Defaults.Key;
                this.MaxRetries = 5;
                this.ValidityDays = 31;
                // Uses local time, so a state built at 10:00 expires at 10:00 on the next day.
                this.ExpiryDate = System.DateTime.Now.AddDays(1.0);
                this.ReminderDays = 20;
                this.ActivationLimit = 10;
                this.CacheMinutes = 60;
                this.LicenseVersion = 1;
                this.AllowDesigner = true;
                this.AllowBackup = true;
                this.AllowSettings = true;
                this.AllowRestore = true;
                this.AllowReporting = true;
                this.AllowApi = true;
                this.AllowPlugins = true;
                this.AllowScripting = true;
                this.AllowThemes = true;
                this.AllowLocalization = true;
                this.AllowSync = true;
                this.AllowEncryption = true;
                this.AllowAnalytics = true;
                this.AllowTelemetry = true;
                this.AllowAutoUpdate = true;
                this.ProductName = Environment2.Checks.GetString(51450);
                this.ProductVersion = Environment2.Checks.GetString(51762);
                this.LicenseServerUrl = Environment2.Checks.GetString(51984);
                this.LicenseFilePath = Environment2.Checks.GetString(52412);
                this.PublicKeyToken = Environment2.Checks.GetString(52682);
                this.SignatureFile = Environment2.Checks.GetString(52856);
                this.VendorName = Environment2.Checks.GetString(53190);
                this.SupportUrl = Environment2.Checks.GetString(53244);
                this.ErrorMessage = Environment2.Checks.GetString(53406);
                this.HelpUrl = Environment2.Checks.GetString(53598);
                this.ResourceName = Environment2.Checks.GetString(53784);
                this.IsDesignMode = true;
                this.RenewalDays = 90;
                this.Comments = "";
                this.ExpectedHash = Environment2.Checks.GetString(53894);
                this.Cache = new System.Collections.Hashtable();
            }

        /// <summary>
        /// Although it is an instance method, it reads no instance fields. It fetches the key
        /// through LoadKey with the size 2048 on every call and does not cache it as IsLicenseValid
        /// does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool VerifySignedData(byte[] e)
        {
            try
            {
                var temp = new System.IO.MemoryStream(e);
                var reader = new System.IO.BinaryReader(temp);                        
                temp.Position = 0;
                // The first Int32 gives the length of the first segment. A negative length makes
                // ReadBytes throw, and the catch turns that into false.
                var publickey = reader.ReadBytes(reader.ReadInt32());
                
                // Everything after the 4-byte prefix and the first segment is the signature. For a
                // 100-byte blob whose prefix says 40, this reads 100 − 4 − 40 = 56 bytes. If the
                // prefix overstates the data, ReadBytes returns fewer bytes, and the arithmetic
                // still uses the count actually read.
                var signature = reader.ReadBytes((int)temp.Length - 4 - publickey.Length);
                reader.Close();

                // The first segment, named publickey, goes in as the third argument and the
                // trailing bytes as the signature.
                if (
                    LicenseKeyProvider.VerifySignature(
                        LicenseKeyProvider.LoadKey(
                        Environment2.Checks.GetString(47508), 
                        2048), 
                    signature, 
                    publickey))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one chunk whose length is the single byte at offset e, so a chunk holds 0 to 255
        /// bytes. It then moves e past that byte and the chunk. Starting at e = 0 with r[0] = 3, it
        /// copies r[1..3] and leaves e = 4. A length that runs past the array end makes Array.Copy
        /// throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] ReadNextChunk(ref int e, object r)
        {
            var s = new byte[((byte[])r)[e]];
            Array.Copy((Array)r, e + 1, s, 0, s.Length);
            e = e + 1 + s.Length;
            return s;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsLicenseValid(object e)
        {
            try
            {
                try
                {
                    // The key is built only while the cache is empty. Any failure in this block is
                    // swallowed by the inner catch, and verification then goes on with whatever
                    // CachedKeyPair holds.
                    if (LicenseKeyProvider.LicenseState.CachedKeyPair == null)
                    {
                        var r = new System.IO.BinaryReader(typeof(LicenseKeyProvider).Assembly.GetManifestResourceStream(Environment2.Checks.GetString(53916)));
                        r.BaseStream.Position = 0;
                        // Reads the whole resource into memory; a missing resource gives a null
                        // stream, the constructor throws, and the inner catch swallows it.
                        var s = r.ReadBytes((int)r.BaseStream.Length);
                        var t = new byte[32];
                        var u = new byte[16];
                        // A 32-byte key buffer and a 16-byte IV buffer are passed to the decryptor
                        // exactly as allocated, in CBC mode.
                        var v = Environment2.Checks.CreateAlgorithm();
                        v.Mode = CipherMode.CBC;                        
                        var w = v.CreateDecryptor(t, u);
                        var x = new System.IO.MemoryStream();
                        var y = new CryptoStream(x, w, CryptoStreamMode.Write);
                        y.Write(s, 0, s.Length);
                        // FlushFinalBlock writes out the last block and strips its padding;
                        // without it the tail of the data would be missing from x. Bad padding
                        // throws here.
                        y.FlushFinalBlock();
                        var z = x.ToArray();
                        x.Close(); y.Close();
                        r.Close();

                        // The cache is assigned before its chunks are parsed. If parsing fails
                        // partway, the cache stays non-null with only some parts set, and it is
                        // never rebuilt.
                        LicenseKeyProvider.LicenseState.CachedKeyPair = new LicenseKeyProvider.ManagedRsa(1024);
                        // aa is the read cursor shared by all chunk reads. The order is fixed:
                        // modulus, then exponent, then, if present, the six private parts.
                        var aa = 0;
                        ((LicenseKeyProvider.ManagedRsa)LicenseState.CachedKeyPair).modulus = new LicenseKeyProvider.BigNumber(ReadNextChunk(ref aa, z));
                        ((LicenseKeyProvider.ManagedRsa)LicenseState.CachedKeyPair).exponent = new LicenseKeyProvider.BigNumber(ReadNextChunk(ref aa, z));
                        // If more than one byte remains after the two public chunks, the blob is
                        // read as also holding the private parts; otherwise only modulus and
                        // exponent are set.
                        if (aa < z.Length - 1)
                        {
                            ((LicenseKeyProvider.ManagedRsa)LicenseState.CachedKeyPair).privateExponent = new LicenseKeyProvider.BigNumber(ReadNextChunk(ref aa, z));
                            ((LicenseKeyProvider.ManagedRsa)LicenseState.CachedKeyPair).prime1 = new LicenseKeyProvider.BigNumber(ReadNextChunk(ref aa, z));
                            ((LicenseKeyProvider.ManagedRsa)LicenseState.CachedKeyPair).prime2 = new LicenseKeyProvider.BigNumber(ReadNextChunk(ref aa, z));
                            ((LicenseKeyProvider.ManagedRsa)LicenseState.CachedKeyPair).exponent1 = new LicenseKeyProvider.BigNumber(ReadNextChunk(ref aa, z));
                            ((LicenseKeyProvider.ManagedRsa)LicenseState.CachedKeyPair).exponent2 = new LicenseKeyProvider.BigNumber(ReadNextChunk(ref aa, z));
                            ((LicenseKeyProvider.ManagedRsa)LicenseState.CachedKeyPair).coefficient = new LicenseKeyProvider.BigNumber(ReadNextChunk(ref aa, z));
                        }
                    }
                }
                catch { }

                // A null blob is rejected only after the key loading above, so even this call can
                // fill the cache.
                if (e == null) return false;
                var temp = new System.IO.MemoryStream((byte[])e);
                var reader = new System.IO.BinaryReader(temp);
                temp.Position = 0;
                var publickey = reader.ReadBytes(reader.ReadInt32());
                
                var signature = reader.ReadBytes((int)temp.Length - 4 - publickey.Length);
                reader.Close();

                // The blob is split the same way as in VerifySignedData, but it is checked against
                // the cached key instead of one from LoadKey.
                if (LicenseKeyProvider.VerifySignature(LicenseKeyProvider.LicenseState.CachedKeyPair, signature, publickey)) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }
        }
    }
}
