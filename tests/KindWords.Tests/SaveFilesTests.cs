/*
 * Checks the save-files screen, the HTML export, credits, demo mode and Steam cloud saves against
 * real files under the player's data folder. Tests write save files by hand, mostly through
 * SaveJson, then run just over three seconds so the screen shows the change. Loading or wiping
 * saves restarts the game, so tests wait on the new Player.Game or mode before asserting. Cloud
 * tests point the KINDWORDS_STEAM_CLOUD variable at a folder and clear it in finally, since
 * environment variables are shared by the whole process. Demo tests turn demo mode on with an
 * empty demo.txt in the player's folder.
 */
using System;
using System.IO;
using System.Linq;
using KindWords;
using UnityEngine;
using Xunit;
using static KindWords.Tests.TestGame;

namespace KindWords.Tests
{
    // J15 save files, J16 export, J20 credits, J21 demo mode, J22 Steam cloud.
    public class SaveFilesTests
    {
        /// <summary>
        /// Another user's id; the save list shows its first six characters.
        /// </summary>
        const string Other = "11111111-2222-3333-4444-555555555555";
        /// <summary>
        /// Read on each use, after a player has started, so it names the current player's folder.
        /// </summary>
        static string Data => Application.persistentDataPath;
        /// <summary>
        /// A minimal save with id, secret and letter count. Only an id is quoted, so the count goes
        /// in as a bare number.
        /// </summary>
        static string SaveJson(string guid, int letters) => "{\"userGUID\":\"" + guid + "\",\"secret\":\"s\",\"lettersSent\":" + letters + "}";

        /// <summary>
        /// The backup is written as kindwords.json1 beside the main save before the screen opens,
        /// so the list includes it.
        /// </summary>
        static Player ToSaveFiles(TestGame game, string name, string backup = null)
        {
            var p = game.ToTitle(name);
            if (backup != null) File.WriteAllText(Path.Combine(Data, "kindwords.json1"), backup);
            p.Do("click optionsButton");
            p.Do("click saveFilesButton");
            Assert.True(p.WaitForMode<GameModeManageSaveFiles>(5));
            return p;
        }

        [Fact]
        public void SaveFilesListLoadAnotherAndWipeAll()
        {
            using var game = new TestGame();
            var p = ToSaveFiles(game, "p1", SaveJson(Other, 3));
            // The backup row shows its user and letters, the main save is marked in use, and the
            // Steam row says Steam isn't running.
            Assert.True(Sees("User: 111111") && Sees("Letters sent: 3") && Sees("In use") && Sees("Steam isn't running"));
            File.WriteAllText(Path.Combine(Data, "kindwords.json2"), "not a save");
            // A file that isn't JSON is listed as unreadable once the screen shows it.
            p.RunSeconds(3.1f);
            Assert.True(Sees("Unreadable"));

            // The part before the slash identifies the row, and it prefixes that row's button
            // labels.
            string row = Player.Visible().First(v => v.text?.EndsWith("kindwords.json1") == true).label.Split('/')[0];
            p.Do("click " + row + "/LocalSaveWidget.viewButton");   // Windows Explorer's stand-in reveals it
            Assert.DoesNotContain(game.Log, l => l.Contains("Exception"));
            p.Do("click " + row + "/LocalSaveWidget.loadButton");
            Assert.True(p.WaitToSee("Load this save? The game will restart.", 2));
            p.Do("click affirmativeButton");
            // Loading restarts with the backup's user and remembers its path in PlayerPrefs.
            Assert.True(p.WaitFor(() => Player.Game?.saves.Get().userGUID == Other, 10));
            Assert.Equal(Path.Combine(Data, "kindwords.json1"), PlayerPrefs.GetString("SaveFilePathOverride"));
            // The server doesn't know that user, and dismissing the message returns to the
            // save-files screen.
            Assert.True(p.WaitToSee("The post office doesn't know this account", 15));
            p.Do("click affirmativeButton");
            Assert.True(p.WaitForMode<GameModeManageSaveFiles>(5));

            p.Do("click GameModeManageSaveFiles.resetButton");
            p.Do("click affirmativeButton");
            Assert.True(p.WaitToSee("All save files will be erased", 2));
            p.Do("click affirmativeButton");
            Assert.True(p.WaitFor(() => Player.Mode is GameModeLogos || Player.Mode is GameModeTitle, 15));
            // Wiping all removes every save file and the path override. Only the fresh
            // kindwords.json written by the new start remains.
            Assert.Equal(new[] { "kindwords.json" }, Directory.GetFiles(Data, "*kindwords*").Select(Path.GetFileName));
            Assert.False(PlayerPrefs.HasKey("SaveFilePathOverride"));
            Assert.DoesNotContain(game.Log, l => l.Contains("NullReferenceException"));
        }

