/*
 * Registers MVC controllers, including closed generic controllers produced by a feature provider
 * and routed by a custom convention. Serialization uses Newtonsoft.Json with custom converters. It
 * also sets up API versioning with an API explorer, so documentation can group endpoints by
 * version.
 */
using ObdeVex.API.Controllers.Convention;
using ObdeVex.API.Converters;
using ObdeVex.API.Converters.Discriminator;
using ObdeVex.API.Provider;
using Asp.Versioning;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace ObdeVex.API.Extensions
{
    internal static class ControllersConfiguration
    {
        public static void ConfigureControllers(this IServiceCollection services)
        {
            services.AddControllers(configuration => configuration.Conventions.Add(new GenericControllerRouteConvention()))
            .ConfigureApplicationPartManager(partManager =>
            {
                partManager.FeatureProviders.Add(new GenericTypeControllerProvider());
            })
            .AddNewtonsoftJson(setupAction =>
            {
                // Newtonsoft.Json asks converters in list order and uses the first whose
                // CanConvert matches the type.
                setupAction.SerializerSettings.Converters.Add(new SearchCriteriaDiscriminator());
                setupAction.SerializerSettings.Converters.Add(new InsertRequestDiscriminator());
                setupAction.SerializerSettings.Converters.Add(new UpdateRequestDiscriminator());
                setupAction.SerializerSettings.Converters.Add(new ExpressionConverter());
                // Cyclic references are skipped instead of making serialization throw.
                setupAction.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            });
        }

        public static void ConfigureApiVersioning(this IServiceCollection services)
        {
            services.AddApiVersioning(options => options.ReportApiVersions = true)
                .AddApiExplorer(options =>
                {
                    // Formats group names as 'v' plus major, optional minor and status, so version
                    // 1.0 becomes v1 and 1.1 becomes v1.1.
                    options.GroupNameFormat = "'v'VVV";
                    options.SubstituteApiVersionInUrl = true;
                });
        }
    }
}
