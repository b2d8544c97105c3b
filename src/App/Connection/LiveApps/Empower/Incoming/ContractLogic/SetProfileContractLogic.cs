using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    /// <summary>
    /// Replies "success"; while signed in it replies "pending_logout", signs out, and the change
    /// is made once signed out.
    /// </summary>
    public class SetProfileContractLogic : IContractLogic {
        private readonly SetProfileContract _contract;

        public SetProfileContractLogic(SetProfileContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            var signedIn = actionCenter.CurrentView > ModelViewType.Login;
            // Without a login view there is no login to give up; a new login action stands in.
            actionCenter.SetupLogic.SetProfile(_contract.Profile, actionCenter.ViewAction as ILoginAction ?? new CredentialsLoginAction());
            if (!signedIn) {
                return "success";
            }

            actionCenter.Disconnect();
            return "pending_logout";
        }
    }
}
