namespace Shared.Http.Exceptions
{
    /// <summary>
    /// HTTP 500 Internal Server Error.
    /// </summary>
    public class HttpInternalServerError : HttpException
    {
        public HttpInternalServerError(string body)
            : base(500, body)
        {
        }
    }
}
