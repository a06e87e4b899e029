using ObdeVex.API.Swagger;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ObdeVex.API.Extensions
{
    internal static class SwaggerConfiguration
    {
        internal static void ConfigureSwagger(this IServiceCollection services)
        {
            // One document per API version comes from ConfigureSwaggerOptions.
            services.AddTransient<IConfigureOptions<SwaggerGenOptions>, ConfigureSwaggerOptions>();
            services.AddSwaggerGen(options =>
            {
                // SwaggerDefaultValues runs first: it expects every parameter to come from the
                // action, and the API key header is added after it.
                options.OperationFilter<SwaggerDefaultValues>();
                options.OperationFilter<AuthorizationValues>();
                options.SchemaFilter<SearchCriteriaSchemaFilter>();
            });
        }

        /// <summary>
        /// Serves the docs page with one entry per API version.
        /// </summary>
        internal static void UseSwaggerDocs(this WebApplication app)
        {
            app.UseSwagger();
            app.UseSwaggerUI(options =>
            {
                foreach (var description in app.DescribeApiVersions())
                {
                    options.SwaggerEndpoint($"/swagger/{description.GroupName}/swagger.json", description.GroupName);
                }
            });
        }
    }
}
