using System;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;

namespace Shared.Client.App {
    /// <summary>
    /// Answers the prompts of the headless service from its configuration.
    /// </summary>
    public class ServiceUiHandler : IDisposable {
        private readonly ActionCenter _actionCenter;
        private readonly IConfiguratorManager _configuratorManager;
        private readonly IPlatformTools _platformTools;

        public ServiceUiHandler(ActionCenter actionCenter, IConfiguratorManager configuratorManager, IPlatformTools platformTools) {
            _actionCenter = actionCenter;
            _configuratorManager = configuratorManager;
            _platformTools = platformTools;
        }

        public void Dispose() {
            throw new NotImplementedException();
        }
    }
}
