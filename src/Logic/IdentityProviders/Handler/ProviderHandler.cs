using System;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Drives the prompt that renews an expiring sign-in. Once the user answers, Provider holds
    /// what the user gave and the renewal callback runs.
    /// </summary>
    public class ProviderHandler
    {
        private readonly ActionCenter _actionCenter;
        private readonly IdentityProvider _identityProvider;
        private RenewUserAction _action;

        public IdentityProvider Provider { get; private set; }

        public ProviderHandler(ActionCenter actionCenter, IdentityProvider identityProvider)
        {
            _actionCenter = actionCenter;
            _identityProvider = identityProvider;
        }

        /// <summary>
        /// With interactive set, asks the user to sign in again.
        /// </summary>
        public void RenewToken(int timeLeft, System.Action onRenewed, bool interactive)
        {
            if (!interactive || !(_identityProvider is CredentialProvider credentialProvider))
            {
                throw new NotImplementedException();
            }

            var action = new RenewCredentialsAction(_identityProvider.DisplayName);
            action.OnUserInput += () =>
            {
                Provider = new CredentialProvider(credentialProvider.Name, credentialProvider.DisplayName, credentialProvider.RememberMe,
                    new Credentials { Username = credentialProvider.Credentials.Username, Password = action.Password });
                onRenewed();
            };
            _action = action;
            _actionCenter.RequestNewInput(action);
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
    }
}