        [Fact]
        public void InUseRowShowsChangesAndABrokenFileFailsToLoad()
        {
            using var game = new TestGame();
            var p = ToSaveFiles(game, "p1");
            // The file in use as the live state, then with another name, then with another flag in a list as long.
            var live = Player.Game.saves.Get();
            (live.userGUID, live.secret) = (Other, "s");   // as a signed-in save holds them (a file holds no null)
            live.flags.Add("a");
            Player.Game.music.musicAudioSource.loop = true;   // the placeholder track holds, so the last track stays
            // Copies the live state through a JSON round trip, applies the change, writes it as
            // the main save and waits for the screen.
            void Write(Action<SaveState> change)
            {
                var s = JsonUtility.FromJson<SaveState>(JsonUtility.ToJson(live));
                change(s);
                File.WriteAllText(Path.Combine(Data, "kindwords.json"), JsonUtility.ToJson(s));
                p.RunSeconds(3.1f);
            }
            // A file equal to the live state is shown in use but not modified.
            Write(s => { });
            Assert.True(Sees("In use") && !Sees("modified"));
            Write(s => s.chosenName = "Other");
            Assert.True(Sees("In use, modified since loaded"));
            // Writing equal content again clears the mark, so content is compared and not file
            // time.
            Write(s => { });
            Assert.False(Sees("modified"));
            // A list of the same length with a different element also counts as a change.
            Write(s => s.flags[0] = "b");
            Assert.True(Sees("In use, modified since loaded"));
            (live.userGUID, live.secret) = (null, null);
            File.WriteAllText(Path.Combine(Data, "kindwords.json"), SaveJson(Other, 5));
            p.RunSeconds(3.1f);
            Assert.True(Sees("In use, modified since loaded"));

            // A broken main file fails to load, and the live state keeps its cleared id.
            File.WriteAllText(Path.Combine(Data, "kindwords.json"), "{broken");
            p.Do("click loadButton");
            p.Do("click affirmativeButton");
            Assert.True(p.WaitToSee("I couldn't load that save file", 5));
            Assert.Null(Player.Game.saves.Get().userGUID);
        }

        [Fact]
        public void ExportWritesEveryReplyOfEveryRequest()
        {
            using var game = new TestGame();
            var p = game.ToRoom("p1");
            // Markup characters in the text test the escaping in the export.
            foreach (var text in new[] { "First <b>& request", "Second request" })
                Call(p, done => Player.Game.mailman.CreateRequest(text, done));
            p = game.ToRoom("p2");
            var requests = Call(p, done => Player.Game.mailman.GetPublicRequests(done)).body.requests;
            Assert.Equal(2, requests.Count);
            // Eleven replies to each of two requests.
            foreach (var q in requests)
                for (int i = 0; i < 11; i++)
                    Call(p, done => Player.Game.mailman.CreateResponse(Player.Game.saves.Get().userGUID, "Reply " + i, q.requestguid, "", done));

            p = game.ToTitle("p1");
            p.Do("click startButton");
            // The new-letters screen is passed with a mouse action until the inbox sorted by
            // responses shows.
            Assert.True(p.WaitFor(() => { if (Player.Mode is GameModeNewLetters) p.Do("mouse"); return Sees("GameModeInboxSortedByResponses.backButton"); }, 20));
            p.Do("click GameModeInboxSortedByResponses.backButton");
            Assert.True(p.WaitForMode<GameModeRoom>(5) && p.WaitToSee("moreButton", 5));
            p.Do("click moreButton");
            p.Do("click exportButton");
            Assert.True(p.WaitToSee("Save all your requests and replies", 2));
            p.Do("click affirmativeButton");
            string html = Path.Combine(Data, "Export", "KindWords.html");
            Assert.True(p.WaitFor(() => File.Exists(html) && Player.Mode is GameModeRoom, 20));
            string page = File.ReadAllText(html);
            // Counts the page divs: one per reply, 2 × 11 = 22.
            Assert.Equal(22, page.Split("<div class=\"page\">").Length - 1);
            // The tag and ampersand come out escaped.
            Assert.Contains("First &lt;b&gt;&amp; request", page);
            Assert.True(File.Exists(Path.Combine(Data, "Export", "style", "kw.css")));
            Assert.True(game.Logged("OpenURL: " + Path.Combine(Data, "Export")));
        }

