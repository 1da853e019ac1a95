/*
 * Runs the paper-airplane and screensaver flows end to end. Each test drives a Player through a
 * TestGame with scripted commands (clicks, typing, slider moves, mouse movement, timed runs) and
 * checks the current mode, the visible texts and what is saved. The helpers read the game and its
 * mode through Player's static members rather than through the TestGame passed in. Advance
 * repeatedly clicks the advance button until a condition holds. Fetches counts "getAirplanes " in
 * game.Heard, so a test can measure how often airplanes were requested over a stretch of time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using KindWords;
using UnityEngine;
using Xunit;
using static KindWords.Tests.TestGame;

namespace KindWords.Tests
{
    // J10 paper airplanes, J11 screensavers.
    public class AirplaneTests
    {
        /// <summary>
        /// Counts occurrences of "getAirplanes " in game.Heard; J11 subtracts two counts to bound
        /// the fetches made over a stretch of time.
        /// </summary>
        static int Fetches(TestGame game) => Regex.Matches(game.Heard, "getAirplanes ").Count;

        static GameManager Gm => Player.Game;
        /// <summary>
        /// Matches a visible element whose text contains part or whose label ends with it, so a
        /// widget can be named by its bare label, as in Sees("advanceButton").
        /// </summary>
        static bool Sees(string part) => Player.Visible().Any(v => v.text?.Contains(part) == true || v.label.EndsWith(part));

        // Clicks through the deer until `done` holds.
        static void Advance(Player p, Func<bool> done) => Assert.True(p.WaitFor(() =>
        {
            // Clicks only while done is false and the button shows; otherwise it lets 0.1 s pass
            // so timed steps can move on. If done never holds within WaitFor's limit of 30, the
            // Assert fails.
            if (!done() && Player.Visible().Exists(v => v.label.EndsWith("advanceButton"))) p.Do("click advanceButton");
            else p.RunSeconds(0.1f);
            return done();
        }, 30));

        /// <summary>
        /// Enters the room, runs inRoom before any menu opens, then goes through the more menu to
        /// the screensaver picker and starts the saver named by button. It asserts that a
        /// screensaver mode is running before returning the player.
        /// </summary>
        static Player ToSaver(TestGame game, string button, Action inRoom = null)
        {
            var p = game.ToRoom("alice");
            inRoom?.Invoke();
            p.Do("click moreButton");
            p.Do("click screensaverButton");
            p.Do("click " + button);
            Assert.True(Player.Mode is GameModeScreenSaverBase);
            return p;
        }

        [Fact]
        public void J10_AirplaneWrittenByOneIsOpenedFromTheFlockByAnother()
        {
            using var game = new TestGame();
            var p = game.ToRoom("bob");
            p.Do("click airplaneButton");
            Assert.True(p.WaitToSee("Paper airplanes fly out to everyone.", 5));
            Advance(p, () => Player.Mode is GameModeCreateAirplane);
            // Sending with nothing typed is refused with a message, and Advance then leads back to
            // the editor.
            p.Do("click sendButton");
            Assert.True(p.WaitToSee("Your airplane is blank!", 5));
            Advance(p, () => Player.Mode is GameModeCreateAirplane);
            p.Do("type Write me at bob@example.org");
            p.Do("click sendButton");
            Assert.True(Sees("Ready to let this airplane fly?"));
            // Text that looks like contact details needs a second confirmation, "Send it!", before
            // the airplane flies.
            p.Do("click Send");
            Advance(p, () => Sees("may hold contact details"));
            p.Do("click Send it!");
            Advance(p, () => Sees("Whoosh! Your airplane is flying."));
            Advance(p, () => Player.Mode is GameModeRoom);

            // A second player enters and waits until the one airplane just sent has arrived in the
            // flock.
            p = game.ToRoom("alice");
            Assert.True(p.WaitFor(() => Gm.airplanes.airplanesData.Count == 1, 10));
            var plane = Gm.airplanes.airplanesData[0];
            p.Do("click AirplaneFlock");
            Assert.True(Player.Mode is GameModeViewAirplane);
            // A click on the backing area this early leaves the viewer open; only the click after
            // the one-second run below returns to the room.
            p.Do("click backingArea");
            Assert.True(Player.Mode is GameModeViewAirplane);
            Assert.True(Sees("Write me at bob@example.org"));
            Assert.True(plane.viewed);
            // Reads the second player's save file from anywhere under its folder; the viewed
            // airplane's timestamp must be both head and tail of the saved window.
            string saved = File.ReadAllText(Directory.GetFiles(Path.Combine(game.root, "alice"), "kindwords.json", SearchOption.AllDirectories)[0]);
            Assert.Contains("\"airplaneListHead\": \"" + plane.timestamp, saved);
            Assert.Contains("\"airplaneListTail\": \"" + plane.timestamp, saved);
            // None left unviewed: more are fetched outside the saved window, which holds bob's only airplane.
            Assert.True(p.WaitFor(() => Gm.airplanes.airplanesData.Count == 0, 10));
            p.RunSeconds(1f);
            p.Do("click backingArea");
            Assert.True(Player.Mode is GameModeRoom);
        }

        [Fact]
        public void AirplaneBackAsksBeforeDiscardingAndARefusedSendStaysWithTheText()
        {
            using var game = new TestGame();
            var p = game.ToRoom("bob");
            p.Do("click airplaneButton");
            Advance(p, () => Player.Mode is GameModeCreateAirplane);
            // Three spaces get through to the confirm step, where Send fails with the "didn't fly"
            // message; afterwards the editor must still hold the three spaces unchanged.
            p.Type("   ");
            p.Do("click sendButton");
            p.Do("click Send");
            Advance(p, () => Sees("Oh no, your airplane didn't fly."));
            // Waits for the editor with no advance button showing, so the dialogue has closed
            // before the input is read.
            Advance(p, () => Player.Mode is GameModeCreateAirplane && !Sees("advanceButton"));
            Assert.Equal("   ", Gm.modes.Get<GameModeCreateAirplane>().input.Value());

            p.Do("click GameModeCreateAirplane.backButton");
            Assert.True(Sees("Throw this airplane away?"));
            // Cancelling keeps the editor open and hands focus back to its input field, which is
            // checked through EngineHost.focused.
            p.Do("click Cancel");
            Assert.True(Player.Mode is GameModeCreateAirplane);
            Assert.Equal(Gm.modes.Get<GameModeCreateAirplane>().input.inputField, EngineHost.focused);
            p.Do("click GameModeCreateAirplane.backButton");
            p.Do("click Discard");
            Assert.True(p.WaitForMode<GameModeRoom>(2));
        }

        [Fact]
        public void J11_SaverShowsEachUnviewedAirplaneInTurnThenFetchesAgainAfterTheGap()
        {
            using var game = new TestGame();
            var p = game.ToRoom("bob");
            Call(p, done => Gm.mailman.CreateAirplane("First plane", done));
            // The 1.1 s gap is wall-clock time, so the two airplanes get distinct timestamps, as
            // asserted further down.
            var next = DateTime.Now.AddSeconds(1.1);
            p.WaitFor(() => DateTime.Now > next, 3);
            Call(p, done => Gm.mailman.CreateAirplane("Second plane", done));
            p = ToSaver(game, "twinklesButton");
            var saver = (GameModeScreenSaverTwinkles)Player.Mode;
            Assert.True(p.WaitFor(() => saver.animator.GetBool("Showing"), 10));
            // The newer airplane is shown first.
            Assert.Equal("Second plane", saver.body.text);
            Assert.Same(saver.twinkleCam, Gm.cam.brain.ActiveVirtualCamera);
            // Showing is still true after 9.8 s and false after 10.2 s, which brackets a view time
            // of about ten seconds from the moment Showing was first seen.
            p.RunSeconds(9.8f);
            Assert.True(saver.animator.GetBool("Showing"));
            p.RunSeconds(0.4f);
            Assert.False(saver.animator.GetBool("Showing"));
            p.RunSeconds(3f);
            Assert.Equal("First plane", saver.body.text);
            // Newest first: the window's head stays at the second plane and its tail moves back to the first.
            var planes = Gm.airplanes.airplanesData;
            Assert.True(planes.All(a => a.viewed));
            Assert.Equal((planes[0].timestamp, planes[1].timestamp), (Gm.saves.Get().airplaneListHead, Gm.saves.Get().airplaneListTail));
            Assert.NotEqual(planes[0].timestamp, planes[1].timestamp);

            // All viewed and none new: one fetch per gap of 3 s, not one per reply.
            int before = Fetches(game);
            // Lets 25 s of game time pass and then requires 1 to 6 new fetches. The lower bound
            // shows that fetching goes on, and the upper bound rules out fetching again on every
            // reply.
            float until = Time.time + 25f;
            p.WaitFor(() => Time.time > until, 20);
            Assert.InRange(Fetches(game) - before, 1, 6);
        }

        [Fact]
        public void SaverControlsFadeWithoutInputAndTheirSettingsAreSavedOnLeaving()
        {
            using var game = new TestGame();
            var p = ToSaver(game, "roomButton");
            var saver = (GameModeScreenSaverBase)Player.Mode;
            // After 3.5 s with no input the controls, including the back button, are hidden; a
            // mouse command brings them back.
            p.RunSeconds(3.5f);
            Assert.False(Sees("backButton"));
            p.Do("mouse");
            Assert.True(Sees("backButton"));
            p.Do("click reportButton");   // no airplane shown yet: nothing to report
            Assert.False(game.Logged("NullReferenceException"));
            p.Do("slide secondsToViewAirplaneSlider 20");
            p.Do("slide secondsToBetweenAirplanesSlider 7");
            p.Do("slide fontSizeSlider 100");
            // A font size of 100 corresponds to a body scale of 1, checked to three decimal
            // places.
            Assert.Equal(1f, saver.body.transform.localScale.x, 3);
            // Both toggles start on, since clicking each once makes them save 0 below.
            p.Do("click showAirplanesToggle");
            p.Do("click interruptForNotificationsToggle");
            Assert.False(saver.canSuspendForAnnouncements);
            // Two back clicks, half a second apart, lead from the saver to the room. The settings
            // are then read back from PlayerPrefs under the "screensaver|" prefix, with booleans
            // stored as floats.
            p.Do("click backButton");
            p.RunSeconds(0.5f);
            p.Do("click backButton");
            Assert.True(p.WaitForMode<GameModeRoom>(2));
            Assert.Equal(20f, PlayerPrefs.GetFloat("screensaver|secondsToViewAirplane"));
            Assert.Equal(7f, PlayerPrefs.GetFloat("screensaver|secondsBetweenAirplanes"));
            Assert.Equal(100f, PlayerPrefs.GetFloat("screensaver|fontSize"));
            Assert.Equal(0f, PlayerPrefs.GetFloat("screensaver|showAirplanes"));
            Assert.Equal(0f, PlayerPrefs.GetFloat("screensaver|interruptForNotifications"));
        }

        [Fact]
        public void RoomSaverToursTheVisibleObjectsAndStickerSaverDriftsMyStickers()
        {
            using var game = new TestGame();
            RoomObject first = null;
            // One object on show, as decorating leaves it.
            var p = ToSaver(game, "roomButton", () => (first = Gm.roomDisplay.currentRoom.objects[1]).Show());
            // The tour reaches the shown object between 29.5 and 30.1 s after the saver starts,
            // and the object's click animation starts between 30.1 and 33.2 s.
            p.RunSeconds(29.5f);
            Assert.NotSame(first.cam, Gm.cam.brain.ActiveVirtualCamera);
            p.RunSeconds(0.6f);
            Assert.Same(first.cam, Gm.cam.brain.ActiveVirtualCamera);
            // GetBool can see the click trigger because this Animator stores SetTrigger as a true
            // bool.
            var anim = first.GetComponentInChildren<AnimateOnMouseClick>().thisAnim;
            Assert.False(anim.GetBool("ClickAnimation"));
            p.RunSeconds(3.1f);
            Assert.True(anim.GetBool("ClickAnimation"));

            p.Do("mouse");
            p.Do("click backButton");
            p.RunSeconds(0.5f);
            p.Do("click stickersButton");
            var saver = (GameModeScreenSaverStickers)Player.Mode;
            // The sticker saver takes the camera out of orthographic mode, and leaving the saver
            // restores it.
            Assert.False(Gm.cam.unityCam.orthographic);
            p.RunSeconds(5.1f);
            // One sticker is active after 5.1 s, and its sprite is one of the player's own
            // stickers.
            var sticker = Assert.Single(saver.activeStickers);
            var mine = Gm.mailman.userStatus.stickers.Select(id => Gm.stickerIndex.Get(id).sprite);
            Assert.Contains(sticker.sprite, mine);
            float z = sticker.transform.position.z;
            p.RunSeconds(1f);
            // A sticker moves along z by speed per second: after 1 s its z has dropped by speed,
            // compared to zero decimal places.
            Assert.Equal(z - saver.speed, sticker.transform.position.z, 0);
            p.Do("mouse");
            p.Do("click backButton");
            Assert.True(Gm.cam.unityCam.orthographic);

            // With no stickers the saver spawns none, and a second start keeps the pool at its size.
            Gm.mailman.userStatus.stickers.Clear();
            p.RunSeconds(0.5f);
            p.Do("click stickersButton");
            p.RunSeconds(5.1f);
            // The totals still add up to poolSize: one sticker active and poolSize - 1 in the
            // pool.
            Assert.Equal((saver.poolSize - 1, 1), (saver.stickerPool.Count, saver.activeStickers.Count));
        }
    }
}
