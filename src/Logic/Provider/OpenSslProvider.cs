/*
 * Adapts the native OpenSSL wrapper to ISslProvider: key generation, certificate packaging and
 * certificate info lookup are native calls that exchange strings.
 */
using Shared.Openssl;
using Shared.Client.Types.RsaKey;

namespace Shared.Client.Logic.Provider
{
    internal class OpenSslProvider : ISslProvider
    {
        public RsaKeyPair GenerateKeyPair()
        {
            var keyPair = OpenSslWrapper.shim_rsa_keygen(4096).Split(',');
            // The native result is comma-separated. Its second element is passed as the
            // constructor's first argument and its first element as the second.
            return new RsaKeyPair(keyPair[1], keyPair[0]);
        }

        public string CreateCertificate(RsaKeyPair rsaKeyPair, string signedClientCertificate)
        {
            return OpenSslWrapper.shim_pkcs12_create(signedClientCertificate, rsaKeyPair.PrivateKey);
        }

        public static string GetCertificateFingerprintSha256(string caCert)
        {
            return OpenSslWrapper.shim_get_certificate_info(caCert, (int)CertificateInfoType.FingerprintSha256);
        }

        /// <summary>
        /// These values are passed to the native call as integers, so renumbering them changes
        /// which info is returned.
        /// </summary>
        public enum CertificateInfoType
        {
            Subject = 0,
            Signature = 1,
            FingerprintSha1 = 2,
            FingerprintSha256 = 3,
            FingerprintSha512 = 4
        }
    }
}
