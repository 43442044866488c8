// Stand-in for the socket half of PurrNet's transports: TCP on this machine with a framing of its
// own (each message: a 4-byte little-endian length, then that many bytes). A reader thread per
// connection queues whole messages; the NetworkManager takes them on the engine's main thread.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PurrNet.Transports
{
    /// <summary>One TCP connection, either side.</summary>
    internal sealed class SocketLink
    {
        private const int MaxMessage = 64 * 1024 * 1024;

        private readonly Socket _socket;
        private readonly ConcurrentQueue<byte[]> _inbox = new ConcurrentQueue<byte[]>();
        private readonly object _sendLock = new object();
        private volatile bool _ended;
        private int _closed;

        internal SocketLink(Socket socket)
        {
            _socket = socket;
            _socket.NoDelay = true;
            var reader = new Thread(ReadLoop) { IsBackground = true, Name = "PurrNet socket reader" };
            reader.Start();
        }

        /// <summary>The connection is gone (the other side closed it, it broke, or Close was called) and every message it brought has been taken.</summary>
        public bool ended => _ended && _inbox.IsEmpty;

        /// <summary>Connects to address:port; the task ends with the link, or fails (refused, unreachable).</summary>
        public static async Task<SocketLink> ConnectAsync(string address, ushort port)
        {
            var ip = IPAddress.TryParse(address, out var parsed) ? parsed : (await Dns.GetHostAddressesAsync(address))[0];
            var socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                await socket.ConnectAsync(new IPEndPoint(ip, port));
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            return new SocketLink(socket);
        }

        public bool TryReceive(out byte[] message) => _inbox.TryDequeue(out message);

        /// <summary>Sends one message; a broken connection ends the link.</summary>
        public void Send(byte[] message)
        {
            if (_ended)
                return;
            var frame = new byte[4 + message.Length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), message.Length);
            Buffer.BlockCopy(message, 0, frame, 4, message.Length);
            try
            {
                lock (_sendLock)
                {
                    int sent = 0;
                    while (sent < frame.Length)
                        sent += _socket.Send(frame, sent, frame.Length - sent, SocketFlags.None);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Close()
        {
            _ended = true;
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return;
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            _socket.Close();
        }

        private void ReadLoop()
        {
            var header = new byte[4];
            try
            {
                while (true)
                {
                    if (!ReadExactly(header))
                        break;
                    int length = BitConverter.ToInt32(header, 0);
                    if (length < 0 || length > MaxMessage)
                        break;
                    var message = new byte[length];
                    if (!ReadExactly(message))
                        break;
                    _inbox.Enqueue(message);
                }
            }
            catch (Exception)
            {
            }
            _ended = true;
        }

        private bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = _socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }
    }

    /// <summary>A listening TCP socket; accepted connections queue up for the server to take.</summary>
    internal sealed class SocketListener
    {
        private readonly Socket _socket;
        private readonly ConcurrentQueue<SocketLink> _accepted = new ConcurrentQueue<SocketLink>();
        private volatile bool _stopped;

        private SocketListener(Socket socket)
        {
            _socket = socket;
            var acceptor = new Thread(AcceptLoop) { IsBackground = true, Name = "PurrNet socket listener" };
            acceptor.Start();
        }

        /// <summary>Listens on address:port; null (with the reason) when the port cannot be had.</summary>
        public static SocketListener TryListen(string address, ushort port, out string error)
        {
            error = null;
            var ip = IPAddress.TryParse(address, out var parsed) ? parsed : IPAddress.Loopback;
            var socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Bind(new IPEndPoint(ip, port));
                socket.Listen(64);
            }
            catch (SocketException e)
            {
                socket.Dispose();
                error = e.Message;
                return null;
            }
            return new SocketListener(socket);
        }

        public bool TryAccept(out SocketLink link) => _accepted.TryDequeue(out link);

        public void Stop()
        {
            _stopped = true;
            _socket.Close();
            while (_accepted.TryDequeue(out var link))
                link.Close();
        }

        private void AcceptLoop()
        {
            try
            {
                while (!_stopped)
                {
                    var socket = _socket.Accept();
                    if (_stopped)
                    {
                        socket.Close();
                        break;
                    }
                    _accepted.Enqueue(new SocketLink(socket));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
