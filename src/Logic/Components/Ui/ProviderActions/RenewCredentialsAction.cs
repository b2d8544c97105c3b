/*
 * Renew action for credentials with a fixed id. It holds the new Password.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewCredentialsAction : RenewUserAction
    {
        private const string FixedId = "renew-credentials";

        public RenewCredentialsAction(string name) : base(FixedId, name)
        {
        }

        public string Password { get; set; }

        public override string Type => "renewCredentials";
    }
}
