using Bralera.DataProvider.AmpliDb.Shared.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ObdeVex.API.Converters.Discriminator
{
    /// <summary>
    /// Reads a request of the generic type GenericRequestType&lt;T&gt;, or of the custom type
    /// that CustomRequestType picks from the fields present in the JSON.
    /// </summary>
    public abstract class RequestDiscriminator : JsonConverter
    {
        private const string SessionField = "Session";

        protected abstract Type GenericRequestType { get; }

        /// <summary>
        /// The open generic custom request type for these fields, or null for the generic one.
        /// </summary>
        protected abstract Type? CustomRequestType(JObject request);

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType.IsGenericType && objectType.GetGenericTypeDefinition() == GenericRequestType;
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var request = JObject.Load(reader);
            var customRequestType = CustomRequestType(request);
            var requestType = customRequestType == null ? objectType : customRequestType.MakeGenericType(objectType.GetGenericArguments());
            var result = Activator.CreateInstance(requestType)!;

            // The session is declared as ISession; its stored type is AmpliDbSession.
            if (request.GetValue(SessionField, StringComparison.OrdinalIgnoreCase)?.Parent is JProperty session)
            {
                requestType.GetProperty(SessionField)!.SetValue(result, session.Value.ToObject<AmpliDbSession>(serializer));
                session.Remove();
            }

            serializer.Populate(request.CreateReader(), result);
            return result;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        protected static bool HasField(JObject request, string field)
        {
            return request.GetValue(field, StringComparison.OrdinalIgnoreCase) != null;
        }
    }
}
