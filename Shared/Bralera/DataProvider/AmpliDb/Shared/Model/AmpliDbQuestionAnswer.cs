using System;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public class AmpliDbQuestionAnswer : AmpliDbObject
{
    /// <summary>
    /// Required: every answer belongs to a session.
    /// </summary>
    public Guid SessionGuid { get; set; }

    public AmpliDbSession Session { get; set; }
}
