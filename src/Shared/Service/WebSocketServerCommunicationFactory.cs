using System;
using System.Net;
using System.Net.WebSockets;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Service.Interfaces;

namespace Shared.Service
{
    /// <summary>
    /// Accepts WebSocket connections on 127.0.0.1 at the given port.
    /// </summary>
    public class WebSocketServerCommunicationFactory : IServiceServerCommunicationFactory
    {
        private readonly int _port;
        private HttpListener _listener;

        public WebSocketServerCommunicationFactory(int port)
        {
            _port = port;
        }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{_port}/");
            _listener.Start();
        }

        public ITextMessageCommunication Accept()
        {
            while (true)
            {
                try
                {
                    var context = _listener.GetContext();
                    if (!context.Request.IsWebSocketRequest)
                    {
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                        continue;
                    }

                    return new WebSocketCommunication(context.AcceptWebSocketAsync(null).GetAwaiter().GetResult().WebSocket);
                }
                catch (WebSocketException)
                {
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return null;
                }
            }
        }

        public void Stop()
        {
            _listener?.Close();
        }
    }
}
