using ObdeVex.Domain;

namespace Bralera.Audiometry.StaticData;

public static class HseStaticData
{
    /// <summary>The letter that names the ear in an HSE label, e.g. "L" in "2L 3R 4L".</summary>
    public static string GetAliasForEar(Ear ear)
    {
        return ear switch
        {
            Ear.Left => "L",
            Ear.Right => "R",
            _ => "C"
        };
    }
}
