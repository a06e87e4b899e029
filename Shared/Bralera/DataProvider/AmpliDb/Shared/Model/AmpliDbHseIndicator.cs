using ObdeVex.Domain;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public class AmpliDbHseIndicator : AmpliDbObject
{
    public short? LeftHseCat { get; set; }

    public short? RightHseCat { get; set; }

    public bool? HseCat4 { get; set; }

    /// <summary>
    /// Nullable, so no ear is recorded until it is set. A default Ear would read as Left.
    /// </summary>
    public Ear? Cat4Ear { get; set; }

    public bool? UnilateralHearingLoss { get; set; }

    /// <summary>
    /// Navigation back to the proxy, which holds HseIndicatorGuid.
    /// </summary>
    public AmpliDbIndicatorsProxy AmpliDbIndicatorsProxy { get; set; }
}
