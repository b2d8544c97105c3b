namespace Shared.Proxy
{
    /// <summary>
    /// The operating system's proxy settings.
    /// </summary>
    public class OsProxyConfig
    {
        public string AutoConfigUrl { get; set; } = "";
        public bool IsAutoConfigUrlEnabled { get; set; }
        public ProxyServerSetting HttpProxy { get; set; } = new ProxyServerSetting();

        public int TotalProxies => HttpProxy.IsEnabled ? 1 : 0;

        /// <summary>
        /// The proxy auto-config script in force; empty when there is none.
        /// </summary>
        public string GetProxyAutoConfigScript()
        {
            return "";
        }
    }
}
