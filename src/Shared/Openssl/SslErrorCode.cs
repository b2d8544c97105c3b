namespace Shared.Openssl
{
    /// <summary>
    /// Result of opening a tunnel. NONE and NO_ERROR are the same: the tunnel is open.
    /// ERR_CONNECT_ERROR is a failure worth trying again, such as a gateway that does not answer.
    /// </summary>
    public enum SslErrorCode
    {
        NONE = 0,
        NO_ERROR = 0,
        ERR_CONNECT_CLIENT_CERT_ERROR,
        ERR_CONNECT_CA_CERT_ERROR,
        ERR_CONNECT_NAME_ERROR,
        ERR_CONNECT_ERROR
    }
}
