/*
 * Password prompt for credential remedies. It keeps the remedy properties and the password the
 * user entered.
 */
using Shared.Client.Logic.Components.UserAction.Types;
using Shared.Client.Logic.Plap;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordCredentialsAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        public string Password { get; set; }
        public EnterPasswordCredentialsAction(string id, string message, RemedyProperties remedyProperties) : base(id, message, remedyProperties.DisplayName)
        {
            RemedyProperties = remedyProperties;
        }

        public override string ToString()
        {
            // Never prints the password. It shows *** when one is set and an empty value when it
            // is null or empty.
            return $"RemedyProperties: {RemedyProperties}, Message: {Message}, Password: {(string.IsNullOrEmpty(Password) ? "" : "***")}";
        }

        public override string Type => "enterPasswordCredentials";
    }
}
