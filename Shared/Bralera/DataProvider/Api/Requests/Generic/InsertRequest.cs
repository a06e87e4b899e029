namespace Bralera.DataProvider.Api.Requests.Generic;

public class InsertRequest<T>
{
    /// <summary>
    /// A request without entities is rejected by the repositories with an ArgumentException.
    /// </summary>
    public T[] Entities { get; set; }
}
