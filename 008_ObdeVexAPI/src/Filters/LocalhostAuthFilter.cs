/*
 * Authorization filter that answers 401 unless the request comes from a loopback address and also
 * names localhost as its host.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Net;

namespace ObdeVex.API.Filters
{
    public class LocalhostAuthFilter : IAuthorizationFilter
    {
        const string localHost = "localhost";

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var remoteIpAddress = context.HttpContext.Connection.RemoteIpAddress;
            var isLoopbackConnection = remoteIpAddress != null && IPAddress.IsLoopback(remoteIpAddress);
            var isLocalHost = isLoopbackConnection && context.HttpContext.Request.Host.Host.ToLower().Equals(localHost);
            if (!isLocalHost)
            {
                context.Result = new UnauthorizedResult();
            }
        }
    }
}
