using Bralera.Audiometry.StaticData.Model;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public class AmpliDbPulheemsIndicator : AmpliDbObject
{
    /// <summary>
    /// Four independent nullable categories, one for each ear with Lf and with Hf.
    /// </summary>
    public PulheemsCategory? LeftLfPulheems { get; set; }

    public PulheemsCategory? LeftHfPulheems { get; set; }

    public PulheemsCategory? RightLfPulheems { get; set; }

    public PulheemsCategory? RightHfPulheems { get; set; }

    public AmpliDbIndicatorsProxy AmpliDbIndicatorsProxy { get; set; }
}
