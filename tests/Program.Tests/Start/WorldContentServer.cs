using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Program.Tests.Authentication;
using Program.Tests.Persistence;

namespace Program.Tests.Start
{
    // The released world content (Assets/WorldContent) served on 127.0.0.1 as the README says,
    // with Python's http.server, while it lives.
    internal sealed class WorldContentServer : IDisposable
    {
        private readonly Process _process;

        public string Url { get; }

        public WorldContentServer()
        {
            // The port is free when checked, but another process could take it before Python binds
            // it.
            int port = LocalAuthServer.FreePort();
            Url = $"http://127.0.0.1:{port}/";
            _process = Process.Start(new ProcessStartInfo("python3",
                $"-m http.server {port} --bind 127.0.0.1 --directory \"{Path.Combine(PlayerDatabase.RepositoryRoot, "Assets", "WorldContent")}\"")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            // Both pipes are drained in the background so the server never blocks on full output
            // buffers.
            _ = _process.StandardError.ReadToEndAsync();
            _ = _process.StandardOutput.ReadToEndAsync();
            // Up to 100 attempts 100 ms apart give the server about ten seconds to start
            // listening.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using var probe = new TcpClient();
                    probe.Connect(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // A throwing constructor leaves the caller nothing to dispose, so the process is
            // stopped here first.
            Dispose();
            throw new IOException("http.server did not start");
        }

        public void Dispose()
        {
            // Killing an exited process would throw, so the state is checked first.
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
            _process.Dispose();
        }
    }
}
