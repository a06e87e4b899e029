using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ObdeVex.API.Swagger
{
    /// <summary>
    /// This class automatically adds authorization header.
    /// </summary>
    public class AuthorizationValues : IOperationFilter
    {
        /// <summary>
        /// Add this ObdeVex X API Key value for authorization header
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="context"></param>
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // Swashbuckle may leave the list null for operations without parameters.
            if (operation.Parameters == null)
            {
                operation.Parameters = new List<OpenApiParameter>();
            }

            // Adds the API key header to every operation, so the docs page always shows it as
            // required, even where a certificate alone is used.
            operation.Parameters.Add(
                new OpenApiParameter
                {
                    Name = "ObdeVex-X-API-Key",
                    In = ParameterLocation.Header,
                    Required = true,
                    Example = new OpenApiString("<api-key>"),
                    Description = "API auth key",
                    AllowEmptyValue = false,                    
                });
        }
    }
}
