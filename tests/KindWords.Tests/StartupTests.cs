/*
 * Drives the game's start-up through TestGame players and checks what the player sees: the
 * hardware check, connecting and its failures, save-file problems, the logos and title, a first
 * account made through the deer, returning players, and string loading. Each test makes its own
 * TestGame, which runs a letter server on a free port and gives each player name its own folder.
 * The test starts a Player and advances frames with Click, Talk and the WaitFor helpers until a
 * mode or text appears. Tests that point the game at another server write serverlist.json relative
 * to the current directory before pressing play. Static state such as the UI culture and
 * Stringy.currentLanguage is put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using KindWords;
using UnityEngine;
using Xunit;
using static KindWords.Tests.TestGame;

namespace KindWords.Tests
{
    // J1-J5 and J23: start-up check, connect, logos and title, first-time account, returning player, strings.
    public class StartupTests
    {
        /// <summary>
        /// A null focus gives false. The name is matched by suffix, so the field is found whatever
        /// prefix its object's name has.
        /// </summary>
        static bool Focused(string field) => EngineHost.focused != null && EngineHost.focused.name.EndsWith(field);

        // Plays the deer's lines through (a click shows a line whole, then advances) until `done` holds; returns the lines shown.
        static List<string> Talk(Player p, Func<bool> done, float seconds = 30)
        {
            var said = new List<string>();
            // The test fails here if `done` has not held within `seconds` of real time.
            Assert.True(p.WaitFor(() =>
            {
                var seen = Player.Visible();
                var advance = seen.Find(v => v.label.EndsWith("advanceButton"));
                string line = seen.Find(v => v.label.EndsWith(".textBox"))?.text;
                // `done` is checked before clicking so the last wanted state is never clicked
                // past.
                if (!done() && advance != null)
                {
                    // The same line stays visible over several frames and across the click that
                    // shows it whole, so only a change is recorded. For example, frames showing A,
                    // A, B record [A, B].
                    if (said.LastOrDefault() != line) said.Add(line);
                    p.Do("click " + advance.label);
                }
                else if (line != null && !done()) p.Do("mouse");   // a click shows the rest of the line being typed
                else p.RunFrames(20);
                // This result is the condition WaitFor polls, so the loop ends on the frame where
                // `done` first holds.
                return done();
            }, seconds));
            return said;
        }

        /// <summary>
        /// The per-player folder that holds kindwords.json, its backups, strings.xml and
        /// playerprefs.json, as the tests read and write them.
        /// </summary>
        static string DataFolder(TestGame game, string name) => Path.Combine(game.root, name, "data");

        // A server on url that answers each call with `answer` (the response is closed after it).
        static HttpListener Serve(string url, Action<HttpListenerResponse> answer)
        {
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            // Requests are handled one at a time on this task, so an `answer` that blocks holds
            // back every later request. Closing the response is what sends it.
            Task.Run(async () => { while (server.IsListening) { var c = await server.GetContextAsync(); answer(c.Response); c.Response.Close(); } });
            return server;
        }

        [Fact]
        public void J1_HardwareCheckShowsReasons_PlayLoadsMain_QuitEnds()
        {
            using var game = new TestGame();
            // Without clicking play, the player stays at the hardware check, whose reasons include
            // the shader model line.
            var p = game.Play("h");
            Assert.True(p.WaitToSee("shader model 4.0", 5));
            Click(p, "quitButton");
            Assert.True(EngineHost.quitRequested);

            // A fresh player in the same folder, this time past the check and into the Main scene.
            p = game.Play("h");
            Click(p, "playButton");
            Assert.True(p.WaitForMode<GameModeLogos>(20));
            Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void J2_ConnectShowsVersionWithUpdateNote()
        {
            using var game = new TestGame();
            // Port 0 takes a free port, read back through Port. The server's latest version is
            // newer than the client's 2022.07.07, so an update note is due.
            var newer = new LetterServer.Server(0, null, "2099.01.01", null, null);
            newer.Start();
            try
            {
                var p = game.Play("c");
                // Sends the game to this server instead of TestGame's own.
                File.WriteAllText("serverlist.json", "{\"urls\": [\"http://127.0.0.1:" + newer.Port + "/\"]}");
                Click(p, "playButton");
                Assert.True(p.WaitForMode<GameModeLogos>(20));
                // Escape skips the logos, as in TestGame.ToTitle, so the title and its version
                // text show.
                p.Do("key Escape");
                Assert.True(p.WaitToSee("Version 2022.07.07 (update available!)", 10));
            }
            finally { newer.Stop(); }
        }

        [Fact]
        public void J2_ConnectingMessageShowsAfterSevenSecondsUntilTheServerAnswers()
        {
            using var game = new TestGame();
            var p = game.Play("w");
            var answer = new ManualResetEventSlim();
            // ClosedPort yields a free loopback port, which Serve then listens on.
            string url = "http://127.0.0.1:" + ClosedPort() + "/";
            using var slow = Serve(url, r =>
            {
                // Blocks until answer.Set(), keeping the game in GameModeInitialize while the test
                // checks the message timing.
                answer.Wait();
                byte[] ok = System.Text.Encoding.UTF8.GetBytes("{\"status\": \"ok\", \"latestClientVersion\": \"2022.07.07\"}");
                r.OutputStream.Write(ok, 0, ok.Length);
            });
            File.WriteAllText("serverlist.json", "{\"urls\": [\"" + url + "\"]}");
            Click(p, "playButton");
            Assert.True(p.WaitForMode<GameModeInitialize>(20));
            // At 3 seconds the message must be absent, and at 8 seconds present, which brackets
            // the seven-second delay.
            p.RunSeconds(3f);
            Assert.False(Sees("Connecting to the post office..."));
            p.RunSeconds(5f);
            Assert.True(Sees("Connecting to the post office..."));
            // Releasing the reply lets start-up go on to the logos, and the message must go away.
            answer.Set();
            Assert.True(p.WaitForMode<GameModeLogos>(20));
            Assert.False(Sees("Connecting to the post office..."));
        }

        [Theory]
        [InlineData("closed", "Hmmm. I'm having trouble. Is your internet working?")]
        [InlineData("error", "Could not recognize user id format")]
        [InlineData("http500", "HTTP/1.1 500 Internal Server Error")]
        public void J2_ConnectFailureIsToldByTheDeer(string server, string told)
        {
            using var game = new TestGame();
            var p = game.Play("c");
            // A closed port, a server address whose query makes the server answer every call with an error,
            // or a server that answers every call with HTTP 500 and an empty body.
            string url = server == "error" ? "http://127.0.0.1:" + game.Port + "/?action=nothing" : "http://127.0.0.1:" + ClosedPort() + "/";
            // A `using` on null is allowed, so the other cases simply run no extra server.
            using var http500 = server == "http500" ? Serve(url, r => r.StatusCode = 500) : null;
            File.WriteAllText("serverlist.json", "{\"urls\": [\"" + url + "\"]}");
            Click(p, "playButton");
            Assert.True(p.WaitForMode<GameModeDeerOverlay>(20));
            Assert.True(p.WaitToSee(told, 10));
            // The error mode stays on the mode stack under the deer overlay that tells it.
            Assert.Contains(Player.Game.modes.gameModeStack, m => m is GameModeError);
        }

        [Theory]
        [InlineData("kindwords.json", "{ broken", "I couldn't read your save file.")]
        [InlineData("kindwords.json1", "{\"userGUID\": \"11111111-2222-3333-4444-555555555555\", \"secret\": \"s\"}", "I found some backups")]
        public void J2_SaveProblemAsksToOpenSaveFiles(string file, string content, string asked)
        {
            using var game = new TestGame();
            var p = game.Play("s");
            // Written before play so start-up finds the broken save or the backup file.
            File.WriteAllText(Path.Combine(DataFolder(game, "s"), file), content);
            Click(p, "playButton");
            Assert.True(p.WaitToSee(asked, 10));
            Click(p, "affirmativeButton");
            Assert.True(p.WaitForMode<GameModeManageSaveFiles>(10));
            // The save-file screen shows the problem file by its full path.
            Assert.Contains(Player.Visible(), v => v.text == Path.Combine(DataFolder(game, "s"), file));
        }

        [Fact]
        public void J3_LogosGiveWayToTitle_NoticeAndQuit()
        {
            using var game = new TestGame();
            var p = game.Play("t");
            Click(p, "playButton");
            Assert.True(p.WaitForMode<GameModeLogos>(20));
            // Still logos at 5.5 seconds and title at 6.5 seconds, which places the change between
            // the two.
            p.RunSeconds(5.5f);
            Assert.IsType<GameModeLogos>(Player.Mode);
            p.RunSeconds(1f);
            Assert.IsType<GameModeTitle>(Player.Mode);
            Assert.True(p.WaitToSee(">Version 2022.07.07</link>", 5));

            Click(p, "noticeButton");
            // The notice is done when the mode returns to the title, and all three lines must show
            // in order.
            var said = Talk(p, () => Player.Mode is GameModeTitle);
            Assert.Equal(new[] { "Hi there! Thanks for trying this early version.",
                "Some things may be a little rough. If anything breaks, please tell us through Help.", "Be kind, and have fun!" }, said);
            // A fade-in on a delay that a fade-out overtakes leaves the group hidden and not taking clicks.
            var group = new GameObject("group").AddComponent<CanvasGroup>();
            // The fade-in is delayed by one second. Out overtakes it, so after 1.5 seconds the
            // group must neither take clicks nor block raycasts.
            Player.Game.canvasGroupFader.In(group, 1f);
            Player.Game.canvasGroupFader.Out(group);
            p.RunSeconds(1.5f);
            Assert.False(group.interactable || group.blocksRaycasts);
            Click(p, "quitButton");
            Assert.True(EngineHost.quitRequested);
        }

        [Fact]
        public void J4_FirstTimeAccountThroughTheDeer()
        {
            using var game = new TestGame();
            var p = game.ToTitle("ana");
            Click(p, "startButton");
            // The deer talks until the letter field gets focus, then the test types and submits.
            var said = Talk(p, () => Focused("letterInputField"));
            Assert.Contains("Before we begin, would you write me a letter? Anything you like.", said);
            p.Do("type Dear deer, hello.");
            Click(p, "submitLetterButton");
            said = Talk(p, () => Focused("nameInputField"));
            Assert.Contains("Thank you! I'll keep it close.", said);
            p.Do("type Ana");
            p.Do("key Return");
            // Up to 60 seconds, since making the mailbox waits on the letter server.
            said = Talk(p, () => Player.Mode is GameModeRoom, 60);
            Assert.Equal(new[] { "Nice to meet you, Ana!", "Let me set up your mailbox. One moment...",
                "All done! Your mailbox is ready.", "Welcome to your room. Write whenever you like." }, said);

            var user = Player.Game.mailman.userStatus;
            Assert.True(user.isAuthenticated);
            // For the name Ana, the expected signature is "A".
            Assert.Equal("A", user.signature);
            // The account's guid and a non-empty secret must reach the save file in the player's
            // data folder.
            var save = JsonUtility.FromJson<SaveState>(File.ReadAllText(Path.Combine(DataFolder(game, "ana"), "kindwords.json")));
            Assert.Equal(user.guid, save.userGUID);
            Assert.False(string.IsNullOrEmpty(save.secret));
        }

        [Theory]
        [InlineData(false, "Cannot connect to destination host")]
        [InlineData(true, "Empty server reply")]
        public void J4_ServerDownAtCreateUserAsksForTheNameAgain_ServerBackCreatesIt(bool emptyReplies, string told)
        {
            using var game = new TestGame();
            var p = game.ToTitle("bo");
            Click(p, "startButton");
            Talk(p, () => Focused("letterInputField"));
            p.Do("type Hi.");
            Click(p, "submitLetterButton");
            Talk(p, () => Focused("nameInputField"));
            // Stopped only after the name field is focused, so the create-user call is the one
            // that fails.
            game.server.Stop();
            // Down, or answering every call with an empty body.
            var blank = emptyReplies ? Serve("http://127.0.0.1:" + game.Port + "/", r => { }) : null;
            p.Do("type Bo");
            p.Do("key Return");
            // Focus from the first ask is cleared, so the next Talk waits for the name field to be
            // focused again and does not end at once.
            EngineHost.focused = null;
            var said = Talk(p, () => Focused("nameInputField"), 60);
            Assert.Contains("I heard the postmaster yell something about <color=#222299>\"" + told + "\"</color>", said);
            Assert.Equal("Let's try that again! What did you say your name was?", said.Last());
            // A failed create must leave the save's userGUID empty.
            Assert.Equal("", JsonUtility.FromJson<SaveState>(File.ReadAllText(Path.Combine(DataFolder(game, "bo"), "kindwords.json"))).userGUID);

            // With the blank server closed and the real one started, Return submits the name again
            // without retyping it.
            blank?.Close();
            game.server.Start();
            p.Do("key Return");
            said = Talk(p, () => Player.Mode is GameModeRoom, 60);
            Assert.Contains("All done! Your mailbox is ready.", said);
            Assert.True(Player.Game.mailman.userStatus.isAuthenticated);
        }

        [Fact]
        public void J5_ReturningPlayerSignsInWithTheSavedAccount()
        {
            using var game = new TestGame();
            // The first run makes the account and its save. The second, at 238, must read the same
            // guid back and sign in.
            game.ToRoom("cy");
            string guid = Player.Game.mailman.userStatus.guid;

            var p = game.ToTitle("cy");
            Assert.Equal(guid, Player.Game.mailman.userStatus.guid);
            Assert.True(Player.Game.mailman.userStatus.isAuthenticated);
            // For the name cy, the stored signature is "c".
            Assert.Equal("c", Player.Game.settings.Get<SettingsModuleSignature>().signature);
            Click(p, "startButton");
            Assert.True(p.WaitForMode<GameModeRoom>(10));
            // A returning player goes straight to the room, so no first-time mode is ever stacked.
            Assert.DoesNotContain(Player.Game.modes.gameModeStack, m => m is GameModeFirstTime);
        }

        [Theory]
        [InlineData("11111111-2222-3333-4444-555555555555")]   // "User does not exist"
        [InlineData("not-a-guid")]                             // "Could not recognize user id format"
        public void J5_UnrecognizedUserOpensSaveFiles(string guid)
        {
            using var game = new TestGame();
            var p = game.Play("u");
            // The guid must be unknown to the server or unreadable as a user id. Either way the
            // game asks to open the save files.
            File.WriteAllText(Path.Combine(DataFolder(game, "u"), "kindwords.json"), "{\"userGUID\": \"" + guid + "\", \"secret\": \"s\"}");
            Click(p, "playButton");
            Assert.True(p.WaitToSee("The post office doesn't know this account.", 10));
            Click(p, "affirmativeButton");
            Assert.True(p.WaitForMode<GameModeManageSaveFiles>(10));
        }

        [Fact]
        public void J5_SaveWithoutSecretIsClearedThenStartsAfresh()
        {
            using var game = new TestGame();
            var p = game.Play("n");
            string file = Path.Combine(DataFolder(game, "n"), "kindwords.json");
            // A save with a guid but an empty secret.
            File.WriteAllText(file, "{\"userGUID\": \"11111111-2222-3333-4444-555555555555\", \"secret\": \"\"}");
            Click(p, "playButton");
            var said = Talk(p, () => Player.Mode is GameModeLogos);
            // The deer's first line explains the clearing, and afterwards the save's guid is
            // empty.
            Assert.Equal("Hmm. Your save file was missing its secret key, so I had to clear it.", said[0]);
            Assert.Equal("", JsonUtility.FromJson<SaveState>(File.ReadAllText(file)).userGUID);
        }

        [Fact]
        public void J23_StringsOverrideAndLanguagePreference()
        {
            using var game = new TestGame();
            string data = DataFolder(game, "l");
            Directory.CreateDirectory(data);
            string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "GameStrings.xml"));
            // strings.xml in the data folder overrides the bundled GameStrings.xml. This copy has
            // a jp line added to one key.
            File.WriteAllText(Path.Combine(data, "strings.xml"), xml.Replace("<en>Be kind, and have fun!</en>", "<en>Be kind.</en><jp>Yasashiku ne.</jp>"));
            // The stored language preference selects jp.
            File.WriteAllText(Path.Combine(data, "playerprefs.json"), "{\"language\": \"jp\"}");
            try
            {
                var p = game.ToTitle("l");
                Click(p, "noticeButton");
                // jp has one line of NoteToPlaytesters; a key without jp lines falls back to English.
                Assert.Equal(new[] { "Yasashiku ne." }, Talk(p, () => Player.Mode is GameModeTitle));
                Assert.Equal("Hmmm. I'm having trouble. Is your internet working?", Stringy.Get("NoConnection"));
            }
            finally { Stringy.currentLanguage = "en"; }
        }

        [Fact]
        public void J23_JapaneseSystemWithEnglishLinesOnlySaysThemInEnglish()
        {
            using var game = new TestGame();
            var system = CultureInfo.CurrentUICulture;
            // With no preference saved, a Japanese system culture chooses jp.
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            try
            {
                var p = game.ToTitle("j");
                Assert.Equal("jp", Stringy.currentLanguage);
                Click(p, "noticeButton");
                // The bundled strings have no jp notice lines, so all three English lines show.
                Assert.Equal(3, Talk(p, () => Player.Mode is GameModeTitle).Count);
            }
            finally { CultureInfo.CurrentUICulture = system; Stringy.currentLanguage = "en"; }
        }

        [Fact]
        public void J23_WrapBreaksAtTheLastSpaceBeforeTheColumn()
        {
            // Trace at column 10: "one two" plus " three" would make 13, so it breaks. "three
            // four" is exactly 10 and fits. Adding " five" makes 15, so it breaks again.
            Assert.Equal("one two\nthree four\nfive", Stringy.Wrap("one two three four five", 10));
            // Existing newlines are kept, and "aaaa bbbb" is 9 characters, so it stays whole.
            Assert.Equal("aaaa bbbb\ncc dd", Stringy.Wrap("aaaa bbbb\ncc dd", 10));
            // A word longer than the column gets a line of its own, once, and the words after it wrap.
            Assert.Equal("abcdefghijklmno\npq rs tu\nvv", Stringy.Wrap("abcdefghijklmno pq rs tu vv", 10));
            // A word of exactly the column width, 10, fills a line by itself.
            Assert.Equal("aaaaaaaaaa\nabcdefghijklmnop\nqq", Stringy.Wrap("aaaaaaaaaa abcdefghijklmnop qq", 10));
            Assert.Equal("hello\nabcdefghijklmno\npq", Stringy.Wrap("hello\nabcdefghijklmno pq", 10));
            // Null input gives null back, not an empty string.
            Assert.Null(Stringy.Wrap(null, 10));
        }
    }
}
