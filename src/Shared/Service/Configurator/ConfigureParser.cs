using System;
using Shared.Client.App.Interfaces;
using Shared.Client.Logic.IdentityProviders;
using Shared.Client.Logic.Profile;
using Shared.Client.Url;
using Shared.Communication.JsonRpc.Interfaces;

namespace Shared.Service.Configurator
{
    /// <summary>
    /// Applies the commands of a configuration client to the setup of the headless service. The
    /// one command is the JSON-RPC request "configure" with "url" (a profile link) and either
    /// "username" and "password" or "certificate" (the name of a client certificate); giving it
    /// is the administrator's approval.
    /// </summary>
    public class ConfigureParser : IJsonRpcService
    {
        private readonly IConfiguratorManager _configuratorManager;
        private readonly Setup _setup;

        public ConfigureParser(IConfiguratorManager configuratorManager, Setup setup)
        {
            _configuratorManager = configuratorManager;
            _setup = setup;
        }

        public bool configure(string url, string username, string password, string certificate)
        {
            ValidateProfileLink(url);
            var credentials = string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password) ? null : new Credentials { Username = username, Password = password };
            if (string.IsNullOrEmpty(certificate) && (string.IsNullOrEmpty(credentials?.Username) || string.IsNullOrEmpty(credentials.Password)))
            {
                throw new ArgumentException("Give a username and a password, or the name of a client certificate.");
            }

            _configuratorManager.Configure(new Uri(url), credentials, string.IsNullOrEmpty(certificate) ? null : certificate);
            _setup.AcceptUserApproval();
            return true;
        }

        private static void ValidateProfileLink(string url)
        {
            try
            {
                UrlFormatter.ValidateControllerUrl(url, out var urlConfig);
                if (string.IsNullOrEmpty(urlConfig.IdentityProviderName))
                {
                    throw new ArgumentException("The URL must be a profile link.");
                }
            }
            catch (UrlException e)
            {
                throw new ArgumentException(e.UserFriendlyError);
            }
        }
    }
}
