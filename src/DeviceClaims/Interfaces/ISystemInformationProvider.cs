/*
 * Declares the machine facts gathered as device claims: device id, OS, MAC addresses, custom data,
 * admin rights, version, locale and firewall state.
 */
using System.Collections.Generic;
using Shared.Base.Types;

namespace Shared.Client.DeviceClaims.Interfaces
{
    public interface ISystemInformationProvider
    {
        DeviceInfo DeviceInfo { get; }
        Os OsInformation { get; }
        ComparableList MacAddresses { get; }
        Dictionary<string, object> GetCustomSystemInformation();
        bool IsAdmin();
        string GetClientVersion();
        string GetLocale();
        bool IsFirewallEnabled();
    }
}
