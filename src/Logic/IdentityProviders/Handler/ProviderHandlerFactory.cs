using System;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class ProviderHandlerFactory
    {
        public ProviderHandler CreateProviderHandler(ActionCenter actionCenter, IdentityProvider identityProvider)
        {
            throw new NotImplementedException();
        }
    }
}
