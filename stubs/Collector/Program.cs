// Starts the collector stand-in and prints every packet it receives.
namespace Collector
{
    using System;
    using System.Threading;

    /// <summary>Runs the collector stand-in.</summary>
    public static class Program
    {
        /// <summary>Listens on the address given, by default the library's default collector, until stopped.</summary>
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:5100/";
            using var server = new CollectorServer(prefix, (authorization, packet) => Console.WriteLine($"Authorization: {authorization}{Environment.NewLine}{packet}"));
            Console.WriteLine($"Collector listening on {prefix}; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
