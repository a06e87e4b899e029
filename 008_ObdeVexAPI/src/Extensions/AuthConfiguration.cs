/*
 * Sets up client authentication. Two authorization filters go into the container, and certificate
 * authentication becomes the default scheme. Each certificate that passes the handler's own checks
 * is handed to a validation service, resolved per request, which decides whether it succeeds or
 * fails.
 */
using ObdeVex.API.Application.Abstractions.Services;
using ObdeVex.API.Filters;
using Microsoft.AspNetCore.Authentication.Certificate;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Cryptography.X509Certificates;

namespace ObdeVex.API.Extensions
{
    internal static class AuthConfiguration
    {
        private const string invalidCertificate = @"Invalid certificate during authentication.";
        internal static void ConfigureAuth(this IServiceCollection services)
        {
            // Singletons are shared across all requests, so these filters must keep no per-request
            // state.
            services.AddSingleton<ApiKeyAuthFilter>();
            services.AddSingleton<LocalhostAuthFilter>();

            // clients can authenticate with cert or API key
            services.AddAuthentication(CertificateAuthenticationDefaults.AuthenticationScheme)
            .AddCertificate(options =>
            {
                options.RevocationMode = X509RevocationMode.NoCheck;
                options.AllowedCertificateTypes = CertificateTypes.All;
                options.Events = new CertificateAuthenticationEvents
                {
                    OnCertificateValidated = context =>
                    {
                        // The service is looked up at validation time, so the order of its
                        // registration relative to this call does not matter; if none is
                        // registered, the certificate fails.
                        var service = context.HttpContext.RequestServices.GetService<ICertificateValidationService>();
                        if (service != null && service.IsValid(context.ClientCertificate))
                        {
                            context.Success();
                        }
                        else
                        {
                            context.Fail(invalidCertificate);
                        }

                        return Task.CompletedTask;
                    }
                };
            });           
        }
    }
}
