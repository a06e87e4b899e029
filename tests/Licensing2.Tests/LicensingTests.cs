using System;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using CryptoHelpers;
using Licensing;
using Licensing.Access;
using Licensing2;
using Xunit;

namespace Licensing2.Tests
{
    [LicenseProvider(typeof(LicenseHelper))]
    public class LicensedComponent
    {
    }

    public class RefusalTests
    {
        [Fact]
        public void ValidateRefusesEveryTimeWithoutALicence()
        {
            // The loop runs twice so a refusal that changed state on the first attempt would show
            // on the second.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(LicensedComponent)));
                Assert.Equal(LicenseStatus.Unlicensed, LicenseAccess.GetLicense());
            }
        }

        [Fact]
        public void StartupCheckRefusesAndLeavesTheStatusRefused()
        {
            Assert.Throws<NotSupportedException>(() => LicenseHelper.ValidateAtStartup());
            Assert.Throws<NotSupportedException>(() => LicenseHelper.ValidateAtStartup());
            Assert.Equal(LicenseStatus.Unlicensed, LicenseAccess.GetLicense());
        }
    }

    public class CryptoTests
    {
        [Fact]
        public void AesCipherRoundTripsAndRejectsTamperedData()
        {
            byte[] plain = Enumerable.Range(0, 20).Select(i => (byte)i).ToArray();
            byte[] cipher = AesCipherHelper.EncryptBytes(plain);
            // Twenty bytes fill two 16-byte AES blocks, 32 bytes in all.
            Assert.Equal(32, cipher.Length);
            Assert.Equal(plain, AesCipherHelper.DecryptBytes(cipher));
            // A truncated cipher gives null rather than throwing.
            Assert.Null(AesCipherHelper.DecryptBytes(cipher.Take(31).ToArray()));
        }

        [Fact]
        public void RsaKeyPairVerifiesOnlyTheUntamperedSignature()
        {
            using RSA signer = RSA.Create(2048);
            byte[] data = new byte[] { 1, 2, 3, 4, 5 };
            // RsaKeyPair must verify with this same hash, MD5, and PKCS#1 padding. Only the public
            // parameters are exported to it.
            byte[] signature = signer.SignData(data, HashAlgorithmName.MD5, RSASignaturePadding.Pkcs1);
            var key = new LicenseHelper.RsaKeyPair(2048);
            key.ImportParameters(signer.ExportParameters(false));

            Assert.True(key.VerifyData(data, signature));
            byte[] tampered = (byte[])signature.Clone();
            // Byte 100 lies inside the 256-byte signature of a 2048-bit key.
            tampered[100] ^= 1;
            Assert.False(key.VerifyData(data, tampered));
            Assert.False(key.VerifyData(new byte[] { 1, 2, 3, 4, 6 }, signature));
        }

        [Fact]
        public void BigNumberMatchesBigInteger()
        {
            var random = new Random(7);
            for (int i = 0; i < 20; i++)
            {
                byte[] a = new byte[1 + random.Next(64)], e = new byte[1 + random.Next(8)], m = new byte[1 + random.Next(64)];
                random.NextBytes(a);
                random.NextBytes(e);
                random.NextBytes(m);
                // Setting the top bit of the big-endian first byte keeps the modulus non-zero and
                // at its full length.
                m[0] |= 0x80;
                var ba = new BigInteger(a, true, true);
                var be = new BigInteger(e, true, true);
                var bm = new BigInteger(m, true, true);

                var result = new LicenseHelper.BigNumber(a).ModPow(new LicenseHelper.BigNumber(e), new LicenseHelper.BigNumber(m));
                // ToByteArray(true, true) gives minimal unsigned big-endian bytes, so BigNumber
                // must drop leading zeros the same way.
                Assert.Equal(BigInteger.ModPow(ba, be, bm).ToByteArray(true, true), result.ToByteArray());
                Assert.Equal(ba >= bm, new LicenseHelper.BigNumber(a) >= new LicenseHelper.BigNumber(m));
                Assert.Equal(ba <= bm, new LicenseHelper.BigNumber(a) <= new LicenseHelper.BigNumber(m));
            }
        }
    }

    public class ResolveStatusTests
    {
        [Fact]
        public void DefaultStatusStandsUntilReady()
        {
            var info = new LicenseInfo { currentStatus = LicenseStatus.Licensed };
            info.SetDefaultStatus(LicenseStatus.Unlicensed);
            // Until isReady is set, the default status wins over currentStatus.
            Assert.Equal(LicenseStatus.Unlicensed, info.ResolveStatus());
        }

        [Theory]
        [InlineData(LicenseStatus.Licensed, LicenseStatus.Licensed)]
        [InlineData(LicenseStatus.Unlicensed, LicenseStatus.Blocked)]
        internal void ReadyReportsListedStatusesAndFallsBackOtherwise(LicenseStatus current, LicenseStatus expected)
        {
            var info = new LicenseInfo { isReady = true, currentStatus = current };
            info.SetDefaultStatus(LicenseStatus.Blocked);
            Assert.Equal(expected, info.ResolveStatus());
        }
    }
}
