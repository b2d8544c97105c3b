using System;

namespace Shared.Client.Url
{
    /// <summary>
    /// A controller URL or profile link that cannot be used; UserFriendlyError says why, for the
    /// user.
    /// </summary>
    public class UrlException : Exception
    {
        public string UserFriendlyError { get; }

        public UrlException(string message, string userFriendlyError) : base(message)
        {
            UserFriendlyError = userFriendlyError;
        }
    }
}
