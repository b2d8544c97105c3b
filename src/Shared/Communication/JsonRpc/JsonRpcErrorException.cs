using System.IO;

namespace Shared.Communication.JsonRpc
{
    /// <summary>
    /// The peer answered a request with a JSON-RPC error.
    /// </summary>
    public class JsonRpcErrorException : IOException
    {
        public int Code { get; }

        public JsonRpcErrorException(int code, string message) : base(message)
        {
            Code = code;
        }
    }
}
