/*
 * Holds a connection profile: a name, a controller address with its SPA settings, and an identity
 * provider. It converts to and from JSON through ProfileContract, a flat serializable form that
 * keeps the URL as a string. CreateOutgoingContract gives a reduced view with the derived id, the
 * host name and the provider's display name. The id is computed from the controller URL and the
 * provider name only, so renaming a profile keeps its id, while changing either of those parts
 * gives a new id.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.IdentityProviders;
using Shared.Extensions;
using Shared.Utility.Json;

namespace Shared.Client.Logic.Profile
{    
    public class Profile
    {
        public string Name { get; set; }
        
        public ControllerUrl ControllerUrl { get;  }
        
        public IdentityProvider IdentityProvider { get; private set; }
        
        public Profile(string name, ControllerUrl controllerUrl, IdentityProvider identityProvider)
        {
            Name = name;
            ControllerUrl = controllerUrl;
            IdentityProvider = identityProvider;
        }
        
        public string ExtractedId
        {
            get
            {
                // Combines the two hashes by multiplying by 397 and then XOR-ing. The result, as a
                // decimal string, is the key under which Setup stores the profile.
                int id = ControllerUrl.GetHashCode();
                id = (id * 397) ^ IdentityProvider.Name.GetStableHashCode();
                return id.ToString();
            }
        }

        public void UpdateIdentityProvider(IdentityProvider provider)
        {
            IdentityProvider = provider;
        }

        public static Profile CreateFromJson(string json)
        {
            var contract = Serializer.ToObject<ProfileContract>(json, new IdentityProviderConverter());
            // Rebuilds the ControllerUrl from the stored string. new Uri throws
            // ArgumentNullException on null and UriFormatException, a FormatException, on a
            // malformed string, and Setup catches both.
            var url = new ControllerUrl(new Uri(contract.ControllerUrl), contract.Spa);
            return new Profile(contract.Name, url, contract.IdentityProvider);
        }

        public string ToJsonString()
        {
            return Serializer.ToJson(CreateContract(), new IdentityProviderConverter());
        }

        private ProfileContract CreateContract()
        {
            return new ProfileContract
            {
                Name = Name,
                ControllerUrl = ControllerUrl.Url.ToString(),
                Spa = ControllerUrl.Spa,
                IdentityProvider = IdentityProvider
            };
        }

        public ProfileOutgoingContract CreateOutgoingContract()
        {
            return new ProfileOutgoingContract()
            {
                Id = ExtractedId,
                Name = Name,
                Server = ControllerUrl.Url.Host,
                IdentityProvider = IdentityProvider.DisplayName
            };
        }
    }
    
    [DataContract]
    public class ProfileContract
    {
        [DataMember(Name = "name")] 
        public string Name { get; set; }

        [DataMember(Name = "controllerUrl")]
        public string ControllerUrl { get; set; }

        [DataMember(Name = "spa")]
        public Spa.SpaConfig Spa { get; set; }

        [DataMember(Name = "identityProvider")]
        public IdentityProvider IdentityProvider { get; set; }
    }
}
