/*
 * Subscribes to the action center's change events and turns each one into a single
 * SetModelContract handed to EmpowerContractSender.SendSetModel. The constructor attaches nine
 * handlers and Dispose detaches the same nine; until Dispose runs, the action center keeps calling
 * this instance. View and user actions are turned into JObjects through one shared serializer,
 * each gaining a type tag and the texts of its errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing {
    /// <summary>
    /// Sends the UI the whole model when it asks for the current state, and after that only the
    /// part that each event changed.
    /// </summary>
    public class EmpowerOutgoingContractLogic : IDisposable {
        /// <summary>
        /// Prompts are sent with their public properties; functions they hold are left out.
        /// </summary>
        private static readonly JsonSerializer PromptSerializer = JsonSerializer.Create(new JsonSerializerSettings {
            ContractResolver = new PromptContractResolver(),
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) }
        });

        private readonly EmpowerActionCenter _empowerActionCenter;
        private readonly EmpowerContractSender _contractSender;

        public EmpowerOutgoingContractLogic(EmpowerActionCenter empowerActionCenter, EmpowerContractSender contractSender) {
            _empowerActionCenter = empowerActionCenter;
            _contractSender = contractSender;

            // Each subscription here has a matching removal in Dispose, so adding an event means
            // adding both lines.
            _empowerActionCenter.OnSendCurrentState += SendCurrentState;
            _empowerActionCenter.OnViewActionUpdated += SendViewAction;
            _empowerActionCenter.OnUserActionsUpdated += SendUserActions;
            _empowerActionCenter.OnCurrentViewUpdated += SendView;
            _empowerActionCenter.OnSitesUpdated += SendSites;
            _empowerActionCenter.OnAppShortcutsUpdated += SendAppShortcuts;
            _empowerActionCenter.OnAppSettingsUpdated += SendSettings;
            _empowerActionCenter.OnSessionDetailsUpdated += SendSessionDetails;
            _empowerActionCenter.OnEntitlementListUpdated += SendSiteEntitlements;
        }

        public void Dispose() {
            _empowerActionCenter.OnSendCurrentState -= SendCurrentState;
            _empowerActionCenter.OnViewActionUpdated -= SendViewAction;
            _empowerActionCenter.OnUserActionsUpdated -= SendUserActions;
            _empowerActionCenter.OnCurrentViewUpdated -= SendView;
            _empowerActionCenter.OnSitesUpdated -= SendSites;
            _empowerActionCenter.OnAppShortcutsUpdated -= SendAppShortcuts;
            _empowerActionCenter.OnAppSettingsUpdated -= SendSettings;
            _empowerActionCenter.OnSessionDetailsUpdated -= SendSessionDetails;
            _empowerActionCenter.OnEntitlementListUpdated -= SendSiteEntitlements;
        }

        /// <summary>
        /// Starts from the settings part so that the full model also carries the display name,
        /// AutoStart, AutoSaml and ClientType, then fills every other part. The view action is read
        /// from the action center, not from data.
        /// </summary>
        private void SendCurrentState(ModelData data) {
            var contract = SettingsContract(data.AppSettings);
            contract.View = data.View;
            // The whole model says so when no view action is pending.
            contract.ViewAction = Prompt(_empowerActionCenter.ViewAction) ?? JValue.CreateNull();
            // data.UserActions must not be null, because Prompts calls Select on it.
            contract.UserActions = Prompts(data.UserActions);
            contract.Sites = data.Sites;
            // A null shortcut list is sent as an empty list, so the full model always has the key;
            // null sites, by contrast, are left out.
            contract.AppShortcuts = data.AppShortcuts ?? new List<AppShortcut>();
            contract.SessionDetails = data.SessionDetails;
            contract.SiteEntitlements = data.SiteEntitlements;
            contract.Profiles = data.AppSettings.Setup.FetchAllProfiles().Select(profile => profile.CreateOutgoingContract()).ToList();
            // With no selected profile the null-conditional yields null, and the key is dropped
            // from the message.
            contract.SelectedProfile = data.AppSettings.Setup.SelectedProfile?.ExtractedId;
            _contractSender.SendSetModel(contract);
        }

        /// <summary>
        /// A null view action yields a null Prompt, so this update has no viewAction key at all.
        /// The full model instead sends an explicit null for the same case.
        /// </summary>
        private void SendViewAction(IViewAction viewAction) {
            _contractSender.SendSetModel(new SetModelContract { ViewAction = Prompt(viewAction) });
        }

        private void SendUserActions(List<IUserAction> userActions) {
            _contractSender.SendSetModel(new SetModelContract { UserActions = Prompts(userActions) });
        }

        private void SendView(ModelViewType view) {
            _contractSender.SendSetModel(new SetModelContract { View = view });
        }

        private void SendSites(List<Vpn.Site> sites) {
            _contractSender.SendSetModel(new SetModelContract { Sites = sites });
        }

        private void SendAppShortcuts(List<AppShortcut> appShortcuts) {
            _contractSender.SendSetModel(new SetModelContract { AppShortcuts = appShortcuts });
        }

        /// <summary>
        /// Any settings change resends all four settings fields, not only the one that changed.
        /// </summary>
        private void SendSettings(AppSettings appSettings) {
            _contractSender.SendSetModel(SettingsContract(appSettings));
        }

        private void SendSessionDetails(SessionDetailsContract sessionDetails) {
            _contractSender.SendSetModel(new SetModelContract { SessionDetails = sessionDetails });
        }

        private void SendSiteEntitlements(List<SiteEntitlements> siteEntitlements) {
            _contractSender.SendSetModel(new SetModelContract { SiteEntitlements = siteEntitlements });
        }

        private static SetModelContract SettingsContract(AppSettings appSettings) {
            return new SetModelContract {
                DisplayName = appSettings.Setup.DisplayName,
                AutoStart = appSettings.AutoStart,
                AutoSaml = appSettings.AutoSaml,
                ClientType = appSettings.ClientType
            };
        }

        /// <summary>
        /// Keeps the input order; each entry is a JObject, or null for a null action.
        /// </summary>
        private static List<object> Prompts(List<IUserAction> userActions) {
            return userActions.Select(Prompt).ToList();
        }

        /// <summary>
        /// A prompt with its public properties and the texts of its error messages. A prompt
        /// without a type of its own, such as a login view, is typed by its class:
        /// CredentialsLoginAction is "credentialsLogin".
        /// </summary>
        private static object Prompt(object action) {
            if (action == null) {
                return null;
            }

            var prompt = JObject.FromObject(action, PromptSerializer);
            // Builds a fallback type from the class name, for example SamlLoginAction becomes
            // SamlLogin and then samlLogin below. Replace removes every occurrence of "Action" in
            // the name, not only the suffix.
            var name = action.GetType().Name.Replace("Action", "");
            // The fallback is used only when the key is missing. A type that serialized as JSON
            // null is a JValue, not a C# null, so it is kept.
            prompt["type"] ??= char.ToLower(name[0]) + name.Substring(1);
            // Each prompt must derive from Logic.Components.Ui.Action or this cast throws
            // InvalidCastException. Only the Message text of each error is sent, replacing any
            // errorMessages property the serializer wrote.
            prompt["errorMessages"] = new JArray(((Logic.Components.Ui.Action) action).GetErrorMessages().Select(e => e.Message));
            return prompt;
        }

        private class PromptContractResolver : CamelCasePropertyNamesContractResolver {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                var property = base.CreateProperty(member, memberSerialization);
                // Marks any property whose type is a delegate, such as Func<T> or EventHandler, as
                // ignored. The |= keeps properties the base resolver already ignored, so nothing
                // it drops comes back.
                property.Ignored |= typeof(Delegate).IsAssignableFrom(property.PropertyType);
                return property;
            }
        }
    }
}
