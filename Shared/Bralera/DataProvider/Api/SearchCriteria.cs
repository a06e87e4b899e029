using System;
using System.Linq.Expressions;

namespace Bralera.DataProvider.Api;

/// <summary>
/// Filter for a read: rows matching Predicate (all rows when it is null), soft-deleted rows only
/// when IncludeDeletedEntities is set.
/// </summary>
public class SearchCriteria<T>
{
    public Expression<Func<T, bool>> Predicate { get; set; }

    public bool IncludeDeletedEntities { get; set; }
}
