using System;
using Shared.Service.Headless;
using Shared.Service.Interfaces;

namespace Shared.Service
{
    /// <summary>
    /// Accepts local connections and hands each one to the connection factory.
    /// </summary>
    public class ServiceListener : IDisposable
    {
        private readonly IServiceServerCommunicationFactory _communicationServerFactory;
        private readonly HeadlessConnectionFactory _connectionFactory;

        public ServiceListener(IServiceServerCommunicationFactory communicationServerFactory, HeadlessConnectionFactory connectionFactory)
        {
            _communicationServerFactory = communicationServerFactory;
            _connectionFactory = connectionFactory;
        }

        public void Start()
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
