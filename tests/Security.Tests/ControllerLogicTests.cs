using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Shared.Base.Types;
using Shared.Client.App;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Platform;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.IdentityProviders.Handler;
using Shared.Client.Logic.Provider;
using Shared.Client.Resources;
using Shared.Client.Tokens;
using Shared.Client.Url;
using StandIns;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The retry and logout branches of ControllerLogic, driven pass by pass against the stand-in
    /// controller, with the classes wired as LogicFactory wires them.
    /// </summary>
    public class ControllerLogicTests : IDisposable
    {
        /// <summary>
        /// These are the request paths whose counts and forced failures the tests check, one for
        /// claims tokens and one for authorization.
        /// </summary>
        private const string ClaimsTokenPath = "/api/claims-token";
        private const string AuthorizePath = "/api/authorize";

        /// <summary>
        /// Opens nothing, and remembers what it was asked to open.
        /// </summary>
        private class Shortcuts : IShortcutHandler
        {
            public readonly List<string> Opened = new List<string>();

            /// <summary>
            /// Returns true so that callers treat the URL as opened.
            /// </summary>
            public bool HandleUrl(string url)
            {
                Opened.Add(url);
                return true;
            }
        }

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
        private readonly ControllerStandIn _controller;
        private readonly TokenProvider _tokenProvider = new TokenProvider();
        /// <summary>
        /// The center gets its own Shortcuts instance; the tests inspect _shortcuts, which goes to
        /// ProviderHandlerFactory.
        /// </summary>
        private readonly ActionCenter _actionCenter = new ActionCenter(new Shortcuts(), ClientType.Desktop) { AppSettings = new AppSettings(null) };
        private readonly Shortcuts _shortcuts = new Shortcuts();
        private readonly SystemInformationProvider _systemInformation;
        private readonly Shared.Client.Logic.Provider.CertificateProvider _certificateProvider;
        private readonly ControllerApi _controllerApi;
        private readonly ControllerLoginApi _loginApi;
        private readonly ControllerLogic _logic;
        private readonly List<string> _logouts = new List<string>();
        // Each pass runs well after the longest backoff (60 s) of the one before.
        private double _seconds;

        public ControllerLogicTests()
        {
            _controller = new ControllerStandIn(RunningClient.FreePort(), _folder);

            var secureStorage = new SecureStorage(_folder);
            _systemInformation = new SystemInformationProvider(_folder);
            _certificateProvider = new Shared.Client.Logic.Provider.CertificateProvider(secureStorage, _tokenProvider);
            // The claims handler takes the client type from the action center, so the two agree.
            var untrustedClaimsHandler = new UntrustedClaimsHandler(_systemInformation, new OnDemandClaimProvider(), new SettingsManager(_folder), _actionCenter.ClientType);
            _controllerApi = new ControllerApi(secureStorage, _certificateProvider, _tokenProvider, untrustedClaimsHandler, 30);
            _loginApi = new ControllerLoginApi(_controllerApi, _certificateProvider, secureStorage, _tokenProvider);
            // The prepare step casts to CredentialProvider, so it fits only the local provider.
            _logic = SignedIn("local", provider =>
            {
                var credentials = ((CredentialProvider) provider).Credentials;
                credentials.Username = "alice";
                credentials.Password = "alice-password";
            });
        }

        /// <summary>
        /// Signs in as LoginLogic does (clean up, initialize, log in) and returns the controller
        /// logic of the session, after its first pass, which looks for a next CA certificate.
        /// </summary>
        private ControllerLogic SignedIn(string identityProvider, Action<IdentityProvider> prepare)
        {
            var link = _controller.ProfileLink(identityProvider);
            // The profile link is parsed twice: once for its settings (CA fingerprint, identity
            // provider name, Spa) and once for the normalized controller URL.
            var config = UrlFormatter.ParseUrlConfig(link);
            var controllerUrl = new ControllerUrl(UrlFormatter.NormalizedControllerUrl(link, out _), config.Spa);
            _loginApi.CleanUp();
            _loginApi.InitializeController(controllerUrl, config.CaFingerprint, config.IdentityProviderName, out var provider, out _);
            // prepare runs after InitializeController, which creates the provider, and before
            // Login, which signs in with what prepare has set.
            prepare(provider);
            _loginApi.Login(new LoginData { ControllerUrl = controllerUrl, IdentityProvider = provider, DeviceInfo = _systemInformation.DeviceInfo },
                            new AuthenticationDisplayMessages("Sign-in failed."));

            var logic = new ControllerLogic(false, controllerUrl, provider, _controllerApi, _systemInformation.DeviceInfo, _actionCenter,
                                            new ProviderHandlerFactory(_shortcuts), _tokenProvider, _certificateProvider);
            // Only the message is kept, so tests compare which logouts happened and why, not
            // whether credentials were removed.
            logic.OnLogout += (removeCredentials, message) => _logouts.Add(message.Message);
            // The first pass belongs to the sign-in, so every test counts its own passes from
            // after it.
            _seconds += 100;
            logic.Process(new Time(_seconds));
            return logic;
        }

        public void Dispose()
        {
            _controller.Dispose();
            Directory.Delete(_folder, true);
        }

        private void Pass(ControllerLogic logic = null)
        {
            _seconds += 100;
            (logic ?? _logic).Process(new Time(_seconds));
        }

        private T Prompt<T>() where T : class
        {
            // SingleOrDefault gives null when no prompt of that type is pending and throws when
            // two are pending.
            return _actionCenter.GetPendingConsumerActions().OfType<T>().SingleOrDefault();
        }

        [Fact]
        public void RejectedEntitlementRequestUpdatesTheClaimsTokenInTheNextPass()
        {
            var signIns = _controller.Requests(ClaimsTokenPath);
            var oldClaimsToken = _tokenProvider.ClaimsToken;
            _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
            _controller.FailNext(AuthorizePath, 401);

            Pass();
            // That pass only marks the claims token expired; the unchanged request count shows
            // that no new claims token has been fetched yet.
            Assert.Equal(TokenValidity.Expired, _tokenProvider.ClaimsTokenValidity);
            Assert.Equal(signIns, _controller.Requests(ClaimsTokenPath));

            // The next pass fetches one new claims token, with a new token id but the same
            // distinguished name, and the entitlements with it; the test expects two tokens in the
            // authorization data and no logout.
            Pass();
            Assert.Equal(TokenValidity.Valid, _tokenProvider.ClaimsTokenValidity);
            Assert.Equal(TokenValidity.Valid, _tokenProvider.EntitlementTokensValidity);
            Assert.Equal(signIns + 1, _controller.Requests(ClaimsTokenPath));
            Assert.NotEqual(oldClaimsToken.Info.TokenId, _tokenProvider.ClaimsToken.Info.TokenId);
            Assert.Equal(oldClaimsToken.Info.DistinguishedName, _tokenProvider.ClaimsToken.Info.DistinguishedName);
            Assert.Equal(2, _tokenProvider.AuthorizationData.Tokens.Count);
            Assert.Empty(_logouts);
        }

        [Fact]
        public void OnlyTheFifthFailedClaimsTokenUpdateInARowLogsOut()
        {
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
            // In the first round four passes fail and the fifth succeeds, so a run of failures
            // that stops short of five ends without a logout and the count starts over.
            _controller.FailNext(ClaimsTokenPath, 500, 4);
            for (var failure = 1; failure <= 4; failure++)
            {
                Pass();
            }
            Pass();
            Assert.Equal(TokenValidity.Valid, _tokenProvider.ClaimsTokenValidity);

            _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
            _controller.FailNext(ClaimsTokenPath, 503, 5);
            var signIns = _controller.Requests(ClaimsTokenPath);
            for (var failure = 1; failure <= 4; failure++)
            {
                Pass();
                // In the second round each pass makes exactly one claims-token request, and four
                // failures in a row still bring no logout.
                Assert.Equal(signIns + failure, _controller.Requests(ClaimsTokenPath));
            }
            Assert.Empty(_logouts);

            // The fifth failure in a row logs out with ControllerConnectionError.
            Pass();
            Assert.Equal(new List<string> { DisplayMessages.ControllerConnectionError }, _logouts);
        }

        [Fact]
        public void PreconditionFailedDuringRenewalLogsOutForOnBoarding()
        {
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
            // A 412 logs out after a single pass, with OnBoardingRequired.
            _controller.FailNext(ClaimsTokenPath, 412);

            Pass();

            Assert.Equal(new List<string> { DisplayMessages.OnBoardingRequired }, _logouts);
        }

        [Fact]
        public void NotAcceptableIsAnIncompatibleApiVersion()
        {
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
            _controller.FailNext(ClaimsTokenPath, 406);
            // A 406 comes out of Process as a thrown ApiVersionIncompatibleException, not as a
            // logout.
            Assert.Throws<ApiVersionIncompatibleException>(() => Pass());

            // The next pass retries and succeeds, so the session stays usable after the exception;
            // the authorize request behaves the same way.
            Pass();
            Assert.Equal(TokenValidity.Valid, _tokenProvider.ClaimsTokenValidity);
            _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
            _controller.FailNext(AuthorizePath, 406);
            Assert.Throws<ApiVersionIncompatibleException>(() => Pass());
            Assert.Empty(_logouts);
        }

        [Fact]
        public void RevokedCredentialsTokenIsUpdatedWithoutTheUserUnlessTheControllerRefuses()
        {
            var signIns = _controller.Requests(ClaimsTokenPath);
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Revoking;
            // A revoking claims token is renewed in one pass, with one request and no prompt to
            // the user.
            Pass();
            Assert.Equal((TokenValidity.Valid, signIns + 1), (_tokenProvider.ClaimsTokenValidity, _controller.Requests(ClaimsTokenPath)));
            Assert.Null(Prompt<RenewCredentialsAction>());

            _tokenProvider.ClaimsTokenValidity = TokenValidity.Revoking;
            // With one renewal refused, the test runs two passes and then expects a
            // RenewCredentialsAction prompt; submitting the password and running one more pass
            // make the token valid again and remove the prompt.
            _controller.RejectRenewals(1);
            Pass();
            Pass();
            var prompt = Prompt<RenewCredentialsAction>();
            prompt.Password = "alice-password";
            prompt.Submit();
            Pass();

            Assert.Equal(TokenValidity.Valid, _tokenProvider.ClaimsTokenValidity);
            Assert.Null(Prompt<RenewCredentialsAction>());
        }

        [Fact]
        public void SamlRenewalAsksTheUserAndWithAutoSamlOpensTheBrowserAtOnce()
        {
            // As at a sign-in, the controller has sent the user to the identity provider once.
            var logic = SignedIn("saml", provider =>
            {
                provider.SeeOther(_controller.Url + "saml/login");
                ((SamlProvider) provider).Token = SamlToken();
            });
            // With AutoSaml on, the renewal opens one URL through _shortcuts at once and still
            // leaves a RenewSamlAction prompt pending.
            _actionCenter.AppSettings.AutoSaml = true;
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Revoking;
            Pass(logic);
            Pass(logic);

            var prompt = Prompt<RenewSamlAction>();
            Assert.NotNull(prompt);
            Assert.Single(_shortcuts.Opened);
            // A fresh token on the prompt, followed by one more pass, makes the claims token valid
            // again.
            prompt.SamlToken = SamlToken();
            prompt.Submit();
            Pass(logic);

            Assert.Equal(TokenValidity.Valid, _tokenProvider.ClaimsTokenValidity);
            Assert.Null(Prompt<RenewSamlAction>());
        }

        /// <summary>
        /// A SAML token, as the identity provider hands it out through the browser.
        /// </summary>
        private string SamlToken()
        {
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, ServerCertificateCustomValidationCallback = (m, c, ch, e) => true }))
            {
                // The callback goes URL-encoded into the query, and .Result blocks until the
                // response arrives.
                var location = http.GetAsync(_controller.Url + "saml/login?callback=" + WebUtility.UrlEncode("http://127.0.0.1/saml")).Result.Headers.Location;
                // The redirect target carries the token as the "token" parameter of its query.
                return System.Web.HttpUtility.ParseQueryString(location.Query)["token"];
            }
        }
    }
}
