/*
 * Lists the three instrument types that SerializedDevice.IsAutoTestDevice treats as auto-test
 * devices.
 */
using System.Collections.Generic;

namespace Obdevex.Hardware.Shared.Contracts
{
  static class AutoTestDevices
  {
    public static readonly IEnumerable<InstrumentType> AutoTestDeviceTypes = new InstrumentType[]
    {
      InstrumentType.ModelOne,
      InstrumentType.Otosure,
      InstrumentType.OneSixteenOrOneSeventyOrTwoFourtyOrPCEightFifty
    };
  }
}
