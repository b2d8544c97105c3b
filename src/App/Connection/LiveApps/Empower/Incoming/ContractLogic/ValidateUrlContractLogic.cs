using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Url;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    /// <summary>
    /// Replies "known" for a controller URL or profile link that a stored profile matches, "new"
    /// for another usable one, "invalid" for one that cannot be used, and "app" for a URL that
    /// setMimeUrl would launch as an app.
    /// </summary>
    public class ValidateUrlContractLogic : IContractLogic {
        private readonly UrlContract _contract;

        public ValidateUrlContractLogic(UrlContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            if (SetMimeUrlContractLogic.IsAppUrl(actionCenter, _contract.Url)) {
                return "app";
            }

            try {
                var controllerUrl = UrlFormatter.ValidateControllerUrl(_contract.Url, out var urlConfig);
                return actionCenter.SetupLogic.FindProfile(controllerUrl, urlConfig.IdentityProviderName) == null ? "new" : "known";
            }
            catch (UrlException) {
                return "invalid";
            }
        }
    }
}
