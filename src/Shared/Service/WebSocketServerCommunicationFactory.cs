/*
 * Turns an HttpListener on loopback into a stream of WebSocket communications for an accept loop.
 * Start must run before Accept. Accept blocks until a WebSocket upgrade arrives and answers plain
 * HTTP requests itself on the way. It returns null once the listener fails or is closed, so Stop
 * ends the caller's loop.
 */
using System;
using System.Net;
using System.Net.WebSockets;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Service.Interfaces;

namespace Shared.Service
{
    /// <summary>
    /// Accepts WebSocket connections on 127.0.0.1 at the given port. The plain request
    /// GET /saml?token=... is where an identity provider sends the user back with a SAML token.
    /// </summary>
    public class WebSocketServerCommunicationFactory : IServiceServerCommunicationFactory
    {
        private readonly int _port;
        private readonly Action<string> _samlTokenReceived;
        private HttpListener _listener;

        public WebSocketServerCommunicationFactory(int port, Action<string> samlTokenReceived)
        {
            _port = port;
            _samlTokenReceived = samlTokenReceived;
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
                        // Only the path /saml with a token parameter counts: GET /saml?token=abc
                        // hands "abc" to the callback and gets 200, while /saml without a token,
                        // or any other path, gets 400.
                        var token = context.Request.Url.AbsolutePath == "/saml" ? context.Request.QueryString["token"] : null;
                        if (token != null)
                        {
                            _samlTokenReceived(token);
                        }
                        context.Response.StatusCode = token != null ? 200 : 400;
                        context.Response.Close();
                        continue;
                    }

                    // A failed upgrade throws WebSocketException, which is swallowed so the loop
                    // waits for the next request instead of ending.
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
