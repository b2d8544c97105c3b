using System;

namespace Shared.Client.Logic.IdentityProviders
{
    /// <summary>
    /// A way to sign in that the controller offers, known by its name and shown by its display
    /// name.
    /// </summary>
    public abstract class IdentityProvider
    {
        public string Name { get; }
        public string DisplayName { get; }

        protected IdentityProvider(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public virtual bool RequireUiAction => throw new NotImplementedException();

        public virtual string AuthenticationFailureMessage => throw new NotImplementedException();

        public virtual void DiscardToken()
        {
            throw new NotImplementedException();
        }

        public virtual string CreateDistinguishedOnBoardingCookieKey()
        {
            throw new NotImplementedException();
        }

        public virtual void CopySettings(IdentityProvider other)
        {
            throw new NotImplementedException();
        }

        public virtual void SeeOther(string location)
        {
            throw new NotImplementedException();
        }

        public static IdentityProvider ParseIdentityProvider(byte[] serialized)
        {
            throw new NotImplementedException();
        }
    }
}
