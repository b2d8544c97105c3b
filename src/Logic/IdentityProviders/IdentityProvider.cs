using System;
using System.Text;
using Shared.Utility.Json;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// A way to sign in that the controller offers, known by its name and shown by its display
    /// name. Type names the kind, as the controller lists it and as a profile stores it.
    /// </summary>
    public abstract class IdentityProvider
    {
        public Guid Id { get; set; }
        public string Name { get; }
        public string DisplayName { get; }
        public abstract string Type { get; }

        protected IdentityProvider(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        /// <summary>
        /// True when signing in again needs the user, not only what is stored.
        /// </summary>
        public virtual bool RequireUiAction => false;

        public abstract string AuthenticationFailureMessage { get; }

        /// <summary>
        /// Forgets a one-time token after the controller has taken it.
        /// </summary>
        public virtual void DiscardToken()
        {
        }

        /// <summary>
        /// The part of the on-boarding cookie key that tells this provider (and user) apart.
        /// </summary>
        public virtual string CreateDistinguishedOnBoardingCookieKey()
        {
            return Name;
        }

        /// <summary>
        /// Takes what the user gave in a renewal from the provider of the renewal.
        /// </summary>
        public virtual void CopySettings(IdentityProvider other)
        {
        }

        /// <summary>
        /// The controller sent the user on to this address to sign in there.
        /// </summary>
        public virtual void SeeOther(string location)
        {
        }

        /// <summary>
        /// A provider of the given kind, or null for a kind this client does not know.
        /// </summary>
        public static IdentityProvider Create(string type, string name, string displayName)
        {
            switch (type)
            {
                case CredentialProvider.TypeName:
                    return new CredentialProvider(name, displayName, false, new Credentials());
                case CertificateProvider.TypeName:
                    return new CertificateProvider(name, displayName);
                case SamlProvider.TypeName:
                    return new SamlProvider(name, displayName);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads a provider stored by older settings; null when there is none.
        /// </summary>
        public static IdentityProvider ParseIdentityProvider(byte[] serialized)
        {
            return serialized == null ? null : Serializer.ToObject<IdentityProvider>(Encoding.UTF8.GetString(serialized), new IdentityProviderConverter());
        }
    }
}
