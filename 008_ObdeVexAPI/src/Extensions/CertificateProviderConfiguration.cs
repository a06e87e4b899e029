/*
 * Loads X.509 certificates embedded as manifest resources of the running assembly and makes them
 * available to the app. The password-protected server certificate is wrapped in a provider
 * singleton, registered next to the validation service. On Windows, when running with
 * administrator rights, a root CA certificate can also be added to the machine's trusted root
 * store.
 */
using ObdeVex.API.Application.Abstractions.Services;
using ObdeVex.API.Application.Providers;
using ObdeVex.API.Application.Services;
using ObdeVex.Common.Tools.Providers;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace ObdeVex.API.Extensions
{
    internal static class CertificateProviderConfiguration
    {
        internal static void ConfigureCertificateProvider(this IServiceCollection services, string? certificatePassword)
        {
            // The certificate is loaded once, at registration, and shared; it is a separate
            // instance from the one that Program loads for Kestrel.
            services.AddSingleton<ICertificateProvider>(new CertificateProvider(GetCertificate("ObdeVex.API.obdeVex.pfx", certificatePassword)));
            services.AddSingleton<ICertificateValidationService, CertificateValidationService>();
        }

        internal static X509Certificate2 GetCertificate(string resourceName, string? certificatePassword)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            using (Stream? stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // If no resource has this name, stream is null and nothing is copied, so an
                    // empty array reaches the X509Certificate2 constructor, which rejects it; this
                    // method does not return null.
                    stream?.CopyTo(memoryStream);

                    return new X509Certificate2(memoryStream.ToArray(), certificatePassword);
                }
            }
        }

        /// <summary>
        /// Not being an administrator, or not running on Windows (no machine root store to install
        /// into), silently skips installation; the server certificate is still loaded.
        /// </summary>
        internal static void EnsureRootCaCertificateExistsInTrustedRoot()
        {
            if (!OperatingSystem.IsWindows())
            {
                return;
            }

            var currentIdentity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(currentIdentity);

            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                // The names are manifest resource names built as namespace plus file name, not
                // file system paths. Only the root CA's public certificate is embedded.
                var rootCertificate = GetCertificate("ObdeVex.API.obdeVexCA.crt", null);
                using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite);
                    // Matching by thumbprint, ignoring case, keeps repeated starts from adding the
                    // same certificate twice.
                    var isRootCertAlreadyInstalled = store.Certificates.Any(cert => cert.Thumbprint.Equals(rootCertificate.Thumbprint, StringComparison.OrdinalIgnoreCase));

                    if (!isRootCertAlreadyInstalled)
                    {
                        store.Add(rootCertificate);
                    }

                    store.Close();
                }
            }
        }
    }
}
