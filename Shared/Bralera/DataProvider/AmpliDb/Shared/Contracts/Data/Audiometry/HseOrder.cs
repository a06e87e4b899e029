using System.Collections.Generic;
using System.Linq;

namespace Bralera.DataProvider.AmpliDb.Shared.Contracts.Data.Audiometry;

public static class HseOrder
{
    private static readonly short?[] categories = { null, 1, 2, 3 };
    private static readonly bool?[] flags = { null, false, true };

    /// <summary>
    /// HSE results from mildest to worst: by worse ear category, then better ear category, then
    /// category 4, then unilateral loss; no category counts below category 1.
    /// </summary>
    public static readonly IReadOnlyList<HseValues> VectorValues =
        (from worseEarCat in categories
         from betterEarCat in categories
         where betterEarCat == null || betterEarCat <= worseEarCat
         from hseCat4 in flags
         from unilateralHearingLoss in flags
         select new HseValues(betterEarCat, worseEarCat, hseCat4, unilateralHearingLoss)).ToList();
}
