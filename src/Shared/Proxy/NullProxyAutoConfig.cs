namespace Shared.Proxy
{
    /// <summary>
    /// For a system whose proxy settings are left alone: there is no proxy, and nothing is set.
    /// </summary>
    public class NullProxyAutoConfig : IProxyAutoConfig
    {
        public OsProxyConfig GetOsProxyConfig()
        {
            return new OsProxyConfig();
        }

        public void SetOsProxyConfig(OsProxyConfig config)
        {
        }
    }
}
