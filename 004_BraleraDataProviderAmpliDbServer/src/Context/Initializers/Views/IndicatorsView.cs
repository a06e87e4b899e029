/*
 * Script for a view with one row per test that has an indicators proxy row, gathering every
 * indicator family through the GUIDs the proxy holds. Each family is left joined, so a proxy
 * without, say, a PHL indicator still yields a row, with Phl null. A test with several proxy rows
 * yields several rows.
 */
using Bralera.DataProvider.AmpliDbServer.Context.Initializers.Extensions;

namespace Bralera.DataProvider.AmpliDbServer.Context.Initializers.Views
{
    internal class IndicatorsView : InitializerConfiguration
    {
        /// <summary>
        /// PtaOrder comes from the subquery text in IndicatorsViewExtensions, joined by PTA
        /// indicator GUID. ExtendedPatientsView reads Phl, PtaLeft, PtaRight, PtaOrder and the HSE
        /// columns from this view by name, so renaming them here breaks it.
        /// </summary>
        internal override string InitializerSchema => @$"USE ObdeVex;
               CREATE VIEW {InitializerName} AS

               SELECT Tests.Guid AS TestGuid,
                      HseIndicators.LeftHseCat,
                      HseIndicators.RightHseCat,
                      HseIndicators.HseCat4,
                      HseIndicators.Cat4Ear,
                      HseIndicators.UnilateralHearingLoss,
                      NihlIndicators.LeftNihl,
                      NihlIndicators.RightNihl,
                      FireServiceIndicators.LeftFireServiceCategory,
                      FireServiceIndicators.RightFireServiceCategory,
                      PhlIndicators.Phl,
                      PtaIndicators.PtaLeft,
                      PtaIndicators.PtaRight,
                      PulheemsIndicators.LeftLfPulheems,
                      PulheemsIndicators.LeftHfPulheems,
                      PulheemsIndicators.RightLfPulheems,
                      PulheemsIndicators.RightHfPulheems,
                      PtaOrderSubquery.PtaOrder AS PtaOrder

               FROM Tests
               JOIN IndicatorsProxies ON
                Tests.Guid = IndicatorsProxies.TestGuid
               LEFT JOIN HseIndicators ON
                IndicatorsProxies.HseIndicatorGuid = HseIndicators.Guid
               LEFT JOIN NihlIndicators ON
                IndicatorsProxies.NihlIndicatorGuid = NihlIndicators.Guid
               LEFT JOIN FireServiceIndicators ON
                IndicatorsProxies.FireServiceIndicatorGuid = FireServiceIndicators.Guid
               LEFT JOIN PhlIndicators ON
                IndicatorsProxies.PhlIndicatorGuid = PhlIndicators.Guid 
               LEFT JOIN PtaIndicators ON
                IndicatorsProxies.PtaIndicatorGuid = PtaIndicators.Guid
               LEFT JOIN PulheemsIndicators ON
                IndicatorsProxies.PulheemsIndicatorGuid = PulheemsIndicators.Guid
               LEFT JOIN {IndicatorsViewExtensions.PtaOrderSubquery} ON PtaIndicators.Guid = PtaOrderSubquery.Guid";
    }
}
