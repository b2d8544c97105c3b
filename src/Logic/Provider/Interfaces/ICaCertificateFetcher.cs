using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ICaCertificateFetcher
    {
        string GetCaCertificate(ControllerUrl controllerUrl);

        /// <summary>
        /// Throws HttpNotFoundException when the controller has no next CA certificate.
        /// </summary>
        string GetNextCaCertificate(ClaimsToken token);
    }
}
