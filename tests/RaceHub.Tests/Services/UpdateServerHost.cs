/*
 * Serves fixed text files over HTTP on the loopback address. A free port is found, an HttpListener
 * serves on it in a background loop, and each request's path is logged and answered from Files or
 * with 404. Files and Requested are concurrent collections, so tests can fill and clear them while
 * the loop reads them.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace RaceHub.Tests.Services
{
    /// <summary>
    /// The download server on this machine: files by path on 127.0.0.1 with a free port; everything asked is logged.
    /// </summary>
    public sealed class UpdateServerHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly ConcurrentDictionary<string, string> Files = new ConcurrentDictionary<string, string>();
        public readonly ConcurrentQueue<string> Requested = new ConcurrentQueue<string>();
        public string Url { get; }

        public UpdateServerHost()
        {
            // Port 0 lets the system pick a free port. The probe is stopped at once so that the
            // listener can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The loop runs on the thread pool and is not awaited, so the constructor returns
            // while it serves.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Once the listener is stopped, GetContextAsync throws, and returning here ends
                // the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                // The key is the unescaped path without its leading slash, so
                // "/lcdupdate/lcd/UGTLCDV2-2.4.hex" looks up "lcdupdate/lcd/UGTLCDV2-2.4.hex".
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
                Requested.Enqueue(path);
                if (Files.TryGetValue(path, out var content))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(content);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Closing sends the response in both branches; the 404 goes out with an empty
                // body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stopping makes the pending GetContextAsync fail, which ends Serve before the
            // listener is closed.
            _listener.Stop();
            _listener.Close();
        }
    }
}
