using System;
using System.Threading.Tasks;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App.Connection.LiveApps.Empower;
using Shared.Client.Logic.Components.Ui.Interfaces;

namespace Shared.Client.App.Connection.LiveAppCreation {
    /// <summary>
    /// Waits for the UI's "ready" request on a new connection and builds the live app for it.
    /// </summary>
    public class LiveAppCreationCommunication {
        private readonly IActionCenterConsumer _actionCenter;
        private readonly ITextMessageCommunication _communication;
        private readonly bool _isMainConnection;

        public LiveAppCreationCommunication(IActionCenterConsumer actionCenter, ITextMessageCommunication communication, bool isMainConnection) {
            _actionCenter = actionCenter;
            _communication = communication;
            _isMainConnection = isMainConnection;
        }

        public Task<EmpowerLiveApp> CreateReadyTask() {
            throw new NotImplementedException();
        }
    }
}
