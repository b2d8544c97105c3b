namespace Shared.Vpn
{
    /// <summary>
    /// A device that carries the tunnels to the sites.
    /// </summary>
    public interface IVpnDevice
    {
    }
}
