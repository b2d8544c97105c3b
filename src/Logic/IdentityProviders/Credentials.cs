/*
 * A username and password; IdentityProviderConverter writes it only with remember-me set.
 */
namespace Shared.Client.Logic.IdentityProviders
{
    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
