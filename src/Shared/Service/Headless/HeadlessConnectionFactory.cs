using System;
using System.IO;
using System.Threading.Tasks;
using Shared.Base.Stream.Interfaces;
using Shared.Client.App;
using Shared.Communication.JsonRpc;
using Shared.Service.Configurator;
using Shared.Service.Interfaces;

namespace Shared.Service.Headless
{
    /// <summary>
    /// Serves the connections of the headless service: each is a configuration client whose
    /// requests the ConfigureParser answers, and which is sent the service's reports as the
    /// request "serviceMessage" with "message". Returns when the client goes away.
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
            using (var worker = new JsonRpcWorker(communication, true))
            {
                Action<string> report = message => Task.Run(() =>
                {
                    try
                    {
                        worker.RequestWithObject<object>("serviceMessage", new { message });
                    }
                    catch (IOException)
                    {
                    }
                });
                _uiHandler.OnReport += report;
                worker.UpgradeService(_configureParser);
                worker.WaitForDisconnect();
                _uiHandler.OnReport -= report;
            }
            return null;
        }
    }
}
