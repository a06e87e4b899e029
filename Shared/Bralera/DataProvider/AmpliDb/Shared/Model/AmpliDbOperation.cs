using System.Collections.Generic;
using System.Linq;

namespace Bralera.DataProvider.AmpliDb.Shared.Model;

public abstract class AmpliDbOperation
{
    /// <summary>
    /// True for null as well as for empty, so callers need no separate null check.
    /// </summary>
    protected bool IsCollectionNullOrEmpty<T>(IEnumerable<T> collection)
    {
        return collection == null || !collection.Any();
    }
}
