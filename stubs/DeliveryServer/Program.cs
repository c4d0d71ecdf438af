// Stand-in of the delivery server: the program that runs it on 127.0.0.1 until it is stopped.
// Usage: DeliveryServer [--port N] [--online-pay GATEWAY]   (port 5080 or the environment variable
// DELIVERY_SERVER_PORT; GATEWAY is the config's onlinePayType: sberbank, tinkoff, alfabank, ...)
// Its console takes the staff's command `status <order number> <status text>`, one a line.
using System;
using System.Threading;

namespace DeliveryServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.TryParse(Environment.GetEnvironmentVariable("DELIVERY_SERVER_PORT"), out var p) ? p : 5080;
            var i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length) port = int.Parse(args[i + 1]);
            var server = new Server(port);
            var pay = Array.IndexOf(args, "--online-pay");
            if (pay >= 0 && pay + 1 < args.Length) server.OnlinePayType = args[pay + 1];
            server.Start();
            Console.WriteLine($"Delivery server stand-in at {server.BaseUrl}, mail server at 127.0.0.1:{server.SmtpPort}");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    if (words.Length == 0) continue;
                    if (words.Length < 3 || words[0] != "status")
                        Console.WriteLine("usage: status <order number> <status text>");
                    else if (server.SetStatus(words[1], words[2]))
                        Console.WriteLine($"[order] №{words[1]} {words[2]}");
                    else
                        Console.WriteLine($"no order №{words[1]}");
                }
            }) { IsBackground = true }.Start();
            stop.Wait();
            server.Stop();
        }
    }
}
