using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic {
    /// <summary>
    /// While signed out, a controller URL or profile link creates a profile; the reply waits for
    /// it, so its error reaches the UI.
    /// </summary>
    public class SetMimeUrlContractLogic : IContractLogic {
        private readonly UrlContract _contract;

        public SetMimeUrlContractLogic(UrlContract contract) {
            _contract = contract;
        }

        public object Execute(EmpowerActionCenter actionCenter) {
            if (actionCenter.CurrentView > ModelViewType.Login) {
                throw new NotImplementedException();
            }

            (actionCenter.ViewAction as ILoginAction)?.SubmitWithLinks(true);
            actionCenter.SetupLogic.CreateProfile(_contract.Url).GetResult();
            return true;
        }
    }
}
