using System;
using Shared.Communication.JsonRpc.Interfaces;

namespace Shared.Communication.JsonRpc
{
    /// <summary>
    /// One JSON-RPC 2.0 peer over one text message connection.
    /// </summary>
    public class JsonRpcWorker : IDisposable
    {
        public T RequestWithObject<T>(string method, object parameters)
        {
            throw new NotImplementedException();
        }

        public void UpgradeService(IJsonRpcService service)
        {
            throw new NotImplementedException();
        }

        public void WaitForDisconnect()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
