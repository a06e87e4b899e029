/*
 * Authorization filter that answers 401 unless the API key header equals the configured ApiKey
 * value.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;

namespace ObdeVex.API.Filters
{
    public class ApiKeyAuthFilter : IAuthorizationFilter
    {
        private readonly IConfiguration configuration;

        public ApiKeyAuthFilter(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            // A missing header gives null; several header values are joined with commas, so they
            // match only if the joined text equals the key.
            var headerAuthKey = (string?)context.HttpContext.Request.Headers["ObdeVex-X-API-Key"];

            // Exact, case-sensitive comparison against the key of the ApiKey setting.
            if (headerAuthKey != configuration.GetRequiredSection("ApiKey").Value)
            {
                context.Result = new UnauthorizedResult();
            }
        }
    }
}
