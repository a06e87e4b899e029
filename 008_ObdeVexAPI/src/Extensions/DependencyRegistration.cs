using Bralera.DataProvider.AmpliDb.Shared.Model;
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
using Microsoft.Extensions.DependencyInjection;

namespace ObdeVex.API.Extensions
{
    internal static class DependencyRegistration
    {
        internal static void AddServices(IServiceCollection services)
        {
            // One service per request scope, matching the scoped repositories registered below.
            services.AddScoped<IDataService, RepositoryService>();
        }

        /// <summary>
        /// Types with a repository of their own get it; every other type gets the generic one.
        /// </summary>
        internal static void AddRepositories(IServiceCollection services)
        {
            // The open generic serves every other T. The closed registrations below win for their
            // own types whatever their order, because the container prefers an exact closed match.
            services.AddScoped(typeof(IRepository<>), typeof(Repository<>));
            // One PatientRepository implementation serves both the patient table and the extended
            // patient view.
            services.AddScoped<IRepository<AmpliDbPatient>, PatientRepository<AmpliDbPatient>>();
            services.AddScoped<IRepository<AmpliDbExtendedPatientView>, PatientRepository<AmpliDbExtendedPatientView>>();
            services.AddScoped<IRepository<AmpliDbSession>, SessionRepository>();
            services.AddScoped<IRepository<AmpliDbExaminer>, ExaminerRepository>();
            services.AddScoped<IRepository<AmpliDbUser>, UserRepository>();
            services.AddScoped<IRepository<AmpliDbPatientCustomAttribute>, CustomAttributeRepository>();
            services.AddScoped<IRepository<AmpliDbPatientCustomAttributeValue>, CustomAttributeValueRepository>();
            services.AddScoped<IRepository<AmpliDbIndicatorsProxy>, IndicatorsRepository>();
            services.AddScoped<IRepository<AmpliDbInstrumentVerification>, InstrumentVerificationRepository>();
        }
    }
}
