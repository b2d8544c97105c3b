using System;
using Shared.Client.Logic.Provider;

namespace Shared.Client.Logic.Components.VpnDriver
{
    public class VpnDriverLogicFactory
    {
        public VpnDriverLogic Create(SiteStatusProvider siteStatusProvider)
        {
            throw new NotImplementedException();
        }
    }
}
