using Bralera.DataProvider.Api.Requests.Custom;
using Bralera.DataProvider.Api.Requests.Generic;
using Newtonsoft.Json.Linq;

namespace ObdeVex.API.Converters.Discriminator
{
    public class InsertRequestDiscriminator : RequestDiscriminator
    {
        protected override Type GenericRequestType => typeof(InsertRequest<>);

        protected override Type? CustomRequestType(JObject request)
        {
            // A body with a Session field is read as InsertTestsRequest. Without one, this returns
            // null.
            return HasField(request, nameof(InsertTestsRequest<object>.Session)) ? typeof(InsertTestsRequest<>) : null;
        }
    }
}
