using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// Shows the login view of the selected profile's identity provider and, on the logic thread,
    /// signs in with what the user gives: a failure's text goes on the login view, which asks
    /// again. A login view given up for the setup is taken away at once; a sign-in canceled while
    /// it runs is undone.
    /// </summary>
    public class LoginLogic
    {
        private readonly LoginData _loginData;
        private readonly ActionCenter _actionCenter;
        private readonly ControllerLoginApi _controllerLoginApi;
        private readonly bool _shouldAutoLogin;
        private LoginAction _loginAction;
        private volatile bool _submitted;
        private volatile bool _canceled;

        public LoginLogic(LoginData loginData, ActionCenter actionCenter, ControllerLoginApi controllerLoginApi, bool shouldAutoLogin)
        {
            _loginData = loginData;
            _actionCenter = actionCenter;
            _controllerLoginApi = controllerLoginApi;
            _shouldAutoLogin = shouldAutoLogin;
        }

        private IdentityProvider Provider => _loginData.IdentityProvider;

        /// <summary>
        /// Returns true once the user is signed in.
        /// </summary>
        public bool Process(ErrorMessage logoutErrorMessage, bool removeCredentialsOnLogout)
        {
            if (_loginAction == null)
            {
                var credentialProvider = Provider as CredentialProvider;
                if (removeCredentialsOnLogout && credentialProvider != null)
                {
                    credentialProvider.Credentials.Password = null;
                }

                ShowLoginAction(logoutErrorMessage);
                // Remembered credentials sign in by themselves when the UI asked for it.
                if (_shouldAutoLogin && credentialProvider != null && credentialProvider.RememberMe &&
                    !string.IsNullOrEmpty(credentialProvider.Credentials.Password))
                {
                    _submitted = true;
                }
            }

            if (_canceled && !_submitted)
            {
                _canceled = false;
                _actionCenter.RequestNewInput(_loginAction);
            }

            if (!_submitted)
            {
                return false;
            }

            _submitted = false;
            _canceled = false;
            return SignIn();
        }

        public void Dispose()
        {
            if (_loginAction != null)
            {
                _loginAction.OnUserInput -= HandleUserInput;
                _loginAction.OnCancel -= HandleCancel;
                _actionCenter.RemoveRequest(_loginAction);
            }
        }

        private void ShowLoginAction(ErrorMessage errorMessage)
        {
            _loginAction = CreateLoginAction(Provider);
            _loginAction.ErrorMessage = errorMessage;
            _loginAction.OnUserInput += HandleUserInput;
            _loginAction.OnCancel += HandleCancel;
            _actionCenter.RequestNewInput(_loginAction);
            // The login view is a new view: the UI gets the whole model with it.
            _actionCenter.SendCurrentState();
        }

        private static LoginAction CreateLoginAction(IdentityProvider identityProvider)
        {
            switch (identityProvider)
            {
                case CredentialProvider provider:
                    return new CredentialsLoginAction
                    {
                        Username = provider.Credentials.Username,
                        RememberMe = provider.RememberMe,
                        UseStoredCredentials = !string.IsNullOrEmpty(provider.Credentials.Password)
                    };
                case CertificateProvider _:
                    return new CertificateLoginAction();
                default:
                    return new SamlLoginAction();
            }
        }

        private bool SignIn()
        {
            TakeCredentials();
            // What an earlier attempt left for after the sign-in belongs to that attempt.
            _loginData.Consumables = null;
            try
            {
                _controllerLoginApi.CleanUp();
                _controllerLoginApi.InitializeController(_loginData.ControllerUrl, null, Provider.Name, out _, out _);
                _controllerLoginApi.Login(_loginData, new AuthenticationDisplayMessages(Provider.AuthenticationFailureMessage));
            }
            catch (ErrorMessageException e)
            {
                AskAgain(new ErrorMessage(e.Message));
                return false;
            }

            if (_canceled)
            {
                _canceled = false;
                _controllerLoginApi.CleanUp();
                AskAgain(null);
                return false;
            }

            _controllerLoginApi.StoreClientCertificate();
            // The profile keeps the credentials when the user asked to be remembered.
            _actionCenter.AppSettings.Setup.UpdateIdentityProvider(Provider);
            Dispose();
            return true;
        }

        /// <summary>
        /// The typed credentials replace the stored ones, unless the user chose the stored
        /// password and typed none.
        /// </summary>
        private void TakeCredentials()
        {
            if (!(_loginAction is CredentialsLoginAction action) || !(Provider is CredentialProvider provider) ||
                action.UseStoredCredentials && string.IsNullOrEmpty(action.Password))
            {
                return;
            }

            provider.Credentials.Username = action.Username;
            provider.Credentials.Password = action.Password;
            provider.RememberMe = action.RememberMe;
        }

        private void AskAgain(ErrorMessage errorMessage)
        {
            _loginAction.ErrorMessage = errorMessage;
            _loginAction.Authenticating = false;
            _actionCenter.RequestNewInput(_loginAction);
        }

        private void HandleUserInput()
        {
            if (_loginAction.GoToSetup)
            {
                Dispose();
                return;
            }

            _submitted = true;
        }

        private void HandleCancel()
        {
            _canceled = true;
        }
    }
}
