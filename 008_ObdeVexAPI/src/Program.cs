/*
 * Entry point that builds and runs the API as a Windows service over HTTPS with mandatory client
 * certificates. It reads the certificate password from configuration, configures Kestrel and
 * registers services, controllers, versioning, documentation, certificate and database access.
 * Then it builds the app, calls the migration extension before serving and wires the middleware
 * pipeline.
 */
using ObdeVex.API.Extensions;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Diagnostics;

internal class Program
{
    private static void Main(string[] args)
    {
        var builder = CreateWebApplicationBuilder(args);
        builder.Host.UseWindowsService();
        var serverCertificatePassword = builder.Configuration["ServerCertificatePassword"];

        // This callback runs when Kestrel's options are built at startup, not at this line, so
        // root CA installation and certificate loading happen then.
        builder.WebHost.ConfigureKestrel(opt =>
        {
            CertificateProviderConfiguration.EnsureRootCaCertificateExistsInTrustedRoot();

            var serverCertificate = CertificateProviderConfiguration.GetCertificate("ObdeVex.API.obdeVex.pfx", serverCertificatePassword);

            opt.ConfigureHttpsDefaults(options =>
            {
                options.ServerCertificate = serverCertificate;
                // Every HTTPS handshake must present a client certificate, which certificate
                // authentication then validates.
                options.ClientCertificateMode = Microsoft.AspNetCore.Server.Kestrel.Https.ClientCertificateMode.RequireCertificate;
                options.CheckCertificateRevocation = false;
            });
        });

        DependencyRegistration.AddServices(builder.Services);
        DependencyRegistration.AddRepositories(builder.Services);
        builder.Services.ConfigureControllers();
        builder.Services.AddEndpointsApiExplorer();
        builder.Services.Configure<Microsoft.AspNetCore.Routing.RouteOptions>(options => options.LowercaseUrls = true);
        builder.Services.ConfigureApiVersioning();
        builder.Services.ConfigureSwagger();
        builder.Services.ConfigureCertificateProvider(serverCertificatePassword);
        builder.Services.ConfigureAuth();
        builder.Services.AddAndConfigureDbContext(builder.Configuration.GetConnectionString("DbConnectionString"));

        var app = builder.Build();

        // Runs before Run, so it completes before any request is served.
        app.MigrateDatabaseToLatestMigration();
        // A forwarded certificate header is only taken where the connection brought no TLS client
        // certificate, so it never replaces the one that the handshake checked.
        app.UseWhen(context => context.Connection.ClientCertificate == null, branch => branch.UseCertificateForwarding());
        app.UseHttpsRedirection();
        // Authentication must come before authorization so that filters and policies see the
        // authenticated user.
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();
        app.UseSwaggerDocs();
        app.Run();
    }

    internal static WebApplicationBuilder CreateWebApplicationBuilder(string[] args)
    {
        try
        {
            // Using the executable's folder as content root makes configuration files load from
            // there rather than from the working directory, which for a Windows service is usually
            // a system folder.
            var options = new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
                Args = args,
                ApplicationName = Process.GetCurrentProcess().ProcessName,
            };
            return WebApplication.CreateBuilder(options);      
        }
        catch (FileNotFoundException)
        {
            return WebApplication.CreateBuilder();
        }        
    }
}
