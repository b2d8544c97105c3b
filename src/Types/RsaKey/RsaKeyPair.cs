/*
 * Immutable pair of public and private key strings, fixed at construction; their format is not
 * checked.
 */
namespace Shared.Client.Types.RsaKey
{
    public class RsaKeyPair
    {
        public string PublicKey { get; }
        public string PrivateKey { get; }

        public RsaKeyPair(string publicKey, string privateKey)
        {
            PublicKey = publicKey;
            PrivateKey = privateKey;
        }
    }
}
