using System;
using System.Linq;
using System.Threading.Tasks;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Url;
using Shared.Debug;
using Shared.Service.Exceptions;

namespace Shared.Client.App {
    /// <summary>
    /// Answers the prompts of the headless service from its configuration. A login prompt is
    /// answered once; when it comes back with an error, the error is reported and the prompt is
    /// answered again only after a new configuration. Reports go to the log and to OnReport.
    /// </summary>
    public class ServiceUiHandler : IDisposable {
        private readonly ActionCenter _actionCenter;
        private readonly IConfiguratorManager _configuratorManager;
        private readonly IPlatformTools _platformTools;
        private readonly object _lock = new object();
        private LoginAction _answered;
        private ErrorMessage _reported;

        public event Action<string> OnReport;

        public ServiceUiHandler(ActionCenter actionCenter, IConfiguratorManager configuratorManager, IPlatformTools platformTools) {
            _actionCenter = actionCenter;
            _configuratorManager = configuratorManager;
            _platformTools = platformTools;
            // This handler is the service's only interface, so prompts are always told to it.
            _actionCenter.ShouldNotifyConsumer = true;
            _actionCenter.OnPendingConsumerActionsUpdated += PromptsUpdated;
            _configuratorManager.OnConfigured += Configured;
        }

        private void PromptsUpdated() {
            Answer(false);
        }

        /// <summary>
        /// A profile link of another profile than the selected one makes and selects that profile,
        /// as a profile link does in the desktop client, after signing out of the old one.
        /// </summary>
        private void Configured(Uri profileLink) {
            var controllerUrl = UrlFormatter.ValidateControllerUrl(profileLink.ToString(), out var urlConfig);
            var profile = _actionCenter.SetupLogic.FindProfile(controllerUrl, urlConfig.IdentityProviderName);
            if (profile != null && profile.ExtractedId == _actionCenter.AppSettings.Setup.SelectedProfile?.ExtractedId) {
                Answer(true);
                return;
            }
            _actionCenter.GetPendingConsumerActions().OfType<LoginAction>().FirstOrDefault()?.SubmitWithLinks(true);
            _actionCenter.SetupLogic.CreateProfile(profileLink.ToString(), e => Report(e.Message));
            if (_actionCenter.ConnectionStatus != ConnectionStatus.Idle) {
                _actionCenter.Logout();
            }
        }

        private void Answer(bool configured) {
            LoginAction login;
            lock (_lock) {
                login = _actionCenter.GetPendingConsumerActions().OfType<LoginAction>().FirstOrDefault(action => action.State == ActionState.WaitingForInput);
                if (login == null) {
                    return;
                }
                if (login == _answered && !configured) {
                    var error = login.GetErrorMessage();
                    if (error != null && error != _reported) {
                        _reported = error;
                        Report(error.Message);
                    }
                    return;
                }
                _answered = login;
            }

            Task.Run(() => {
                try {
                    login.ServiceResponse(_configuratorManager);
                }
                catch (ProviderNotSupportedException e) {
                    Report(e.Message);
                }
            });
        }

        private void Report(string message) {
            Log.Error($"Service: {message}");
            OnReport?.Invoke(message);
        }

        public void Dispose() {
            _actionCenter.OnPendingConsumerActionsUpdated -= PromptsUpdated;
            _configuratorManager.OnConfigured -= Configured;
        }
    }
}
