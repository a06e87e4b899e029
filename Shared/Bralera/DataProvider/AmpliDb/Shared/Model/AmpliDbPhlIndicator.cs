namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public class AmpliDbPhlIndicator : AmpliDbObject
{
    public double? Phl { get; set; }

    /// <summary>
    /// Navigation back to the proxy, which holds PhlIndicatorGuid.
    /// </summary>
    public AmpliDbIndicatorsProxy AmpliDbIndicatorsProxy { get; set; }
}
