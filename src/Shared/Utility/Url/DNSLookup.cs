using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Shared.Utility.Url
{
    public static class DNSLookup
    {
        /// <summary>
        /// Resolves a host name, giving up after the timeout with an IOException. A failed lookup
        /// throws an AggregateException around the resolver's own exception.
        /// </summary>
        public static void Resolve(string host, int timeoutSeconds, out IPHostEntry hostEntry)
        {
            Task<IPHostEntry> lookup = Dns.GetHostEntryAsync(host);
            if (!lookup.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
            {
                throw new IOException($"DNS lookup of {host} timed out");
            }

            hostEntry = lookup.Result;
        }
    }
}
