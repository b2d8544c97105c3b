using System.Runtime.Serialization;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// What the client reads from a claims token. DistinguishedName has the form
    /// CN=device id,CN=user,OU=identity provider.
    /// </summary>
    [DataContract]
    public class ClaimsTokenInfo
    {
        [DataMember(Name = "jti")]
        public string TokenId { get; private set; }

        [DataMember(Name = "dn")]
        public string DistinguishedName { get; private set; }

        public override string ToString()
        {
            return $"TokenId: {TokenId}, DistinguishedName: {DistinguishedName}";
        }
    }
}
