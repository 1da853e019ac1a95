/*
 * Drives the game through a scripted Player against a test server to check making requests,
 * reading them and replying with stickers, including the server's confirmation step and the error
 * paths. The helpers read what is on screen: Through clicks the deer's advance button and records
 * each distinct line until a condition holds, and MakeRequest and Reply chain clicks, typing and
 * confirm dialogs into a whole send. Each test builds its own TestGame with using, so it is
 * disposed when the test ends. Player.Mode and Player.Visible read the session started last, so
 * assertions must come after the ToRoom or ToTitle call that switches players. Error cases stop
 * game.server in the middle of a flow and start it again to check recovery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static KindWords.Tests.TestGame;

namespace KindWords.Tests
{
    // J6 make a request, J7 reply to a request with a sticker.
    public class RequestTests
    {
        /// <summary>
        /// Returns null when the deer's text box isn't on screen, so callers compare against
        /// null-safe expressions.
        /// </summary>
        static string DeerText() => Player.Visible().FirstOrDefault(v => v.label == "GameModeDeerOverlay.textBox")?.text;
        /// <summary>
        /// Matches the fragment against both the text and the caption of every visible element. The
        /// == true turns the null from a missing text into false.
        /// </summary>
        static bool Seen(string part) => Player.Visible().Exists(v => v.text?.Contains(part) == true || v.caption?.Contains(part) == true);
        static string Text(string label) => Player.Visible().FirstOrDefault(v => v.label == label)?.text;
        /// <summary>
        /// Holds only when the mode has that type name and its input field has focus, so a wait on
        /// it also covers the input becoming ready after the mode switch.
        /// </summary>
        static bool Writing(string mode) => Player.Mode?.GetType().Name == mode && EngineHost.focused?.name == mode + ".input.inputField";

        // Clicks through the deer's lines until `done` holds; returns each line shown whole.
        static List<string> Through(Player p, Func<bool> done, float seconds = 30)
        {
            // A line stays on screen over several polls until the click takes effect, so a line is
            // added only when it differs from the last one kept. For example, polls seeing "A",
            // "A", "B" give [A, B].
            var said = new List<string>();
            Assert.True(p.WaitFor(() =>
            {
                // Checking first keeps it from clicking past a state that is already the target.
                if (done()) return true;
                var seen = Player.Visible();
                if (seen.Exists(v => v.label.EndsWith("advanceButton")))
                {
                    // The line is read before the click, so the list holds each line as it was
                    // shown whole.
                    string line = seen.FirstOrDefault(v => v.label.EndsWith("textBox"))?.text;
                    if (said.LastOrDefault() != line) said.Add(line);
                    p.Do("click advanceButton");
                }
                // Checking again after the click lets a click that ends the talk finish the wait
                // in the same poll.
                return done();
            }, seconds), "stuck at: " + p.Look());
            return said;
        }

        /// <summary>
        /// Needs the player in the room, and passes through any tutorial lines. It clicks no server
        /// confirmation, so it suits only text the server accepts at once; it returns once the room
        /// is back.
        /// </summary>
        static void MakeRequest(Player p, string text)
        {
            Click(p, "makeRequestsButton");
            Through(p, () => Writing("GameModeMakeRequest"));
            p.Do("type " + text);
            Click(p, "sendButton");
            Assert.True(p.WaitToSee("Are you sure you want to send", 5));
            Click(p, "Send");
            Through(p, () => Player.Mode is GameModeRoom);
        }

        [Fact]
        public void J6_MakeRequest_TutorialOnce_ServerConfirmsBothWays()
        {
            using var game = new TestGame();
            var p = game.ToRoom("ana");
            Click(p, "makeRequestsButton");
            var said = Through(p, () => Writing("GameModeMakeRequest"));
            // The first line recorded is the tutorial's opening, which the last part of this test
            // shows is not repeated.
            Assert.Equal("This is where you ask for a kind word.", said[0]);

            // The doubled backslash reaches the type command as backslash-n, which it enters as a
            // line break; the assertion after Edit expects a real newline. The contact address is
            // what the confirm dialog below warns about.
            p.Do("type Bad week.\\nWrite to me: ana@example.com");
            Click(p, "sendButton");
            Assert.True(p.WaitToSee("Are you sure you want to send this request?", 5));
            Click(p, "Send");
            // The wait stops at the server's confirm dialog instead of the room, because the
            // request is held until the player chooses.
            said = Through(p, () => Seen("Send it!"));
            Assert.Contains("Sending your request...", said);
            Assert.Contains("contact details", Text("ConfirmModal.message"));
            // Edit returns to the input with the typed text kept, including the line break.
            Click(p, "Edit it!");
            Assert.True(p.WaitFor(() => Writing("GameModeMakeRequest"), 5));
            Assert.Equal("Bad week.\nWrite to me: ana@example.com", Text("GameModeMakeRequest.input.inputField"));

            Click(p, "sendButton");
            Assert.True(p.WaitToSee("Are you sure you want to send", 5));
            Click(p, "Send");
            Through(p, () => Seen("Send it!"));
            // Confirming sends the same text anyway, and the deer then announces it.
            Click(p, "Send it!");
            said = Through(p, () => Player.Mode is GameModeRoom);
            Assert.Contains("Your request is on its way! I'll let you know when someone writes back.", said);

            Click(p, "makeRequestsButton");
            Assert.True(p.WaitFor(() => Writing("GameModeMakeRequest"), 5)); // no tutorial in the way
            // After a sent request the input starts empty.
            Assert.Equal("", Text("GameModeMakeRequest.input.inputField"));
        }

        [Fact]
        public void J7_ReplyWithSticker_FirstLetterUnlocksSongThroughDeer()
        {
            using var game = new TestGame();
            MakeRequest(game.ToRoom("ana"), "Exams soon, I am scared.");
            var bob = game.ToRoom("bob");
            Click(bob, "viewRequestsButton");
            Assert.True(bob.WaitToSee("Exams soon, I am scared.", 10));
            // The card shows the requester only by signature; for these test players that is the
            // first letter of the name.
            Assert.Equal("- a", Text("0/LetterRequestCard.requestor"));
            Click(bob, "reply");
            var said = Through(bob, () => Writing("GameModeComposeLetter"));
            Assert.Equal("Someone asked for a kind word. Let's write back!", said[0]);
            Assert.Equal("Exams soon, I am scared.", Text("GameModeComposeLetter.requestBodyText"));

            // The flowers sticker is on the second sheet of the picker, hence the next-sheet
            // click.
            Click(bob, "stickersButton");
            Click(bob, "nextSheetButton");
            Click(bob, "Garden.flowers");
            Assert.True(bob.WaitFor(() => Writing("GameModeComposeLetter"), 5));
            var compose = (GameModeComposeLetter)Player.Mode;
            // A picked sticker replaces the button's image and hides the "Add a sticker" prompt.
            Assert.Equal("flowers", compose.stickersButton.image.sprite.name);
            Assert.False(compose.addStickerText.gameObject.activeSelf);

            bob.Do("type You will do fine. Breathe.");
            Click(bob, "sendButton");
            Assert.True(bob.WaitToSee("Are you sure you want to send this letter?", 5));
            Click(bob, "Send");
            // Stops at the gift line so the music and save can be checked while the deer is still
            // talking. The list then holds just the two lines before it.
            said = Through(bob, () => DeerText()?.StartsWith("Here's") == true);
            Assert.Equal(new[] { "Sending your letter...", "Your first letter! That was really kind." }, said);
            var music = Player.Game.music;
            Assert.Equal("Pushing Up", music.GetCurrent().title);
            Assert.True(music.musicAudioSource.isPlaying);
            // The first letter both unlocks the track in the save and raises the sent count from
            // zero to one.
            Assert.Contains("Music/Kind Words - 03 - Pushing Up", Player.Game.saves.Get().unlockedMusicTracks);
            Assert.Equal(1, Player.Game.saves.Get().lettersSent);

            said = Through(bob, () => Player.Mode is GameModeRoom);
            // The gift line is still on screen when Through starts, so it is recorded first.
            Assert.Equal("Here's a gift for you: Pushing Up by Zalvetro.", said[0]);
            // There was only one request, so after the reply the deer says the pile is empty.
            Assert.Contains(said, l => l.StartsWith("There are no requests"));
        }
        [Fact]
        public void MakeRequest_LineCounterNearLimit_BackAsksBeforeDiscarding()
        {
            using var game = new TestGame();
            var p = game.ToRoom("ana");
            Click(p, "makeRequestsButton");
            Through(p, () => Writing("GameModeMakeRequest"));
            p.Do("type one\\ntwo");
            // Two frames give the input time to update before checking that two lines show no
            // counter.
            p.RunFrames(2);
            Assert.Null(Text("GameModeMakeRequest.input.limitText"));
            p.Do("type \\nthree");
            // A third line brings the counter up as 3 of 7 lines.
            Assert.True(p.WaitToSee("3/7 lines used", 2));

            // With text typed, Back asks before discarding, and Cancel keeps the text as it was.
            Click(p, "backButton");
            Assert.True(p.WaitToSee("Are you sure you want to discard this request?", 5));
            Click(p, "Cancel");
            Assert.True(p.WaitFor(() => Writing("GameModeMakeRequest"), 5));
            Assert.Equal("one\ntwo\nthree", Text("GameModeMakeRequest.input.inputField"));
            Click(p, "backButton");
            Click(p, "Discard");
            Assert.True(p.WaitForMode<GameModeRoom>(5));

            Click(p, "makeRequestsButton");
            Assert.True(p.WaitFor(() => Writing("GameModeMakeRequest"), 5));
            // With an empty input, Back leaves at once and no discard prompt appears.
            Click(p, "backButton");
            Assert.True(p.WaitForMode<GameModeRoom>(5));
            Assert.False(Seen("discard"));
        }

        [Fact]
        public void MakeRequest_ServerDown_DeerTellsTheErrorAndTheTextStays_ServerBackSends()
        {
            using var game = new TestGame();
            var p = game.ToRoom("ana");
            Click(p, "makeRequestsButton");
            Through(p, () => Writing("GameModeMakeRequest"));
            p.Do("type Hello?");
            // The server is stopped after typing, so the failure comes on the send itself.
            game.server.Stop();
            Click(p, "sendButton");
            Assert.True(p.WaitToSee("Are you sure you want to send", 5));
            Click(p, "Send");
            // Waiting for the log entry and for the deer to finish makes the list hold every line,
            // including the error text, as the assertion below expects.
            var said = Through(p, () => game.Logged("Something went wrong") && !Player.Game.deerTalk.IsTalking());
            Assert.Equal(new[] { "Sending your request...", "Oh no, I couldn't send your request.", "Cannot connect to destination host" }, said);
            Assert.True(game.Logged("Something went wrong: Cannot connect to destination host"));
            // On failure the mode stays and the typed text is kept for another try.
            Assert.IsType<GameModeMakeRequest>(Player.Mode);
            Assert.Equal("Hello?", Text("GameModeMakeRequest.input.inputField"));

            game.server.Start();
            Click(p, "sendButton");
            Click(p, "Send");
            said = Through(p, () => Player.Mode is GameModeRoom);
            Assert.Contains("Your request is on its way! I'll let you know when someone writes back.", said);
        }
        [Fact]
        public void ViewRequests_NoneToRead_ThenServerDown_DeerSaysSo()
        {
            using var game = new TestGame();
            var p = game.ToRoom("bob");
            Click(p, "viewRequestsButton");
            // With no requests the deer says two lines and returns to the room without opening the
            // pile.
            var said = Through(p, () => Player.Mode is GameModeRoom);
            Assert.Equal(new[] { "There are no requests right now.", "Check back in a little while!" }, said);

            game.server.Stop();
            Click(p, "viewRequestsButton");
            said = Through(p, () => Player.Mode is GameModeRoom);
            // A failed fetch gives a single, different line, again ending in the room.
            Assert.Equal(new[] { "Hmm, I couldn't fetch any requests. Let's try again soon." }, said);
        }

        // Replies to the card shown, picking the stickers given in turn; returns what the deer said until the pile (or the room) is back.
        static List<string> Reply(Player p, string text, bool confirm = false, params string[] stickers)
        {
            // Needs the pile open with a card showing its reply button.
            Click(p, "reply");
            Through(p, () => Writing("GameModeComposeLetter"));
            // Each sticker opens the picker and clicks it. A later pick replaces an earlier one,
            // and "noneButton" clears it.
            foreach (string sticker in stickers)
            {
                Click(p, "stickersButton");
                Click(p, sticker);
                Assert.True(p.WaitFor(() => Writing("GameModeComposeLetter"), 5));
            }
            p.Do("type " + text);
            Click(p, "sendButton");
            Assert.True(p.WaitToSee("Are you sure you want to send this letter?", 5));
            Click(p, "Send");
            var said = new List<string>();
            // Set confirm when the text will make the server ask first. The deer's lines before
            // the dialog are kept in the result.
            if (confirm)
            {
                said.AddRange(Through(p, () => Seen("Send it!")));
                Click(p, "Send it!");
            }
            // Ends in the room when the pile is empty, or back on the pile once another card shows
            // its reply button.
            said.AddRange(Through(p, () => Player.Mode is GameModeRoom || Player.Mode is GameModeViewRequests && Player.Visible().Exists(v => v.label.EndsWith("reply"))));
            return said;
        }

        [Fact]
        public void Reply_PickerOffersOwnedStickers_ConfirmedLetterAfterADayUnlocksASong_NextSameDayDoesNot()
        {
            using var game = new TestGame();
            var ana = game.ToRoom("ana");
            // Two requests, so one is still left on the pile after the first reply.
            foreach (var r in new[] { "One.", "Two." }) MakeRequest(ana, r);
            var bob = game.ToRoom("bob");
            Click(bob, "viewRequestsButton");
            Assert.True(bob.WaitToSee("reply", 10));
            Click(bob, "next");
            Click(bob, "reply");
            Through(bob, () => Writing("GameModeComposeLetter"));

            Click(bob, "stickersButton");
            Assert.True(bob.WaitFor(() => Player.Visible().Exists(v => v.label.Contains("Bedroom.")), 5));
            // Keeps the part after the last dot of each sticker button, which is the sticker name,
            // in screen order. Only the owned bedroom stickers are offered.
            var stickers = Player.Visible().Where(v => v.kind == "button" && v.label.Contains("Bedroom.")).Select(v => v.label.Split('.').Last());
            Assert.Equal(new[] { "plant", "lamp" }, stickers);
            // Escape closes the picker without choosing.
            bob.Do("key Escape");
            Assert.True(bob.WaitFor(() => Writing("GameModeComposeLetter"), 5));
            Click(bob, "stickersButton");
            Click(bob, "Bedroom.lamp");
            Assert.True(bob.WaitFor(() => Writing("GameModeComposeLetter"), 5));
            Click(bob, "stickersButton");
            // "noneButton" clears the lamp chosen just before, and the prompt text returns.
            Click(bob, "noneButton");
            Assert.True(bob.WaitFor(() => Writing("GameModeComposeLetter"), 5));
            Assert.Equal("Add a sticker", Text("GameModeComposeLetter.addStickerText"));
            // An empty letter goes back to the pile without a discard prompt.
            Click(bob, "backButton");
            Assert.True(bob.WaitForMode<GameModeViewRequests>(5));

            // As a player who wrote a letter yesterday and got its song then.
            Player.Game.saves.Get().lettersSent = 1;
            // Stored in the same short date format as the current date, one day back, so a new day
            // has begun since the last unlock.
            Player.Game.saves.Get().lastMusicUnlockedDay = DateTime.Now.AddDays(-1).ToShortDateString();
            var said = Reply(bob, "Read this: http://example.com/help", confirm: true); // the server asks first
            Assert.Contains("And a new song for you: Pushing Up by Zalvetro.", said);
            Assert.Contains("Music/Kind Words - 03 - Pushing Up", Player.Game.saves.Get().unlockedMusicTracks);

            // The same day has passed no song; the sent count goes from 1 to 3 over the two
            // replies.
            said = Reply(bob, "You can do it.");
            Assert.Contains("Your letter is on its way. Thank you for being kind!", said);
            Assert.DoesNotContain(said, l => l.Contains("song"));
            Assert.Equal(3, Player.Game.saves.Get().lettersSent);
            // The second reply adds no track to the count the first one reached.
            Assert.Equal(2, Player.Game.music.GetUnlockedTracks().Count);
        }

        [Fact]
        public void Reply_GoesWithTheStickerTheScreenShows()
        {
            using var game = new TestGame();
            var ana = game.ToRoom("ana");
            // Requests go straight through the mailman, and Call waits for each callback, so all
            // three exist before the second player opens the pile.
            foreach (var r in new[] { "One.", "Two.", "Three." }) Call(ana, cb => Player.Game.mailman.CreateRequest(r, cb));
            var bob = game.ToRoom("bob");
            Click(bob, "viewRequestsButton");
            Assert.True(bob.WaitToSee("reply", 10));
            // Three replies: one with a lamp, one with none, and one where the lamp is picked and
            // then cleared.
            Reply(bob, "With a lamp.", false, "Bedroom.lamp");
            Reply(bob, "Without one.");
            Reply(bob, "Lamp, then none.", false, "Bedroom.lamp", "noneButton");

            ana = game.ToTitle("ana");
            // Read back by the first player, the inbox comes newest first, so the replies appear
            // in reverse order.
            var sent = Call(ana, cb => Player.Game.mailman.GetInboxSortedByNewest(0, cb)).body.responses;
            // Each entry joins the text and sticker id with a colon. The cleared lamp gives an
            // empty id, the same as no pick at all.
            Assert.Equal(new[] { "Lamp, then none.:", "Without one.:", "With a lamp.:lamp" }, sent.Select(r => r.response + ":" + r.stickerid));
        }
    }
}
