namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// Data signed with the private key of the user's certificate, as proof of possession.
    /// </summary>
    public class SignedData
    {
    }
}
