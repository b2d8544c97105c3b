namespace Shared.Http.Exceptions
{
    /// <summary>
    /// HTTP 303 See Other: the login continues at an external identity provider.
    /// </summary>
    public class HttpSeeOtherException : HttpException
    {
        /// <summary>
        /// The redirect target (the Location header).
        /// </summary>
        public string Location { get; }

        public HttpSeeOtherException(string body, string location)
            : base(303, body)
        {
            Location = location;
        }
    }
}
