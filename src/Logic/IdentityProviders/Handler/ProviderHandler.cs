using System;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.Logic.IdentityProviders.Handler
{
    /// <summary>
    /// Drives the prompt that renews an expiring sign-in.
    /// </summary>
    public class ProviderHandler
    {
        public IdentityProvider Provider => throw new NotImplementedException();

        public void RenewToken(int timeLeft, Action onRenewed, bool flag)
        {
            throw new NotImplementedException();
        }

        public void DisplayErrorMessage(ErrorMessage errorMessage)
        {
            throw new NotImplementedException();
        }

        public void CleanUp()
        {
            throw new NotImplementedException();
        }
    }
}
