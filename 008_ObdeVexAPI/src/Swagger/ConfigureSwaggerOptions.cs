using Asp.Versioning.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ObdeVex.API.Swagger
{
    /// <summary>
    /// Configures the Swagger generation options.
    /// </summary>
    /// <remarks>This allows API versioning to define a Swagger document per API version after the
    /// <see cref="IApiVersionDescriptionProvider"/> service has been resolved from the service container.</remarks>
    public class ConfigureSwaggerOptions : IConfigureOptions<SwaggerGenOptions>
    {
        /// <summary>
        /// Same title for every version document; only the Version field tells them apart.
        /// </summary>
        private const string SwaggerPageTitle = "Obdevex API docs";
        private const string SwaggerThisAPIIsDeprecatedMessageContent = "This API version has been deprecated";
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureSwaggerOptions"/> class.
        /// </summary>
        /// <param name="provider">The <see cref="IApiVersionDescriptionProvider">provider</see> used to generate Swagger documents.</param>
        public ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider) => apiVersionDescriptionProvider = provider;

        /// <inheritdoc />
        public void Configure(SwaggerGenOptions options)
        {
            // add a swagger document for each discovered API version
            foreach (var description in apiVersionDescriptionProvider.ApiVersionDescriptions)
            {
                // The group name (for example "v1" from the 'v'VVV format) becomes the document
                // name, so each version gets its own docs page.
                options.SwaggerDoc(description.GroupName, CreateInfoForApiVersion(description));
            }
        }

        private readonly IApiVersionDescriptionProvider apiVersionDescriptionProvider;

        private static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
        {
            var info = new OpenApiInfo { Title = SwaggerPageTitle, Version = description.ApiVersion.ToString() };

            if (description.IsDeprecated)
            {
                // Appends to a description that starts null, so the result is just this message.
                info.Description += SwaggerThisAPIIsDeprecatedMessageContent;
            }

            return info;
        }        
    }
}
