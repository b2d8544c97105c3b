// Stand-in for a web browser: it only follows redirects, of http and https URLs alone. It gets the
// URL, follows the Location of each redirect (at most 10), prints every URL it gets and accepts
// any server certificate.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace StandIns
{
    public static class BrowserStandIn
    {
        private const int MaxRedirects = 10;

        public static int Run(string url)
        {
            var handler = new HttpClientHandler
            {
                AllowAutoRedirect = false,
                ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
            };
            using (var client = new HttpClient(handler))
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var current) || (current.Scheme != Uri.UriSchemeHttp && current.Scheme != Uri.UriSchemeHttps))
                {
                    Console.Error.WriteLine($"Not a web URL: {url}");
                    return 2;
                }
                for (var redirects = 0; ; redirects++)
                {
                    Console.WriteLine(current);
                    HttpResponseMessage response;
                    try
                    {
                        response = client.GetAsync(current).GetAwaiter().GetResult();
                    }
                    catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                    {
                        Console.Error.WriteLine($"The request failed: {e.Message}");
                        return 1;
                    }
                    using (response)
                    {
                        // Unlike a browser, this stub never reads or renders the final page, so a
                        // meta refresh or script navigation on it is not followed; only the status
                        // line is printed.
                        if (!IsRedirect(response.StatusCode))
                        {
                            Console.WriteLine($"{(int) response.StatusCode} {response.ReasonPhrase}");
                            return 0;
                        }
                        if (response.Headers.Location == null)
                        {
                            Console.Error.WriteLine($"{(int) response.StatusCode} without Location");
                            return 1;
                        }
                        if (redirects == MaxRedirects)
                        {
                            Console.Error.WriteLine($"More than {MaxRedirects} redirects.");
                            return 1;
                        }
                        current = new Uri(current, response.Headers.Location);
                    }
                }
            }
        }

        private static bool IsRedirect(HttpStatusCode code)
        {
            var number = (int) code;
            return number == 301 || number == 302 || number == 303 || number == 307 || number == 308;
        }
    }
}
