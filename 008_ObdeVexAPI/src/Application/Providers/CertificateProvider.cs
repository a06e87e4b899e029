using ObdeVex.Common.Tools.Providers;
using System.Security.Cryptography.X509Certificates;

namespace ObdeVex.API.Application.Providers
{
    public class CertificateProvider : ICertificateProvider
    {
        /// <summary>
        /// Stores the certificate as given; null is not rejected.
        /// </summary>
        public CertificateProvider(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; }
    }
}
