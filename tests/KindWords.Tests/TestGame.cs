using System;
using System.Collections.Generic;
using System.IO;
using SoldeLia;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KindWords.Tests
{
    /// <summary>The tests' waits: frames run until a condition holds or a limit of real time passes.</summary>
    public static class PlayerWaits
    {
        // Runs frames until the condition holds or `seconds` of real time pass (server replies come in real time).
        public static bool WaitFor(this Player p, Func<bool> condition, float seconds)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed.TotalSeconds > seconds || EngineHost.quitRequested) return false;
                p.Frame();
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }
        public static bool WaitForMode<T>(this Player p, float seconds) => p.WaitFor(() => Player.Mode is T, seconds);
        // Waits until a visible text or widget shows `part` in its content or name.
        public static bool WaitToSee(this Player p, string part, float seconds) =>
            p.WaitFor(() => Player.Visible().Exists(v => v.text?.Contains(part) == true || v.caption?.Contains(part) == true || v.label.Contains(part)), seconds);
    }

    /// <summary>
    /// One test's world: a letter server on a free port, a folder per player, and players driving the
    /// scenes the start builds with the start's own commands. Log lines are kept in Log.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        public readonly LetterServer.Server server;
        public readonly string root = Path.Combine(Path.GetTempPath(), "kw-test-" + Path.GetRandomFileName());
        public readonly List<string> Log = new List<string>();
        readonly string workingFolder = Directory.GetCurrentDirectory();
        // What the letter server stand-in logs (it writes to the console) while the test runs.
        readonly StringWriter heard = new StringWriter();
        readonly TextWriter stdout = Console.Out;
        public string Heard => heard.ToString();

        public TestGame(IEnumerable<string> adminMessages = null)
        {
            Console.SetOut(heard);
            Directory.CreateDirectory(root);
            server = new LetterServer.Server(0, null, null, Program.StartingStickers, adminMessages);
            server.Start();
            EngineHost.log = line => { lock (Log) Log.Add(line); };
        }

        public int Port => server.Port;

        /// <summary>A player started at scene 0 in its own folder (or the given scene).</summary>
        public Player Play(string name, string scene = null) => Player.Start(Path.Combine(root, name), Port, scene);

        /// <summary>A player past the hardware check and logos, at the title; atMain runs as soon as the main scene has started.</summary>
        public Player ToTitle(string name, Action atMain = null)
        {
            var p = Play(name);
            Click(p, "playButton");
            atMain?.Invoke();
            Assert(p.WaitForMode<GameModeLogos>(20), "logos");
            p.Do("key Escape");
            Assert(p.WaitForMode<GameModeTitle>(20), "title");
            Assert(p.WaitFor(() => Player.Visible().Exists(v => v.label.EndsWith("startButton") && ((UnityEngine.UI.Selectable)v.widget).IsInteractable()), 30), "title buttons");
            return p;
        }

        /// <summary>A player in the room: a new account made through the deer, or the saved one signed in (or stopped at a text).</summary>
        public Player ToRoom(string name, string stopAtText = null, Action atMain = null)
        {
            var p = ToTitle(name, atMain);
            p.Do("click startButton");
            bool wrote = false, named = false;
            Assert(p.WaitFor(() =>
            {
                var seen = Player.Visible();
                if (stopAtText != null && seen.Exists(v => v.text?.Contains(stopAtText) == true)) return true;
                string focus = EngineHost.focused != null ? EngineHost.focused.name : "";
                if (!wrote && focus.EndsWith("letterInputField"))
                {
                    p.Do("type Dear deer, hello.");
                    p.Do("click submitLetterButton");
                    wrote = true;
                }
                else if (!named && focus.EndsWith("nameInputField"))
                {
                    p.Do("type " + name);
                    p.Do("key Return");
                    named = true;
                }
                else if (seen.Exists(v => v.label.EndsWith("advanceButton")))
                    p.Do("click advanceButton");
                else
                    p.RunSeconds(0.2f);
                return Player.Mode is GameModeRoom;
            }, 60), "room");
            return p;
        }

        // A loopback port that nothing listens on.
        public static int ClosedPort()
        {
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public bool Logged(string part)
        {
            lock (Log) return Log.Exists(l => l.Contains(part));
        }

        public static bool Sees(string part) => Player.Visible().Exists(v => v.text?.Contains(part) == true || v.label.Contains(part));

        // Clicks NAME as soon as it shows and takes clicks (titles fade in).
        public static void Click(Player p, string name) => Xunit.Assert.True(p.WaitFor(() => p.Do("click " + name).StartsWith("clicked"), 30), "no " + name + " in: " + p.Look());

        // Sends a request to the letter server and waits for an "ok" reply.
        public static RequestResult Call(Player p, Action<RequestCompleteCallback> call)
        {
            RequestResult got = null;
            call(r => got = r);
            Xunit.Assert.True(p.WaitFor(() => got != null, 10));
            Xunit.Assert.Equal("ok", got.status);
            return got;
        }

        static void Assert(bool ok, string what)
        {
            if (!ok) throw new Exception("did not reach " + what);
        }

        public void Dispose()
        {
            server.Stop();
            EngineHost.log = Console.WriteLine;
            Directory.SetCurrentDirectory(workingFolder);
            try { Directory.Delete(root, true); } catch (IOException) { }
            Console.SetOut(stdout);
        }
    }
}
