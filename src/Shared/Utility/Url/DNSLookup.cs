using System;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Shared.Utility.Url
{
    public static class DNSLookup
    {
        /// <summary>
        /// Resolves a host name, giving up after the timeout with an IOException. A failed lookup
        /// throws the resolver's own exception (usually a SocketException).
        /// </summary>
        public static void Resolve(string host, int timeoutSeconds, out IPHostEntry hostEntry)
        {
            Task<IPHostEntry> lookup = Dns.GetHostEntryAsync(host);
            bool completed;
            try
            {
                completed = lookup.Wait(TimeSpan.FromSeconds(timeoutSeconds));
            }
            catch (AggregateException exception) when (exception.InnerExceptions.Count == 1)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }

            if (!completed)
            {
                throw new IOException($"DNS lookup of {host} timed out");
            }

            hostEntry = lookup.Result;
        }
    }
}
