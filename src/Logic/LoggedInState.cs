/*
 * Reports the signed-in connection status. Each Process call drives the sub-logics, asks which
 * sites are connected and derives a status from that. BusinessLogic is told to refresh only when
 * the status actually changes. The connecting window is counted from the first Process call.
 */
using Shared.Base.Types;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.Logic
{
    /// <summary>
    /// Signed in: runs the sub-logics. The status is Connecting until every site is connected or
    /// the connecting time has passed; then it tells how many sites are connected.
    /// </summary>
    public class LoggedInState : InternalState
    {
        private readonly int _connectingStatusTimeout;
        private Time _start;
        private ConnectionStatus _connectionStatus = ConnectionStatus.Connecting;

        public LoggedInState(BusinessLogic logic, int connectingStatusTimeout) : base(logic)
        {
            _connectingStatusTimeout = connectingStatusTimeout;
        }

        public override ConnectionStatus ConnectionStatus => _connectionStatus;

        public override void Process(Time currentTime)
        {
            // The window starts at the first tick, not at construction, and _start is never reset
            // afterwards.
            _start ??= currentTime;
            Logic.ProcessSubLogic(currentTime);

            var connectedSites = Logic.GetConnectedSites();
            // Example with a timeout of 10 and a start at 100 s: at 105 s with some sites up the
            // status stays Connecting, and at 110 s it becomes PartiallyConnected. All wins at any
            // time.
            var status = connectedSites == BusinessLogic.ConnectedSitesStatus.All ? ConnectionStatus.Connected
                : currentTime.Seconds - _start.Seconds < _connectingStatusTimeout ? ConnectionStatus.Connecting
                : connectedSites == BusinessLogic.ConnectedSitesStatus.Partially ? ConnectionStatus.PartiallyConnected
                : ConnectionStatus.NoneConnected;
            if (status != _connectionStatus)
            {
                _connectionStatus = status;
                Logic.RefreshConnectionStatus();
            }
        }

        protected override bool Allows(IInternalState newState)
        {
            return newState is DisconnectingState;
        }
    }
}
