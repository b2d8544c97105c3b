namespace Shared.Client.Logic.Components.Login
{
    /// <summary>
    /// The texts a sign-in shows for its own failures.
    /// </summary>
    public class AuthenticationDisplayMessages
    {
        public string AuthenticationFailed { get; }

        public AuthenticationDisplayMessages(string authenticationFailed)
        {
            AuthenticationFailed = authenticationFailed;
        }
    }
}
