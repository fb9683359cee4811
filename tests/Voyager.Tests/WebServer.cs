/*
 * A test HTTP server that binds the loopback address on a port picked by briefly opening a TCP
 * listener, then answers each request with the bytes stored in Files under its path. Every request
 * path, served or not, is counted in Requests. The constructor starts the background Serve loop,
 * and Dispose closes the listener, which ends that loop.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Voyager.Tests
{
    // A web server on 127.0.0.1 at a free port, serving what the test puts in it (404 for anything else).
    public sealed class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
        public readonly ConcurrentDictionary<string, int> Requests = new ConcurrentDictionary<string, int>();
        public string Url { get; }

        public WebServer()
        {
            // Port 0 asks the OS for an unused port, and the probe is stopped so HttpListener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener makes the pending GetContextAsync throw, which exits the
                // loop here.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // AbsolutePath drops the query string, so keys in Files and Requests are bare
                // paths such as "/a.txt".
                string path = context.Request.Url.AbsolutePath;
                Requests.AddOrUpdate(path, 1, (_, n) => n + 1);
                if (Files.TryGetValue(path, out var body))
                {
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
                else context.Response.StatusCode = 404;
                // Close sends the response, so a 404 goes out with an empty body.
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
