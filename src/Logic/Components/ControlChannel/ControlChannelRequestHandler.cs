/*
 * Wraps the Task of a JSON-RPC call to a gateway. Callers poll ResultCollected, which is true once
 * the task has finished in any way, and then call GetResult. Gateway error codes are turned into
 * the exceptions the rest of the client catches. Any failure other than a JsonRpcErrorException
 * passes through unchanged.
 */
using System.Threading.Tasks;
using Shared.Base.Exceptions;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Exceptions;
using Shared.Communication.JsonRpc;

namespace Shared.Client.Logic.Components.ControlChannel
{
    /// <summary>
    /// A request to a gateway in flight. Its result is read once; a gateway error becomes the
    /// exception of its code.
    /// </summary>
    public class ControlChannelRequestHandler<T> : IControlChannelRequestHandler<T>
    {
        /// <summary>
        /// Codes -32001 to -32006 lie in the range that JSON-RPC 2.0 leaves to the server. Each
        /// maps to one exception type in GetResult.
        /// </summary>
        public const int ClaimsTokenNeedsRefresh = -32001;
        public const int NewClaimsTokenRequired = -32002;
        public const int NewEntitlementTokenRequired = -32003;
        public const int SessionNotFound = -32004;
        public const int ApiVersionIncompatible = -32005;
        public const int UntrustedClaimsTokenInvalid = -32006;

        private readonly Task<T> _request;

        public ControlChannelRequestHandler(Task<T> request)
        {
            _request = request;
        }

        public bool ResultCollected()
        {
            return _request.IsCompleted;
        }

        public T GetResult()
        {
            try
            {
                // Blocks the calling thread until the task ends if it has not ended yet.
                return _request.GetAwaiter().GetResult();
            }
            catch (JsonRpcErrorException e)
            {
                switch (e.Code)
                {
                    case ClaimsTokenNeedsRefresh:
                        throw new ClaimsTokenNeedsRefreshException(e.Message);
                    case NewClaimsTokenRequired:
                        throw new NewClaimsTokenRequiredException(e.Message);
                    case NewEntitlementTokenRequired:
                        throw new NewEntitlementTokenRequiredException(e.Message);
                    case SessionNotFound:
                        throw new SessionNotFoundException(e.Message);
                    case ApiVersionIncompatible:
                        // Only this case keeps the JSON-RPC error as the inner exception.
                        throw new ApiVersionIncompatibleException(e.Message, e);
                    case UntrustedClaimsTokenInvalid:
                        throw new UntrustedClaimsTokenInvalidException(e.Message);
                    default:
                        // An unlisted code, such as -32099, becomes OperationFailedException with
                        // the gateway's message.
                        throw new OperationFailedException(e.Message);
                }
            }
        }
    }
}
