using Bralera.DataProvider.Api;
using Bralera.DataProvider.Api.Requests.Custom;
using Newtonsoft.Json.Linq;

namespace ObdeVex.API.Converters.Discriminator
{
    public class SearchCriteriaDiscriminator : RequestDiscriminator
    {
        protected override Type GenericRequestType => typeof(SearchCriteria<>);

        protected override Type? CustomRequestType(JObject request)
        {
            // Paging is checked first, so a body with PageIndex or PageSize and also Session
            // becomes PagePatientsRequest, not SearchTestsRequest.
            if (HasField(request, nameof(PagePatientsRequest<object>.PageIndex)) || HasField(request, nameof(PagePatientsRequest<object>.PageSize)))
            {
                return typeof(PagePatientsRequest<>);
            }

            return HasField(request, nameof(SearchTestsRequest<object>.Session)) ? typeof(SearchTestsRequest<>) : null;
        }
    }
}
