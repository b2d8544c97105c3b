/*
 * User action that shows a message under an id chosen by the caller, with the type key
 * displayMessage.
 */
using Shared.Client.App.Connection.DetachedApps.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class DisplayMessageAction : UserAction
    {
        public DisplayMessageAction(string id, string message) : base(id, message)
        {
        }

        public override string ToString()
        {
            return $"Message: {Message}";
        }

        public override string Type => "displayMessage";
    }
}
