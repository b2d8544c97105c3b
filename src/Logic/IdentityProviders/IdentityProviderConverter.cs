/*
 * A Json.NET converter for IdentityProvider and all its subclasses. Writing emits one object with
 * the type, id and names, and for a credential provider the remember-me flag and, if that is set,
 * the credentials. Reading builds the provider from its type and names through
 * IdentityProvider.Create, then restores the id and the credential fields. The "type" value
 * therefore decides which subclass comes back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// Writes an identity provider with its kind, so that it reads back as the same kind.
    /// </summary>
    public class IdentityProviderConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Covers the base type and every subclass.
            return typeof(IdentityProvider).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var provider = (IdentityProvider) value;
            var json = new JObject
            {
                { "type", provider.Type },
                { "id", provider.Id },
                { "name", provider.Name },
                { "displayName", provider.DisplayName }
            };
            if (provider is CredentialProvider credentialProvider)
            {
                json["rememberMe"] = credentialProvider.RememberMe;
                // Credentials are kept only when the user asked to be remembered.
                if (credentialProvider.RememberMe)
                {
                    json["credentials"] = new JObject
                    {
                        { "username", credentialProvider.Credentials.Username },
                        { "password", credentialProvider.Credentials.Password }
                    };
                }
            }
            json.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null reads as a null provider, not an error.
                return null;
            }

            var json = JObject.Load(reader);
            // The written type picks the subclass.
            var provider = IdentityProvider.Create((string) json["type"], (string) json["name"], (string) json["displayName"]);
            // A null from Create is reported as an unknown type.
            if (provider == null)
            {
                throw new JsonSerializationException($"Unknown identity provider type '{json["type"]}'.");
            }

            // A missing id reads back as Guid.Empty.
            provider.Id = json["id"]?.ToObject<Guid>() ?? Guid.Empty;
            if (provider is CredentialProvider credentialProvider)
            {
                credentialProvider.RememberMe = json.Value<bool>("rememberMe");
                // Missing credentials leave username and password null, which is how a provider
                // without remember-me was written.
                credentialProvider.Credentials.Username = (string) json["credentials"]?["username"];
                credentialProvider.Credentials.Password = (string) json["credentials"]?["password"];
            }
            return provider;
        }
    }
}