        [Fact]
        public void ExportThatFailsForTheRepliesTellsItOnceAndGoesBackToTheRoom()
        {
            using var game = new TestGame();
            var p = game.ToRoom("p1");
            Call(p, done => Player.Game.mailman.CreateRequest("A request", done));
            Assert.True(p.WaitToSee("moreButton", 5));
            p.Do("click moreButton");
            p.Do("click exportButton");
            p.Do("click affirmativeButton");
            // Waits until the export has fetched the one request, then stops the server so
            // fetching the replies fails.
            Assert.True(p.WaitFor(() => Player.Game.modes.Get<GameModeExport>().requests?.Count == 1, 10));
            game.server.Stop();
            // Clicks through whatever the deer says until the room is back, printing the screen on
            // a timeout.
            Assert.True(p.WaitFor(() => { if (Sees("advanceButton")) p.Do("click advanceButton"); return Player.Mode is GameModeRoom; }, 30), p.Look());
            p.RunSeconds(1);
            Assert.IsType<GameModeRoom>(Player.Mode);
            // The failure is reported once even after another second of play, and no page is
            // written.
            Assert.Single(game.Log, l => l.Contains("Oh no! Something went wrong!"));
            Assert.False(File.Exists(Path.Combine(Data, "Export", "KindWords.html")));
        }

        [Fact]
        public void CreditsOpenTheLinksAndGoBack()
        {
            using var game = new TestGame();
            var p = game.ToTitle("p1");
            p.Do("click creditsButton");
            Assert.True(p.WaitForMode<GameModeCredits>(2));
            p.Do("click twitterButton");
            p.Do("click discordButton");
            // Both credit links are checked through the log entries that opening them writes.
            Assert.True(game.Logged("OpenURL: https://twitter.com/zalvetro") && game.Logged("OpenURL: http://discord.gg/zalvetro"));
            p.Do("click backButton");
            Assert.True(p.WaitForMode<GameModeTitle>(2));
        }

