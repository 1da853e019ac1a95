/*
 * Tests for reporting requests, replies and airplanes, for the help tabs and feedback, and for the
 * notifications page. Reports and feedback that reach the server are checked through game.Heard,
 * and client-side logging through game.Logged. Advance clicks the deer's advance button until a
 * condition holds. Report picks labels, closes the label modal and types the reason only once the
 * reason field has the focus. Call, Sees and the other unqualified helpers come from TestGame
 * through the static import.
 */
using System;
using System.Linq;
using KindWords;
using UnityEngine;
using Xunit;
using static KindWords.Tests.TestGame;

namespace KindWords.Tests
{
    // J17 reports, J18 help and feedback, J19 notifications page.
    public class ReportHelpTests
    {
        static GameManager Gm => Player.Game;
        /// <summary>
        /// This is the guid of whichever player is signed in now.
        /// </summary>
        static string Me => Gm.mailman.userStatus.guid;
        /// <summary>
        /// The label choices are the captions of the visible toggles.
        /// </summary>
        static string[] Labels() => Player.Visible().Where(v => v.kind == "toggle").Select(v => v.caption).ToArray();
        // The label modal's choices once it has faded in.
        static string[] Labels(Player p) { p.WaitFor(() => Labels().Length > 0, 5); return Labels(); }

        // Clicks through the deer until `until` holds.
        static void Advance(Player p, Func<bool> until) => Assert.True(p.WaitFor(() =>
        {
            if (until()) return true;
            // The loop clicks advance whenever the button is visible and otherwise runs 0.1 s, for
            // up to 20 seconds. On failure it reports the screen.
            if (Player.Visible().Exists(v => v.label.EndsWith("advanceButton"))) p.Do("click advanceButton");
            else p.RunSeconds(0.1f);
            return until();
        }, 20), p.Look());
        static void AdvanceTo<T>(Player p) => Advance(p, () => Player.Mode is T);

        // Picks the labels, closes the modal and types the reason once the reason field has the focus.
        static void Report(Player p, string reason, params string[] labels)
        {
            foreach (var l in labels) p.Do("click " + l);
            p.Do("click okButton");
            // The reason is typed only after the modal has gone and the reason field has the
            // focus, so no keystrokes are lost.
            Shows(p, () => Labels().Length == 0 && EngineHost.focused == Gm.modes.Get<GameModeReport>().reasonText);
            p.Do("type " + reason);
        }

        static void Shows(Player p, Func<bool> seen) => Assert.True(p.WaitFor(seen, 5), p.Look());

        // alice at her inbox with bob's unopened reply to her request, and bob's airplane flying.
        static Player AliceWithBobsReply(TestGame game)
        {
            var p = game.ToRoom("alice");
            Call(p, done => Gm.mailman.CreateRequest("Tell me something nice", done));
            p = game.ToRoom("bob");
            // Single works because the only public request is the one made just before.
            var q = Call(p, done => Gm.mailman.GetPublicRequests(done)).body.requests.Single();
            // Me is the current user's guid here, sent as the replier.
            Call(p, done => Gm.mailman.CreateResponse(Me, "You are wonderful", q.requestguid, "", done));
            Call(p, done => Gm.mailman.CreateAirplane("Have a lovely day", done));
            p = game.ToTitle("alice");
            p.Do("click startButton");
            // While the new-letters screen shows, a mouse move is sent. The wait ends once the
            // inbox mode is reached.
            Assert.True(p.WaitFor(() => (Player.Mode is GameModeNewLetters ? p.Do("mouse") : "") != "" && Player.Mode is GameModeInboxSortedByResponses, 20));
            return p;
        }

        [Fact]
        public void ReportingARequestCardSendsItsLabelsAndReasonAndThanks()
        {
            using var game = new TestGame();
            var p = game.ToRoom("bob");
            Call(p, done => Gm.mailman.CreateRequest("I feel lonely today", done));
            string guid = Call(p, done => Gm.mailman.GetRequestSet(0, done)).body.requests[0].requestguid;
            p = game.ToRoom("alice");
            p.Do("click viewRequestsButton");
            Assert.True(p.WaitToSee("I feel lonely today", 10));
            Shows(p, () => Sees("GameModeViewRequests.reportButton"));
            p.Do("click reportButton");
            Assert.True(p.WaitToSee("Thank you for keeping this place kind.", 5));
            AdvanceTo<GameModeReport>(p);
            // These are the label choices for a request.
            Assert.Equal(new[] { "Inappropriate", "Not a request", "Worrying", "Personal Information", "Nonsense", "Would be better as an airplane" }, Labels(p));
            Report(p, "It reads like spam.", "Worrying", "Nonsense");
            p.Do("click GameModeReport.reportButton");
            Assert.True(p.WaitToSee("Thank you for being kind!", 10));
            // The server hears the content type, its guid, the labels in click order joined by |,
            // and the reason.
            Assert.True(game.Heard.Contains("of request " + guid + " [Worrying|Nonsense]: It reads like spam."));
            AdvanceTo<GameModeViewRequests>(p);
        }

