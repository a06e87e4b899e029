using Bralera.DataProvider.AmpliDb.Shared.Model;
using Bralera.DataProvider.AmpliDbServer.Context;
using Bralera.DataProvider.AmpliDbServer.Repositories;
using Bralera.DataProvider.AmpliDbServer.Repositories.CustomAttribute;
using Bralera.DataProvider.AmpliDbServer.Repositories.CustomAttributeValue;
using Bralera.DataProvider.AmpliDbServer.Repositories.Examiner;
using Bralera.DataProvider.AmpliDbServer.Repositories.Indicators;
using Bralera.DataProvider.AmpliDbServer.Repositories.InstrumentVerification;
using Bralera.DataProvider.AmpliDbServer.Repositories.Patient;
using Bralera.DataProvider.AmpliDbServer.Repositories.Session;
using Bralera.DataProvider.AmpliDbServer.Repositories.User;
using Bralera.DataProvider.Repository;
using Bralera.DataProvider.Service;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Bralera.DataProvider.AmpliDbServer.Tests;

/// <summary>
/// A fresh ObdeVex database on the MariaDB that .ci/start-mariadb starts (override with
/// ConnectionStrings__DbConnectionString), migrated once, with the repositories registered.
/// </summary>
public sealed class DatabaseFixture : IDisposable
{
    private readonly ServiceProvider provider;

    public DatabaseFixture()
    {
        // Environment.GetEnvironmentVariable reads the variable directly, so the double-underscore
        // name has to be matched exactly. The local default is used only when the variable is
        // unset.
        var connectionString = Environment.GetEnvironmentVariable("ConnectionStrings__DbConnectionString")
            ?? "Server=localhost;Port=3306;Database=ObdeVex;User=obdevex;Password=obdevex";
        var services = new ServiceCollection();
        // ServerVersion.AutoDetect opens a connection to read the server version, so the server
        // must already be up when the fixture is built.
        services.AddDbContext<AmpliDbContext>(options => options.UseMySql(connectionString, ServerVersion.AutoDetect(connectionString)));
        // The open generic serves every entity that has no closed registration below. A closed
        // registration wins over it whatever the order.
        services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
        services.AddScoped<IRepository<AmpliDbPatient>, PatientRepository<AmpliDbPatient>>();
        services.AddScoped<IRepository<AmpliDbExtendedPatientView>, PatientRepository<AmpliDbExtendedPatientView>>();
        services.AddScoped<IRepository<AmpliDbSession>, SessionRepository>();
        services.AddScoped<IRepository<AmpliDbExaminer>, ExaminerRepository>();
        services.AddScoped<IRepository<AmpliDbUser>, UserRepository>();
        services.AddScoped<IRepository<AmpliDbInstrumentVerification>, InstrumentVerificationRepository>();
        services.AddScoped<IRepository<AmpliDbIndicatorsProxy>, IndicatorsRepository>();
        services.AddScoped<IRepository<AmpliDbPatientCustomAttribute>, CustomAttributeRepository>();
        services.AddScoped<IRepository<AmpliDbPatientCustomAttributeValue>, CustomAttributeValueRepository>();
        services.AddScoped<IDataService, RepositoryService>();
        provider = services.BuildServiceProvider();

        // The scope is disposed right after migrating, so this context is not shared with any
        // test.
        using var scope = provider.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<AmpliDbContext>();
        // Dropping first means every test run starts from an empty schema. Migrate, not
        // EnsureCreated, is needed because the views, functions and seeded rows come only from
        // migrations.
        dbContext.Database.EnsureDeleted();
        dbContext.Database.Migrate();
    }

    /// <summary>A new scope, so each step goes through a context of its own as a request would.</summary>
    public IServiceScope NewScope() => provider.CreateScope();

    /// <summary>
    /// This disposes the provider and any contexts it still holds. The database itself is left in
    /// place until the next run drops it.
    /// </summary>
    public void Dispose() => provider.Dispose();
}
