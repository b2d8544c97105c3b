using Shared.Client.App;
using Shared.Service.Configurator;

namespace Shared.Service.Headless
{
    /// <summary>
    /// Serves the connections of the headless service.
    /// </summary>
    public class HeadlessConnectionFactory
    {
        private readonly ConfigureParser _configureParser;
        private readonly ServiceUiHandler _uiHandler;

        public HeadlessConnectionFactory(ConfigureParser configureParser, ServiceUiHandler uiHandler)
        {
            _configureParser = configureParser;
            _uiHandler = uiHandler;
        }
    }
}
