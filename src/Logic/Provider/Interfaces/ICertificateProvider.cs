/*
 * Contract for the holder of the CA and VPN certificates. The certificates are fetched through the
 * fetcher passed to each call, change notifications go out through the two events, and client
 * certificates are stored or removed per controller URL. LogicFactory hands one
 * CertificateProvider to every consumer of this interface.
 */
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Spa;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ICertificateProvider
    {
        event VpnCertificateInfoUpdated OnVpnCertificateUpdated;
        event CaCertificateInfoUpdated OnCaCertificateUpdated;
        string CaCertificate { get; set; }
        CertificationForceUpdate CertificationForceUpdate { get; set; }
        string VpnCertificate { get; }
        string RetrieveCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ISecureStorage storage);
        void RetrieveNextCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ClaimsToken token);
        void CleanLoginTokens();
        SpaConfig GetSpa(EntitlementToken entitlementToken);
        bool RetrieveVpnCertificate(IVpnCertificateFetcher fetcher, ClaimsToken token, ISecureStorage storage, string storageName);
        void StoreClientCertificate(ControllerUrl controllerUrl);
        void RemoveClientCertificate(ControllerUrl controllerUrl);
    }
}
