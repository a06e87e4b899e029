using System;

namespace Bralera.DataProvider.Api.Requests.Generic;

/// <summary>
/// Rows to delete by Guid; without ShouldDeletePermanently a row is only flagged IsDeleted.
/// </summary>
public class DeleteRequest
{
    public Guid[] EntityGuids { get; set; }

    public bool ShouldDeletePermanently { get; set; }
}
