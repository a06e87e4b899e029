/*
 * Pairs a serial number with an instrument type and derives the auto-test flag.
 */
using System.Linq;
using Obdevex.Hardware.Shared.Contracts;

namespace Obdevex.Hardware.Shared.Device
{
  public class SerializedDevice
  {
    public SerializedDevice(string serialNumber, InstrumentType instrumentType)
    {
      this.SerialNumber = serialNumber;
      this.InstrumentType = instrumentType;
    }

    public InstrumentType InstrumentType { get; set; }

    /// <summary>
    /// Evaluated on each read, so it follows InstrumentType changes; Otosure gives true, Anova
    /// false.
    /// </summary>
    public bool IsAutoTestDevice => AutoTestDevices.AutoTestDeviceTypes.Contains(this.InstrumentType);

    public string SerialNumber { get; set; }
  }
}
