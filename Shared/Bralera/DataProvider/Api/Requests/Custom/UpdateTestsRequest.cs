using Bralera.DataProvider.Api.Requests.Generic;

namespace Bralera.DataProvider.Api.Requests.Custom;

public class UpdateTestsRequest<T> : UpdateRequest<T>
{
    /// <summary>
    /// The presence of Session is what UpdateRequestDiscriminator checks to choose this type.
    /// </summary>
    public ISession Session { get; set; }
}
