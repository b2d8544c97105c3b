/*
 * Adapts a WebSocket to blocking send and receive of whole UTF-8 text messages. It turns the
 * socket's closing and failure exceptions into IOException, so callers need to catch only that one
 * type.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Shared.Base.Stream.Interfaces;

namespace Shared.Base.Stream
{
    /// <summary>
    /// A WebSocket on which each text message is one message.
    /// </summary>
    public class WebSocketCommunication : ITextMessageCommunication
    {
        private readonly WebSocket _socket;
        private readonly object _sendLock = new object();

        public WebSocketCommunication(WebSocket socket)
        {
            _socket = socket;
        }

        public void Send(string message)
        {
            var bytes = Encoding.UTF8.GetBytes(message);
            // A WebSocket takes one send at a time.
            lock (_sendLock)
            {
                try
                {
                    // The whole message goes out as one frame with endOfMessage set, and the call
                    // blocks until the send completes.
                    _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                }
                catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    throw new IOException("The connection is closed.", e);
                }
            }
        }

        /// <summary>
        /// Receive takes no lock, so only one thread may read at a time; JsonRpcWorker calls it
        /// from its single receive thread.
        /// </summary>
        public string Receive()
        {
            // Messages larger than the 8 KB buffer arrive in several reads and are joined in the
            // MemoryStream. A 20000-byte message takes at least three reads of up to 8192, 8192
            // and 3616 bytes.
            var buffer = new byte[8192];
            using (var message = new MemoryStream())
            {
                try
                {
                    while (true)
                    {
                        var result = _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            throw new IOException("The connection was closed by the peer.");
                        }

                        message.Write(buffer, 0, result.Count);
                        if (result.EndOfMessage)
                        {
                            return Encoding.UTF8.GetString(message.ToArray());
                        }
                    }
                }
                catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    throw new IOException("The connection is closed.", e);
                }
            }
        }

        public void Dispose()
        {
            // Abort ends the connection without a close handshake before the socket is released.
            _socket.Abort();
            _socket.Dispose();
        }
    }
}
