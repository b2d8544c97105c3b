using System;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App;
using Shared.Service.Configurator;
using Shared.Service.Interfaces;

namespace Shared.Service.Headless
{
    /// <summary>
    /// Serves the connections of the headless service.
    /// </summary>
    public class HeadlessConnectionFactory : IConnectionFactory
    {
        private readonly ConfigureParser _configureParser;
        private readonly ServiceUiHandler _uiHandler;

        public HeadlessConnectionFactory(ConfigureParser configureParser, ServiceUiHandler uiHandler)
        {
            _configureParser = configureParser;
            _uiHandler = uiHandler;
        }

        public IDisposable CreateLiveApp(ITextMessageCommunication communication)
        {
            throw new NotImplementedException();
        }
    }
}
