using System;

namespace Shared.Http.Exceptions
{
    /// <summary>
    /// The server answered with an error status. Deliberately not an IOException: callers catch
    /// IOException (no answer) before HttpException (a refusal).
    /// </summary>
    public class HttpException : Exception
    {
        public int StatusCode { get; }

        /// <summary>
        /// The raw response body.
        /// </summary>
        public string Body { get; }

        public HttpException(int statusCode, string body)
            : base($"HTTP {statusCode}")
        {
            StatusCode = statusCode;
            Body = body;
        }

        /// <summary>
        /// The exception for a status code: 303 HttpSeeOtherException (with location),
        /// 401 HttpUnauthorizedException, 402 HttpLicenseException (the controller's licence-limit
        /// answer, "Payment Required"), 404 HttpNotFoundException, 406 HttpNotAcceptableException,
        /// 412 HttpPreconditionFailedException, 500 HttpInternalServerError, otherwise HttpException.
        /// </summary>
        public static HttpException FromStatusCode(int statusCode, string body, string location)
        {
            switch (statusCode)
            {
                case 303:
                    return new HttpSeeOtherException(body, location);
                case 401:
                    return new HttpUnauthorizedException(body);
                case 402:
                    return new HttpLicenseException(statusCode, body);
                case 404:
                    return new HttpNotFoundException(body);
                case 406:
                    return new HttpNotAcceptableException(body);
                case 412:
                    return new HttpPreconditionFailedException(body);
                case 500:
                    return new HttpInternalServerError(body);
                default:
                    return new HttpException(statusCode, body);
            }
        }
    }
}
