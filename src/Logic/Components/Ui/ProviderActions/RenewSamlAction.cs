namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class RenewSamlAction : RenewUserAction
    {
        private const string FixedId = "renew-saml";

        /// <summary>
        /// Answered first by the user, who then signs in in the browser, and then by the browser
        /// coming back with the SAML token.
        /// </summary>
        public RenewSamlAction(string name) : base(FixedId, name)
        {
        }

        public string SamlToken { get; set; }

        public override string Type => "renewSaml";
    }
}
