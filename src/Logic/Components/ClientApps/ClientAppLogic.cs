using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// Collects the apps of the gateways and entitlements into the shortcuts the UI shows, and
    /// launches them.
    /// </summary>
    public class ClientAppLogic
    {
        public void ParseEntitlementToken(List<SiteEntitlements> siteEntitlements)
        {
        }

        public void Process()
        {
        }

        public void Dispose()
        {
        }
    }
}
