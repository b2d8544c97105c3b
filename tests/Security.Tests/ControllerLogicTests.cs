using System;
using System.Collections.Generic;
using System.IO;
using Shared.Base.Types;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Platform;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Login;
using Shared.Client.Logic.Components.Ui;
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
        private const string ClaimsTokenPath = "/api/claims-token";
        private const string AuthorizePath = "/api/authorize";

        private class NoShortcuts : IShortcutHandler
        {
            public bool HandleUrl(string url)
            {
                return false;
            }
        }

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid());
        private readonly ControllerStandIn _controller;
        private readonly TokenProvider _tokenProvider = new TokenProvider();
        private readonly ControllerLogic _logic;
        private readonly List<string> _logouts = new List<string>();
        // Each pass runs well after the longest backoff (60 s) of the one before.
        private double _seconds;

        public ControllerLogicTests()
        {
            _controller = new ControllerStandIn(RunningClient.FreePort(), _folder);

            var secureStorage = new SecureStorage(_folder);
            var systemInformation = new SystemInformationProvider(_folder);
            var actionCenter = new ActionCenter(new NoShortcuts(), ClientType.Desktop);
            var certificateProvider = new Shared.Client.Logic.Provider.CertificateProvider(secureStorage, _tokenProvider);
            var untrustedClaimsHandler = new UntrustedClaimsHandler(systemInformation, actionCenter.ClientType);
            var controllerApi = new ControllerApi(secureStorage, certificateProvider, _tokenProvider, untrustedClaimsHandler, 30);
            var loginApi = new ControllerLoginApi(controllerApi, certificateProvider, secureStorage, _tokenProvider);

            var link = _controller.ProfileLink("local");
            var config = UrlFormatter.ParseUrlConfig(link);
            var controllerUrl = new ControllerUrl(UrlFormatter.NormalizedControllerUrl(link, out _), config.Spa);
            // As LoginLogic signs in: clean up first, then initialize and log in.
            loginApi.CleanUp();
            loginApi.InitializeController(controllerUrl, config.CaFingerprint, config.IdentityProviderName, out var provider, out _);
            var credentials = ((CredentialProvider) provider).Credentials;
            credentials.Username = "alice";
            credentials.Password = "alice-password";
            loginApi.Login(new LoginData { ControllerUrl = controllerUrl, IdentityProvider = provider, DeviceInfo = systemInformation.DeviceInfo },
                           new AuthenticationDisplayMessages("Sign-in failed."));

            _logic = new ControllerLogic(false, controllerUrl, provider, controllerApi, systemInformation.DeviceInfo, actionCenter,
                                         new ProviderHandlerFactory(), _tokenProvider, certificateProvider);
            _logic.OnLogout += (removeCredentials, message) => _logouts.Add(message.Message);
            // The first pass looks for a next CA certificate; afterwards the logic is at rest.
            Pass();
        }

        public void Dispose()
        {
            _controller.Dispose();
            Directory.Delete(_folder, true);
        }

        private void Pass()
        {
            _seconds += 100;
            _logic.Process(new Time(_seconds));
        }

        [Fact]
        public void RejectedEntitlementRequestUpdatesTheClaimsTokenInTheNextPass()
        {
            var signIns = _controller.Requests(ClaimsTokenPath);
            var oldClaimsToken = _tokenProvider.ClaimsToken;
            _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
            _controller.FailNext(AuthorizePath, 401);

            Pass();
            Assert.Equal(TokenValidity.Expired, _tokenProvider.ClaimsTokenValidity);
            Assert.Equal(signIns, _controller.Requests(ClaimsTokenPath));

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
                Assert.Equal(signIns + failure, _controller.Requests(ClaimsTokenPath));
            }
            Assert.Empty(_logouts);

            Pass();
            Assert.Equal(new List<string> { DisplayMessages.ControllerConnectionError }, _logouts);
        }

        [Fact]
        public void PreconditionFailedDuringRenewalLogsOutForOnBoarding()
        {
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
            _controller.FailNext(ClaimsTokenPath, 412);

            Pass();

            Assert.Equal(new List<string> { DisplayMessages.OnBoardingRequired }, _logouts);
        }

        [Fact]
        public void NotAcceptableIsAnIncompatibleApiVersion()
        {
            _tokenProvider.ClaimsTokenValidity = TokenValidity.Expired;
            _controller.FailNext(ClaimsTokenPath, 406);
            Assert.Throws<ApiVersionIncompatibleException>(() => Pass());

            Pass();
            Assert.Equal(TokenValidity.Valid, _tokenProvider.ClaimsTokenValidity);
            _tokenProvider.EntitlementTokensValidity = TokenValidity.Expired;
            _controller.FailNext(AuthorizePath, 406);
            Assert.Throws<ApiVersionIncompatibleException>(() => Pass());
            Assert.Empty(_logouts);
        }
    }
}
