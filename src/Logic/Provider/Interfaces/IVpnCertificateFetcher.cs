using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface IVpnCertificateFetcher
    {
        /// <summary>
        /// Returns null when the controller signed nothing.
        /// </summary>
        string SignVpnCertificate(ClaimsToken token, string rsaPublicKey);
    }
}
