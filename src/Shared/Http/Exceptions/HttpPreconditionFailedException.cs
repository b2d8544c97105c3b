namespace Shared.Http.Exceptions
{
    /// <summary>
    /// HTTP 412 Precondition Failed (on-boarding or OTP required, details in the body).
    /// </summary>
    public class HttpPreconditionFailedException : HttpException
    {
        public HttpPreconditionFailedException(string body)
            : base(412, body)
        {
        }
    }
}
