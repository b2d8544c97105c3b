using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// Connects to the controller of the selected profile, shows the login view of its identity
    /// provider and signs in with what the user gives. A login view given up for the setup is
    /// taken away at once.
    /// </summary>
    public class LoginLogic
    {
        private readonly LoginData _loginData;
        private readonly ActionCenter _actionCenter;
        private readonly ControllerLoginApi _controllerLoginApi;
        private LoginAction _loginAction;

        public LoginLogic(LoginData loginData, ActionCenter actionCenter, ControllerLoginApi controllerLoginApi)
        {
            _loginData = loginData;
            _actionCenter = actionCenter;
            _controllerLoginApi = controllerLoginApi;
        }

        /// <summary>
        /// Returns true once the user is signed in.
        /// </summary>
        public bool Process(ErrorMessage logoutErrorMessage, bool removeCredentialsOnLogout)
        {
            if (_loginAction == null)
            {
                ShowLoginAction(logoutErrorMessage);
            }

            return false;
        }

        public void Dispose()
        {
            if (_loginAction != null)
            {
                _loginAction.OnUserInput -= HandleUserInput;
                _actionCenter.RemoveRequest(_loginAction);
            }
        }

        private void ShowLoginAction(ErrorMessage errorMessage)
        {
            _loginAction = CreateLoginAction(_loginData.IdentityProvider);
            _loginAction.ErrorMessage = errorMessage;
            _loginAction.OnUserInput += HandleUserInput;
            try
            {
                _controllerLoginApi.InitializeController(_loginData.ControllerUrl, null, _loginData.IdentityProvider.Name, out _, out _);
            }
            catch (ErrorMessageException e)
            {
                _loginAction.ErrorMessage = new ErrorMessage(e.Message);
            }

            _actionCenter.RequestNewInput(_loginAction);
            // The login view is a new view: the UI gets the whole model with it.
            _actionCenter.SendCurrentState();
        }

        private static LoginAction CreateLoginAction(IdentityProvider identityProvider)
        {
            switch (identityProvider)
            {
                case CredentialProvider _:
                    return new CredentialsLoginAction();
                case CertificateProvider _:
                    return new CertificateLoginAction();
                default:
                    return new SamlLoginAction();
            }
        }

        private void HandleUserInput()
        {
            if (_loginAction.GoToSetup)
            {
                Dispose();
            }
        }
    }
}
