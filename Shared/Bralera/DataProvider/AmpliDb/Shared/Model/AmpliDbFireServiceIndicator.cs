namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public class AmpliDbFireServiceIndicator : AmpliDbObject
{
    public short? LeftFireServiceCategory { get; set; }

    public short? RightFireServiceCategory { get; set; }

    /// <summary>
    /// Navigation back to the proxy. The foreign key is held on the proxy as
    /// FireServiceIndicatorGuid.
    /// </summary>
    public AmpliDbIndicatorsProxy AmpliDbIndicatorsProxy { get; set; }
}
