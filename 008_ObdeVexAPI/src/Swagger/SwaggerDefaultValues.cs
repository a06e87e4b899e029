using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Text.Json;

namespace ObdeVex.API.Swagger
{
    /// <summary>
    /// Represents the Swagger/Swashbuckle operation filter used to document information provided, but not used.
    /// </summary>
    /// <remarks>This <see cref="IOperationFilter"/> is only required due to bugs in the <see cref="SwaggerGenerator"/>.
    /// Once they are fixed and published, this class can be removed. 
    /// </remarks>
    public class SwaggerDefaultValues : IOperationFilter
    {
        // taken from: https://github.com/Microsoft/aspnet-api-versioning/blob/master/samples/webapi/SwaggerDefaultValues.cs

        /// <summary>
        /// Applies the filter to the specified operation using the given context.
        /// </summary>
        /// <param name="operation">The operation to apply the filter to.</param>
        /// <param name="context">The current operation filter context.</param>
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var apiDescription = context.ApiDescription;

            // OR-assign keeps an operation deprecated if something else already marked it.
            operation.Deprecated |= apiDescription.IsDeprecated();

            foreach (var responseType in context.ApiDescription.SupportedResponseTypes)
            {
                // REF: https://github.com/Microsoft/aspnet-api-versioning/issues/362
                var responseKey = responseType.IsDefaultResponse ? "default" : responseType.StatusCode.ToString();
                // Throws if the operation has no response for this key; responses and supported
                // types are expected to match.
                var response = operation.Responses[responseKey];

                // Removing from Content while enumerating its Keys modifies the collection being
                // iterated.
                foreach (var contentType in response.Content.Keys)
                {
                    // Drops content types the action does not actually produce.
                    if (responseType.ApiResponseFormats.All(apiResponseFormat => apiResponseFormat.MediaType != contentType))
                    {
                        response.Content.Remove(contentType);
                    }
                }
            }

            if (operation.Parameters == null)
            {
                return;
            }

            foreach (var parameter in operation.Parameters)
            {
                //REF: https://github.com/Microsoft/aspnet-api-versioning/issues/429#issuecomment-605402330
                var description = apiDescription.ParameterDescriptions.First(apiParam => apiParam.Name == parameter.Name);
                parameter.Description ??= description.ModelMetadata?.Description;

                // Only fills a default when none exists and the declared default is a real value;
                // DBNull marks "no default".
                if (parameter.Schema.Default == null &&
                    description.DefaultValue != null &&
                    description.DefaultValue is not DBNull &&
                    description.ModelMetadata is { } modelMetadata)
                {
                    // REF: https://github.com/Microsoft/aspnet-api-versioning/issues/429#issuecomment-605402330
                    var json = JsonSerializer.Serialize(description.DefaultValue, modelMetadata.ModelType);
                    parameter.Schema.Default = OpenApiAnyFactory.CreateFromJson(json);
                }

                // Never clears Required; it can only be turned on here.
                parameter.Required |= description.IsRequired;
            }
        }
    }
}
