using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Sites;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic.Components.ClientApps
{
    /// <summary>
    /// Collects the apps of the connected gateways and of the entitlements into the shortcuts the
    /// UI shows, and launches them. A URL given before sign-in is launched once signed in.
    /// </summary>
    public class ClientAppLogic
    {
        private readonly SitesLogic _sitesLogic;
        private readonly ActionCenter _actionCenter;
        private List<AppShortcut> _entitlementApps = new List<AppShortcut>();
        private List<AppShortcut> _shortcuts = new List<AppShortcut>();
        private string _waitingUrl;

        public bool Disposed { get; private set; }

        public ClientAppLogic(SitesLogic sitesLogic, ActionCenter actionCenter, string waitingUrl)
        {
            _sitesLogic = sitesLogic;
            _actionCenter = actionCenter;
            _waitingUrl = waitingUrl;
        }

        /// <summary>
        /// An entitlement with a URL is an app.
        /// </summary>
        public void ParseEntitlementToken(List<SiteEntitlements> siteEntitlements)
        {
            _entitlementApps = siteEntitlements
                .SelectMany(site => site.Entitlements.Select(entitlement => new AppShortcut { Id = $"{site.Name}/{entitlement.Name}", Name = entitlement.Name, Url = entitlement.Url }))
                .Where(app => !string.IsNullOrEmpty(app.Url))
                .ToList();
        }

        public void Process()
        {
            if (_waitingUrl != null)
            {
                Trigger(_waitingUrl);
                _waitingUrl = null;
            }

            var shortcuts = _entitlementApps.Concat(_sitesLogic.ClientAppSources.SelectMany(source => source.ClientApps ?? new List<AppShortcut>())).ToList();
            if (shortcuts.Select(Key).SequenceEqual(_shortcuts.Select(Key)))
            {
                return;
            }

            _shortcuts = shortcuts;
            _actionCenter.AppShortcutStore.Set(shortcuts);
            // Assigning the store tells the UI.
            _actionCenter.AppShortcutStore = _actionCenter.AppShortcutStore;
        }

        /// <summary>
        /// Launches the shortcut with this id; a URL that is no shortcut's id is launched as it is.
        /// </summary>
        public void Trigger(string id)
        {
            var shortcut = _shortcuts.Find(candidate => candidate.Id == id);
            _actionCenter.Launch(shortcut?.Url ?? id, shortcut?.Name ?? id);
        }

        public void Dispose()
        {
            Disposed = true;
        }

        private static string Key(AppShortcut shortcut)
        {
            return $"{shortcut.Id}|{shortcut.Name}|{shortcut.Url}";
        }
    }
}
