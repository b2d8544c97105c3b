/*
 * Builds a ProviderHandler for an action center and an identity provider, passing along the
 * shortcut handler it holds, so callers need not supply it each time.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    public class ProviderHandlerFactory
    {
        private readonly IShortcutHandler _shortcutHandler;

        public ProviderHandlerFactory(IShortcutHandler shortcutHandler)
        {
            _shortcutHandler = shortcutHandler;
        }

        public ProviderHandler CreateProviderHandler(ActionCenter actionCenter, IdentityProvider identityProvider)
        {
            return new ProviderHandler(actionCenter, identityProvider, _shortcutHandler);
        }
    }
}
