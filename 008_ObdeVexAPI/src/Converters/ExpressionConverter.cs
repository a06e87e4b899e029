using Newtonsoft.Json;
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.Exceptions;
using System.Linq.Expressions;

namespace ObdeVex.API.Converters
{
    /// <summary>
    /// Reads a predicate such as "LastName == \"Doe\"" or "x => x.LastName == \"Doe\"" into an
    /// Expression&lt;Func&lt;T, bool&gt;&gt;, and writes one back as its lambda text.
    /// </summary>
    public class ExpressionConverter : JsonConverter
    {
        // Constants of the predicate reach the database as query parameters.
        private static readonly ParsingConfig parsingConfig = new ParsingConfig { UseParameterizedNamesInDynamicQuery = true };

        public override bool CanConvert(Type objectType)
        {
            return objectType.IsGenericType &&
                   objectType.GetGenericTypeDefinition() == typeof(Expression<>) &&
                   objectType.GetGenericArguments()[0].IsGenericType &&
                   objectType.GetGenericArguments()[0].GetGenericTypeDefinition() == typeof(Func<,>) &&
                   objectType.GetGenericArguments()[0].GetGenericArguments()[1] == typeof(bool);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var modelType = objectType.GetGenericArguments()[0].GetGenericArguments()[0];

            try
            {
                return DynamicExpressionParser.ParseLambda(parsingConfig, modelType, typeof(bool), (string)reader.Value!);
            }
            catch (ParseException exception)
            {
                // Reported as a JSON error, so the request is refused as a bad request.
                throw new JsonSerializationException(exception.Message, exception);
            }
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }
    }
}
