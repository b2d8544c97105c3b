/*
 * Wraps Newtonsoft.Json so callers handle one exception type. Every call builds fresh settings
 * holding the optional converter and turns a JsonException into a FormatException. The
 * one-argument overloads pass no converter.
 */
using System;
using Newtonsoft.Json;

namespace Shared.Utility.Json
{
    /// <summary>
    /// JSON conversion with Newtonsoft.Json. [DataContract]/[DataMember(Name = ...)] attributes are
    /// honoured. Any JSON error is reported as a FormatException with the original as inner
    /// exception.
    /// </summary>
    public static class Serializer
    {
        public static T ToObject<T>(string json)
        {
            return ToObject<T>(json, null);
        }

        public static T ToObject<T>(string json, JsonConverter converter)
        {
            // Null and empty text are rejected before parsing, so they fail the same way as
            // malformed JSON.
            if (string.IsNullOrEmpty(json))
            {
                throw new FormatException($"Cannot read {typeof(T).Name} from empty JSON.");
            }

            try
            {
                // The text null passes the check above and gives default(T), for example null for
                // a class.
                return JsonConvert.DeserializeObject<T>(json, CreateSettings(converter));
            }
            catch (JsonException exception)
            {
                throw new FormatException($"Invalid JSON for {typeof(T).Name}: {exception.Message}", exception);
            }
        }

        public static string ToJson(object value)
        {
            return ToJson(value, null);
        }

        public static string ToJson(object value, JsonConverter converter)
        {
            try
            {
                return JsonConvert.SerializeObject(value, CreateSettings(converter));
            }
            catch (JsonException exception)
            {
                throw new FormatException($"Cannot write JSON: {exception.Message}", exception);
            }
        }

        private static JsonSerializerSettings CreateSettings(JsonConverter converter)
        {
            // Settings are built per call, so one call's converter never applies to another.
            var settings = new JsonSerializerSettings();
            if (converter != null)
            {
                settings.Converters.Add(converter);
            }
            return settings;
        }
    }
}
