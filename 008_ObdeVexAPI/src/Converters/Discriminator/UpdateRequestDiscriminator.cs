using Bralera.DataProvider.Api.Requests.Custom;
using Bralera.DataProvider.Api.Requests.Generic;
using Newtonsoft.Json.Linq;

namespace ObdeVex.API.Converters.Discriminator
{
    public class UpdateRequestDiscriminator : RequestDiscriminator
    {
        protected override Type GenericRequestType => typeof(UpdateRequest<>);

        protected override Type? CustomRequestType(JObject request)
        {
            // A body with a Session field is read as UpdateTestsRequest. Without one, this returns
            // null.
            return HasField(request, nameof(UpdateTestsRequest<object>.Session)) ? typeof(UpdateTestsRequest<>) : null;
        }
    }
}
