/*
 * Defines the callback shapes for model changes. Each carries the new value of one part of the
 * model, and SendStateDelegate carries the whole ModelData. EmpowerOutgoingContractLogic's
 * handlers have matching signatures, and each call to them becomes one setModel message to the UI.
 */
using System.Collections.Generic;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower {
    public delegate void AppShortcutsUpdatedDelegate(List<AppShortcut> appShortcuts);

    public delegate void CurrentViewUpdatedDelegate(ModelViewType view);

    public delegate void EntitlementListUpdatedDelegate(List<SiteEntitlements> siteEntitlements);

    public delegate void SendStateDelegate(ModelData data);

    public delegate void SessionDetailsUpdatedDelegate(SessionDetailsContract sessionDetails);

    public delegate void SitesUpdatedDelegate(List<Vpn.Site> sites);

    public delegate void UserActionsUpdatedDelegate(List<IUserAction> userActions);

    public delegate void ViewActionUpdatedDelegate(IViewAction viewAction);
}
