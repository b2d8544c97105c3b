namespace Shared.Http.Exceptions
{
    /// <summary>
    /// HTTP 406 Not Acceptable (the controller does not accept this API version).
    /// </summary>
    public class HttpNotAcceptableException : HttpException
    {
        public HttpNotAcceptableException(string body)
            : base(406, body)
        {
        }
    }
}
