/*
 * Script for a view with one row per patient: every patient column, plus service length, the
 * latest update and test times, the indicators of the test chosen by the GetLastTest database
 * function, and the custom-attribute JSON.
 */
using Bralera.DataProvider.AmpliDbServer.Context.Initializers.Extensions;

namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Views
{
    /// <summary>
    /// Selects from IndicatorsView and ExtendedPatientsCustomAttributesNamesAndValuesView and calls
    /// GetLastTest, so all three must exist before this script runs.
    /// </summary>
    internal class ExtendedPatientsView : InitializerConfiguration
    {
        /// <summary>
        /// The Sessions and Tests left joins give one row per test, which GROUP BY folds back to
        /// one row per patient while MAX takes the newest dates. A patient with no tests still
        /// appears, with LastUpdateOfTests null. COALESCE to 0 keeps GREATEST from returning null
        /// when there is no test. A missing DateOfLeft counts up to the current month: joining in
        /// month 11 and leaving in month 2 of the next year gives 3.
        /// </summary>
        internal override string InitializerSchema => @$"USE ObdeVex;
                                    CREATE VIEW {InitializerName} AS
                                    SELECT Patients.*,
                                                    PERIOD_DIFF(
                                                        EXTRACT(YEAR_MONTH FROM COALESCE(DateOfLeft, NOW())), EXTRACT(YEAR_MONTH FROM DateOfJoin))
                                                        AS LengthOfServiceMonths,
                                                    GREATEST(
                                                        MAX(coalesce(Tests.UpdateDate, 0)),
                                                        MAX(coalesce(Patients.UpdateDate, 0)))
                                                        AS LastUpdateOfPatientOrTests,
                                                    MAX(coalesce(Tests.TimeOfTest, null))
                                                        AS LastUpdateOfTests,
                                                    {IndicatorsViewExtensions.Hse},
                                                    {IndicatorsViewExtensions.HseOrder},
                                                    IndicatorsView.Phl,
                                                    IndicatorsView.PtaRight,
                                                    IndicatorsView.PtaLeft,
                                                    IndicatorsView.PtaOrder AS PtaOrder,
                                                    ExtendedPatientsCustomAttributesNamesAndValuesView.CustomAttributes

                                    FROM Patients

                                    LEFT JOIN Sessions ON Patients.Guid = Sessions.PatientGuid
                                    LEFT JOIN Tests ON Tests.SessionGuid = Sessions.Guid
                                    LEFT JOIN IndicatorsView ON IndicatorsView.TestGuid = GetLastTest(Patients.Guid)
                                    LEFT JOIN ExtendedPatientsCustomAttributesNamesAndValuesView ON
                                         ExtendedPatientsCustomAttributesNamesAndValuesView.PatientGuid = Patients.Guid

                                    GROUP BY Patients.Guid,
                                             IndicatorsView.LeftHseCat,
                                             IndicatorsView.RightHseCat,
                                             IndicatorsView.HseCat4,
                                             IndicatorsView.Cat4Ear,
                                             IndicatorsView.UnilateralHearingLoss,
                                             IndicatorsView.Phl,
                                             IndicatorsView.PtaRight,
                                             IndicatorsView.PtaLeft,
                                             IndicatorsView.PtaOrder";
    }
}
