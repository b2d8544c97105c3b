/*
 * Builds ServiceListener instances from the server communication factory and connection factory
 * given at construction. Each call returns a new listener, and every listener shares the same two
 * factories. Program passes a WebSocket server factory and a LiveAppHandler.
 */
using Shared.Service;
using Shared.Service.Interfaces;

namespace Shared.Client.Service
{
    public class ServiceListenerFactory : IServiceListenerFactory
    {
        private readonly IServiceServerCommunicationFactory _communicationServerFactory;
        private readonly IConnectionFactory _connectionFactory;

        public ServiceListenerFactory(IServiceServerCommunicationFactory communicationServerFactory, IConnectionFactory connectionFactory)
        {
            _communicationServerFactory = communicationServerFactory;
            _connectionFactory = connectionFactory;
        }

        public IServiceListener CreateServiceListener()
        {
            return new ServiceListener(_communicationServerFactory, _connectionFactory);
        }
    }
}
