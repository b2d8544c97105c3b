/*
 * Carries one SslErrorCode in a plain, mutable public struct field.
 */
namespace Shared.Openssl
{
    public struct OpenSslError
    {
        public SslErrorCode error_code;
    }
}
