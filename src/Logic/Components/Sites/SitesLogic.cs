using System;
using System.Collections.Generic;
using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Sites
{
    /// <summary>
    /// Keeps one gateway logic per connected gateway and reports the sites to the UI.
    /// </summary>
    public class SitesLogic
    {
        public LogicStatus Status => throw new NotImplementedException();

        public void SynchronizeSites(Types.Sites sites, Time currentTime)
        {
            throw new NotImplementedException();
        }

        public List<Vpn.Site> GetSites(bool vpnConnected)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
