using System;

namespace Bralera.DataProvider.AmpliDb.Shared.Contracts.Data.Audiometry;

/// <summary>The HSE categories of one test; null means no category.</summary>
public class HseValues
{
    public HseValues(short? leftHseCat, short? rightHseCat, bool? hseCat4, bool? unilateralHearingLoss)
    {
        LeftHseCat = leftHseCat;
        RightHseCat = rightHseCat;
        HseCat4 = hseCat4;
        UnilateralHearingLoss = unilateralHearingLoss;
    }

    public short? LeftHseCat { get; }

    public short? RightHseCat { get; }

    public bool? HseCat4 { get; }

    public bool? UnilateralHearingLoss { get; }

    /// <summary>
    /// Same rank: the same worse and better ear categories, whichever ear they are on, and the
    /// same category 4 and unilateral flags.
    /// </summary>
    public bool HasSameOrderValue(HseValues other)
    {
        return Nullable.Equals(WorseEarCat, other.WorseEarCat) &&
               Nullable.Equals(BetterEarCat, other.BetterEarCat) &&
               Nullable.Equals(HseCat4, other.HseCat4) &&
               Nullable.Equals(UnilateralHearingLoss, other.UnilateralHearingLoss);
    }

    private short? WorseEarCat => Nullable.Compare(LeftHseCat, RightHseCat) >= 0 ? LeftHseCat : RightHseCat;

    private short? BetterEarCat => Nullable.Compare(LeftHseCat, RightHseCat) >= 0 ? RightHseCat : LeftHseCat;
}
