/*
 * Manages the CA certificate and the VPN client certificate for a controller, and raises an event
 * whenever either value is replaced. The CA certificate comes from secure storage or, if storage
 * has none, from a fetcher; fetching it also forces the VPN certificate to be regenerated. The VPN
 * certificate comes from storage unless a forced update is pending. Otherwise a new key pair is
 * generated, its public key is signed by the fetcher, and the SSL provider combines the result
 * with the private key. CertificationForceUpdate is the shared flag that links these steps, and
 * other classes can set it too.
 */
using System.Runtime.CompilerServices;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Client.Spa;
using Shared.Client.Tokens;
using Shared.Client.Types.RsaKey;
using Shared.Debug;
using Shared.Http.Exceptions;

namespace Shared.Client.Logic.Provider
{
    public class CertificateProvider : ICertificateProvider
    {
        private string _caCertificate;
        private string _vpnCertificate;
        private readonly ISecureStorage _secureStorage;
        private readonly ITokenProvider _tokenProvider;
        private readonly ISslProvider _sslProvider;

        public event VpnCertificateInfoUpdated OnVpnCertificateUpdated;
        public event CaCertificateInfoUpdated OnCaCertificateUpdated;

        public string CaCertificate
        {
            get => _caCertificate;
            set
            {
                _caCertificate = value;
                OnCaCertificateUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Set to VpnCert here after a CA certificate is fetched from the controller, and reset to
        /// NoUpdate after a new VPN certificate is signed. While it is VpnCert,
        /// RetrieveVpnCertificate ignores a stored certificate.
        /// </summary>
        public CertificationForceUpdate CertificationForceUpdate { get; set; }

        public string VpnCertificate
        {
            get => _vpnCertificate;
            // Private, so only this class replaces the certificate. Every assignment raises
            // OnVpnCertificateUpdated, even when the value is null or unchanged.
            private set {
                _vpnCertificate = value;
                OnVpnCertificateUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Defaults to the OpenSSL-backed provider for key generation and certificate packaging.
        /// </summary>
        public CertificateProvider(ISecureStorage secureStorage,
            ITokenProvider tokenProvider) :
            this(secureStorage, tokenProvider, new OpenSslProvider())
        {
        }

        public CertificateProvider(ISecureStorage secureStorage,
            ITokenProvider tokenProvider,
            ISslProvider sslProvider)
        {
            _secureStorage = secureStorage;
            _tokenProvider = tokenProvider;
            _sslProvider = sslProvider;
        }

        /// <summary>
        /// Returns null when the certificate was already in storage and the fetched certificate
        /// otherwise, so a non-null result tells the caller the CA certificate is new. Storage is
        /// keyed by host name alone, so two ports on one host share an entry.
        /// </summary>
        public string RetrieveCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ISecureStorage storage)
        {
            var caCertificate = storage.FetchCaCertificate(controllerUrl.Url.Host);

            if (!string.IsNullOrEmpty(caCertificate))
            {
                Log.Info($"CA certificate found in the storage for '{controllerUrl.Url.Host}'.");
                CaCertificate = caCertificate;
                return null;
            }

            Log.Info("No CA certificate found in storage. Retrieving from controller.");
            CaCertificate = fetcher.GetCaCertificate(controllerUrl);
            // A freshly fetched CA certificate makes the next RetrieveVpnCertificate call bypass
            // any stored VPN certificate and generate a new one.
            CertificationForceUpdate = CertificationForceUpdate.VpnCert;

            return CaCertificate;
        }

        public void RetrieveNextCaCertificate(ControllerUrl controllerUrl, ICaCertificateFetcher fetcher, ClaimsToken token)
        {
            // Only a not-found response is caught and treated as there being no next CA
            // certificate. Any other failure from the fetcher or from storage propagates to the
            // caller.
            try
            {
                Log.Info("Checking next CA certificate.");

                var nextCaCertificate = fetcher.GetNextCaCertificate(token);
                Log.Info("Received a next CA certificate. Storing it.");

                _secureStorage.StoreNextCaCertificate(controllerUrl.Url.Host, nextCaCertificate);
            }
            catch (HttpNotFoundException)
            {
                Log.Info("No next CA certificate in the system.");
            }
        }

        public void CleanLoginTokens()
        {
            // Clearing the certificate raises OnVpnCertificateUpdated, so listeners rebuild their
            // state without a client certificate.
            VpnCertificate = null;
        }

        public SpaConfig GetSpa(EntitlementToken entitlementToken)
        {
            var spaConfig = new SpaConfig();

            // Without an SPA key, the returned config keeps its defaults. With a key, the site Id
            // (not its Name) becomes the SPA name.
            if (entitlementToken.SiteInfo.SpaKey != null)
            {
                spaConfig.Name = entitlementToken.SiteInfo.Id;
                spaConfig.Key = entitlementToken.SiteInfo.SpaKey;
            }

            return spaConfig;
        }

        public bool RetrieveVpnCertificate(IVpnCertificateFetcher fetcher, ClaimsToken token, ISecureStorage storage, string storageName)
        {
            var distinguishedName = token.Info.DistinguishedName;

            // This assignment raises the update event even when storage returns null. If a new
            // certificate is generated, the event is raised again at the end.
            VpnCertificate = storage.FetchClientCertificate(storageName);

            // A stored certificate is reused only when no forced VPN update is pending. Otherwise,
            // or when nothing is stored, a fresh key pair is made.
            if (VpnCertificate != null && CertificationForceUpdate != CertificationForceUpdate.VpnCert)
            {
                Log.Info($"VPN certificate found in secure storage for '{distinguishedName}'.");
                return true;
            }

            Log.Info(
                $"No VPN certificate found in secure storage for '{distinguishedName}'. Generating a key-pair for a new one.");

            var rsaKeyPair = _sslProvider.GenerateKeyPair();
            Log.Info("A new key-pair for VPN certificate is generated. Requesting for controller to create a certificate out of it.");

            // On signing failure, VpnCertificate keeps whatever storage returned and the force
            // flag is left unchanged, so a later call tries again.
            if (!SignVpnCertificate(rsaKeyPair.PublicKey, out var signedVpnCertificate, fetcher, token))
            {
                Log.Error($"VPN certificate signing for '{distinguishedName}' has failed.");
                return false;
            }

            Log.Info($"New VPN certificate for '{distinguishedName}' is retrieved from controller.");
            Log.Debug(signedVpnCertificate);

            // Clearing the flag only after a successful signing means later calls go back to
            // reusing the stored certificate.
            CertificationForceUpdate = CertificationForceUpdate.NoUpdate;

            Log.Info($"VPN certificate retrieved for {distinguishedName}.");
            // Only the public key was sent to the fetcher; here the locally held private key is
            // joined with the signed certificate.
            VpnCertificate = _sslProvider.CreateCertificate(rsaKeyPair, signedVpnCertificate);
            return true;
        }

        private static bool SignVpnCertificate(string rsaPublicKey, out string vpnCertificate, IVpnCertificateFetcher fetcher, ClaimsToken token)
        {
            vpnCertificate = fetcher.SignVpnCertificate(token, rsaPublicKey);
            // A null result from the fetcher is the only failure this returns. Exceptions thrown
            // by the fetcher propagate.
            return vpnCertificate != null;
        }

        public void StoreClientCertificate(ControllerUrl controllerUrl)
        {
            var distinguishedName = _tokenProvider.ClaimsToken?.Info.DistinguishedName;

            // Does nothing when there is no claims token or distinguished name, or when a
            // certificate is already stored for this controller and name, so an existing entry is
            // never overwritten.
            if (string.IsNullOrEmpty(distinguishedName) || ControllerCertificate.ClientCertificateExists(controllerUrl, _secureStorage, distinguishedName))
            {
                return;
            }

            var certificateStorageName = ControllerCertificate.CreateCertificateStorageName(controllerUrl, distinguishedName);
            _secureStorage.StoreClientCertificate(certificateStorageName, VpnCertificate);
        }

        public void RemoveClientCertificate(ControllerUrl controllerUrl)
        {
            if (_tokenProvider.ClaimsToken == null)
            {
                return;
            }

            // Uses the same name derivation as StoreClientCertificate, so the entry it wrote is
            // the one removed.
            var storageName = ControllerCertificate.CreateCertificateStorageName(controllerUrl, _tokenProvider.ClaimsToken.Info.DistinguishedName);
            _secureStorage.RemoveClientCertificate(storageName);
        }
    }
}
