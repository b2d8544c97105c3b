/*
 * Parses the command line, builds the settings, secure storage and logic factory, then runs either
 * the headless service or the desktop app until it ends. Both modes use one WebSocket server port,
 * which also serves as the SAML callback. SAML tokens arriving there are routed to whichever SAML
 * action is waiting.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Shared.Client.App.Configuration;
using Shared.Client.App.Connection;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Platform;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Service;
using Shared.Service;

namespace Shared.Client.App
{
    /// <summary>
    /// Starts the client: --config DIR holds its settings and secrets, --port N (or the "port"
    /// setting) is where the UI connects, --managed-app-config FILE is the JSON of a managed app
    /// configuration. --headless runs it as the service, whose configuration client connects there.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Without --config, the settings live in a "security" folder under the user's
            // application data folder.
            var configFolder = Option(args, "--config") ??
                               Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "security");
            var headless = Array.IndexOf(args, "--headless") >= 0;
            var settingsManager = new SettingsManager(configFolder, headless);
            var managedAppConfig = Option(args, "--managed-app-config");
            if (managedAppConfig != null)
            {
                // Applied before the port fallback below reads settingsManager.Port.
                settingsManager.ProcessManagedAppConfig(File.ReadAllText(managedAppConfig), false);
            }
            // An explicit --port wins over the setting. A value that is not a whole number makes
            // int.Parse throw and stops startup.
            var port = int.Parse(Option(args, "--port") ?? settingsManager.Port.ToString());
            var appConfiguration = new AppConfiguration(settingsManager, new SecureStorage(configFolder), new NullPlatformTools());
            var shortcutHandler = new ShortcutHandler(settingsManager.UrlOpener);
            var actionCenter = new ActionCenter(shortcutHandler, headless ? ClientType.Headless : ClientType.Desktop);
            // The callback URL uses the same port as the WebSocket server created next, so the
            // identity provider's redirect reaches this process.
            var logicFactory = new LogicFactory(appConfiguration, actionCenter, new SystemInformationProvider(configFolder), new OnDemandClaimProvider(), shortcutHandler,
                new UserCertificates(configFolder), $"http://127.0.0.1:{port}/saml");
            var communicationFactory = new WebSocketServerCommunicationFactory(port, token => SamlTokenReceived(actionCenter, token));
            // The service path returns right after RunService, so the desktop app below is never
            // created in headless mode.
            if (headless)
            {
                RunService(new ServiceApp(actionCenter, communicationFactory, new ConfiguratorManager(configFolder, settingsManager), appConfiguration.PlatformTools, logicFactory));
                return;
            }

            var listenerFactory = new ServiceListenerFactory(communicationFactory, new LiveAppHandler(actionCenter, App.DefaultQuitOnConnectionLost));

            // The app is disposed after RunUntilExit returns, and also if it throws.
            using (var app = new App(logicFactory, listenerFactory))
            {
                app.RunUntilExit();
            }
        }

        /// <summary>
        /// Runs the headless service until SIGTERM or Ctrl-C stops it.
        /// </summary>
        private static void RunService(ServiceApp service)
        {
            // Setting Cancel keeps the runtime from ending the process at once. That lets Stopping
            // make StartService return, so the using blocks can dispose the registrations and the
            // service.
            Action<PosixSignalContext> stop = context =>
            {
                context.Cancel = true;
                service.Stopping();
            };
            using (service)
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stop))
            {
                service.StartService(blocking: true);
            }
        }

        /// <summary>
        /// The SAML token answers the SAML sign-in, renewal or remedy that waits for it.
        /// </summary>
        private static void SamlTokenReceived(ActionCenter actionCenter, string token)
        {
            // Only the first matching pending action gets the token; if none is pending, the token
            // is dropped.
            foreach (var action in actionCenter.GetPendingConsumerActions())
            {
                switch (action)
                {
                    case SamlLoginAction login:
                        login.SamlToken = token;
                        login.Submit();
                        return;
                    case RenewSamlAction renew:
                        renew.SamlToken = token;
                        renew.Submit();
                        return;
                    case EnterPasswordSamlAction remedy:
                        // The remedy takes the token from the signed-in profile's provider.
                        ((SamlProvider) actionCenter.AppSettings.Setup.SelectedProfile.IdentityProvider).Token = token;
                        remedy.Submit();
                        return;
                }
            }
        }

        private static string Option(string[] args, string name)
        {
            var index = Array.IndexOf(args, name);
            // Returns the word after the flag, or null when the flag is absent or last: for --port
            // 8080 it gives "8080", and for a trailing --port it gives null.
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
