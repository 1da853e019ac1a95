// Stands in for the engine's player executable: play folder, letter server, scene 0, ~60 frames a second and typed commands.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public static class Program
{
    public const int DefaultPort = 5080;
    public static readonly string[] StartingStickers = { "plant", "lamp", "flowers", "birdhouse" };

    // Usage: KindWordsStart [player] [--port N] [--scene NAME]   (play folder ./play/<player>, server data ./play/letterserver.json)
    public static int Main(string[] args)
    {
        string player = "player", scene = null;
        int port = DefaultPort;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
            else if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
            else if (!args[i].StartsWith("--")) player = args[i];
            else { Console.Error.WriteLine("Usage: KindWordsStart [player] [--port N] [--scene HardwareCheck|Main|NetworkTest]"); return 2; }
        }
        string play = Path.GetFullPath("play");
        var server = StartServerUnlessRunning(port, Path.Combine(play, "letterserver.json"));
        Console.WriteLine("Playing as " + player + " in " + Path.Combine(play, player) + (server != null ? ", letter server started on port " : ", letter server already on port ") + port);

        var lines = new BlockingCollection<string>();
        bool echo = Console.IsInputRedirected;
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add(null); }) { IsBackground = true }.Start();

        var hands = Player.Start(Path.Combine(play, player), port, scene, realTime: true);
        while (!EngineHost.quitRequested)
        {
            if (!lines.TryTake(out var line)) { hands.Frame(); continue; }
            if (line == null) break;
            if (echo) Console.WriteLine("> " + line);
            string result = hands.Do(line);
            if (result != "") Console.WriteLine(result);
        }
        PlayerPrefs.Save();
        server?.Stop();
        return 0;
    }

    // Starts the letter server stand-in in this process when nothing answers on the port; returns it (null if one was running).
    public static LetterServer.Server StartServerUnlessRunning(int port, string dataFile)
    {
        try
        {
            using var probe = new TcpClient();
            if (probe.ConnectAsync("127.0.0.1", port).Wait(500) && probe.Connected) return null;
        }
        catch (AggregateException) { }
        Directory.CreateDirectory(Path.GetDirectoryName(dataFile));
        var server = new LetterServer.Server(port, dataFile, LetterServer.Server.ClientVersion, StartingStickers, new string[0]);
        server.Start();
        return server;
    }

    // The player's folder: the working folder (serverlist.json, demo.txt) with persistentDataPath under it.
    public static void PreparePlayFolder(string folder, int port)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "serverlist.json"), "{\"urls\": [\"http://127.0.0.1:" + port + "/\"]}");
        EngineHost.persistentDataPath = Path.Combine(folder, "data");
        Directory.CreateDirectory(EngineHost.persistentDataPath);
        Directory.SetCurrentDirectory(folder);
    }
}
