using System;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using Ciphers;
using Licensing2;
using Xunit;

namespace Licensing2.Tympanometry.Tests
{
    /// <summary>
    /// The attribute makes LicenseManager.Validate consult LicenseKeyProvider for this type.
    /// </summary>
    [LicenseProvider(typeof(LicenseKeyProvider))]
    public class GatedType
    {
    }

    public class LicensingTests
    {
        [Fact]
        public void Validate_RefusesEveryTime()
        {
            // A refused check must not leave the in-progress flag set: the second call would
            // otherwise get the re-entrant empty licence.
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(GatedType)));
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(GatedType)));
        }

        [Fact]
        public void PayloadCipher_RoundTrips_AndRejectsTamperedData()
        {
            byte[] data = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            byte[] encrypted = PayloadCipher.EncryptData(data);

            // Only the leading bytes are compared, as the ciphertext's length need not equal the
            // plaintext's.
            Assert.NotEqual(data, encrypted.Take(data.Length).ToArray());
            Assert.Equal(data, PayloadCipher.DecryptData(encrypted));
            // Flipping one byte at the end must make decryption return null rather than altered
            // data.
            encrypted[encrypted.Length - 1] ^= 0xFF;
            Assert.Null(PayloadCipher.DecryptData(encrypted));
        }

        [Fact]
        public void VerifySignature_AcceptsSignedData_RejectsTamperedData()
        {
            byte[] data = { 1, 2, 3, 4, 5, 6, 7, 8 };
            using RSA signer = RSA.Create(1024);
            byte[] signature = signer.SignData(data, HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
            // Only public parameters are imported, so verification needs just the modulus and
            // exponent.
            LicenseKeyProvider.ManagedRsa key = new LicenseKeyProvider.ManagedRsa(1024);
            key.ImportParameters(signer.ExportParameters(false));

            Assert.True(LicenseKeyProvider.VerifySignature(key, data, signature));
            data[0] ^= 1;
            Assert.False(LicenseKeyProvider.VerifySignature(key, data, signature));
        }

        [Fact]
        public void BigNumber_MatchesBigInteger()
        {
            Random random = new Random(7);
            for (int i = 0; i < 20; i++)
            {
                byte[] a = new byte[1 + random.Next(64)], e = new byte[1 + random.Next(8)], m = new byte[1 + random.Next(64)];
                random.NextBytes(a);
                random.NextBytes(e);
                random.NextBytes(m);
                // Setting the top bit of the big-endian leading byte keeps the modulus nonzero and
                // exactly m.Length bytes long.
                m[0] |= 0x80;
                BigInteger ba = new BigInteger(a, true, true), be = new BigInteger(e, true, true), bm = new BigInteger(m, true, true);
                LicenseKeyProvider.BigNumber na = new LicenseKeyProvider.BigNumber(a), nm = new LicenseKeyProvider.BigNumber(m);

                // Leading zero bytes of a must be dropped, as in BigInteger's minimal form; a zero
                // value still gives a single 0 byte.
                Assert.Equal(ba.ToByteArray(true, true), na.GetBytes());
                Assert.Equal(BigInteger.ModPow(ba, be, bm).ToByteArray(true, true), na.ModPow(new LicenseKeyProvider.BigNumber(e), nm).GetBytes());
                Assert.Equal(ba >= bm, na >= nm);
                Assert.Equal(ba <= bm, na <= nm);
            }
        }
    }
}
