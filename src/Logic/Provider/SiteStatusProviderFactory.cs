using System;
using Shared.Client.Logic.Components.Login;

namespace Shared.Client.Logic.Provider
{
    public class SiteStatusProviderFactory
    {
        public SiteStatusProvider Create(LoginData loginData)
        {
            throw new NotImplementedException();
        }
    }
}
