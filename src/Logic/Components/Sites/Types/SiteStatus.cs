namespace Shared.Client.Logic.Components.Sites.Types
{
    /// <summary>
    /// The state of one site's tunnel.
    /// </summary>
    public class SiteStatus
    {
        public SiteState SiteState { get; set; } = SiteState.Down;
        /// <summary>
        /// The gateway the site's tunnel goes to.
        /// </summary>
        public string Gateway { get; set; }
        public string Error { get; set; }
        public int ErrorCode { get; set; }
        public string Host { get; set; }
        public string Ip { get; set; }
        public string Status { get; set; }
    }
}
