using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.ControlChannel.Contracts;

namespace Shared.Client.Logic.Components.ClientApps
{
    public static class ClientAppParser
    {
        public static List<ClientApp> Parse(AppsContract apps)
        {
            throw new NotImplementedException();
        }
    }
}
