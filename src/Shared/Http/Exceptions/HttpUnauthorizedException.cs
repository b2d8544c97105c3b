/*
 * Raised for status 401; the base HttpException gets the code and the response body.
 */
namespace Shared.Http.Exceptions
{
    /// <summary>
    /// HTTP 401 Unauthorized.
    /// </summary>
    public class HttpUnauthorizedException : HttpException
    {
        public HttpUnauthorizedException(string body)
            : base(401, body)
        {
        }
    }
}
