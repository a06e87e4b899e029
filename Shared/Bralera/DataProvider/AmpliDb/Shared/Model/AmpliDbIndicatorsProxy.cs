using System;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

/// <summary>Links a test to the indicators computed for it.</summary>
[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbIndicatorsProxy : AmpliDbObject
{
    /// <summary>
    /// Required: every proxy belongs to one test. Each indicator key below is optional, so any
    /// subset of indicators may be present.
    /// </summary>
    public Guid TestGuid { get; set; }

    public AmpliDbTest AmpliDbTest { get; set; }

    /// <summary>
    /// Each optional Guid pairs with the navigation that follows it. A null key leaves that
    /// indicator absent.
    /// </summary>
    public Guid? HseIndicatorGuid { get; set; }

    public AmpliDbHseIndicator AmpliDbHseIndicator { get; set; }

    public Guid? NihlIndicatorGuid { get; set; }

    public AmpliDbNihlIndicator AmpliDbNihlIndicator { get; set; }

    public Guid? PhlIndicatorGuid { get; set; }

    public AmpliDbPhlIndicator AmpliDbPhlIndicator { get; set; }

    public Guid? PtaIndicatorGuid { get; set; }

    public AmpliDbPtaIndicator AmpliDbPtaIndicator { get; set; }

    public Guid? PulheemsIndicatorGuid { get; set; }

    public AmpliDbPulheemsIndicator AmpliDbPulheemsIndicator { get; set; }

    public Guid? FireServiceIndicatorGuid { get; set; }

    public AmpliDbFireServiceIndicator AmpliDbFireServiceIndicator { get; set; }
}
