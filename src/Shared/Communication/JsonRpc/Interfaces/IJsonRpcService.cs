namespace Shared.Communication.JsonRpc.Interfaces
{
    /// <summary>
    /// Marks a class whose public methods a JSON-RPC peer may call by their exact names.
    /// </summary>
    public interface IJsonRpcService
    {
    }
}
