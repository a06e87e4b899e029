using System.Security.Cryptography.X509Certificates;

namespace ObdeVex.API.Application.Abstractions.Services
{
    public interface ICertificateValidationService
    {
        /// <summary>
        /// Returns whether the given client certificate is accepted.
        /// </summary>
        bool IsValid(X509Certificate2 clientCertificate);
    }
}
