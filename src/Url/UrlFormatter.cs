using System;
using System.Text;
using System.Web;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Utility.Json;

namespace Shared.Client.Url
{
    /// <summary>
    /// Reads controller URLs and profile links. A profile link is a controller URL whose query
    /// parameter "config" holds the profile settings (UrlConfigContract) as base64url JSON.
    /// </summary>
    public static class UrlFormatter
    {
        private const string ConfigParameter = "config";

        /// <summary>
        /// The controller URL without query and fragment; fullProfileLink is the given URL when it
        /// carries a config, else null.
        /// </summary>
        public static Uri NormalizedControllerUrl(string url, out string fullProfileLink)
        {
            var uri = new Uri(url.Contains("://") ? url : "https://" + url);
            fullProfileLink = string.IsNullOrEmpty(GetUrlConfig(uri)) ? null : uri.ToString();
            return new UriBuilder(uri) { Query = "", Fragment = "" }.Uri;
        }

        /// <summary>
        /// Throws a FormatException when the config is not base64url JSON.
        /// </summary>
        public static UrlConfigContract ParseUrlConfig(string fullProfileLink)
        {
            var config = GetUrlConfig(new Uri(fullProfileLink)).Replace('-', '+').Replace('_', '/');
            config = config.PadRight(config.Length + (4 - config.Length % 4) % 4, '=');
            return Serializer.ToObject<UrlConfigContract>(Encoding.UTF8.GetString(Convert.FromBase64String(config)));
        }

        /// <summary>
        /// The embedded profile settings of a URL, or null when it has none.
        /// </summary>
        public static string GetUrlConfig(Uri url)
        {
            return url == null ? null : HttpUtility.ParseQueryString(url.Query)[ConfigParameter];
        }

        /// <summary>
        /// Checks that the text is a usable https URL of a controller and reads its embedded
        /// settings (empty when there are none). Throws a UrlException otherwise.
        /// </summary>
        public static Uri ValidateControllerUrl(string url, out UrlConfigContract urlConfig)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new UrlException("The URL is empty.", "Please enter the address of your controller.");
            }

            Uri controllerUrl;
            string fullProfileLink;
            try
            {
                controllerUrl = NormalizedControllerUrl(url.Trim(), out fullProfileLink);
            }
            catch (UriFormatException e)
            {
                throw new UrlException(e.Message, $"'{url}' is not a valid address.");
            }

            if (controllerUrl.Scheme != Uri.UriSchemeHttps)
            {
                throw new UrlException($"Scheme {controllerUrl.Scheme} is not https.", "The controller address must start with https://.");
            }

            try
            {
                urlConfig = fullProfileLink == null ? new UrlConfigContract() : ParseUrlConfig(fullProfileLink);
            }
            catch (FormatException e)
            {
                throw new UrlException(e.Message, "The profile link is damaged. Please ask your administrator for a new one.");
            }

            return controllerUrl;
        }
    }
}
