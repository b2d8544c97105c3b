/*
 * Shares one VPN device among the driver logics it builds, each built with its own site status
 * provider.
 */
using Shared.Client.Logic.Provider;
using Shared.Proxy;

namespace Shared.Client.Logic.Components.VpnDriver
{
    public class VpnDriverLogicFactory
    {
        private readonly ProxyVpnDevice _device;

        public VpnDriverLogicFactory(ProxyVpnDevice device)
        {
            _device = device;
        }

        public VpnDriverLogic Create(SiteStatusProvider siteStatusProvider)
        {
            return new VpnDriverLogic(_device, siteStatusProvider);
        }
    }
}
