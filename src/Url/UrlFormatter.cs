using System;
using Shared.Client.Logic.Provider.Contracts;

namespace Shared.Client.Url
{
    /// <summary>
    /// Reads controller URLs and profile links.
    /// </summary>
    public static class UrlFormatter
    {
        public static Uri NormalizedControllerUrl(string url, out string fullProfileLink)
        {
            throw new NotImplementedException();
        }

        public static UrlConfigContract ParseUrlConfig(string fullProfileLink)
        {
            throw new NotImplementedException();
        }

        public static string GetUrlConfig(Uri url)
        {
            throw new NotImplementedException();
        }

        public static Uri ValidateControllerUrl(string url, out UrlConfigContract urlConfig)
        {
            throw new NotImplementedException();
        }
    }
}
