/*
 * Callback signatures for DNS settings changes and FIPS setting updates.
 */
namespace Shared.Client.Logic.Components.Controller
{
    public delegate void DnsSettingsChanged();

    public delegate void FipsEnabledConfigUpdated(bool fipsEnabled);
}
