using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    /// <summary>
    /// The answer to a remedy that asks for the password again, a SAML token or signed data.
    /// </summary>
    public class EnterPasswordInfo
    {
        public RemedyProperties RemedyProperties { get; set; }
        public string Password { get; set; }
        public string SamlToken { get; set; }
        public SignedData SignedData { get; set; }

        public override string ToString()
        {
            return $"RemedyProperties: {RemedyProperties}";
        }
    }
}
