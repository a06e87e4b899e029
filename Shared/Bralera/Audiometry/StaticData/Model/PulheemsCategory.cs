namespace Bralera.Audiometry.StaticData.Model;

/// <summary>PULHHEEMS hearing grade of one ear at low or high frequencies.</summary>
public enum PulheemsCategory
{
    H1 = 1,
    H2 = 2,
    H3 = 3,
    H4 = 4
}
