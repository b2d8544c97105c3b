/*
 * Contract for making an IGatewayLogic for one named gateway of a named site.
 */
using Shared.Client.Logic.Components.ClientApps;

namespace Shared.Client.Logic.Components.Gateway.Interfaces
{
    public interface IGatewayLogicFactory
    {
        IGatewayLogic CreateGatewayLogic(string siteName, string gatewayName, ClientAppSource clientAppSource);
    }
}
