/*
 * Serializable settings carried with a controller URL: SPA config, CA fingerprint, identity
 * provider name and profile name, each under a camelCase JSON key.
 */
using System.Runtime.Serialization;
using Shared.Client.Spa;

namespace Shared.Client.Logic.Provider.Contracts
{
    [DataContract]
    public class UrlConfigContract
    {
        [DataMember(Name = "spa")] 
        public SpaConfig Spa { get; set; }
        
        [DataMember(Name = "caFingerprint")] 
        public string CaFingerprint { get; set; }

        [DataMember(Name = "identityProviderName")]
        public string IdentityProviderName { get; set; }

        [DataMember(Name = "profileName")]
        public string ProfileName { get; set; }
    }
}
