namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public class AmpliDbPtaIndicator : AmpliDbObject
{
    public double? PtaLeft { get; set; }

    public double? PtaRight { get; set; }

    /// <summary>
    /// Navigation back to the proxy, which holds PtaIndicatorGuid.
    /// </summary>
    public AmpliDbIndicatorsProxy AmpliDbIndicatorsProxy { get; set; }
}
