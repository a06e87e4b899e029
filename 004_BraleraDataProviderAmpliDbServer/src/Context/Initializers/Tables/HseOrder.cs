/*
 * Builds a SQL script that creates a lookup table with one ranked row per combination of left and
 * right HSE category, category 4 flag and unilateral loss flag. The combinations come from the
 * value arrays below and are reordered by the shared HseOrder.VectorValues sequence. Each row's
 * first column is its 1-based position in that order.
 */
using Bralera.DataProvider.AmpliDb.Shared.Contracts.Data.Audiometry;

namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Tables
{
    internal class HseOrder : InitializerConfiguration
    {
        private readonly static bool?[] possibleHseCat4Values = {
            null,
            false,
            true,
        };
        private readonly static short?[] possibleHseLeftCatValues = {
            null,
            1,
            2,
            3
        };
        private readonly static short?[] possibleHseRightCatValues = {
            null,
            1,
            2,
            3,
        };
        private readonly static bool?[] possibleUnilateralHearingLossValues = {
            null,
            false,
            true,
        };

        /// <summary>
        /// Expression-bodied, so every read rebuilds the whole insert list.
        /// </summary>
        internal override string InitializerSchema =>
            @$"USE ObdeVex;
                CREATE TABLE {InitializerName} (HseOrder INT, LeftHseCat smallint, RightHseCat smallint, HseCat4 tinyint(1), UnilateralHearingLoss tinyint(1));
                {GetInsertionStatementsSql()}";

        /// <summary>
        /// The nested loops give 4 × 4 × 3 × 3 = 144 combinations, with left category outermost and
        /// unilateral loss innermost: the first is (null, null, null, null) and the second (null,
        /// null, null, false).
        /// </summary>
        private List<HseValues> GenerateHseValuesCartesianProduct()
        {
            var hseValuesOrderSequence = new List<HseValues>();

            foreach (var leftHseCat in possibleHseLeftCatValues)
            {
                foreach (var rightHseCat in possibleHseRightCatValues)
                {
                    foreach (var cat4 in possibleHseCat4Values)
                    {
                        foreach (var unilateralHearingLossValue in possibleUnilateralHearingLossValues)
                        {
                            hseValuesOrderSequence.Add(new HseValues(leftHseCat, rightHseCat, cat4, unilateralHearingLossValue));
                        }
                    }
                }
            }

            return hseValuesOrderSequence;
        }

        /// <summary>
        /// Each VectorValues record appends, in product order, every combination that
        /// HasSameOrderValue matches. A combination matching no record is left out, and one
        /// matching several records appears once per match.
        /// </summary>
        private List<HseValues> GetHseValuesOrdered()
        {
            var hseValuesOrderSequence = GenerateHseValuesCartesianProduct();
            var hseValuesOrderedSequence = new List<HseValues>();

            foreach (var hseValuesOrderRecord in Bralera.DataProvider.AmpliDb.Shared.Contracts.Data.Audiometry.HseOrder.VectorValues)
            {
                hseValuesOrderedSequence.AddRange(hseValuesOrderSequence.Where(hseValue => hseValue.HasSameOrderValue(hseValuesOrderRecord)));
            }

            return hseValuesOrderedSequence;
        }

        private string GetInsertionStatementsSql()
        {
            var insertionStatements = string.Empty;

            var hseValuesOrderedSequence = GetHseValuesOrdered();

            string GetNullablePropertyValueAsSql(object? propertyValue) => propertyValue != null ? $"{propertyValue}" : "null";

            for (int i = 0; i < hseValuesOrderedSequence.Count(); i++)
            {
                var hseValue = hseValuesOrderedSequence[i];

                // For example, a combination (2, 3, null, true) at index 4 yields INSERT INTO
                // HseOrder VALUES(5,2,3,null,True); booleans print as True or False.
                insertionStatements += $"INSERT INTO {InitializerName} VALUES" +
                                       $"({i + 1}," +
                                       $"{GetNullablePropertyValueAsSql(hseValue.LeftHseCat)}," +
                                       $"{GetNullablePropertyValueAsSql(hseValue.RightHseCat)}," +
                                       $"{GetNullablePropertyValueAsSql(hseValue.HseCat4)}," +
                                       $"{GetNullablePropertyValueAsSql(hseValue.UnilateralHearingLoss)});\n";
            }

            return insertionStatements;
        }
    }
}
