// Stand-in for the app's content server (the Wapiti web services, HTTP + XML): command line "ContentServer.exe [port] [data folder]".
using System;
using System.IO;
using System.Threading;

namespace ContentServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 0;
            var data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var server = new ContentServer(data);
            server.Start(port);
            Console.WriteLine($"listening on {server.BaseUrl}");
            Console.Out.Flush();
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
