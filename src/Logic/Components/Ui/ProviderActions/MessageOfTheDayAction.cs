/*
 * User action for the message of the day. Its fixed id gives every instance the same identity.
 */
using Shared.Client.App.Connection.DetachedApps.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class MessageOfTheDayAction : UserAction
    {
        private const string FixedId = "message-of-the-day";

        public MessageOfTheDayAction(string message) : base(FixedId, message)
        {
        }

        public override string ToString()
        {
            return $"Message: {Message}";
        }

        public override string Type => "messageOfTheDay";
    }
}
