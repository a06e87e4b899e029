using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace ObdeVex.API.Filters
{
    public class ApiKeyAuthFilter : IAuthorizationFilter
    {
        /// <summary>
        /// A missing header yields a null or empty string, which never equals the key, so the
        /// request is rejected.
        /// </summary>
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var headerAuthKey = (string)context.HttpContext.Request.Headers["ObdeVex-X-API-Key"]!;

            // Exact, case-sensitive comparison against a single fixed key.
            if (headerAuthKey != "<api-key>")
            {
                context.Result = new UnauthorizedResult();
            }
        }
    }
}
