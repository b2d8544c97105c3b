using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.UserAction;

namespace Shared.Client.Logic.Components.ClientApps
{
    public class ClientAppsFactory
    {
        public ClientAppLogic Create(SitesLogic sitesLogic, UserActionLifeCycleLogic userActionLifeCycleLogic)
        {
            return new ClientAppLogic();
        }
    }
}
