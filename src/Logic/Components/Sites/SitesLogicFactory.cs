using System;
using Shared.Client.Logic.Components.UserAction;
using Shared.Client.Logic.Provider;

namespace Shared.Client.Logic.Components.Sites
{
    public class SitesLogicFactory
    {
        public SitesLogic Create(SiteStatusProvider siteStatusProvider, UserActionLifeCycleLogic userActionLifeCycleLogic)
        {
            throw new NotImplementedException();
        }
    }
}
