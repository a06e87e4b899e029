using System;
using Bralera.DataProvider.Api;
using Bralera.DataProvider.AmpliDb.Shared.Helpers.DataAnnotation;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

[ObdevexModelAnnotation(GenerateController = true, Version = "1.0")]
public class AmpliDbTest : AmpliDbObject, ITest
{
    /// <summary>
    /// Required: every test belongs to a session.
    /// </summary>
    public Guid SessionGuid { get; set; }

    public AmpliDbSession Session { get; set; }

    public DateTime TimeOfTest { get; set; }

    /// <summary>
    /// This key and AmpliDbIndicatorsProxy.TestGuid both link a test to its proxy. They are
    /// separate columns.
    /// </summary>
    public Guid? IndicatorsProxyGuid { get; set; }

    public AmpliDbIndicatorsProxy IndicatorsProxy { get; set; }

    public Guid? PreScreenGuid { get; set; }

    public AmpliDbPreScreen PreScreen { get; set; }

    public int EarSideId { get; set; }

    public string PathologyInfo { get; set; }

    public string PublicData { get; set; }

    public string Settings { get; set; }

    public int StatusId { get; set; }
}
