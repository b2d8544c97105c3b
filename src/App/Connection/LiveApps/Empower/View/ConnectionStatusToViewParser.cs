/*
 * Maps a connection status to the view the UI should show, with one view per status and the idle
 * state resolved through the setup object.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Profile;

namespace Shared.Client.App.Connection.LiveApps.Empower.View
{
    public static class ConnectionStatusToViewParser
    {
        public static ModelViewType Parse(ConnectionStatus connectionStatus, Setup setup, IViewAction viewAction)
        {
            switch (connectionStatus)
            {
                case ConnectionStatus.Idle:
                    // Idle is the only status that depends on setup: while Created is false the
                    // user gets the Setup view, and once it is true the same status yields Login.
                    if (!setup.Created)
                    {
                        return ModelViewType.Setup;
                    }

                    return ModelViewType.Login;
                case ConnectionStatus.Connecting:
                    return ModelViewType.Connecting;
                case ConnectionStatus.Connected:
                    return ModelViewType.Connected;
                case ConnectionStatus.PartiallyConnected:
                    return ModelViewType.PartiallyConnected;
                case ConnectionStatus.NoneConnected:
                    return ModelViewType.NoneConnected;
                case ConnectionStatus.Disconnecting:
                    return ModelViewType.Disconnecting;
                // Any status without its own case falls back to the Login view.
                default:
                    return ModelViewType.Login;
            }
        }
    }
}
