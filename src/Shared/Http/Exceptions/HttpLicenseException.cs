namespace Shared.Http.Exceptions
{
    /// <summary>
    /// The controller refused the request because its user licence limit is reached (402 from
    /// <see cref="HttpException.FromStatusCode"/>).
    /// </summary>
    public class HttpLicenseException : HttpException
    {
        public HttpLicenseException(int statusCode, string body)
            : base(statusCode, body)
        {
        }
    }
}
