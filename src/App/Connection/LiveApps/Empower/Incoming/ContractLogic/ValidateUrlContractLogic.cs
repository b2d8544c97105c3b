using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Url;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    /// <summary>
    /// Replies "known" for a controller URL or profile link that a stored profile matches, "new"
    /// for another usable one, and "invalid" for one that cannot be used.
    /// </summary>
    public class ValidateUrlContractLogic : IContractLogic {
        private readonly UrlContract _contract;

        public ValidateUrlContractLogic(UrlContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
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
