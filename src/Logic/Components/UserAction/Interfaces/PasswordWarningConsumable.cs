namespace Shared.Client.Logic.Components.UserAction.Interfaces
{
    /// <summary>
    /// The warning that the user's password expires soon.
    /// </summary>
    public class PasswordWarningConsumable : IConsumable
    {
        public string Message { get; }
        public string Expires { get; }

        public PasswordWarningConsumable(string message, string expires)
        {
            Message = message;
            Expires = expires;
        }
    }
}
