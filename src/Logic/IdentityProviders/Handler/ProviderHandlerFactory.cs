using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class ProviderHandlerFactory
    {
        public ProviderHandler CreateProviderHandler(ActionCenter actionCenter, IdentityProvider identityProvider)
        {
            return new ProviderHandler(actionCenter, identityProvider);
        }
    }
}
