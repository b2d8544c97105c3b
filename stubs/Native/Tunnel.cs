// An open TLS tunnel of the OpenSSL stand-in, shared with the SDP proxy stand-in. Its framing is
// the control packet itself: byte 0 type, byte 1 subtype, bytes 2-3 big-endian body length, body.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Openssl
{
    internal sealed class Tunnel
    {
        private const int HeaderSize = 4;

        // Handles are table keys rather than GCHandles, so a handle used after its disconnect
        // finds nothing instead of another object.
        private static readonly ConcurrentDictionary<long, Tunnel> Handles = new ConcurrentDictionary<long, Tunnel>();
        private static long _lastHandle;

        private readonly TcpClient _client;
        private readonly SslStream _stream;
        private readonly object _writeLock = new object();
        private int _closed;
        private Task<byte[]> _pending;

        public Tunnel(TcpClient client, SslStream stream)
        {
            _client = client;
            _stream = stream;
        }

        public static IntPtr Register(Tunnel tunnel)
        {
            long handle = Interlocked.Increment(ref _lastHandle);
            Handles[handle] = tunnel;
            return new IntPtr(handle);
        }

        /// <summary>
        /// The tunnel behind the handle, or null when it was released or never existed.
        /// </summary>
        public static Tunnel Find(IntPtr handle)
        {
            return Handles.TryGetValue(handle.ToInt64(), out Tunnel tunnel) ? tunnel : null;
        }

        public static Tunnel Release(IntPtr handle)
        {
            return Handles.TryRemove(handle.ToInt64(), out Tunnel tunnel) ? tunnel : null;
        }

        /// <summary>
        /// Starts reading the first packet and waits for it; true when the tunnel ended before one
        /// arrived. A packet that arrives is kept for ReadPacket.
        /// </summary>
        public bool EndsBeforeFirstPacket(TimeSpan wait)
        {
            _pending = Task.Run(ReadNext);
            return _pending.Wait(wait) && _pending.Result == null;
        }

        /// <summary>
        /// The next whole control packet, header included; null at the end of the tunnel or on
        /// an error. Only one thread may read.
        /// </summary>
        public byte[] ReadPacket()
        {
            Task<byte[]> pending = Interlocked.Exchange(ref _pending, null);
            return pending != null ? pending.GetAwaiter().GetResult() : ReadNext();
        }

        private byte[] ReadNext()
        {
            try
            {
                var header = new byte[HeaderSize];
                _stream.ReadExactly(header, 0, HeaderSize);
                var packet = new byte[HeaderSize + header[2] * 256 + header[3]];
                Array.Copy(header, packet, HeaderSize);
                _stream.ReadExactly(packet, HeaderSize, packet.Length - HeaderSize);
                return packet;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the bytes as they are; length on success, -1 when the tunnel is closed.
        /// </summary>
        public int Write(byte[] buffer, int length)
        {
            lock (_writeLock)
            {
                if (_closed != 0)
                {
                    return -1;
                }
                try
                {
                    _stream.Write(buffer, 0, length);
                    _stream.Flush();
                    return length;
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    Close();
                    return -1;
                }
            }
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }
            try
            {
                // Shutdown also wakes a reader blocked on the socket.
                _client.Client.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
            _stream.Dispose();
            _client.Dispose();
        }
    }
}
