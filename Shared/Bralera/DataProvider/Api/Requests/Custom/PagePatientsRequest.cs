namespace Bralera.DataProvider.Api.Requests.Custom;

/// <summary>
/// One page of patients matching Predicate; PageIndex counts from 0.
/// </summary>
public class PagePatientsRequest<T> : SearchCriteria<T>
{
    public int PageIndex { get; set; }

    public int PageSize { get; set; }
}
