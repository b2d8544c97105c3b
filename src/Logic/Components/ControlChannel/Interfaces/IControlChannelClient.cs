/*
 * Declares a gateway control channel. Login and token updates start without waiting and return
 * request handlers to poll, the connection state can be read, and app updates arrive through
 * OnAppUpdate.
 */
using System;
using Shared.Client.Logic.Components.ControlChannel.Contracts;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Components.ControlChannel.Interfaces
{
    public delegate void AppUpdateDelegate(AppsContract apps);

    /// <summary>
    /// The control channel to one gateway.
    /// </summary>
    public interface IControlChannelClient : IDisposable
    {
        event AppUpdateDelegate OnAppUpdate;
        Connection Connection { get; }
        IControlChannelRequestHandler<bool> BeginLogin(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken);
        IControlChannelRequestHandler<bool> BeginUpdateTokens(ClaimsToken claimsToken, UntrustedClaimsToken untrustedClaimsToken, EntitlementToken entitlementToken);
    }
}
