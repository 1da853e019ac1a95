// Stand-in for the game's letter server: the command line that starts LetterServer.Server.
using System;
using System.Collections.Generic;
using System.Threading;

namespace LetterServer
{
    public static class Program
    {
        const string Usage = "Options: --port N (default 5080) --data FILE (default letterserver.json) "
            + "--version LATEST_CLIENT_VERSION (default " + Server.ClientVersion + ") --stickers ID,ID,... (a new account's stickers) "
            + "--admin MESSAGE (repeatable; each user gets the messages once)";

        public static int Main(string[] args)
        {
            int port = 5080;
            string data = "letterserver.json", version = Server.ClientVersion;
            var stickers = new List<string>();
            var admin = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || !args[i].StartsWith("--") || (args[i] == "--port" && !int.TryParse(value, out port)))
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                switch (args[i++])
                {
                    case "--port": break;
                    case "--data": data = value; break;
                    case "--version": version = value; break;
                    case "--stickers": stickers.AddRange(value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)); break;
                    case "--admin": admin.Add(value); break;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }

            var server = new Server(port, data, version, stickers, admin);
            server.Start();
            Console.WriteLine("Letter server on http://127.0.0.1:" + server.Port + "/ data " + data + ", latest client version " + version
                + ", starting stickers [" + string.Join(",", stickers) + "], " + admin.Count + " admin message(s). Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
