/*
 * Contract for generating an RSA key pair and combining it with a signed client certificate.
 */
using Shared.Client.Types.RsaKey;

namespace Shared.Client.Logic.Provider
{
    public interface ISslProvider
    {
        RsaKeyPair GenerateKeyPair();
        string CreateCertificate(RsaKeyPair rsaKeyPair, string signedClientCertificate);
    }
}
