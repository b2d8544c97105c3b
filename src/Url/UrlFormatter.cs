using System;
using System.Web;
using Shared.Client.Logic.Provider.Contracts;

namespace Shared.Client.Url
{
    /// <summary>
    /// Reads controller URLs and profile links. A profile link is a controller URL whose query
    /// parameter "config" holds the profile settings as base64url JSON.
    /// </summary>
    public static class UrlFormatter
    {
        private const string ConfigParameter = "config";

        public static Uri NormalizedControllerUrl(string url, out string fullProfileLink)
        {
            throw new NotImplementedException();
        }

        public static UrlConfigContract ParseUrlConfig(string fullProfileLink)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The embedded profile settings of a URL, or null when it has none.
        /// </summary>
        public static string GetUrlConfig(Uri url)
        {
            return url == null ? null : HttpUtility.ParseQueryString(url.Query)[ConfigParameter];
        }

        public static Uri ValidateControllerUrl(string url, out UrlConfigContract urlConfig)
        {
            throw new NotImplementedException();
        }
    }
}
