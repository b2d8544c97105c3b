/*
 * Callback signatures for proxy events: a site's control-channel error or message, and a site
 * status change with both addresses.
 */
namespace Shared.Proxy
{
    public delegate void OnProxyControlChannelErrorReceivedDelegate(string site);

    public delegate void OnProxyControlChannelMessageReceivedDelegate(string site, object message);

    public delegate void OnProxySiteStatusChangedDelegate(Shared.Client.Logic.Components.Sites.Types.Sites sites, string ip4, string ip6);
}
