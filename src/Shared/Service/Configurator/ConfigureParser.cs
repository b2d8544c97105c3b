using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Profile;

namespace Shared.Service.Configurator
{
    /// <summary>
    /// Applies the commands of a configuration client to the setup of the headless service.
    /// </summary>
    public class ConfigureParser
    {
        private readonly IConfiguratorManager _configuratorManager;
        private readonly Setup _setup;

        public ConfigureParser(IConfiguratorManager configuratorManager, Setup setup)
        {
            _configuratorManager = configuratorManager;
            _setup = setup;
        }
    }
}
