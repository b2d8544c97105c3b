using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Url;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    /// <summary>
    /// In the setup view, and for a profile link while signed out, the URL creates a profile; the
    /// reply waits for it, so its error reaches the UI. Any other URL is an app's, launched now
    /// when signed in, else once signed in.
    /// </summary>
    public class SetMimeUrlContractLogic : IContractLogic {
        private readonly UrlContract _contract;

        public SetMimeUrlContractLogic(UrlContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            if (IsAppUrl(actionCenter, _contract.Url)) {
                actionCenter.RespondToAppTriggered(_contract.Url);
                return true;
            }

            (actionCenter.ViewAction as ILoginAction)?.SubmitWithLinks(true);
            actionCenter.SetupLogic.CreateProfile(_contract.Url).GetResult();
            return true;
        }

        public static bool IsAppUrl(EmpowerActionCenter actionCenter, string url) {
            var profileLink = Uri.TryCreate(url, UriKind.Absolute, out var uri) && UrlFormatter.GetUrlConfig(uri) != null;
            return actionCenter.CurrentView != ModelViewType.Setup && (actionCenter.CurrentView > ModelViewType.Login || !profileLink);
        }
    }
}
