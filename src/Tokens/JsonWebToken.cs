using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// A token in the form header.payload.signature, each part base64url. The client reads the
    /// payload and sends the token on as it came; it checks no signature.
    /// </summary>
    public abstract class JsonWebToken
    {
        public string Token { get; }

        protected JObject Payload { get; }

        protected JsonWebToken(string token)
        {
            Token = token;
            Payload = DecodePayload(token);
        }

        private static JObject DecodePayload(string token)
        {
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                throw new FormatException("A token must have three parts.");
            }

            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            try
            {
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            }
            catch (JsonException e)
            {
                throw new FormatException("The token's payload is not a JSON object.", e);
            }
        }

        public override string ToString()
        {
            return Token;
        }
    }
}
