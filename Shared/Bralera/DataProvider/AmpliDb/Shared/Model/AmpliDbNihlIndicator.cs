namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public class AmpliDbNihlIndicator : AmpliDbObject
{
    public bool? LeftNihl { get; set; }

    public bool? RightNihl { get; set; }

    /// <summary>
    /// Navigation back to the proxy, which holds NihlIndicatorGuid.
    /// </summary>
    public AmpliDbIndicatorsProxy AmpliDbIndicatorsProxy { get; set; }
}
