namespace Bralera.DataProvider.Api.Requests.Custom;

public class SearchTestsRequest<T> : SearchCriteria<T>
{
    /// <summary>
    /// The presence of Session selects this type, unless PageIndex or PageSize is present.
    /// </summary>
    public ISession Session { get; set; }
}
