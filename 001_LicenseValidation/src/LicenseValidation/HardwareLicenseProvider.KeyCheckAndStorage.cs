/*
 * Checks a license key against keys built from this machine, and loads or saves encrypted license
 * records in registry hives and files. Validation compares six four-character segments of the key
 * with a 29-character machine key. It counts mismatches only in the segments the Outcome asks to
 * check, and when too many differ it retries with two fallback keys and then an exact machine id.
 * Every load path decrypts a record with SaltBytes and IvBytes and merges it into the caller's ref
 * license, so the first record found stays unless a later one has a higher Revision. Saving writes
 * the same encrypted record to those registry and file locations, each inside its own try so that
 * failures are skipped silently.
 */
using System;
using System.Reflection;
using System.Windows;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Management;
using System.Security.Permissions;
using System.Runtime.Versioning;

namespace LicenseValidation
{
    internal partial class HardwareLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// Returns true when Outcome.Key is close enough to a machine key. Two limits apply:
        /// Outcome.Tolerance decides whether the fallback keys are tried, and allowedMismatches
        /// decides the final result. The six ref flags tell which segments of Key equal the primary
        /// machine key and are filled only from that first comparison, including segments that are
        /// not checked. Once the primary key has 29 characters, Key must have at least 29 too, or
        /// Substring throws ArgumentOutOfRangeException to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ValidateLicenseKey(int allowedMismatches, object outcome, 
                                        ref bool secondSegmentMatches,
                                        ref bool thirdSegmentMatches, 
                                        ref bool fourthSegmentMatches,
                                        ref bool fifthSegmentMatches, 
                                        ref bool firstSegmentMatches, 
                                        ref bool sixthSegmentMatches)
        {
            // Clearing the flags first means an early false return, taken when the machine key has
            // the wrong length, leaves every flag false.
            secondSegmentMatches = false;
            thirdSegmentMatches = false;
            fourthSegmentMatches = false;
            fifthSegmentMatches = false;
            firstSegmentMatches = false;
            sixthSegmentMatches = false;

            // The check flags go to all three builders in the same parameter order, second segment
            // first and first segment fifth, each followed by the same trailing true.
            string s = BuildMachineKey(((Outcome)(outcome)).CheckSecondSegment, 
                                  ((Outcome)(outcome)).CheckThirdSegment, 
                                  ((Outcome)(outcome)).CheckFourthSegment, 
                                  ((Outcome)(outcome)).CheckFifthSegment, 
                                  ((Outcome)(outcome)).CheckFirstSegment,
                                  ((Outcome)(outcome)).CheckSixthSegment, 
                                  true);
            // Twenty-nine characters means six four-character segments at offsets 0, 5, 10, 15, 20
            // and 25 with one character between each. Those in-between characters are never
            // compared. A machine key of any other length returns false at once, without trying
            // the fallbacks.
            if (s.Length == 29)
            {
                // Counts mismatches in checked segments only, so a segment whose Check flag is
                // false may differ freely.
                int count = 0;

                // Counting and flag setting are separate tests. A mismatch counts only when the
                // segment is checked, while the flag below is set from equality alone.
                if (((Outcome)(outcome)).CheckFirstSegment && ((string)((Outcome)(outcome)).Key).Substring(0, 4) != s.Substring(0, 4))
                {
                    count++;
                }

                if (((string)((Outcome)(outcome)).Key).Substring(0, 4) == s.Substring(0, 4))
                {
                    firstSegmentMatches = true;
                }

                if (((Outcome)(outcome)).CheckSecondSegment && ((string)((Outcome)(outcome)).Key).Substring(5, 4) != s.Substring(5, 4))
                {
                    count++;
                }

                if (((string)((Outcome)(outcome)).Key).Substring(5, 4) == s.Substring(5, 4))
                {
                    secondSegmentMatches = true;
                }

                // A third segment that differs is still forgiven when IsKnownMachine accepts the
                // key's own segment, and the same test sets thirdSegmentMatches below.
                if (((Outcome)(outcome)).CheckThirdSegment && 
                    ((string)((Outcome)(outcome)).Key).Substring(10, 4) != s.Substring(10, 4) && 
                    !IsKnownMachine(((string)((Outcome)(outcome)).Key).Substring(10, 4)))
                {
                    count++;
                }

                if (((string)((Outcome)(outcome)).Key).Substring(10, 4) == s.Substring(10, 4))
                {
                    thirdSegmentMatches = true;
                }
                else if (IsKnownMachine(((string)((Outcome)(outcome)).Key).Substring(10, 4)))
                {
                    thirdSegmentMatches = true;
                }

                if (((Outcome)(outcome)).CheckFourthSegment && ((string)((Outcome)(outcome)).Key).Substring(15, 4) != s.Substring(15, 4))
                {
                    count++;
                }

                if (((string)((Outcome)(outcome)).Key).Substring(15, 4) == s.Substring(15, 4))
                {
                    fourthSegmentMatches = true;
                }

                // The fifth segment has the same exemption, through IsKnownKey.
                if (((Outcome)(outcome)).CheckFifthSegment && 
                    ((string)((Outcome)(outcome)).Key).Substring(20, 4) != s.Substring(20, 4) && 
                    !IsKnownKey(((string)((Outcome)(outcome)).Key).Substring(20, 4)))
                {
                    count++;
                }

                if (((string)((Outcome)(outcome)).Key).Substring(20, 4) == s.Substring(20, 4))
                {
                    fifthSegmentMatches = true;
                }
                else if (IsKnownKey(((string)((Outcome)(outcome)).Key).Substring(20, 4)))
                {
                    fifthSegmentMatches = true;
                }

                if (((Outcome)(outcome)).CheckSixthSegment && ((string)((Outcome)(outcome)).Key).Substring(25, 4) != s.Substring(25, 4))
                {
                    count++;
                }

                if (((string)((Outcome)(outcome)).Key).Substring(25, 4) == s.Substring(25, 4))
                {
                    sixthSegmentMatches = true;
                }

                // Tolerance - count < 0 means more mismatches than Tolerance allows. For example,
                // with Tolerance 1 and the checked first and sixth segments both differing, count
                // is 2 and 1 - 2 = -1, so the fallback key is tried.
                if (((Outcome)(outcome)).Tolerance - count < 0)
                {
                    // The recount against the fallback key uses plain equality, without the
                    // IsKnownMachine or IsKnownKey exemptions, and leaves the ref flags as they
                    // are.
                    s = BuildFallbackMachineKey(((Outcome)(outcome)).CheckSecondSegment,
                                   ((Outcome)(outcome)).CheckThirdSegment,
                                   ((Outcome)(outcome)).CheckFourthSegment,
                                   ((Outcome)(outcome)).CheckFifthSegment,
                                   ((Outcome)(outcome)).CheckFirstSegment,
                                   ((Outcome)(outcome)).CheckSixthSegment,
                                   true);
                    // If the fallback key is not 29 characters, count keeps its earlier value, so
                    // the next stage is decided by the previous comparison.
                    if (s.Length == 29)
                    {
                        // Starts counting again so that only the fallback key's mismatches are
                        // judged.
                        count = 0;

                        if (((Outcome)(outcome)).CheckFirstSegment && ((string)((Outcome)(outcome)).Key).Substring(0, 4) != s.Substring(0, 4))
                        {
                            count++;
                        }

                        if (((Outcome)(outcome)).CheckSecondSegment && ((string)((Outcome)(outcome)).Key).Substring(5, 4) != s.Substring(5, 4))
                        {
                            count++;
                        }
                        
                        if (((Outcome)(outcome)).CheckThirdSegment && ((string)((Outcome)(outcome)).Key).Substring(10, 4) != s.Substring(10, 4))
                        {
                            count++;
                        }

                        if (((Outcome)(outcome)).CheckFourthSegment && ((string)((Outcome)(outcome)).Key).Substring(15, 4) != s.Substring(15, 4))
                        {
                            count++;
                        }

                        if (((Outcome)(outcome)).CheckFifthSegment && ((string)((Outcome)(outcome)).Key).Substring(20, 4) != s.Substring(20, 4))
                        {
                            count++;
                        }

                        if (((Outcome)(outcome)).CheckSixthSegment && ((string)((Outcome)(outcome)).Key).Substring(25, 4) != s.Substring(25, 4))
                        {
                            count++;
                        }
                    }

                    // The second fallback runs only when the first fallback still exceeds
                    // Tolerance, and it recounts in the same plain way.
                    if (((Outcome)(outcome)).Tolerance - count < 0)
                    {
                        s = BuildSecondFallbackMachineKey(((Outcome)(outcome)).CheckSecondSegment,
                                       ((Outcome)(outcome)).CheckThirdSegment,
                                       ((Outcome)(outcome)).CheckFourthSegment,
                                       ((Outcome)(outcome)).CheckFifthSegment,
                                       ((Outcome)(outcome)).CheckFirstSegment,
                                       ((Outcome)(outcome)).CheckSixthSegment,
                                       true);
                        if (s.Length == 29)
                        {
                            count = 0;

                            if (((Outcome)(outcome)).CheckFirstSegment && ((string)((Outcome)(outcome)).Key).Substring(0, 4) != s.Substring(0, 4))
                            {
                                count++;
                            }

                            if (((Outcome)(outcome)).CheckSecondSegment && ((string)((Outcome)(outcome)).Key).Substring(5, 4) != s.Substring(5, 4))
                            {
                                count++;
                            }

                            if (((Outcome)(outcome)).CheckThirdSegment && ((string)((Outcome)(outcome)).Key).Substring(10, 4) != s.Substring(10, 4))
                            {
                                count++;
                            }

                            if (((Outcome)(outcome)).CheckFourthSegment && ((string)((Outcome)(outcome)).Key).Substring(15, 4) != s.Substring(15, 4))
                            {
                                count++;
                            }

                            if (((Outcome)(outcome)).CheckFifthSegment && ((string)((Outcome)(outcome)).Key).Substring(20, 4) != s.Substring(20, 4))
                            {
                                count++;
                            }

                            if (((Outcome)(outcome)).CheckSixthSegment && ((string)((Outcome)(outcome)).Key).Substring(25, 4) != s.Substring(25, 4))
                            {
                                count++;
                            }
                        }
                            
                        // As a last resort the whole key must equal GetMachineId exactly.
                        // An empty fallback value is excluded, so a blank key can never pass this
                        // way.
                        if (((Outcome)(outcome)).Tolerance - count < 0)
                        {
                            s = GetMachineId();

                            if (((string)((Outcome)(outcome)).Key) == s && s != "")
                            {
                                count = 0;
                            }
                        }
                    }
                }

                // The final decision uses allowedMismatches, not Tolerance. For example, with both
                // set to 1, a primary count of 2 and a fallback count of 1, 1 - 1 = 0 stops the
                // fallbacks and also returns true. An exact machine id match sets count to 0,
                // which passes for any non-negative allowedMismatches.
                if (allowedMismatches - count < 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the alternate name first, then the default name, into the same ref. When both have
        /// equal Revision, the alternate record stays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LoadLicenseFromRegistry(ref LicenseRecord license, object rootPath, bool includeAlternate)
        {
            if (includeAlternate)
            {
                ReadLicenseFromRegistryKey(ref license, rootPath, AlternateName);
            }

            ReadLicenseFromRegistryKey(ref license, rootPath, DefaultName);
        }

        /// <summary>
        /// Searches four hives in order (CurrentUser, ClassesRoot, Users, LocalMachine) under name
        /// plus a fixed suffix and decrypts each "Serial" value found. Each hive has its own try,
        /// so a missing key, a denied access or a failed decrypt in one hive just skips that hive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReadLicenseFromRegistryKey(ref LicenseRecord license, object rootPath, object name)
        {
            // The default case never runs, because hive stays within 0 to 3.
            for (int hive = 0; hive < 4; hive++)
            {
                try
                {
                    string softwareKey = (string)StorageLocations.SoftwareKey;
                    string alternateSoftwareKey = (string)StorageLocations.AlternateSoftwareKey;
                    string subKey = ((string)name) + @"\Bralera LAT API";

                    RegistryKey hk = null;
                    switch (hive)
                    {
                        case 0: hk = Registry.CurrentUser; break;
                        case 1: hk = Registry.ClassesRoot; break;
                        case 2: hk = Registry.Users; break;
                        case 3: hk = Registry.LocalMachine; break;
                        default: hk = Registry.CurrentUser; break;
                    }

                    RegistryKey key = null;
                    // Without rootPath, SoftwareKey is tried first and AlternateSoftwareKey only
                    // when the first is absent in that hive. A given rootPath replaces both and is
                    // joined directly to name, so any separator has to be part of rootPath.
                    if (rootPath == null)
                    {
                        key = hk.OpenSubKey(softwareKey + subKey, false);
                        if (key == null)
                        {
                            key = hk.OpenSubKey(alternateSoftwareKey + subKey, false);
                        }
                    }
                    else
                    {
                        key = hk.OpenSubKey((string)rootPath + subKey, false);
                    }

                    if (key != null)
                    {
                        // Each hive decrypts into a new record, so a Decrypt that throws leaves
                        // the caller's license untouched.
                        LicenseRecord record = new LicenseRecord();

                        record.Decrypt((string)key.GetValue("Serial"),
                                                      (byte[])SaltBytes,
                                                      (byte[])IvBytes);

                        // A null license takes the first record. After that, only a strictly
                        // higher Revision replaces it, so on ties the earlier hive wins, for
                        // example CurrentUser over LocalMachine.
                        if (license == null)
                        {
                            license = record;
                        }

                        if (record.Revision > license.Revision)
                        {
                            license = record;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Uses name when it is non-null and non-empty, and DefaultName otherwise. Looks in three
        /// places in order: the folder of type's assembly, the Personal folder, then ready NTFS
        /// network drives. Every record found is merged under the Revision rule.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LoadLicenseFromDrives(ref LicenseRecord license, Type type, object name)
        {
            string fileName = (string)(DefaultName);
            if (name != null)
            {
                if (((string)name).Length > 0)
                {
                    fileName = (string)name;
                }
            }

            try
            {
                // Assembly.Location is empty for an assembly loaded from bytes, and then the
                // assembly-folder lookup is skipped.
                if (type.Assembly.Location.ToString().Length > 0)
                {
                    if (File.Exists(type.Assembly.Location.ToString()))
                    {
                        LicenseRecord record = new LicenseRecord();
                        string content = ReadLicenseFile(Path.GetDirectoryName(type.Assembly.Location.ToString()), fileName);
                        // A null or empty file content gives nothing to decrypt, and the new
                        // record is dropped.
                        if (content != null)
                        {
                            if (content.Length > 0)
                            {
                                record.Decrypt(content,
                                                              (byte[])SaltBytes,
                                                              (byte[])IvBytes);

                                if (license == null)
                                {
                                    license = record;
                                }

                                if (record.Revision > license.Revision)
                                {
                                    license = record;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            try
            {
                // Derives the letter the folder walk starts after. A first byte above 26 keeps
                // only its low four bits, and 64 is added, so the result lies between 64 and 90.
                // For example, "L" is byte 76, 76 & 0x0F = 12, and 12 + 64 = 76, so the walk tries
                // "M" first.
                int startLetter = Encoding.UTF8.GetBytes(fileName)[0];
                startLetter &= 0x000000FF;

                if (startLetter > 26)
                {
                    startLetter &= 0x0000000F;
                }

                startLetter += 64;

                // The Personal folder is searched before any drive, so on equal Revision its
                // record beats one found on a network drive.
                ReadLicenseFromDriveFolders(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                            fileName,
                            startLetter,
                            ref license);

                var drives = DriveInfo.GetDrives();
                // Each drive has its own try, so one unreachable share does not stop the loop. The
                // uppercase DriveType name equals "NETWORK" only for DriveType.Network.
                foreach (var drive in drives)
                {
                    try
                    {
                        if ((drive.IsReady) &&
                            (drive.DriveFormat == "NTFS") &&
                            (drive.DriveType.ToString().ToUpper() == "NETWORK"))
                        {
                            ReadLicenseFromDriveFolders(drive.Name,
                                           fileName,
                                           startLetter,
                                           ref license);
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
        /// Walks the letters A to Z once from just after startLetter and reads only from the first
        /// directory GetDirectories returns. The loop breaks after that one read, whether content
        /// was found or the read threw. An exception from GetDirectories itself reaches only the
        /// outer catch and ends the whole walk.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadLicenseFromDriveFolders(object basePath, object name, int startLetter, ref LicenseRecord license)
        {
            try
            {
                byte letter = (byte)startLetter;
                for (int attempt = 0; attempt < 26; attempt++)
                {
                    // The letter is increased before use and wraps from 91 to 65. With a start
                    // between 64 and 90, the 26 steps cover each of A to Z exactly once; for
                    // example, a start of 90 goes 65, 66, and so on up to 90.
                    letter++;
                    if (letter > 90)
                    {
                        letter = 65;
                    }

                    // The search pattern is the letter followed by ":\" under basePath.
                    string[] drivePaths = Directory.GetDirectories((string)basePath, Encoding.ASCII.GetString(new byte[] { letter }) + @":\");
                    if (drivePaths != null)
                    {
                        if (drivePaths.Length > 0)
                        {
                            try
                            {
                                LicenseRecord record = new LicenseRecord();
                                string content = ReadLicenseFile(drivePaths[0], name);

                                if (content != null && content.Length > 0)
                                {
                                    record.Decrypt(content,
                                                                  (byte[])SaltBytes,
                                                                  (byte[])IvBytes);

                                    if (license == null)
                                    {
                                        license = record;
                                    }

                                    if (record.Revision > license.Revision)
                                    {
                                        license = record;
                                    }
                                }

                                break;
                            }
                            catch
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the default name before the alternate one, the reverse of the registry order, so
        /// on equal Revision the default file wins here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LoadLicenseFromFiles(ref LicenseRecord license, object folderPrefix, bool includeAlternate)
        {
            ReadLicenseFile(ref license, folderPrefix, DefaultName);
            if (includeAlternate)
            {
                ReadLicenseFile(ref license, folderPrefix, AlternateName);
            }
        }

        /// <summary>
        /// The path is CommonDocuments, prefix and name joined with no separator added. A non-null
        /// folderPrefix, even an empty one, replaces StorageLocations.FolderPrefix. The bytes are
        /// decoded as UTF-16 to match how SaveLicense writes them. Any exception is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReadLicenseFile(ref LicenseRecord license, object folderPrefix, object name)
        {
            try
            {
                string prefix = (string)(StorageLocations.FolderPrefix);
                if (folderPrefix != null)
                {
                    prefix = (string)folderPrefix;
                }

                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + prefix + (string)name))
                {
                    LicenseRecord record = new LicenseRecord();

                    record.Decrypt(Encoding.Unicode.GetString(ReadAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + prefix + (string)name)),
                                                  (byte[])SaltBytes,
                                                  (byte[])IvBytes);

                    if (license == null)
                    {
                        license = record;
                    }

                    if (record.Revision > license.Revision)
                    {
                        license = record;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the one encrypted license to: the registry under the alternate name (optional),
        /// the registry under fileName, the assembly folder, the Personal folder and network drive
        /// folders, and a file in CommonDocuments. Each write has its own try, so failures are
        /// silent and nothing reports which writes succeeded. Registry writes use only SoftwareKey,
        /// never AlternateSoftwareKey.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SaveLicense(ref LicenseRecord license, Type type, bool includeAlternate, object name)
        {
            string fileName = (string)(DefaultName);
            if (name != null)
            {
                if (((string)name).Length > 0)
                {
                    fileName = (string)name;
                }
            }

            if (includeAlternate)
            {
                for (int hive = 0; hive < 4; hive++)
                {
                    try
                    {
                        string softwareKey = (string)StorageLocations.SoftwareKey;
                        string subKey = ((string)AlternateName) + @"\Bralera LAT API";

                        RegistryKey hk = null;
                        switch (hive)
                        {
                            case 0: hk = Registry.CurrentUser; break;
                            case 1: hk = Registry.ClassesRoot; break;
                            case 2: hk = Registry.Users; break;
                            case 3: hk = Registry.LocalMachine; break;
                            default: hk = Registry.CurrentUser; break;
                        }

                        RegistryKey key;
                        // Opens read-only to test whether the key exists and creates it when
                        // absent. The key is then reopened with write access before SetValue,
                        // whether it was found or created. A hive that refuses access, such as
                        // LocalMachine without elevated rights, throws and is skipped.
                        key = hk.OpenSubKey(softwareKey + subKey, false);
                        if(key == null)
                        {
                            switch (hive)
                            {
                                case 0: hk = Registry.CurrentUser; break;
                                case 1: hk = Registry.ClassesRoot; break;
                                case 2: hk = Registry.Users; break;
                                case 3: hk = Registry.LocalMachine; break;
                                default: hk = Registry.CurrentUser; break;
                            }

                            key = hk.CreateSubKey(softwareKey + subKey);
                        }

                        switch (hive)
                        {
                            case 0: hk = Registry.CurrentUser; break;
                            case 1: hk = Registry.ClassesRoot; break;
                            case 2: hk = Registry.Users; break;
                            case 3: hk = Registry.LocalMachine; break;
                            default: hk = Registry.CurrentUser; break;
                        }
                        key = hk.OpenSubKey(softwareKey + subKey, true);
                        if (key != null)
                        {
                            // Each hive encrypts the license again before storing it as "Serial".
                            string s = license.Encrypt((byte[])SaltBytes,
                                                    (byte[])IvBytes);
                            key.SetValue("Serial", s);
                            key.Close();
                        }
                    }
                    catch
                    {
                    }
                }
            }

            for (int hive = 0; hive < 4; hive++)
            {
                try
                {
                    string softwareKey = (string)StorageLocations.SoftwareKey;
                    // This subkey uses fileName, so a record saved under a non-empty name is read
                    // back by passing that same name to ReadLicenseFromRegistryKey.
                    string subKey = fileName + @"\Bralera LAT API";

                    RegistryKey hk = null;
                    switch (hive)
                    {
                        case 0: hk = Registry.CurrentUser; break;
                        case 1: hk = Registry.ClassesRoot; break;
                        case 2: hk = Registry.Users; break;
                        case 3: hk = Registry.LocalMachine; break;
                        default: hk = Registry.CurrentUser; break;
                    }

                    RegistryKey key;
                    key = hk.OpenSubKey(softwareKey + subKey, false);
                    if (key == null)
                    {
                        switch (hive)
                        {
                            case 0: hk = Registry.CurrentUser; break;
                            case 1: hk = Registry.ClassesRoot; break;
                            case 2: hk = Registry.Users; break;
                            case 3: hk = Registry.LocalMachine; break;
                            default: hk = Registry.CurrentUser; break;
                        }

                        key = hk.CreateSubKey(softwareKey + subKey);
                    }

                    switch (hive)
                    {
                        case 0: hk = Registry.CurrentUser; break;
                        case 1: hk = Registry.ClassesRoot; break;
                        case 2: hk = Registry.Users; break;
                        case 3: hk = Registry.LocalMachine; break;
                        default: hk = Registry.CurrentUser; break;
                    }
                    key = hk.OpenSubKey(softwareKey + subKey, true);
                    if (key != null)
                    {
                        string s = license.Encrypt((byte[])SaltBytes,
                                                (byte[])IvBytes);
                        key.SetValue("Serial", s);
                        key.Close();
                    }
                }
                catch
                {
                }
            }

            try
            {
                // Uses the same Location checks as LoadLicenseFromDrives, so the file lands where
                // that method looks first.
                if (type.Assembly.Location.ToString().Length > 0)
                {
                    if (File.Exists(type.Assembly.Location.ToString()))
                    {
                        WriteLicenseFile(Path.GetDirectoryName(type.Assembly.Location.ToString()),
                                     fileName,
                                     license.Encrypt((byte[])SaltBytes,
                                                  (byte[])IvBytes));
                    }
                }
            }
            catch
            {
            }

            try
            {
                // Uses the same start-letter formula as LoadLicenseFromDrives, so the write walk
                // visits letters in the same order as the read walk.
                int startLetter = Encoding.UTF8.GetBytes(fileName)[0];
                startLetter &= 0x000000FF;

                if (startLetter > 26)
                {
                    startLetter &= 0x0000000F;
                }

                startLetter += 64;

                // Encrypts once and shares the result between the Personal folder and every
                // network drive.
                string content = license.Encrypt((byte[])SaltBytes,
                                                 (byte[])IvBytes);
                WriteLicenseToDriveFolders(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                           fileName,
                           content,
                           startLetter);

                var drives = DriveInfo.GetDrives();
                foreach (var drive in drives)
                {
                    try
                    {
                        if ((drive.IsReady) &&
                            (drive.DriveFormat == "NTFS") &&
                            (drive.DriveType.ToString().ToUpper() == "NETWORK"))
                        {
                            WriteLicenseToDriveFolders(drive.Name,
                                       fileName,
                                       content,
                                       startLetter);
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

            {
                {
                    try
                    {
                        // FileMode.Create truncates any existing file. The path always uses
                        // StorageLocations.FolderPrefix, which matches ReadLicenseFile when its
                        // folderPrefix is null, and the UTF-16 bytes match its decoding.
                        FileStream stream = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + (string)StorageLocations.FolderPrefix + fileName, FileMode.Create, FileAccess.ReadWrite);
                        byte[] data = Encoding.Unicode.GetBytes(license.Encrypt((byte[])SaltBytes,
                                                                                    (byte[])IvBytes));
                        stream.Write(data, 0, data.Length);
                        stream.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same letter walk as ReadLicenseFromDriveFolders and writes into the first
        /// matching directory, then stops. Unlike the reader, a WriteLicenseFile that throws is
        /// swallowed inside the loop, so the walk moves on to the next letter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteLicenseToDriveFolders(object basePath, object name, object content, int startLetter)
        {
            try
            {
                byte letter = (byte)startLetter;
                for (int attempt = 0; attempt < 26; attempt++)
                {
                    letter++;
                    if (letter > 90)
                    {
                        letter = 65;
                    }

                    string[] drivePaths = Directory.GetDirectories((string)basePath, Encoding.ASCII.GetString(new byte[] { letter }) + @":\");
                    if (drivePaths != null)
                    {
                        if (drivePaths.Length > 0)
                        {
                            try
                            {
                                WriteLicenseFile(drivePaths[0], name, content);

                                break;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
