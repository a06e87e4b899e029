/*
 * Derives a per-machine key and a formatted license key, sharing the class's static state.
 * BuildMachineKey holds ValidationLock, may first check the stored key held in PathText, then
 * joins six segments, each made of two bytes of a ComputeHash2 digest. A segment whose identifier
 * is switched off is filled from a hash of the text built so far, so the key always has six
 * segments. GenerateLicenseKey optionally loads KeyPrefix, runs a resource string through
 * EncryptPayload, turns the start of the Base64 result into grouped text and, when asked to store,
 * records it in LastKey.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.CompilerServices;
using App.Hashing;

namespace Licensing2
{
	partial class LicenseHelper : LicenseProvider
	{
        #region Machine key

        /// <summary>
        /// The boolean for the first identifier is the fifth parameter, not the first. Every
        /// segment is built while holding ValidationLock, so other code that takes the same lock
        /// cannot run between the steps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildMachineKey(bool useSecond, bool useThird, bool useFourth, bool useFifth, bool useFirst, bool useSixth, bool validateStored)
        {
            lock(ValidationLock)
            {
                // The stored key is checked only when asked and when PathText holds at least 29
                // characters; otherwise the check is skipped silently.
                if (validateStored)
                    if (PathText != null && (PathText as string).Length >= 29)
                        ValidateStoredKey(PathText, useSecond, useThird, useFourth, useFifth, useFirst, useSixth);

                string l = "";

                // With the first identifier off, the key starts from resource string 48370 instead
                // of hash bytes. Every later fallback segment hashes this text, so it shapes all
                // of them.
                if (useFirst)
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(GetFirstIdentifier()));
                    l = hash[3].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[11].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }
                else
                    l = CryptoHelper.LoadResourceString(48370);

                if (useSecond)
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(GetSecondIdentifier()));
                    l += hash[3].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[11].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }
                else
                {
                    // The fallback hashes the key text built so far, so this segment depends on
                    // the earlier ones. Each fallback uses its own pair of byte indexes: (6,7),
                    // (15,7), (2,14), (1,9), (6,8). Index 15 means ComputeHash2 must return at
                    // least 16 bytes.
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(l));
                    l += hash[6].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[7].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }

                if (useThird)
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(GetThirdIdentifier()));
                    l += hash[3].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[11].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }
                else
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(l));
                    l += hash[15].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[7].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }

                if (useFourth)
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(GetFourthIdentifier()));
                    l += hash[3].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[11].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }
                else
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(l));
                    l += hash[2].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[14].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }

                if (useFifth)
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(GetFifthIdentifier()));
                    l += hash[3].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[11].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }
                else
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(l));
                    l += hash[1].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[9].ToString(CryptoHelper.LoadResourceString(48362)) + CryptoHelper.LoadResourceString(46708);
                }

                // The sixth segment adds no trailing separator, so six segments are joined by five
                // separators.
                if (useSixth)
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(GetSixthIdentifier()));
                    l += hash[3].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[11].ToString(CryptoHelper.LoadResourceString(48362));
                }
                else
                {
                    var hash = CryptoHelper.ComputeHash2(Encoding.Unicode.GetBytes(l));
                    l += hash[6].ToString(CryptoHelper.LoadResourceString(48362));
                    l += hash[8].ToString(CryptoHelper.LoadResourceString(48362));
                }

                return l;
            }
        }

        /// <summary>
        /// The argument is cast to string, so any other type throws InvalidCastException. The
        /// UTF-16 bytes of the text are encrypted, and the ciphertext is returned as Base64.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string EncryptPayload(object text)
        {
            byte[] key = null;
            byte[] iv = null;

            ICryptoTransform encryptor = null;

            MemoryStream mStream = null;
            CryptoStream encryptor1 = null;

            byte[] encrypt = null;

            // Placeholder key material.
            key = new byte[32];
            iv = new byte[16];

            byte[] toEncryptArray = null;
            SymmetricAlgorithm rm = null;

            rm = CryptoHelper.CreateSymmetricAlgorithm();
            rm.Mode = CipherMode.CBC;

            // Mode is set to CBC before CreateEncryptor, so the encryptor is built in that mode.
            encryptor = rm.CreateEncryptor(key, iv);
            mStream = new MemoryStream();
            encryptor1 = new CryptoStream(mStream, encryptor, CryptoStreamMode.Write);

            toEncryptArray = Encoding.Unicode.GetBytes((string)text);

            encryptor1.Write(toEncryptArray, 0, toEncryptArray.Length);

            // FlushFinalBlock writes the last padded block. Without it, ToArray would miss the
            // final block.
            encryptor1.FlushFinalBlock();

            encrypt = mStream.ToArray();

            mStream.Close();
            encryptor1.Close();

            return Convert.ToBase64String(encrypt);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GenerateLicenseKey(bool store)
        {
            if (store)
                LoadKeyPrefix();

            var key = CryptoHelper.LoadResourceString(48400);

            // The prefix is prepended only when storing and only when it is not empty.
            if (store && (KeyPrefix as string).Length > 0)
                key = (KeyPrefix as string) + key;

            key = EncryptPayload(key);
            // Base64 characters are ASCII, so in UTF-16 each one becomes its code byte followed by
            // a zero byte. The 16 bytes read below therefore cover the first 8 Base64 characters.
            // For example, "QU" gives 0x51, 0x00, 0x55, 0x00. The ciphertext is at least one block
            // long, so there are always enough bytes.
            byte[] bytes = Encoding.Unicode.GetBytes(key);
            key = "";
            for (int j = 0; j < 16; j++)
                key += bytes[j].ToString(CryptoHelper.LoadResourceString(48362));

            key = CryptoHelper.LoadResourceString(48484) + key + CryptoHelper.LoadResourceString(48490);
            // Each insert position counts the separators already added, so the four inserts must
            // run in this order.
            key = key.Insert(9, CryptoHelper.LoadResourceString(46708));
            key = key.Insert(14, CryptoHelper.LoadResourceString(46708));
            key = key.Insert(19, CryptoHelper.LoadResourceString(46708));
            key = key.Insert(24, CryptoHelper.LoadResourceString(46708));

            // LastKey changes only when store is true. Otherwise the key is returned and nothing
            // is recorded.
            if (store)
                LastKey = key;

            return key;
        }
    }
}