        [Fact]
        public void ReplyAndAirplaneReportsOfferTheirLabelsCancelPopsAndAFailureGivesTheButtonsBack()
        {
            using var game = new TestGame();
            var p = AliceWithBobsReply(game);
            Shows(p, () => Sees("From: b"));
            p.Do("click reportButton");
            AdvanceTo<GameModeReport>(p);
            // Replies offer a different label set from requests.
            Assert.Equal(new[] { "Inappropriate", "Mean", "Gibberish", "Off-topic", "Worrying", "Personal Information" }, Labels(p));
            p.Do("click cancelButton");
            Assert.True(p.WaitForMode<GameModeInboxSortedByResponses>(5));
            Shows(p, () => Labels().Length == 0);
            p.Do("click GameModeInboxSortedByResponses.reportButton");
            Assert.True(p.WaitForMode<GameModeReport>(5));
            p.RunSeconds(1);
            // On the second report the deer's thank-you intro is not repeated, and the report
            // opens directly.
            Assert.False(Sees("Thank you for keeping this place kind."));
            Report(p, "rude", "Mean");
            p.Do("click GameModeReport.reportButton");
            Assert.True(p.WaitToSee("Thank you for being kind!", 10));
            // The reported reply's guid is read from the inbox's first letter.
            string reply = Gm.modes.Get<GameModeInboxSortedByResponses>().letters[0].letter.responseguid;
            Assert.True(game.Heard.Contains("of response " + reply + " [Mean]: rude"), game.Heard);

            AdvanceTo<GameModeInboxSortedByResponses>(p);
            p.Do("click GameModeInboxSortedByResponses.backButton");
            // AirplaneFlock is clicked until the airplane view opens.
            Shows(p, () => p.Do("click AirplaneFlock") != "" && Player.Mode is GameModeViewAirplane);
            Assert.True(p.WaitToSee("Have a lovely day", 5));
            p.Do("click GameModeViewAirplane.reportButton");
            Assert.True(p.WaitForMode<GameModeReport>(5));
            Assert.Contains("Gibberish", Labels(p));
            Assert.DoesNotContain("Not a request", Labels());
            Report(p, "nonsense", "Gibberish");
            // Stopping the server makes the report's send fail.
            game.server.Stop();
            p.Do("click GameModeReport.reportButton");
            // While the report is sending, the back button is hidden.
            Assert.False(Sees("GameModeReport.backButton"));
            Assert.True(p.WaitToSee("Oh no! Something went wrong!", 20));
            Assert.True(game.Logged("contentType: airplane") && game.Logged("labelList: Gibberish"));
            Advance(p, () => Sees("Cannot connect to destination host"));
            AdvanceTo<GameModeReport>(p);
            // After the failure the report button comes back, so the report can be sent again.
            Shows(p, () => Sees("GameModeReport.reportButton"));
            p.Do("click GameModeReport.backButton");
            Assert.True(p.WaitForMode<GameModeViewAirplane>(5));
        }

        [Fact]
        public void HelpPanelsSwitchFeedbackIsThankedAndARefusalComesThroughTheDeer()
        {
            using var game = new TestGame();
            var p = game.ToRoom("ann");
            p.Do("click helpButton");
            Assert.True(p.WaitForMode<GameModeHelp>(5));
            // The resources panel is the default tab.
            Shows(p, () => Sees("GameModeHelp.resources.text") && !Sees("GameModeHelp.privacy.text"));
            p.Do("click privacyTab");
            Shows(p, () => Sees("GameModeHelp.privacy.text") && !Sees("GameModeHelp.resources.text"));
            p.Do("click gameSupportTab");
            p.Do("click feedbackInput");
            p.Do("type Lovely game");
            p.Do("click sendButton");
            Shows(p, () => Sees("thanksDismiss"));
            Assert.True(p.WaitFor(() => game.Heard.Contains("feedback from " + Me + ": Lovely game"), 10));
            p.Do("click thanksDismiss");
            Shows(p, () => !Sees("thanksDismiss"));
            // A successful send clears the feedback input.
            Assert.Equal("", Gm.modes.Get<GameModeHelp>().feedbackInput.text);

            // Sending empty feedback is refused by the server, and the refusal reaches the player
            // through the deer.
            p.Do("click sendButton");
            Assert.True(p.WaitToSee("Oh no! The post office is having trouble.", 10));
            Assert.True(game.Logged("Something went wrong: Your feedback is empty."));
            Advance(p, () => Sees("Your feedback is empty."));
            AdvanceTo<GameModeHelp>(p);
            Shows(p, () => Sees("GameModeHelp.resources.text") && !Sees("thanksDismiss"));
            p.Do("click GameModeHelp.back");
            p.RunSeconds(1);
            // One second after pressing back, the player is in the room.
            Assert.IsType<GameModeRoom>(Player.Mode);
        }

        [Fact]
        public void NotificationsNotNowOpensNothingAndYesOpensMyPage()
        {
            using var game = new TestGame();
            var p = game.ToRoom("alice");
            string alice = Me;
            p.Do("click moreButton");
            p.Do("click notificationsButton");
            Assert.True(p.WaitToSee("Would you like to see it?", 5));
            p.Do("click Not Now");
            // Choosing Not Now opens no URL.
            Assert.False(game.Logged("OpenURL:"));
            p.Do("click notificationsButton");
            p.Do("click Yes");
            // The URL is the server address with action=notifications and the user's guid.
            Assert.True(game.Logged("OpenURL: http://127.0.0.1:" + game.Port + "/?action=notifications&id=" + alice));
        }
    }
}
