using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Obdevex.Hardware.Shared.Contracts;
using Obdevex.Hardware.Shared.Device;
using Xunit;

namespace Obdevex.Hardware.Shared.Tests
{
    public class ContractsTests
    {
        [Fact]
        public void IsAutoTestDeviceOnlyForListedTypes()
        {
            var device = new CalibratedDevice("SN1", InstrumentType.Otosure);
            Assert.True(device.IsAutoTestDevice);

            // IsAutoTestDevice follows the current type, not the one given at construction.
            device.InstrumentType = InstrumentType.Tympanometer;
            Assert.False(device.IsAutoTestDevice);
        }

        [Fact]
        public void InstrumentTypeDescriptionComesFromItsResourceKey()
        {
            // With the invariant UI culture, the neutral resource text is expected.
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            var field = typeof(InstrumentType).GetField(nameof(InstrumentType.OneSixteenOrOneSeventyOrTwoFourtyOrPCEightFifty));
            var attribute = (DescriptionAttribute)field.GetCustomAttributes(typeof(DescriptionAttribute), false)[0];

            Assert.Equal("Audiometer 116/170/240/PC850", attribute.Description);
        }

        [Fact]
        public void SelectedNotifiesOncePerChange()
        {
            var info = new DownloadTestInfo();
            var changes = new List<string>();
            info.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            info.Selected = true;
            // Assigning the same value again must not notify, so true then false gives exactly two
            // events.
            info.Selected = true;
            info.Selected = false;

            Assert.Equal(new[] { nameof(DownloadTestInfo.Selected), nameof(DownloadTestInfo.Selected) }, changes);
        }
    }
}
