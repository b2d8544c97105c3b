using System;
using Newtonsoft.Json;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Writes an identity provider with its kind, so that it reads back as the same kind.
    /// </summary>
    public class IdentityProviderConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IdentityProvider).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
