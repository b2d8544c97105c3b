/*
 * Drives GatewayLogic against one in-memory object that acts as control channel factory, control
 * channel client and untrusted claims token consumer. Each test queues answers, calls Run, which
 * moves a fake clock forward in 61-second steps so any backoff has passed, and then checks which
 * requests were sent, the logic's status and the token validities. The TokenProvider is shared
 * with the logic, so tests change its claims token or validity between runs to make the logic log
 * in, update tokens or keep waiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Shared.Base.Types;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.ControlChannel;
using Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Gateway;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Provider;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Tokens;
using Shared.Communication.JsonRpc;
using Xunit;

namespace Security.Tests
{
    public class GatewayLogicTests
    {
        /// <summary>
        /// A gateway whose answers to login and update-tokens the test chooses.
        /// </summary>
        private class Gateway : IControlChannelFactory, IControlChannelClient, IUntrustedClaimsTokenConsumer
        {
            /// <summary>
            /// Each login or update-tokens request takes the next function from the queue. A
            /// returned value becomes a completed result, and a thrown exception becomes a failed
            /// request. An empty queue makes Dequeue throw InvalidOperationException, which also
            /// becomes a failed request.
            /// </summary>
            public readonly Queue<Func<bool>> Answers = new Queue<Func<bool>>();
            public readonly List<string> Requests = new List<string>();
            /// <summary>
            /// Tests set this to Disconnected to simulate a lost channel. Opening a channel sets it
            /// back to Connected.
            /// </summary>
            public Connection State = Connection.Connected;
            /// <summary>
            /// Counts how many times a channel was opened. A reconnect test expects 2: the first
            /// open and the one after the loss.
            /// </summary>
            public int Opened;

            public Uri ControlChannelUrl => new Uri("https://gw.example/");
            public Connection Connection => State;
            public UntrustedClaimsToken UntrustedClaimsToken => null;
            public event AppUpdateDelegate OnAppUpdate;
            public event UntrustedClaimsTokenUpdated OnUntrustedClaimsTokenUpdated;

            /// <summary>
            /// The gateway returns itself, so every channel shares the same answer queue and
            /// request log.
            /// </summary>
            public IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic)
            {
                Opened++;
                State = Connection.Connected;
                return this;
            }

            public IControlChannelRequestHandler<bool> BeginLogin(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
            {
                Requests.Add("login");
                return Answer();
            }

            public IControlChannelRequestHandler<bool> BeginUpdateTokens(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken)
            {
                Requests.Add("update-tokens");
                return Answer();
            }

            private IControlChannelRequestHandler<bool> Answer()
            {
                try
                {
                    // The queued function is called at once, and its value is wrapped in an
                    // already completed task.
                    return new ControlChannelRequestHandler<bool>(Task.FromResult(Answers.Dequeue()()));
                }
                catch (Exception e)
                {
                    // Turning the exception into a faulted task means the logic sees a failed
                    // request instead of an exception thrown from BeginLogin.
                    return new ControlChannelRequestHandler<bool>(Task.FromException<bool>(e));
                }
            }

            public void CleanUp()
            {
            }

            public void Dispose()
            {
            }
        }

        private readonly Gateway _gateway = new Gateway();
        private readonly TokenProvider _tokens = new TokenProvider();
        private readonly GatewayLogic _logic;
        private double _seconds;

        public GatewayLogicTests()
        {
            // The claims token has jti c1. The single entitlement token names Site A, the same
            // site the logic is built for.
            _tokens.ClaimsToken = new ClaimsToken(Jwt.Create(new { jti = "c1", dn = "CN=d,CN=alice,OU=local" }));
            _tokens.AuthorizationData = new AuthorizationData { Tokens = new List<EntitlementToken> { new EntitlementToken(Jwt.Create(new { jti = "e1", site = new { name = "Site A" } })) } };
            // The same gateway object is passed twice, once as the channel factory and once as the
            // consumer of untrusted claims tokens.
            _logic = new GatewayLogic("Site A", "gw-a", _gateway, _tokens, _gateway, new ClientAppSource(), new Timeout());
        }

        /// <summary>
        /// Runs the logic until its pending request is answered, moving time on past any backoff.
        /// </summary>
        private void Run(int ticks = 3)
        {
            for (var i = 0; i < ticks; i++)
            {
                // Each step adds 61 seconds, so three steps take the clock from 0 to 183 seconds.
                // Run(6) gives the longer reconnect case enough steps.
                _seconds += 61;
                _logic.Process(new Time(_seconds));
            }
        }

        [Fact]
        public void LoginOnceThenUpdateTokensWhenANewTokenArrives()
        {
            _gateway.Answers.Enqueue(() => true);
            Run();
            Assert.Equal(new[] { "login" }, _gateway.Requests);
            // One queued answer gives exactly one login, after which the logic is Idle.
            Assert.Equal(LogicStatus.Idle, _logic.Status);

            _gateway.Answers.Enqueue(() => true);
            // A claims token with a new jti makes the logic send update-tokens instead of a second
            // login.
            _tokens.ClaimsToken = new ClaimsToken(Jwt.Create(new { jti = "c2", dn = "CN=d,CN=alice,OU=local" }));
            Run();
            Assert.Equal(new[] { "login", "update-tokens" }, _gateway.Requests);
        }

        [Fact]
        public void WithoutAClaimsTokenTheLoginWaitsForOne()
        {
            _tokens.ClaimsToken = null;
            // The validity is Valid but there is no token, so nothing is sent until a claims token
            // is set.
            _tokens.ClaimsTokenValidity = TokenValidity.Valid;
            Run();
            Assert.Empty(_gateway.Requests);

            _gateway.Answers.Enqueue(() => true);
            _tokens.ClaimsToken = new ClaimsToken(Jwt.Create(new { jti = "c2", dn = "CN=d,CN=alice,OU=local" }));
            Run();
            Assert.Equal(new[] { "login" }, _gateway.Requests);
        }

        [Fact]
        public void RejectedClaimsTokenExpiresBothTokensAndWaitsForANewClaimsToken()
        {
            // The NewClaimsTokenRequired error code makes the logic expire both the claims and the
            // entitlement tokens and stay Working.
            _gateway.Answers.Enqueue(() => throw new JsonRpcErrorException(ControlChannelRequestHandler<bool>.NewClaimsTokenRequired, "no"));
            Run();
            Assert.Equal(TokenValidity.Expired, _tokens.ClaimsTokenValidity);
            Assert.Equal(TokenValidity.Expired, _tokens.EntitlementTokensValidity);
            Assert.Equal(LogicStatus.Working, _logic.Status);

            _gateway.Answers.Enqueue(() => true);
            _tokens.ClaimsToken = new ClaimsToken(Jwt.Create(new { jti = "c2", dn = "CN=d,CN=alice,OU=local" }));
            // Both a new claims token and valid entitlements are set before the logic sends its
            // second login.
            _tokens.EntitlementTokensValidity = TokenValidity.Valid;
            Run();
            Assert.Equal(new[] { "login", "login" }, _gateway.Requests);
        }

        [Fact]
        public void ClaimsTokenNeedingRefreshAsksForItWithoutExpiringEntitlements()
        {
            // The ClaimsTokenNeedsRefresh code marks only the claims token as NeedsRefresh and
            // leaves the entitlements Valid.
            _gateway.Answers.Enqueue(() => throw new JsonRpcErrorException(ControlChannelRequestHandler<bool>.ClaimsTokenNeedsRefresh, "old"));
            Run();

            Assert.Equal(TokenValidity.NeedsRefresh, _tokens.ClaimsTokenValidity);
            Assert.Equal(TokenValidity.Valid, _tokens.EntitlementTokensValidity);
        }

        [Fact]
        public void LostChannelIsOpenedAgainAndAFailedLoginIsTriedAgain()
        {
            _gateway.Answers.Enqueue(() => true);
            Run();
            _gateway.State = Connection.Disconnected;
            // After the channel is lost, the logic opens it again. The first login then fails with
            // an IOException and the next one succeeds, giving three logins in all and an Idle
            // status.
            _gateway.Answers.Enqueue(() => throw new IOException("gone"));
            _gateway.Answers.Enqueue(() => true);
            Run(6);

            Assert.Equal(2, _gateway.Opened);
            Assert.Equal(new[] { "login", "login", "login" }, _gateway.Requests);
            Assert.Equal(LogicStatus.Idle, _logic.Status);
        }
    }
}
