/*
 * Bundles what the UI renders: the current view together with session details, user actions,
 * sites, app shortcuts and site entitlements. AppSettings is fixed by the constructor. Every other
 * member is assigned afterwards and is null until then.
 */
using System.Collections.Generic;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.App.Connection.LiveApps.Empower.Types {
    /// <summary>
    /// The whole model the UI shows, sent when a UI becomes ready.
    /// </summary>
    public class ModelData {
        public AppSettings AppSettings { get; }
        public ModelViewType View { get; set; }
        public SessionDetailsContract SessionDetails { get; set; }
        public List<IUserAction> UserActions { get; set; }
        public List<Vpn.Site> Sites { get; set; }
        public List<AppShortcut> AppShortcuts { get; set; }
        public List<SiteEntitlements> SiteEntitlements { get; set; }

        public ModelData(AppSettings appSettings) {
            AppSettings = appSettings;
        }
    }
}
