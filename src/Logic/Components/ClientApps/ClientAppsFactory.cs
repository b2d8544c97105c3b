using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.UserAction;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// Makes the app logic of each session, and hands it the UI's launches: one that comes while
    /// signed out waits for the next session, unless the UI cancels it.
    /// </summary>
    public class ClientAppsFactory
    {
        private readonly ActionCenter _actionCenter;
        private ClientAppLogic _current;
        private string _waitingUrl;

        public ClientAppsFactory(ActionCenter actionCenter)
        {
            _actionCenter = actionCenter;
            _actionCenter.OnAppTriggered += Triggered;
            _actionCenter.OnAppCanceled += () => _waitingUrl = null;
        }

        public ClientAppLogic Create(SitesLogic sitesLogic, UserActionLifeCycleLogic userActionLifeCycleLogic)
        {
            _current = new ClientAppLogic(sitesLogic, _actionCenter, _waitingUrl);
            _waitingUrl = null;
            return _current;
        }

        private void Triggered(string id)
        {
            var current = _current;
            if (current == null || current.Disposed)
            {
                _waitingUrl = id;
                return;
            }
            current.Trigger(id);
        }
    }
}
