using System;
using System.Collections.Generic;
using Shared.Openssl;
using Shared.Vpn;

namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// Converts between the site configuration and the tunnel's deployment and status.
    /// </summary>
    public static class SiteConfigToDeploy
    {
        public static Dictionary<string, SiteStatus> ConvertToSiteStatus(string site, string gatewayId, string gatewayHost, string gatewayIp,
            VpnSiteStatus status, SslErrorCode error, int protocolVersion)
        {
            throw new NotImplementedException();
        }
    }
}
