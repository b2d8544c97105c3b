namespace Shared.Http
{
    public static class HttpResponseCode
    {
        public const int HttpClientUnauthorized = 401;
        public const int HttpServerInternalError = 500;

        /// <summary>
        /// True when the controller refused what the user entered (so the user may try again), as
        /// opposed to a missing resource, an API/precondition mismatch or a server error.
        /// </summary>
        public static bool IsHttpErrorInvalidInput(int statusCode)
        {
            // A wrong OTP, password or certificate comes back as 400 (malformed), 401 (rejected),
            // 403 (refused) or 422 (unprocessable); 404/406/412/5xx are not the user's input.
            return statusCode == 400 || statusCode == 401 || statusCode == 403 || statusCode == 422;
        }
    }
}
