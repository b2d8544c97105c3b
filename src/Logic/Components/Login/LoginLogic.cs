using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Platform;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Exceptions;
using Shared.Client.Logic.Components.Login.Tasks;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types.Otp;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// Shows the login view of the selected profile's identity provider and, on the logic thread,
    /// signs in with what the user gives: a failure's text goes on the login view, which asks
    /// again. A login view given up for the setup is taken away at once; a sign-in canceled while
    /// it runs is undone. When the controller wants this device on-boarded first, the MFA view
    /// takes the login view's place until the second factor is accepted; then the sign-in runs
    /// again with the device's new on-boarding cookie.
    /// </summary>
    public class LoginLogic
    {
        private readonly LoginData _loginData;
        private readonly ActionCenter _actionCenter;
        private readonly ControllerLoginApi _controllerLoginApi;
        private readonly bool _shouldAutoLogin;
        private readonly IShortcutHandler _shortcutHandler;
        private readonly UserCertificates _userCertificates;
        private readonly string _samlCallbackUrl;
        private LoginAction _loginAction;
        private OnBoardingOtpAction _otpAction;
        private IOtpSeed _seed;
        private OtpTask _otpTask;
        private volatile bool _submitted;
        private volatile bool _canceled;

        public LoginLogic(LoginData loginData, ActionCenter actionCenter, ControllerLoginApi controllerLoginApi, bool shouldAutoLogin,
            IShortcutHandler shortcutHandler, UserCertificates userCertificates, string samlCallbackUrl)
        {
            _loginData = loginData;
            _actionCenter = actionCenter;
            _controllerLoginApi = controllerLoginApi;
            _shouldAutoLogin = shouldAutoLogin;
            _shortcutHandler = shortcutHandler;
            _userCertificates = userCertificates;
            _samlCallbackUrl = samlCallbackUrl;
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
                // Remembered credentials sign in by themselves when the UI asked for it, SAML when
                // auto SAML is on.
                if (_shouldAutoLogin && credentialProvider != null && credentialProvider.RememberMe &&
                    !string.IsNullOrEmpty(credentialProvider.Credentials.Password) ||
                    Provider is SamlProvider && _actionCenter.AppSettings.AutoSaml)
                {
                    _submitted = true;
                }
            }

            // A cancel wins over an answer that came before it.
            if (_canceled)
            {
                _canceled = false;
                _submitted = false;
                if (_otpAction != null)
                {
                    LeaveOnBoarding();
                }
                AskAgain(null);
            }

            if (_otpTask != null && _otpTask.IsCompleted)
            {
                var otpTask = _otpTask;
                _otpTask = null;
                return OnBoarded(otpTask.Result);
            }

            if (!_submitted)
            {
                return false;
            }

            _submitted = false;
            return _otpAction != null ? SendOtp() : SignIn();
        }

        public void Dispose()
        {
            if (_otpAction != null)
            {
                LeaveOnBoarding();
            }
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

        private LoginAction CreateLoginAction(IdentityProvider identityProvider)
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
                    return new CertificateLoginAction
                    {
                        Certificates = _userCertificates.Load()
                            .Select(certificate => new SecureCertificate(certificate.Thumbprint, certificate.GetNameInfo(X509NameType.SimpleName, false)))
                            .ToList()
                    };
                default:
                    ((SamlProvider) identityProvider).CallbackUrl = _samlCallbackUrl;
                    return new SamlLoginAction();
            }
        }

        private bool SignIn()
        {
            if (!TakeSignIn())
            {
                AskAgain(new ErrorMessage(DisplayMessages.CertificateFailed));
                return false;
            }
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
            catch (OnBoardingOtpException e)
            {
                StartOnBoarding(e.OtpMessage, null);
                return false;
            }
            catch (HttpSeeOtherException)
            {
                // The browser comes back with the SAML token, which answers the login view again.
                if (!_shortcutHandler.HandleUrl(((SamlProvider) Provider).Location))
                {
                    AskAgain(new ErrorMessage(DisplayMessages.SamlFailed));
                }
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
        /// Takes what the login view gives: typed credentials replace the stored ones, unless the
        /// user chose the stored password and typed none; the picked certificate (false when it
        /// is not there); the SAML token the browser brought, once.
        /// </summary>
        private bool TakeSignIn()
        {
            switch (_loginAction)
            {
                case CredentialsLoginAction action when !(action.UseStoredCredentials && string.IsNullOrEmpty(action.Password)):
                    var credentialProvider = (CredentialProvider) Provider;
                    credentialProvider.Credentials.Username = action.Username;
                    credentialProvider.Credentials.Password = action.Password;
                    credentialProvider.RememberMe = action.RememberMe;
                    break;
                case CertificateLoginAction action:
                    ((CertificateProvider) Provider).Certificate = _userCertificates.Load().Find(certificate => certificate.Thumbprint == action.SelectedCertificate?.Id);
                    return ((CertificateProvider) Provider).Certificate != null;
                case SamlLoginAction action:
                    ((SamlProvider) Provider).Token = action.SamlToken;
                    action.SamlToken = null;
                    break;
            }
            return true;
        }

        private void AskAgain(ErrorMessage errorMessage)
        {
            _loginAction.ErrorMessage = errorMessage;
            _loginAction.Authenticating = false;
            _actionCenter.RequestNewInput(_loginAction);
        }

        /// <summary>
        /// Replaces the login view with the MFA view for a new seed: an authenticator to enrol, a
        /// code to enter, a push to approve, a security key or a RADIUS challenge.
        /// </summary>
        private void StartOnBoarding(string message, ErrorMessage errorMessage)
        {
            try
            {
                _seed = _controllerLoginApi.InitializeOnBoardingOtpSeed();
            }
            catch (ErrorMessageException e)
            {
                AskAgain(new ErrorMessage(e.Message));
                return;
            }

            _actionCenter.RemoveRequest(_loginAction, true);
            var codeSeed = _seed as AuthenticatorOtpSeed;
            _otpAction = new OnBoardingOtpAction
            {
                Message = (_seed as RadiusChallenge)?.Message ?? message,
                Secret = codeSeed?.Secret,
                Barcode = codeSeed?.Barcode,
                OtpAuthUrl = codeSeed?.OtpAuthUrl,
                Push = _seed is PushOtp,
                FIDO2 = _seed is FIDO2Otp,
                ErrorMessage = errorMessage
            };
            _otpAction.OnUserInput += HandleUserInput;
            _otpAction.OnCancel += HandleCancel;
            if (!string.IsNullOrEmpty(codeSeed?.Secret))
            {
                // The seed goes to the UI, which takes it by submitting it.
                var seedInformation = new OtpSeedInformationAction(message, codeSeed.Secret, codeSeed.Barcode, codeSeed.OtpAuthUrl);
                seedInformation.OnUserInput += () => _actionCenter.RemoveRequest(seedInformation);
                _actionCenter.RequestNewInput(seedInformation);
            }
            _actionCenter.RequestNewInput(_otpAction);
        }

        /// <summary>
        /// A push or a security key is waited for in the background; a code is sent at once.
        /// </summary>
        private bool SendOtp()
        {
            var seed = _seed;
            OtpValidation validate = (string otp, ref bool canceled) => _controllerLoginApi.ValidateOnBoardingOtp(seed, otp, ref canceled);
            switch (seed)
            {
                case PushOtp _:
                    _otpAction.WaitingPush = true;
                    _actionCenter.RequestNewInput(_otpAction);
                    _otpTask = new PushOtpTask(validate);
                    return false;
                case FIDO2Otp fido2:
                    _otpTask = new FIDO2OtpTask(fido2.Challenge, validate);
                    return false;
                default:
                    var code = _otpAction.Otp;
                    return OnBoarded(() =>
                    {
                        var canceled = false;
                        validate(code, ref canceled);
                    });
            }
        }

        /// <summary>
        /// After a good second factor the sign-in runs again; a wrong one is shown on the MFA
        /// view, and a failed RADIUS challenge starts over.
        /// </summary>
        private bool OnBoarded(System.Action validate)
        {
            try
            {
                validate();
            }
            catch (ErrorMessageException e)
            {
                _otpAction.ErrorMessage = new ErrorMessage(e.Message);
                _otpAction.ExtraErrorMessage = e.ServerMessage;
                _otpAction.WaitingPush = false;
                _otpAction.Authenticating = false;
                _actionCenter.RequestNewInput(_otpAction);
                return false;
            }
            catch (RadiusReinitializeException e)
            {
                LeaveOnBoarding();
                StartOnBoarding(null, new ErrorMessage(e.ServerMessage ?? e.Message));
                return false;
            }

            LeaveOnBoarding();
            return SignIn();
        }

        private void LeaveOnBoarding()
        {
            if (_otpTask != null)
            {
                _otpTask.Canceled = true;
                _otpTask = null;
            }
            _otpAction.OnUserInput -= HandleUserInput;
            _otpAction.OnCancel -= HandleCancel;
            _actionCenter.RemoveRequest(_otpAction);
            _otpAction = null;
        }

        private void HandleUserInput()
        {
            if ((_otpAction ?? _loginAction).GoToSetup)
            {
                Dispose();
                return;
            }

            _submitted = true;
        }

        private void HandleCancel()
        {
            _canceled = true;
            var otpTask = _otpTask;
            if (otpTask != null)
            {
                otpTask.Canceled = true;
            }
        }
    }
}
