namespace Shared.Client.Logic.IdentityProviders.Interfaces
{
    /// <summary>
    /// A provider that can keep the user's credentials for the next sign-in.
    /// </summary>
    public interface IRememberMe
    {
        bool RememberMe { set; }
    }
}
