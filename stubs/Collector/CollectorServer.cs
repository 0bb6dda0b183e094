// Stand-in for the telemetry collector service, which can't be had here: an HTTP server on this
// machine that accepts each upload, answers success, and hands on or prints the packet.
namespace Collector
{
    using System;
    using System.IO;
    using System.Net;
    using System.Threading;

    /// <summary>Receives uploaded JSON packets over HTTP.</summary>
    public sealed class CollectorServer : IDisposable
    {
        private readonly HttpListener listener = new();
        private readonly Action<string, string> onPacket;

        /// <summary>Starts listening.</summary>
        public CollectorServer(string prefix, Action<string, string> onPacket)
        {
            this.onPacket = onPacket;
            this.listener.Prefixes.Add(prefix);
            this.listener.Start();
            new Thread(this.Receive) { IsBackground = true }.Start();
        }

        /// <summary>Prints each packet received on the address given, or the default collector's, until stopped.</summary>
        public static void Main(string[] args)
        {
            using var server = new CollectorServer(args.Length > 0 ? args[0] : "http://localhost:5100/", (authorization, packet) => Console.WriteLine($"Authorization: {authorization}\n{packet}"));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Stops listening.</summary>
        public void Dispose() => this.listener.Close();

        private void Receive()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    this.onPacket(context.Request.Headers["Authorization"], reader.ReadToEnd());
                }

                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }
    }
}
