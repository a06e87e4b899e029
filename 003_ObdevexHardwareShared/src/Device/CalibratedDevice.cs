/*
 * Extends a serialized device with an optional last calibration date, fixed at construction.
 */
using System;
using Obdevex.Hardware.Shared.Contracts;

namespace Obdevex.Hardware.Shared.Device
{
  public class CalibratedDevice : SerializedDevice
  {
    /// <summary>
    /// Leaves LastCalibrationDate null; it is get-only, so only the other constructor sets it.
    /// </summary>
    public CalibratedDevice(string serialNumber, InstrumentType instrumentType) : base(serialNumber, instrumentType)
    {
    }

    public CalibratedDevice(DateTime? lastCalibrationDate, string serialNumber, InstrumentType instrumentType) : base(serialNumber, instrumentType)
    {
      LastCalibrationDate = lastCalibrationDate;
    }

    public DateTime? LastCalibrationDate { get; }
  }
}
