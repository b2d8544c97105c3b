/*
 * Runs the business logic as a system service behind a headless listener. The constructor builds a
 * ServiceUiHandler and a ServiceListener. The listener's HeadlessConnectionFactory parses
 * configuration against the setup found in the action center's settings. StartService starts the
 * listener before the logic thread and can block until the logic ends. Stopping disposes the UI
 * handler, asks the logic to shut down and joins its thread, while Dispose also disposes the
 * listener.
 */
using System;
using Shared.Service;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.Ui;
using Shared.Debug;
using Shared.Service.Configurator;
using Shared.Service.Headless;
using Shared.Service.Interfaces;

namespace Shared.Client.App {
    public class ServiceApp : ApplicationContext, ISystemService {
        private readonly ServiceListener _serviceListener;
        private readonly ServiceUiHandler _serviceUiHandler;

        public ServiceApp(ActionCenter actionCenter, IServiceServerCommunicationFactory communicationServerFactory, IConfiguratorManager configurationManager, IPlatformTools platformTools, LogicFactory logicFactory) :
            base(logicFactory, false, false) {
                // Unlike App, the business logic here is created with waitForReady set to false.
                _serviceUiHandler = new ServiceUiHandler(actionCenter, configurationManager, platformTools);
            _serviceListener = new ServiceListener(communicationServerFactory, new HeadlessConnectionFactory(new ConfigureParser(configurationManager, actionCenter.AppSettings.Setup), _serviceUiHandler));
        }

        public void Stopping() {
            _serviceUiHandler.Dispose();
            ShutdownBusinessLogic();
            WaitForBusinessLogicThread();
        }

        public override void Dispose() {
            _serviceListener.Dispose();
            
            base.Dispose();
        }

        public void StartService(bool blocking = false) {
            // Catch exceptions from threads running in the background
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => {
                var ex = (Exception) args.ExceptionObject;
                Log.Fatal($"[App: Unhandled exception '{ex}']");
            };
            _serviceListener.Start();
            StartBusinessLogic();
            if (blocking) {
                // Without blocking, the call returns as soon as the logic thread has started.
                WaitForBusinessLogicThread();
            }
        }
    }
}
