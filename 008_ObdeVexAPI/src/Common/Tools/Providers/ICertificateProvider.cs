using System.Security.Cryptography.X509Certificates;

namespace ObdeVex.Common.Tools.Providers
{
    /// <summary>
    /// Hands out the certificate the service runs with.
    /// </summary>
    public interface ICertificateProvider
    {
        X509Certificate2 Certificate { get; }
    }
}
