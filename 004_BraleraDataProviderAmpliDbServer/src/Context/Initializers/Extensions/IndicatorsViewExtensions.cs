/*
 * Builds SQL fragments for the indicators view: a readable HSE label, a lookup of the HSE sort
 * order, and a ranking subquery over PTA indicators. The fragments are assembled from the column
 * and object names defined below.
 */
using Bralera.Audiometry.StaticData;
using ObdeVex.Domain;

namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Extensions;

internal static class IndicatorsViewExtensions
{
    /// <summary>
    /// Joins five parts with no separator. Example: LeftHseCat 2, RightHseCat NULL, HseCat4 FALSE,
    /// Cat4Ear NULL and UnilateralHearingLoss TRUE give "2L " + "" + "" + " " + "U", which is "2L
    /// U".
    /// </summary>
    internal static string Hse =>
        $@"
              CONCAT(
                (SELECT CASE
                WHEN {indicatorsView}.{leftHseCat} IS NULL THEN ''
                ELSE CONCAT({indicatorsView}.{leftHseCat}, 'L ') END),
                (SELECT CASE
                WHEN {indicatorsView}.RightHseCat IS NULL THEN ''
                ELSE CONCAT({indicatorsView}.{rightHseCat}, 'R ') END),
                (SELECT CASE
                WHEN {indicatorsView}.{hseCat4} IS NULL THEN ''
                WHEN {indicatorsView}.{hseCat4} IS FALSE THEN ''
                ELSE '4' END),
                (SELECT CASE
                WHEN {indicatorsView}.{hseCat4Ear} IS NULL THEN ' '
                WHEN {indicatorsView}.{hseCat4Ear} = {(int)Ear.AsControl} THEN '{HseStaticData.GetAliasForEar(Ear.AsControl)} '
                WHEN {indicatorsView}.{hseCat4Ear} = {(int)Ear.Left} THEN '{HseStaticData.GetAliasForEar(Ear.Left)} '
                WHEN {indicatorsView}.{hseCat4Ear} = {(int)Ear.Right} THEN '{HseStaticData.GetAliasForEar(Ear.Right)} '
                ELSE ' ' END),
                (SELECT CASE
                WHEN {indicatorsView}.{unilateralHearingLoss} IS NULL THEN ''
                WHEN {indicatorsView}.{unilateralHearingLoss} IS FALSE THEN ''
                ELSE 'U' END))
            AS HSE";

    /// <summary>
    /// Finds the row in the HseOrder table whose four category columns match this view row. NULL
    /// counts as equal to NULL. Cat4Ear plays no part in the match.
    /// </summary>
    internal static string HseOrder =>
        $@"(SELECT HseOrder
            FROM {hseOrderTable}
            WHERE
                ({GetNullableFieldsComparasionSql(hseOrderTable + "." + leftHseCat, indicatorsView + "." + leftHseCat)}) AND
                ({GetNullableFieldsComparasionSql(hseOrderTable + "." + rightHseCat, indicatorsView + "." + rightHseCat)}) AND
                ({GetNullableFieldsComparasionSql(hseOrderTable + "." + hseCat4, indicatorsView + "." + hseCat4)}) AND
                ({GetNullableFieldsComparasionSql(hseOrderTable + "." + unilateralHearingLoss, indicatorsView + "." + unilateralHearingLoss)})
            ) AS HseOrder";

    /// <summary>
    /// Rows with both PTA values NULL rank first. The rest sort by the higher ear ascending, then
    /// the lower ear, then the right ear. A NULL ear becomes int.MinValue, so a one-ear row is
    /// ranked by its other value. Example: R20/L30 has a max of 30 and R25/L25 has 25, so R25/L25
    /// ranks earlier.
    /// </summary>
    internal static string PtaOrderSubquery =>
        $@"(SELECT Guid,
            ROW_NUMBER() OVER (
                    ORDER BY
                    CASE
                        WHEN PtaRight IS NULL AND PtaLeft IS NULL THEN {int.MinValue}
                        ELSE 0
                    END,
                    GREATEST(IF(PtaRight IS NULL, {int.MinValue}, PtaRight), IF(PtaLeft IS NULL, {int.MinValue}, PtaLeft)) ASC,
                    LEAST(IF(PtaRight IS NULL, {int.MinValue}, PtaRight), IF(PtaLeft IS NULL, {int.MinValue}, PtaLeft)) ASC,
                    PtaRight ASC
            ) AS PtaOrder
            FROM PtaIndicators) AS PtaOrderSubquery";

    /// <summary>
    /// These names are spliced into the SQL text, so each one must match the real column or object
    /// name exactly.
    /// </summary>
    private static string hseCat4Ear => "Cat4Ear";
    private static string leftHseCat => "LeftHseCat";
    private static string rightHseCat => "RightHseCat";
    private static readonly string hseCat4 = "HseCat4";
    private static readonly string hseOrderTable = "HseOrder";
    private static readonly string indicatorsView = "IndicatorsView";
    private static string unilateralHearingLoss = "UnilateralHearingLoss";

    /// <summary>
    /// A plain = yields NULL when either side is NULL, which would make the WHERE clause drop the
    /// row. That is why a NULL pair is tested separately.
    /// </summary>
    private static string GetNullableFieldsComparasionSql(string nameOfField1, string nameOfField2)
        => $"({nameOfField1} IS NULL AND {nameOfField2} IS NULL) OR {nameOfField1} = {nameOfField2}";
}
