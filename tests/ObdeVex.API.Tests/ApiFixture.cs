using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace ObdeVex.API.Tests;

/// <summary>
/// Runs the ObdeVex.API program on https://localhost with a free loopback port, the project's CA
/// trusted through SSL_CERT_FILE, over the MariaDB of appsettings.json, with an API key of its own.
/// </summary>
public sealed class ApiFixture : IAsyncLifetime
{
    public const string ApiKey = "obdevex-test-key";

    private Process? api;

    public string BaseUrl { get; private set; } = "";

    public X509Certificate2 ClientCertificate { get; } = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(AppContext.BaseDirectory, "obdeVexClient.pfx"), "obdevex");

    /// <summary>
    /// A null certificate sends none, and withApiKey false omits the key header; both serve the
    /// refusal tests.
    /// </summary>
    public HttpClient CreateClient(X509Certificate2? clientCertificate, bool withApiKey = true)
    {
        var rootCa = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(AppContext.BaseDirectory, "obdeVexCA.crt"));
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, certificate, chain, _) =>
            {
                // The server certificate is checked only against the project CA, not the system
                // store.
                chain!.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.Add(rootCa);
                return chain.Build(certificate!);
            },
        };
        if (clientCertificate != null)
        {
            handler.ClientCertificates.Add(clientCertificate);
        }

        var client = new HttpClient(handler) { BaseAddress = new Uri(BaseUrl) };
        if (withApiKey)
        {
            client.DefaultRequestHeaders.Add("ObdeVex-X-API-Key", ApiKey);
        }

        return client;
    }

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free loopback port, which is read and then released for the
        // server to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"https://localhost:{port}/";

        var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "ObdeVex.API"), $"--urls {BaseUrl} --ApiKey {ApiKey}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // This points the server process's TLS trust at the project CA.
        startInfo.Environment["SSL_CERT_FILE"] = Path.Combine(AppContext.BaseDirectory, "obdeVexCA.crt");
        api = Process.Start(startInfo)!;
        // Both streams are redirected and drained, so the server never blocks on a full pipe.
        api.OutputDataReceived += (_, _) => { };
        api.ErrorDataReceived += (_, _) => { };
        api.BeginOutputReadLine();
        api.BeginErrorReadLine();

        using var client = CreateClient(ClientCertificate);
        // Any HTTP answer counts as ready. Retries every 500 ms give up after 120 attempts (about
        // 60 s), or as soon as the server exits.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                await client.GetAsync("swagger/v1/swagger.json");
                return;
            }
            catch (HttpRequestException) when (attempt < 120 && !api.HasExited)
            {
                await Task.Delay(500);
            }
        }
    }

    public Task DisposeAsync()
    {
        // The fixture waits for exit after Kill, so the process is gone before the next fixture
        // starts.
        api?.Kill();
        api?.WaitForExit();
        return Task.CompletedTask;
    }
}
