/*
 * Which certificate must be renewed: none, the VPN certificate, or the next CA.
 */
namespace Shared.Client.Logic.Components.Controller.Types
{
    public enum CertificationForceUpdate
    {
        NoUpdate,
        VpnCert,
        NextCaCert
    }
}
