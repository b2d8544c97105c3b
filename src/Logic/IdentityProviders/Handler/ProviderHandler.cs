using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Resources;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Drives the prompt that renews an expiring sign-in: the password again, the certificate
    /// again, or a SAML sign-in in the browser. Once the user (and the browser) answered,
    /// Provider holds what was given and the renewal callback runs.
    /// </summary>
    public class ProviderHandler
    {
        private readonly ActionCenter _actionCenter;
        private readonly IdentityProvider _identityProvider;
        private readonly IShortcutHandler _shortcutHandler;
        private RenewUserAction _action;
        private System.Action _onRenewed;

        public IdentityProvider Provider { get; private set; }

        public ProviderHandler(ActionCenter actionCenter, IdentityProvider identityProvider, IShortcutHandler shortcutHandler)
        {
            _actionCenter = actionCenter;
            _identityProvider = identityProvider;
            _shortcutHandler = shortcutHandler;
        }

        /// <summary>
        /// With interactive set, asks the user; else a SAML sign-in starts in the browser at once.
        /// </summary>
        public void RenewToken(int timeLeft, System.Action onRenewed, bool interactive)
        {
            _onRenewed = onRenewed;
            if (!interactive)
            {
                OpenBrowser();
                return;
            }

            switch (_identityProvider)
            {
                case CredentialProvider _:
                    _action = new RenewCredentialsAction(_identityProvider.DisplayName);
                    break;
                case CertificateProvider _:
                    _action = new RenewCertificateAction(_identityProvider.DisplayName);
                    break;
                default:
                    _action = new RenewSamlAction(_identityProvider.DisplayName);
                    break;
            }
            _action.OnUserInput += Answered;
            _actionCenter.RequestNewInput(_action);
        }

        public void DisplayErrorMessage(ErrorMessage errorMessage)
        {
            if (_action == null)
            {
                return;
            }

            _action.ErrorMessage = errorMessage;
            _actionCenter.RequestNewInput(_action);
        }

        public void CleanUp()
        {
            if (_action != null)
            {
                _actionCenter.RemoveRequest(_action);
            }
        }

        private void Answered()
        {
            switch (_action)
            {
                case RenewCredentialsAction credentials:
                    var provider = (CredentialProvider) _identityProvider;
                    Provider = new CredentialProvider(provider.Name, provider.DisplayName, provider.RememberMe,
                        new Credentials { Username = provider.Credentials.Username, Password = credentials.Password });
                    break;
                case RenewSamlAction saml when saml.SamlToken == null:
                    OpenBrowser();
                    return;
                case RenewSamlAction saml:
                    Provider = new SamlProvider(_identityProvider.Name, _identityProvider.DisplayName) { Token = saml.SamlToken };
                    saml.SamlToken = null;
                    break;
                default:
                    // The same certificate signs again.
                    Provider = _identityProvider;
                    break;
            }
            _onRenewed();
        }

        /// <summary>
        /// Sends the user to the identity provider the controller named at the sign-in.
        /// </summary>
        private void OpenBrowser()
        {
            if (_identityProvider is SamlProvider saml && !(saml.Location != null && _shortcutHandler.HandleUrl(saml.Location)))
            {
                DisplayErrorMessage(new ErrorMessage(DisplayMessages.SamlFailed));
            }
        }
    }
}
