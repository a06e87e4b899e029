using ObdeVex.API.Application.Abstractions.Services;
using ObdeVex.Common.Tools.Providers;
using System.Security.Cryptography.X509Certificates;

namespace ObdeVex.API.Application.Services
{
    /// <summary>
    /// A client certificate is valid when its chain ends in the trusted root CA that issued the
    /// server certificate, which is the project's root CA.
    /// </summary>
    public class CertificateValidationService : ICertificateValidationService
    {
        private readonly ICertificateProvider certificateProvider;

        public CertificateValidationService(ICertificateProvider certificateProvider)
        {
            this.certificateProvider = certificateProvider;
        }

        public bool IsValid(X509Certificate2 clientCertificate)
        {
            var rootCaThumbprint = GetRootThumbprint(certificateProvider.Certificate);

            return rootCaThumbprint != null && rootCaThumbprint == GetRootThumbprint(clientCertificate);
        }

        private static string? GetRootThumbprint(X509Certificate2 certificate)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

                return chain.Build(certificate) ? chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint : null;
            }
        }
    }
}
