/*
 * Finds, compares and stores encrypted license records for the current machine. TryMatchSegments
 * compares a stored 29-character machine key, four characters at a time at offsets 0, 5, 10, 15,
 * 20 and 25, against a freshly built key. When too many segments differ, it retries with two other
 * key builders and then a fixed key. The Collect and Read methods gather candidate records from
 * four registry hives, the owner assembly's folder, lettered folders in the Personal folder and on
 * qualifying drives, and a file under common application data. They share one ref record and keep
 * the candidate with the highest LicenseId. PersistCandidate writes the serialized record back to
 * those same places, and every registry, file and folder access sits in an empty catch, so an
 * unreachable location is simply skipped.
 */
using App.Hashing;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Licensing2
{
    internal partial class LicenseHelper : LicenseProvider
    {
        #region support functions

        /// <summary>
        /// Sets six flags saying whether each segment of the stored MachineKey equals the first
        /// freshly built key, and returns whether the final mismatch count fits within tolerance.
        /// Only segments whose UseSegment flag is set add to the count. For example, with
        /// AllowedMismatches 1 and two enabled segments differing, 1 - 2 = -1 is below zero, so the
        /// fallback, legacy and fixed keys are tried in turn. Each later stage resets the count and
        /// recomputes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool TryMatchSegments(int tolerance, Object state, ref bool segment1Matches, ref bool segment2Matches, ref bool segment3Matches, ref bool segment4Matches, ref bool segment0Matches, ref bool segment5Matches)
        {
            // Cleared first, so a caller sees all false when the method returns early because the
            // built key has the wrong length.
            segment1Matches = false; segment2Matches = false; segment3Matches = false; segment4Matches = false; segment0Matches = false; segment5Matches = false;
            // The key is rebuilt from the same segment selection stored in the state, so the two
            // keys are laid out alike.
            String key = BuildMachineKey(((LicenseHelper.LicenseState)state).UseSegment1, ((LicenseHelper.LicenseState)state).UseSegment2, ((LicenseHelper.LicenseState)state).UseSegment3, ((LicenseHelper.LicenseState)state).UseSegment4, ((LicenseHelper.LicenseState)state).UseSegment0, ((LicenseHelper.LicenseState)state).UseSegment5, true);
            // Six four-character segments start at 0, 5, 10, 15, 20 and 25 and end at 29. The
            // single characters between them are never compared.
            if ((key.Length == 29))
            {
                int mismatches = 0;
                // A differing segment adds to the count only when that segment is enabled.
                if ((((LicenseHelper.LicenseState)state).UseSegment0 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(0, 4) != key.Substring(0, 4)))))
                {
                    mismatches = (mismatches + 1);
                }
                // The match flag is set whether or not the segment is enabled, so callers also
                // learn about segments that are not enforced.
                if ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(0, 4) == key.Substring(0, 4)))
                {
                    segment0Matches = true;
                }
                if ((((LicenseHelper.LicenseState)state).UseSegment1 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(5, 4) != key.Substring(5, 4)))))
                {
                    mismatches = (mismatches + 1);
                }
                if ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(5, 4) == key.Substring(5, 4)))
                {
                    segment1Matches = true;
                }
                // Segment 2 is not counted as a mismatch when the stored four characters pass
                // IsAlternateSegmentA, even though they differ from the built key.
                if ((((LicenseHelper.LicenseState)state).UseSegment2 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(10, 4) != key.Substring(10, 4)) && (IsAlternateSegmentA(((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(10, 4)) == false))))
                {
                    mismatches = (mismatches + 1);
                }
                if ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(10, 4) == key.Substring(10, 4)))
                {
                    // The flag also becomes true through the alternate check below, so true here
                    // means "equal or accepted", not strictly equal.
                    segment2Matches = true;
                }
                else if ((IsAlternateSegmentA(((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(10, 4)) == true))
                {
                    segment2Matches = true;
                }
                if ((((LicenseHelper.LicenseState)state).UseSegment3 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(15, 4) != key.Substring(15, 4)))))
                {
                    mismatches = (mismatches + 1);
                }
                if ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(15, 4) == key.Substring(15, 4)))
                {
                    segment3Matches = true;
                }
                // Segment 4 gets the same exemption through IsAlternateSegmentB.
                if ((((LicenseHelper.LicenseState)state).UseSegment4 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(20, 4) != key.Substring(20, 4)) && (IsAlternateSegmentB(((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(20, 4)) == false))))
                {
                    mismatches = (mismatches + 1);
                }
                if ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(20, 4) == key.Substring(20, 4)))
                {
                    segment4Matches = true;
                }
                else if ((IsAlternateSegmentB(((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(20, 4)) == true))
                {
                    segment4Matches = true;
                }
                if ((((LicenseHelper.LicenseState)state).UseSegment5 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(25, 4) != key.Substring(25, 4)))))
                {
                    mismatches = (mismatches + 1);
                }
                if ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(25, 4) == key.Substring(25, 4)))
                {
                    segment5Matches = true;
                }
                // This uses the state's AllowedMismatches, not the tolerance argument. That
                // argument is only applied at the end.
                if (((((LicenseHelper.LicenseState)state).AllowedMismatches - mismatches) < 0))
                {
                    // The six match flags keep their values from the first key. This pass and the
                    // later ones change only the count.
                    key = BuildMachineKeyFallback(((LicenseHelper.LicenseState)state).UseSegment1, ((LicenseHelper.LicenseState)state).UseSegment2, ((LicenseHelper.LicenseState)state).UseSegment3, ((LicenseHelper.LicenseState)state).UseSegment4, ((LicenseHelper.LicenseState)state).UseSegment0, ((LicenseHelper.LicenseState)state).UseSegment5, true);
                    // If this key is not 29 characters, the count from the previous stage is kept
                    // and the next stage still runs.
                    if ((key.Length == 29))
                    {
                        mismatches = 0;
                        if ((((LicenseHelper.LicenseState)state).UseSegment0 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(0, 4) != key.Substring(0, 4)))))
                        {
                            mismatches = (mismatches + 1);
                        }
                        if ((((LicenseHelper.LicenseState)state).UseSegment1 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(5, 4) != key.Substring(5, 4)))))
                        {
                            mismatches = (mismatches + 1);
                        }
                        // In the retry passes, segments 2 and 4 are compared strictly, without the
                        // alternate-segment exemptions.
                        if ((((LicenseHelper.LicenseState)state).UseSegment2 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(10, 4) != key.Substring(10, 4)))))
                        {
                            mismatches = (mismatches + 1);
                        }
                        if ((((LicenseHelper.LicenseState)state).UseSegment3 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(15, 4) != key.Substring(15, 4)))))
                        {
                            mismatches = (mismatches + 1);
                        }
                        if ((((LicenseHelper.LicenseState)state).UseSegment4 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(20, 4) != key.Substring(20, 4)))))
                        {
                            mismatches = (mismatches + 1);
                        }
                        if ((((LicenseHelper.LicenseState)state).UseSegment5 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(25, 4) != key.Substring(25, 4)))))
                        {
                            mismatches = (mismatches + 1);
                        }
                    }
                    if (((((LicenseHelper.LicenseState)state).AllowedMismatches - mismatches) < 0))
                    {
                        // Third attempt, with the legacy builder and the same strict segment
                        // comparison.
                        key = BuildMachineKeyLegacy(((LicenseHelper.LicenseState)state).UseSegment1, ((LicenseHelper.LicenseState)state).UseSegment2, ((LicenseHelper.LicenseState)state).UseSegment3, ((LicenseHelper.LicenseState)state).UseSegment4, ((LicenseHelper.LicenseState)state).UseSegment0, ((LicenseHelper.LicenseState)state).UseSegment5, true);
                        if ((key.Length == 29))
                        {
                            mismatches = 0;
                            if ((((LicenseHelper.LicenseState)state).UseSegment0 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(0, 4) != key.Substring(0, 4)))))
                            {
                                mismatches = (mismatches + 1);
                            }
                            if ((((LicenseHelper.LicenseState)state).UseSegment1 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(5, 4) != key.Substring(5, 4)))))
                            {
                                mismatches = (mismatches + 1);
                            }
                            if ((((LicenseHelper.LicenseState)state).UseSegment2 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(10, 4) != key.Substring(10, 4)))))
                            {
                                mismatches = (mismatches + 1);
                            }
                            if ((((LicenseHelper.LicenseState)state).UseSegment3 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(15, 4) != key.Substring(15, 4)))))
                            {
                                mismatches = (mismatches + 1);
                            }
                            if ((((LicenseHelper.LicenseState)state).UseSegment4 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(20, 4) != key.Substring(20, 4)))))
                            {
                                mismatches = (mismatches + 1);
                            }
                            if ((((LicenseHelper.LicenseState)state).UseSegment5 && ((((string)((LicenseHelper.LicenseState)state).MachineKey).Substring(25, 4) != key.Substring(25, 4)))))
                            {
                                mismatches = (mismatches + 1);
                            }
                        }
                        if (((((LicenseHelper.LicenseState)state).AllowedMismatches - mismatches) < 0))
                        {
                            // Last resort: the whole stored key must equal GetFallbackKey exactly.
                            // The count is zeroed only if that key also differs from resource
                            // string 46878.
                            key = GetFallbackKey();
                            if (((string)((LicenseHelper.LicenseState)state).MachineKey) == key)
                            {
                                if ((key != CryptoHelper.LoadResourceString(46878)))
                                {
                                    mismatches = 0;
                                }
                            }
                        }
                    }
                }
                // The count left by the last stage that ran is judged against the caller's
                // tolerance. For example, tolerance 0 with one remaining mismatch gives 0 - 1 < 0
                // and returns false.
                if (((tolerance - mismatches) < 0))
                {
                    return false;
                }
            }
            else
            {
                // A built key of the wrong length fails no matter what the state allows.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the key named by LastValue before the one named by LastKey. A candidate replaces
        /// the record only with a strictly higher LicenseId, so on a tie the LastValue record is
        /// kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CollectFromRegistry(ref LicenseRecord record, Object basePath, bool includeAlternate)
        {
            if ((includeAlternate == true))
            {
                ReadRegistryCandidate(ref record, basePath, LastValue);
            }
            ReadRegistryCandidate(ref record, basePath, LastKey);
        }

        /// <summary>
        /// Tries the key under each of four hives and loads its encrypted value into a fresh
        /// LicenseRecord. It adopts that record if none is held yet, or if the new one has a higher
        /// LicenseId. An exception in one hive, including one from decoding, skips only that hive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReadRegistryCandidate(ref LicenseRecord record, Object basePath, Object keyName)
        {
            for (int hiveIndex = 0; (hiveIndex < 4); hiveIndex++)
            {
                try
                {
                    String primaryRoot = ((String)(LicenseHelper.ResourceNames.StringKey01));
                    String secondaryRoot = ((String)(LicenseHelper.ResourceNames.StringKey03));
                    // The subkey path is the given key name plus a fixed resource suffix. It is
                    // appended either to basePath or to one of two roots from ResourceNames.
                    String subKeyPath = (((String)(keyName) + CryptoHelper.LoadResourceString(46938)));
                    Microsoft.Win32.RegistryKey hive = null;
                    // The order is CurrentUser, ClassesRoot, Users, LocalMachine. The default
                    // branch is never reached, because the index runs 0 to 3.
                    switch (hiveIndex) {
                        case 0:
                            hive = Microsoft.Win32.Registry.CurrentUser;
                            break;
                        case 1:
                            hive = Microsoft.Win32.Registry.ClassesRoot;
                            break;
                        case 2:
                            hive = Microsoft.Win32.Registry.Users;
                            break;
                        case 3:
                            hive = Microsoft.Win32.Registry.LocalMachine;
                            break;
                        default:
                            hive = Microsoft.Win32.Registry.CurrentUser;
                            break;
                    }
                    Microsoft.Win32.RegistryKey licenseKey = null;
                    // With no basePath, the secondary root is tried only when the primary root has
                    // no such key.
                    if ((basePath == null))
                    {
                        licenseKey = hive.OpenSubKey((primaryRoot + subKeyPath), false);
                        if ((licenseKey == null))
                        {
                            licenseKey = hive.OpenSubKey((secondaryRoot + subKeyPath), false);
                        }
                    }
                    else
                    {
                        licenseKey = hive.OpenSubKey((((String)(basePath)) + subKeyPath), false);
                    }
                    if ((licenseKey != null))
                    {
                        LicenseRecord candidate = new LicenseRecord();
                        // The value is decoded with KeyMaterial and KeyBlockA. PersistCandidate
                        // writes its value under the same name, resource string 46944.
                        candidate.LoadFromEncrypted(((String)(licenseKey.GetValue(CryptoHelper.LoadResourceString(46944)))), ((byte[])(KeyMaterial)), ((byte[])(KeyBlockA)));
                        // The first loaded candidate is taken outright. After that, only a
                        // strictly higher LicenseId replaces it, so earlier hives win ties.
                        if ((record == null))
                        {
                            record = candidate;
                        }
                        if ((candidate.LicenseId > record.LicenseId))
                        {
                            record = candidate;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Uses fileName when it is non-empty, otherwise LastKey. It reads the file beside the
        /// owner assembly, then the first matching lettered folder in the Personal folder and on
        /// each qualifying drive, merging each into the record by highest LicenseId.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CollectFromAssemblyAndDrives(ref LicenseRecord record, Type ownerType, Object fileName)
        {
            String name = ((String)(LastKey));
            if (((fileName != null) && (((String)(fileName)).Length > 0)))
            {
                name = ((String)(fileName));
            }
            try
            {
                // The assembly path must be non-empty and name an existing file before its
                // directory is searched.
                if (((CryptoHelper.FindAssemblyPath(ownerType.Assembly).ToString().Length > 0) && System.IO.File.Exists(CryptoHelper.FindAssemblyPath(ownerType.Assembly).ToString())))
                {
                    LicenseRecord candidate = new LicenseRecord();
                    String content = ReadLicenseFile(System.IO.Path.GetDirectoryName(CryptoHelper.FindAssemblyPath(ownerType.Assembly).ToString()), name);
                    if (((content != null) && (content.Length > 0)))
                    {
                        candidate.LoadFromEncrypted(content, ((byte[])(KeyMaterial)), ((byte[])(KeyBlockA)));
                        if ((record == null))
                        {
                            record = candidate;
                        }
                        if ((candidate.LicenseId > record.LicenseId))
                        {
                            record = candidate;
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                // The first UTF-8 byte of the name seeds the letter search. Values up to 26 are
                // kept, larger ones are cut to their low four bits, and 64 is added, giving 64 to
                // 90. For example, 'L' (76) & 15 = 12, plus 64 = 76. An empty name throws here,
                // and the catch below skips the Personal folder and every drive.
                int startLetter = System.Text.Encoding.UTF8.GetBytes(name)[0];
                startLetter = (startLetter & 255);
                if ((startLetter > 26))
                {
                    startLetter = (startLetter & 15);
                }
                startLetter = (startLetter + 64);
                ReadFromMatchingFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), name, startLetter, ref record);
                System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
                foreach (System.IO.DriveInfo drive in drives)
                {
                    try
                    {
                        // A drive is searched only if it is ready and both its format and its
                        // upper-cased type name equal fixed resource strings. A drive that throws
                        // is skipped alone.
                        if ((((drive.IsReady == true) && (drive.DriveFormat == CryptoHelper.LoadResourceString(46950))) && (drive.DriveType.ToString().ToUpper() == CryptoHelper.LoadResourceString(46962))))
                        {
                            ReadFromMatchingFolder(drive.Name, name, startLetter, ref record);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Steps through 26 letters, starting one past startLetter and wrapping past 'Z' (90) back
        /// to 'A' (65), so each letter is tried once. For example, startLetter 90 tries 'A' first.
        /// For each letter it searches rootPath for directories matching that letter plus a
        /// resource suffix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ReadFromMatchingFolder(Object rootPath, Object fileName, int startLetter, ref LicenseRecord record)
        {
            try
            {
                byte letter = ((byte)(startLetter));
                for (int i = 0; (i < 26); i++)
                {
                    letter = ((byte)((letter + 1)));
                    if ((letter > 90))
                    {
                        letter = 65;
                    }
                    // An exception from GetDirectories, such as an unreadable root, ends the whole
                    // search through the outer catch.
                    String[] folders = System.IO.Directory.GetDirectories(((String)(rootPath)), (System.Text.Encoding.ASCII.GetString(new byte[] { letter }) + CryptoHelper.LoadResourceString(46976)));
                    if (((folders != null) && (folders.Length > 0)))
                    {
                        try
                        {
                            LicenseRecord candidate = new LicenseRecord();
                            // Only the first directory returned for a letter is read.
                            String content = ReadLicenseFile(((String)(folders[0])), ((String)(fileName)));
                            if (((content != null) && (content.Length > 0)))
                            {
                                candidate.LoadFromEncrypted(content, ((byte[])(KeyMaterial)), ((byte[])(KeyBlockA)));
                                if ((record == null))
                                {
                                    record = candidate;
                                }
                                if ((candidate.LicenseId > record.LicenseId))
                                {
                                    record = candidate;
                                }
                            }
                            // The search stops at the first letter with a matching folder, even if
                            // that folder had no usable file. Later letters are not examined.
                            break;
                        }
                        catch
                        {
                            // A failed read also ends the search, unlike PersistToMatchingFolder,
                            // which moves on to the next letter.
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads LastKey before LastValue, the reverse of CollectFromRegistry, so on equal
        /// LicenseId the LastKey file is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CollectFromFiles(ref LicenseRecord record, Object folder, bool includeAlternate)
        {
            ReadCandidateFile(ref record, folder, LastKey);
            if ((includeAlternate == true))
            {
                ReadCandidateFile(ref record, folder, LastValue);
            }
        }

        /// <summary>
        /// The path is common application data, then subFolder, then fileName, joined by plain
        /// concatenation, so any separators must come from subFolder. A null folder selects
        /// ResourceNames.StringKey04, the same folder PersistCandidate writes to.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReadCandidateFile(ref LicenseRecord record, Object folder, Object fileName)
        {
            try
            {
                String subFolder = ((String)(LicenseHelper.ResourceNames.StringKey04));
                if ((folder != null))
                {
                    subFolder = ((String)(folder));
                }
                if (System.IO.File.Exists(((System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + subFolder) + ((String)(fileName)))))
                {
                    LicenseRecord candidate = new LicenseRecord();
                    // The bytes are decoded as UTF-16, matching the Encoding.Unicode bytes
                    // PersistCandidate writes.
                    candidate.LoadFromEncrypted(System.Text.Encoding.Unicode.GetString(ReadFileBytes(((System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + subFolder) + ((String)(fileName))))), ((byte[])(KeyMaterial)), ((byte[])(KeyBlockA)));
                    if ((record == null))
                    {
                        record = candidate;
                    }
                    if ((candidate.LicenseId > record.LicenseId))
                    {
                        record = candidate;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the serialized record to every place the Collect methods read, in this order: the
        /// LastValue registry key when writeAlternate is set, the key for the chosen name in all
        /// four hives, the file beside the assembly, the lettered folders, and the common
        /// application data file. Only the primary registry root is written. A null record makes
        /// each Serialize call throw, and the catches then leave every destination unwritten.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PersistCandidate(ref LicenseRecord record, Type ownerType, bool writeAlternate, Object fileName)
        {
            String name = ((String)(LastKey));
            if (((fileName != null) && (((String)(fileName)).Length > 0)))
            {
                name = ((String)(fileName));
            }
            if ((writeAlternate == true))
            {
                for (int hiveIndex = 0; (hiveIndex < 4); hiveIndex++)
                {
                    try
                    {
                        String rootPath = ((String)(LicenseHelper.ResourceNames.StringKey01));
                        // The alternate registry entry is always named by LastValue, whatever
                        // fileName is given.
                        String subKeyPath = (((String)(LastValue) + CryptoHelper.LoadResourceString(46938)));
                        Microsoft.Win32.RegistryKey hive = null;
                        switch (hiveIndex) {
                            case 0:
                                hive = Microsoft.Win32.Registry.CurrentUser;
                                break;
                            case 1:
                                hive = Microsoft.Win32.Registry.ClassesRoot;
                                break;
                            case 2:
                                hive = Microsoft.Win32.Registry.Users;
                                break;
                            case 3:
                                hive = Microsoft.Win32.Registry.LocalMachine;
                                break;
                            default:
                                hive = Microsoft.Win32.Registry.CurrentUser;
                                break;
                        }
                        // The first open is read-only. A missing key is created, and a hive that
                        // refuses creation, for example for lack of rights, is skipped by the
                        // catch.
                        Microsoft.Win32.RegistryKey licenseKey = hive.OpenSubKey((rootPath + subKeyPath), false);
                        if ((licenseKey == null))
                        {
                            switch (hiveIndex) {
                                case 0:
                                    hive = Microsoft.Win32.Registry.CurrentUser;
                                    break;
                                case 1:
                                    hive = Microsoft.Win32.Registry.ClassesRoot;
                                    break;
                                case 2:
                                    hive = Microsoft.Win32.Registry.Users;
                                    break;
                                case 3:
                                    hive = Microsoft.Win32.Registry.LocalMachine;
                                    break;
                                default:
                                    hive = Microsoft.Win32.Registry.CurrentUser;
                                    break;
                            }
                            licenseKey = hive.CreateSubKey((rootPath + subKeyPath));
                        }
                        switch (hiveIndex) {
                            case 0:
                                hive = Microsoft.Win32.Registry.CurrentUser;
                                break;
                            case 1:
                                hive = Microsoft.Win32.Registry.ClassesRoot;
                                break;
                            case 2:
                                hive = Microsoft.Win32.Registry.Users;
                                break;
                            case 3:
                                hive = Microsoft.Win32.Registry.LocalMachine;
                                break;
                            default:
                                hive = Microsoft.Win32.Registry.CurrentUser;
                                break;
                        }
                        // The key is reopened with write access, because the earlier handle was
                        // opened read-only.
                        licenseKey = hive.OpenSubKey((rootPath + subKeyPath), true);
                        if ((licenseKey != null))
                        {
                            String serialized = record.Serialize(((byte[])(KeyMaterial)), ((byte[])(KeyBlockA)));
                            // Written under the same value name ReadRegistryCandidate reads, so a
                            // later collect finds it.
                            licenseKey.SetValue(CryptoHelper.LoadResourceString(46944), ((Object)(serialized)));
                            licenseKey.Close();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            for (int hiveIndex = 0; (hiveIndex < 4); hiveIndex++)
            {
                try
                {
                    String rootPath = ((String)(LicenseHelper.ResourceNames.StringKey01));
                    // This loop uses the chosen name, fileName or LastKey, for the same suffixed
                    // subkey that ReadRegistryCandidate opens when basePath is null.
                    String subKeyPath = (((String)(name) + CryptoHelper.LoadResourceString(46938)));
                    Microsoft.Win32.RegistryKey hive = null;
                    switch (hiveIndex) {
                        case 0:
                            hive = Microsoft.Win32.Registry.CurrentUser;
                            break;
                        case 1:
                            hive = Microsoft.Win32.Registry.ClassesRoot;
                            break;
                        case 2:
                            hive = Microsoft.Win32.Registry.Users;
                            break;
                        case 3:
                            hive = Microsoft.Win32.Registry.LocalMachine;
                            break;
                        default:
                            hive = Microsoft.Win32.Registry.CurrentUser;
                            break;
                    }
                    Microsoft.Win32.RegistryKey licenseKey = hive.OpenSubKey((rootPath + subKeyPath), false);
                    if ((licenseKey == null))
                    {
                        switch (hiveIndex) {
                            case 0:
                                hive = Microsoft.Win32.Registry.CurrentUser;
                                break;
                            case 1:
                                hive = Microsoft.Win32.Registry.ClassesRoot;
                                break;
                            case 2:
                                hive = Microsoft.Win32.Registry.Users;
                                break;
                            case 3:
                                hive = Microsoft.Win32.Registry.LocalMachine;
                                break;
                            default:
                                hive = Microsoft.Win32.Registry.CurrentUser;
                                break;
                        }
                        licenseKey = hive.CreateSubKey((rootPath + subKeyPath));
                    }
                    switch (hiveIndex) {
                        case 0:
                            hive = Microsoft.Win32.Registry.CurrentUser;
                            break;
                        case 1:
                            hive = Microsoft.Win32.Registry.ClassesRoot;
                            break;
                        case 2:
                            hive = Microsoft.Win32.Registry.Users;
                            break;
                        case 3:
                            hive = Microsoft.Win32.Registry.LocalMachine;
                            break;
                        default:
                            hive = Microsoft.Win32.Registry.CurrentUser;
                            break;
                    }
                    licenseKey = hive.OpenSubKey((rootPath + subKeyPath), true);
                    if ((licenseKey != null))
                    {
                        String serialized = record.Serialize(((byte[])(KeyMaterial)), ((byte[])(KeyBlockA)));
                        licenseKey.SetValue(CryptoHelper.LoadResourceString(46944), ((Object)(serialized)));
                        licenseKey.Close();
                    }
                }
                catch
                {
                }
            }
            try
            {
                // Same existence check on the assembly path as in CollectFromAssemblyAndDrives, so
                // the write lands where that method reads.
                if (((CryptoHelper.FindAssemblyPath(ownerType.Assembly).ToString().Length > 0) && System.IO.File.Exists(CryptoHelper.FindAssemblyPath(ownerType.Assembly).ToString())))
                {
                    WriteLicenseFile(System.IO.Path.GetDirectoryName(CryptoHelper.FindAssemblyPath(ownerType.Assembly).ToString()), name, record.Serialize(((byte[])(KeyMaterial)), ((byte[])(KeyBlockA))));
                }
            }
            catch
            {
            }
            try
            {
                // Same letter derivation as the collect path, so writes go to the folder that
                // ReadFromMatchingFolder will reach first. An empty name throws here and skips all
                // folder writes.
                int startLetter = System.Text.Encoding.UTF8.GetBytes(name)[0];
                startLetter = (startLetter & 255);
                if ((startLetter > 26))
                {
                    startLetter = (startLetter & 15);
                }
                startLetter = (startLetter + 64);
                // Serialized once and shared by the Personal folder and every qualifying drive.
                String serialized = record.Serialize(((byte[])(KeyMaterial)), ((byte[])(KeyBlockA)));
                PersistToMatchingFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), name, serialized, startLetter);
                System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
                foreach (System.IO.DriveInfo drive in drives)
                {
                    try
                    {
                        if ((((drive.IsReady == true) && (drive.DriveFormat == CryptoHelper.LoadResourceString(46950))) && (drive.DriveType.ToString().ToUpper() == CryptoHelper.LoadResourceString(46962))))
                        {
                            PersistToMatchingFolder(drive.Name, name, serialized, startLetter);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            try
            {
                // FileMode.Create replaces any existing file. The path matches ReadCandidateFile
                // when it is called with a null folder and the same name.
                System.IO.FileStream stream = new System.IO.FileStream((System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + ((String)(LicenseHelper.ResourceNames.StringKey04)) + name), System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                byte[] bytes = System.Text.Encoding.Unicode.GetBytes(record.Serialize(((byte[])(KeyMaterial)), ((byte[])(KeyBlockA))));
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks the same 26-letter wrap as ReadFromMatchingFolder and writes into the first
        /// directory found for a matching letter. It stops after a successful write, but a failed
        /// write moves on to the next letter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void PersistToMatchingFolder(Object rootPath, Object fileName, Object content, int startLetter)
        {
            try
            {
                byte letter = ((byte)(startLetter));
                for (int i = 0; (i < 26); i++)
                {
                    letter = ((byte)((letter + 1)));
                    if ((letter > 90))
                    {
                        letter = 65;
                    }
                    String[] folders = System.IO.Directory.GetDirectories(((String)(rootPath)), (System.Text.Encoding.ASCII.GetString(new byte[] { letter }) + CryptoHelper.LoadResourceString(46976)));
                    if (((folders != null) && (folders.Length > 0)))
                    {
                        try
                        {
                            WriteLicenseFile(((String)(folders[0])), fileName, ((String)(content)));
                            break;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
