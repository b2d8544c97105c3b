using System;
using System.IO;
using Shared.Client.App.Configuration;
using Shared.Client.App.Connection;
using Shared.Client.App.Interfaces;
using Shared.Client.App.Platform;
using Shared.Client.DeviceClaims;
using Shared.Client.Logic;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Service;
using Shared.Service;

namespace Shared.Client.App
{
    /// <summary>
    /// Starts the client: --config DIR holds its settings and secrets, --port N (or the "port"
    /// setting) is where the UI connects.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var configFolder = Option(args, "--config") ??
                               Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "security");
            var settingsManager = new SettingsManager(configFolder);
            var port = int.Parse(Option(args, "--port") ?? settingsManager.Port.ToString());
            var appConfiguration = new AppConfiguration(settingsManager, new SecureStorage(configFolder), new NullPlatformTools());
            var actionCenter = new ActionCenter(new ShortcutHandler(), ClientType.Desktop);
            var logicFactory = new LogicFactory(appConfiguration, actionCenter, new SystemInformationProvider(configFolder));
            var listenerFactory = new ServiceListenerFactory(new WebSocketServerCommunicationFactory(port),
                new LiveAppHandler(actionCenter, App.DefaultQuitOnConnectionLost));

            using (var app = new App(logicFactory, listenerFactory))
            {
                app.RunUntilExit();
            }
        }

        private static string Option(string[] args, string name)
        {
            var index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
