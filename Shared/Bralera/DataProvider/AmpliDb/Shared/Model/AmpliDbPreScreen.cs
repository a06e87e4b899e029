using System;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public class AmpliDbPreScreen : AmpliDbObject
{
    /// <summary>
    /// Required, while AmpliDbTest.PreScreenGuid is optional.
    /// </summary>
    public Guid TestGuid { get; set; }

    public AmpliDbTest Test { get; set; }
}
