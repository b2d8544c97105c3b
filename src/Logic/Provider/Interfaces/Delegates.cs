/*
 * Event signatures used by the providers. The parameterless ones only signal that the CA
 * certificate, VPN certificate or FIPS setting changed. The others carry the new token,
 * authorization data or site configuration, and the two Vpnd delegates carry the affected site's
 * name.
 */
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public delegate void CaCertificateInfoUpdated();

    public delegate void ClaimsTokenUpdated(ClaimsToken claimsToken);

    public delegate void EntitlementTokensUpdated(AuthorizationData authorizationData);

    public delegate void FipsEnabledUpdated();

    public delegate void SiteConfigUpdated(SiteConfig siteConfig);

    public delegate void UntrustedClaimsTokenUpdated(UntrustedClaimsToken untrustedClaimsToken);

    public delegate void VpnCertificateInfoUpdated();

    public delegate void VpndConnectedDelegate(string siteName);

    public delegate void VpndDisconnectedDelegate(string siteName);
}
