namespace Shared.Client.Logic.Components.ClientApps.Types
{
    /// <summary>
    /// An app the user is entitled to, as a gateway or an entitlement announced it.
    /// </summary>
    public class ClientApp
    {
    }
}
