/*
 * Password prompt for SAML remedies. It carries a name and the remedy properties; the base call
 * reads DisplayName, so remedyProperties must not be null.
 */
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordSamlAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        public string Name { get; }
        public EnterPasswordSamlAction(string id, string name, string message, RemedyProperties remedyProperties) : base(id, message, remedyProperties.DisplayName)
        {
            Name = name;
            RemedyProperties = remedyProperties;
        }

        public override string Type => "enterPasswordSaml";
    }
}
