using System;
using Shared.Base.Types;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;

namespace Shared.Client.Logic.Components.VpnDriver
{
    public delegate void VpnDriverSettingsChangedDelegate(SessionDetailsContract sessionDetails);

    /// <summary>
    /// Deploys each new site configuration to the VPN device and reports the tunnel state back.
    /// </summary>
    public class VpnDriverLogic
    {
        public event VpnDriverSettingsChangedDelegate OnVpnDriverSettingsChanged;

        public SessionDetailsContract SessionDetails => throw new NotImplementedException();

        public LogicStatus Status => throw new NotImplementedException();

        public void Process(Time currentTime)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
