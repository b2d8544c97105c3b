namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// Error codes of a site's tunnel, as SiteStatus.ErrorCode carries them; 0 means no error.
    /// </summary>
    public enum VpnDriverError
    {
        BadCertificate = 1,
        BadCaCertificate = 2,
        CertificateExpired = 3,
        CertificateRevoked = 4,
        IpAddressChanged = 5,
        IntegrityCheckFailed = 6
    }
}
