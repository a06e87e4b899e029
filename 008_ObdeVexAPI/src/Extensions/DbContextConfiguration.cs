using Bralera.DataProvider.AmpliDbServer.Context;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace ObdeVex.API.Extensions
{
    internal static class DbContextConfiguration
    {
        /// <summary>
        /// The server version is given, not detected, so no connection is opened at registration.
        /// </summary>
        internal static void AddAndConfigureDbContext(this IServiceCollection services, string? connectionString)
        {
            services.AddDbContext<AmpliDbContext>(options => options.UseMySql(connectionString, new MariaDbServerVersion(new Version(10, 11))));
        }

        /// <summary>
        /// Applies all pending migrations before the app serves requests. AddDbContext registers
        /// the context as scoped, so it is resolved inside a scope of its own.
        /// </summary>
        internal static void MigrateDatabaseToLatestMigration(this WebApplication app)
        {
            using (var scope = app.Services.CreateScope())
            {
                scope.ServiceProvider.GetRequiredService<AmpliDbContext>().Database.Migrate();
            }
        }
    }
}
