using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using AsyncPluggableProtocol;
using LicenseEnums;
using LicenseModel;
using LicenseValidation;
using LicensingAccess;
using Xunit;

namespace LicenseValidation.Tests
{
    /// <summary>
    /// The attribute makes LicenseManager route validation of this type through
    /// HardwareLicenseProvider.
    /// </summary>
    [LicenseProvider(typeof(HardwareLicenseProvider))]
    internal class GatedComponent
    {
    }

    public class LicenseValidationTests
    {
        [Fact]
        public void Validate_RefusesEveryTime()
        {
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(GatedComponent)));
            // The second call checks that the first refusal left nothing behind that would let a
            // retry pass.
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(GatedComponent)));
            Assert.False(LicenseManager.IsValid(typeof(GatedComponent)));
            Assert.Equal(LicenseState.Invalid, LicenseProvider2.GetLicenseState());
        }

        [Fact]
        public void ProtectedValue_IsNeitherSavedNorRead()
        {
            LicenseProvider2.License.WriteProtectedValue("ABCD-EFGH");
            Assert.Equal("", LicenseProvider2.License.ReadProtectedValue());
        }

        [Theory]
        [InlineData(false, (int)LicenseState.Revoked, (int)LicenseState.Expired)]
        [InlineData(true, (int)LicenseState.Revoked, (int)LicenseState.Revoked)]
        [InlineData(true, (int)LicenseState.Active, (int)LicenseState.Expired)]
        public void ComputeState_OnlyTerminalStateOverridesOnceReady(bool ready, int external, int expected)
        {
            LicenseInfo info = new LicenseInfo();
            info.SetCurrentState(LicenseState.Expired);
            info.isReady = ready;
            info.state = (LicenseState)external;
            Assert.Equal((LicenseState)expected, info.ComputeState());
        }

        [Fact]
        public void Generator_SameSeedGivesSameSequence()
        {
            HardwareLicenseProvider first = new HardwareLicenseProvider();
            HardwareLicenseProvider second = new HardwareLicenseProvider();
            first.Seed(42);
            second.Seed(42);
            for (int i = 0; i < 40; i++)
            {
                Assert.Equal(first.NextInt(), second.NextInt());
                Assert.Equal(first.NextIntInRange(-2000000000, 2000000000), second.NextIntInRange(-2000000000, 2000000000));
                Assert.Equal(first.NextBit(), second.NextBit());
            }
        }

        [Fact]
        public void NextBytes_FillsFourBytesPerStepAndTheTailFromOneMore()
        {
            HardwareLicenseProvider bytes = new HardwareLicenseProvider();
            HardwareLicenseProvider words = new HardwareLicenseProvider();
            bytes.Seed(7);
            words.Seed(7);
            byte[] buffer = new byte[10];
            // Ten bytes take three words, 4 + 4 + 2. The last two bytes of the third word are
            // dropped, so both generators then stand at the fourth word.
            bytes.NextBytes(buffer);
            byte[] expected = new byte[12];
            for (int i = 0; i < 3; i++)
                BitConverter.GetBytes(words.NextUInt()).CopyTo(expected, i * 4);
            Assert.Equal(expected[..10], buffer);
            Assert.Equal(words.NextUInt(), bytes.NextUInt());
        }

        [Fact]
        public void ValidateLicenseKey_ClearsFlagsAndCannotPassWithoutTheHiddenKeyLayout()
        {
            // All six flags start true, so the final assert shows each one is cleared before the
            // exception leaves.
            bool second = true, third = true, fourth = true, fifth = true, first = true, sixth = true;
            HardwareLicenseProvider.Outcome outcome = new HardwareLicenseProvider.Outcome();
            outcome.Key = "0000-0000-0000-0000-0000-0000";
            Assert.ThrowsAny<NotSupportedException>(() => HardwareLicenseProvider.ValidateLicenseKey(6, outcome, ref second, ref third, ref fourth, ref fifth, ref first, ref sixth));
            Assert.False(second || third || fourth || fifth || first || sixth);
        }
    
        [Fact]
        public void ProtocolStructs_HaveTheNativeLayout()
        {
            int pointer = IntPtr.Size;
            // grfFlags and dwState are 4 bytes each, so pData falls at 8, which is pointer-aligned
            // on both 32- and 64-bit. cbData then sits at 12 or 16.
            Assert.Equal(new[] { 0, 4, 8, 8 + pointer }, new[] { "grfFlags", "dwState", "pData", "cbData" }.Select(f => (int)Marshal.OffsetOf<PROTOCOLDATA>(f)));
            // lpSecurityDescriptor follows a 4-byte length padded to pointer alignment, so it sits
            // at 4 on 32-bit and 8 on 64-bit.
            Assert.Equal(pointer, (int)Marshal.OffsetOf<SECURITY_ATTRIBUTES>("lpSecurityDescriptor"));
        }
}
}