        [Fact]
        public void DemoHidesPartsResetsAndTheCodesToggleIt()
        {
            using var game = new TestGame();
            Directory.CreateDirectory(Path.Combine(game.root, "p1"));
            // An empty demo.txt in the player's folder turns demo mode on.
            File.WriteAllText(Path.Combine(game.root, "p1", "demo.txt"), "");
            var p = game.ToRoom("p1");
            p.Do("click moreButton");
            Assert.True(Sees("resetDemoButton") && Sees("screensaverButton"));
            // Demo mode hides the export, options and notifications entries.
            Assert.False(Sees("exportButton") || Sees("optionsButton") || Sees("notificationsButton"));
            p.Do("click backButton");
            Assert.True(p.WaitForMode<GameModeTitle>(5) && p.WaitToSee("creditsButton", 5));
            p.Do("click creditsButton");
            Assert.True(p.WaitForMode<GameModeCredits>(2));
            // In demo mode the credits show no social links.
            Assert.False(Sees("twitterButton") || Sees("discordButton"), p.Look());

            p.Do("click resetDemoButton");
            // The reset wipes the save and starts the game again at the title, where quit and
            // options are hidden.
            Assert.True(p.WaitFor(() => Player.Game != null && !Player.Game.saves.HasSave(), 5));
            Assert.True(p.WaitToSee("startButton", 20));
            Assert.False(Sees("quitButton") || Sees("optionsButton"));

            // Typing this code at the title turns demo mode off.
            p.Do("type demodemodemodemo");
            Assert.True(p.WaitFor(() => Player.Game != null && !Player.Game.demo.isActive, 5));
            Assert.False(File.Exists("demo.txt"));
            p.Do("type keeperrules");
            // The second code turns developer mode on; the private field is read by reflection.
            Assert.True((bool)typeof(PowerTools).GetField("developerModeActive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Player.Game.powerTools));
        }

        [Fact]
        public void DemoRestartsAfterFiveIdleMinutesOnlyOnceTouched()
        {
            using var game = new TestGame();
            Directory.CreateDirectory(Path.Combine(game.root, "p1"));
            File.WriteAllText(Path.Combine(game.root, "p1", "demo.txt"), "");
            var p = game.ToTitle("p1");
            var touched = Player.Game;
            // 301 one-second frames pass the five-minute idle limit and start a new game.
            Idle(301);
            var fresh = Player.Game;
            Assert.NotSame(touched, fresh);
            // The new game hasn't been touched, so another five idle minutes keep it.
            Idle(301);
            Assert.Same(fresh, Player.Game);
        }

        static void Idle(int seconds)
        {
            // Each frame advances the engine by one second.
            for (int i = 0; i < seconds; i++) EngineHost.Frame(1f);
        }

        [Fact]
        public void SteamCloudTakesWritesShowsOnAndIsWipedByReset()
        {
            using var game = new TestGame();
            string cloud = Path.Combine(game.root, "cloud");
            Environment.SetEnvironmentVariable("KINDWORDS_STEAM_CLOUD", cloud);
            try
            {
                var p = game.ToRoom("p1");
                string guid = Player.Game.saves.Get().userGUID;
                // The save is written to the cloud folder as soon as the player has started.
                Assert.Contains(guid, File.ReadAllText(Path.Combine(cloud, "kindwords.json")));
                p.Do("click moreButton");
                p.Do("click optionsButton");
                p.Do("click saveFilesButton");
                Assert.True(p.WaitToSee("Steam Cloud saves are on.", 5));
                p.Do("click GameModeManageSaveFiles.backButton");
                p.Do("click GameModeOptions.resetButton");
                p.Do("click affirmativeButton");
                p.Do("click affirmativeButton");
                // The full reset asks a third time whether to remove the cloud copy, and removing
                // it deletes the file.
                Assert.True(p.WaitToSee("remove your save file from Steam's cloud", 2));
                p.Do("click affirmativeButton");
                Assert.True(p.WaitFor(() => !File.Exists(Path.Combine(cloud, "kindwords.json")), 5));
            }
            finally { Environment.SetEnvironmentVariable("KINDWORDS_STEAM_CLOUD", null); }
        }

        [Theory]
        [InlineData(Other, false)]
        [InlineData("22222222-2222-3333-4444-555555555555", true)]
        [InlineData(null, true)]
        public void CloudSaveReplacesTheLocalOneBackingUpAnotherUsersOrAnUnreadableOne(string localGuid, bool backup)
        {
            using var game = new TestGame();
            string cloud = Path.Combine(game.root, "cloud"), data = Path.Combine(game.root, "p1", "data");
            Directory.CreateDirectory(cloud);
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(cloud, "kindwords.json"), SaveJson(Other, 7));
            File.WriteAllText(Path.Combine(data, "kindwords.json"), localGuid == null ? "{broken" : SaveJson(localGuid, 1));
            Environment.SetEnvironmentVariable("KINDWORDS_STEAM_CLOUD", cloud);
            try
            {
                game.Play("p1", "Main");
                // The cloud save's seven letters win over the local file in every case.
                Assert.Equal(7, Player.Game.saves.Get().lettersSent);
                Assert.Equal(backup, File.Exists(Path.Combine(data, "kindwords.json1")));
            }
            finally { Environment.SetEnvironmentVariable("KINDWORDS_STEAM_CLOUD", null); }
        }
    }
}
