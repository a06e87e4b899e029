using Bralera.DataProvider.Api.Requests.Generic;

namespace Bralera.DataProvider.Api.Requests.Custom;

public class InsertTestsRequest<T> : InsertRequest<T>
{
    /// <summary>
    /// The presence of Session is what InsertRequestDiscriminator checks to choose this type.
    /// </summary>
    public ISession Session { get; set; }
}
