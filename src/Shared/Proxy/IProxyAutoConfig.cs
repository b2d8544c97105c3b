namespace Shared.Proxy
{
    /// <summary>
    /// Reads and sets the operating system's proxy settings.
    /// </summary>
    public interface IProxyAutoConfig
    {
        OsProxyConfig GetOsProxyConfig();
        void SetOsProxyConfig(OsProxyConfig config);
    }
}
