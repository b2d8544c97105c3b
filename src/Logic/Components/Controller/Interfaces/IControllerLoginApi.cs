/*
 * Contract that sets up a controller from its URL, CA fingerprint and provider name, returning the
 * provider and a new certificate through out parameters.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.IdentityProviders;

namespace Shared.Client.Logic.Components.Controller.Interfaces
{
    public interface IControllerLoginApi
    {
        void InitializeController(ControllerUrl controllerUrl, string caFingerprint, string identityProviderName, out IdentityProvider identityProvider, out string newCertificate);
        void CleanUp();
    }
}
