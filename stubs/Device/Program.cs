// Stand-in for the phone in a user's hand: starts the app (Phone) and reads the user's actions from stdin,
// printing the screen after each one.
//   dotnet run --project stubs/Device -- [--server URL] [--data DIR] [--reset]
//   server: --server, else env DELIVERY_SERVER_URL, else http://127.0.0.1:5080; data folder: ./device-data;
//   --reset empties the data folder first (a fresh install).
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace Device
{
    public static class Program
    {
        const string Help = @"commands:
  tap <id> [n]             tap the view (the n-th one with that id, from 0)
  row <listId> <index>     tap a list row (tabs: row tabs <index>)
  longrow <listId> <index> long-tap a list row
  type <id> <text>         type text into a field (replaces its text)
  back                     the Back key
  push {""key"":""value"",...} tap a push notification with these extras
  camera [code]            the code in front of the camera (none: nothing to scan)
  location <lat> <lon>     the phone's location
  screen                   print the screen again
  quit";

        public static int Main(string[] args)
        {
            string server = Environment.GetEnvironmentVariable("DELIVERY_SERVER_URL") ?? "http://127.0.0.1:5080", data = "device-data";
            bool reset = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--server" when i + 1 < args.Length: server = args[++i]; break;
                    case "--data" when i + 1 < args.Length: data = args[++i]; break;
                    case "--reset": reset = true; break;
                    default: Console.Error.WriteLine("usage: Device [--server URL] [--data DIR] [--reset]"); return 2;
                }
            }

            var phone = Phone.Start(data, server, reset);
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                string Arg(int n) => parts.Length > n ? parts[n] : throw new ArgumentException("missing argument");
                try
                {
                    switch (parts[0])
                    {
                        case "tap": phone.Tap(Arg(1), parts.Length > 2 ? int.Parse(parts[2]) : 0); break;
                        case "row": phone.TapRow(Arg(1), int.Parse(Arg(2))); break;
                        case "longrow": phone.LongTapRow(Arg(1), int.Parse(Arg(2))); break;
                        case "type": phone.Type(Arg(1), parts.Length > 2 ? parts[2] : ""); break;
                        case "back": phone.Back(); break;
                        case "push": phone.Push(JsonConvert.DeserializeObject<Dictionary<string, string>>(line.Trim().Substring(4))); break;
                        case "camera": phone.Camera(parts.Length > 1 ? line.Trim().Substring(6).Trim() : null); break;
                        case "location": phone.SetLocation(double.Parse(Arg(1), CultureInfo.InvariantCulture), double.Parse(Arg(2), CultureInfo.InvariantCulture)); break;
                        case "screen": break;
                        case "quit": phone.Stop(); return 0;
                        default: Console.WriteLine(Help); continue;
                    }
                }
                catch (Exception e) when (e is InvalidOperationException or ArgumentException or FormatException or JsonException)
                {
                    Console.WriteLine("! " + e.Message);
                }
                Console.Write(phone.Screen());
            }
            phone.Stop();
            return 0;
        }
    }
}
