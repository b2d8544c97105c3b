using System;

namespace Shared.Openssl.Exceptions
{
    /// <summary>
    /// The server's certificate does not chain to the trusted CA certificate.
    /// </summary>
    public class CertificateInvalidException : Exception
    {
        public CertificateInvalidException(string message) : base(message)
        {
        }
    }
}
