using Bralera.DataProvider.Api;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace ObdeVex.API.Swagger
{
    /// <summary>
    /// Add an example value to search criteria since it is generic and Swagger won't itemize all possible derived classes
    /// anyway to have an example text for an empty json body (ie. no where stuffs)
    /// </summary>
    public class SearchCriteriaSchemaFilter : ISchemaFilter
    {
        public void Apply(OpenApiSchema schema, SchemaFilterContext context)
        {
            // Compares the open generic definition, so every closed SearchCriteria<T> gets the
            // same example; non-generic types are skipped.
            if (context.Type.IsGenericType && typeof(SearchCriteria<>).IsAssignableFrom(context.Type.GetGenericTypeDefinition()))
            {
                // An empty JSON object is shown because the derived criteria types are not listed
                // in the schema.
                schema.Example = new OpenApiString(@"{}");
            }
        }
    }
}
