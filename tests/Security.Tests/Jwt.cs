using System;
using System.Text;
using Newtonsoft.Json;

namespace Security.Tests
{
    /// <summary>
    /// Builds JWT-shaped token strings with a given payload, as the controller sends them.
    /// </summary>
    public static class Jwt
    {
        public static string Create(object payload)
        {
            return Part(new { alg = "none" }) + "." + Part(payload) + ".c2ln";
        }

        private static string Part(object value)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
