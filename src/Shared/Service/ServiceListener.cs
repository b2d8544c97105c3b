/*
 * Start starts the server factory, then one long-lived thread takes communications from its Accept
 * until that returns null, starting a further thread for each. Each serving thread offers its
 * communication to the connection factory, which keeps it when it returns a live app; otherwise it
 * is disposed here. Dispose only stops the server factory, and the loop ends once Accept returns
 * null.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Service;
using Shared.Debug;
using Shared.Service.Interfaces;
using Shared.Utility.Thread;

namespace Shared.Service
{
    /// <summary>
    /// Accepts local connections and hands each one, on its own thread, to the connection
    /// factory.
    /// </summary>
    public class ServiceListener : IServiceListener
    {
        private readonly IServiceServerCommunicationFactory _communicationServerFactory;
        private readonly IConnectionFactory _connectionFactory;

        public ServiceListener(IServiceServerCommunicationFactory communicationServerFactory, IConnectionFactory connectionFactory)
        {
            _communicationServerFactory = communicationServerFactory;
            _connectionFactory = connectionFactory;
        }

        public void Start()
        {
            _communicationServerFactory.Start();
            LongThread.Run(() =>
            {
                ITextMessageCommunication communication;
                while ((communication = _communicationServerFactory.Accept()) != null)
                {
                    // This copy is needed because the lambda would otherwise capture the loop's
                    // shared variable, which the next Accept overwrites before the thread runs.
                    var accepted = communication;
                    LongThread.Run(() => Serve(accepted), "Service Connection");
                }
            }, "Service Listener");
        }

        private void Serve(ITextMessageCommunication communication)
        {
            try
            {
                if (_connectionFactory.CreateLiveApp(communication) != null)
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Connection failed: {e.Message}");
            }

            // Reached when no live app took the communication or creating one threw, so the
            // connection is released rather than left open.
            communication.Dispose();
        }

        public void Dispose()
        {
            _communicationServerFactory.Stop();
        }
    }
}
