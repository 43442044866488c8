using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Program.Tests.Authentication
{
    // A tiny account service on 127.0.0.1 for the sign-in tests: it answers each request with
    // the handler's (status, JSON body) and remembers what it was sent. WOH_AUTH_API_URL points
    // the game's AuthApiClient at it while it runs; Dispose stops it and restores the variable.
    internal sealed class LocalAuthServer : IDisposable
    {
        public const string BasePath = "/auth/api/v1";

        internal sealed class Received
        {
            public string Method;
            public string Path;
            public string Authorization;
            public string Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<Received, (int status, string body)> _handler;
        private readonly string _previousUrl = Environment.GetEnvironmentVariable("WOH_AUTH_API_URL");

        public ConcurrentQueue<Received> Requests { get; } = new ConcurrentQueue<Received>();

        public LocalAuthServer(Func<Received, (int status, string body)> handler)
        {
            _handler = handler;
            int port = FreePort();
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            // No trailing slash: the client must keep the last segment of the base itself.
            Environment.SetEnvironmentVariable("WOH_AUTH_API_URL", $"http://127.0.0.1:{port}{BasePath}");
            Task.Run(ServeAsync);
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Frames on the wall clock until the condition holds, for up to `seconds`: the store's answers and
        // the socket's messages arrive between frames.
        public static bool RunUntil(Func<bool> done, int seconds = 20)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
            return done();
        }

        // Runs engine frames until the task finishes (requests complete on the engine loop).
        public static T Await<T>(UniTask<T> task)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (task.Status == UniTaskStatus.Pending && clock.Elapsed < TimeSpan.FromSeconds(20))
            {
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
            return task.GetAwaiter().GetResult();
        }

        public static void Await(UniTask task)
        {
            Await(AsBool(task));
        }

        private static async UniTask<bool> AsBool(UniTask task)
        {
            await task;
            return true;
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var request = new Received
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Authorization = context.Request.Headers["Authorization"],
                    Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd(),
                };
                Requests.Enqueue(request);
                var (status, body) = _handler(request);
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WOH_AUTH_API_URL", _previousUrl);
            try { _listener.Stop(); } catch (ObjectDisposedException) { }
            _listener.Close();
        }
    }
}
