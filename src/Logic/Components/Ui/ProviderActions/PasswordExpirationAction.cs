/*
 * User action warning that a password expires. It has a fixed id and keeps the expiration
 * timestamp as the string it was given.
 */
using Shared.Client.App.Connection.DetachedApps.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class PasswordExpirationAction : UserAction
    {
        private const string FixedId = "password-expiration";
        /// <summary>
        /// Stored without parsing, and shown as it is in ToString.
        /// </summary>
        public string ExpirationTimestamp { get; }

        public PasswordExpirationAction(string message, string expirationTimestamp) : base(FixedId, message)
        {
            ExpirationTimestamp = expirationTimestamp;
        }

        public override string ToString()
        {
            return $"Message: {Message}, ExpirationTimestamp: {ExpirationTimestamp}";
        }

        public override string Type => "passwordExpiration";
    }
}
