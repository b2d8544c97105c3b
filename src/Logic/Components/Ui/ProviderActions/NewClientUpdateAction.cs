/*
 * Notice about a new client update, with a fixed id and the type key clientNewUpdate. ActionCenter
 * keeps at most one of these pending.
 */
using Shared.Client.App.Connection.DetachedApps.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class NewClientUpdateAction : UserAction
    {
        private const string FixedId = "new-client-update";
        public string UpdateState { get; set; }
        public string UpdateLink { get; set; }
        public bool RedHatSeven { get; set; }

        public override string Type => "clientNewUpdate";

        /// <summary>
        /// No message is passed to the base; the state and link travel in the properties.
        /// </summary>
        public NewClientUpdateAction() : base(FixedId)
        {
        }
    }
}
