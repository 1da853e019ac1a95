/*
 * Tests for the inbox, reply opening, thanks, paging, retiring, deleting, full history and
 * announcements. The helpers call Mailman directly with a callback, wait for the server's result,
 * and then let the player click through the game modes. Player.Game is read at each use, so Mail
 * always belongs to whichever player was signed in last by ToRoom or ToTitle. Test setup therefore
 * signs players in and out to give one player's request a reply from another.
 */
using System;
using System.Linq;
using KindWords;
using SoldeLia;
using Xunit;
using static KindWords.Tests.TestGame;

namespace KindWords.Tests
{
    // J8 (inbox and full history) and J9 (announcements).
    public class InboxTests
    {
        /// <summary>
        /// This is re-evaluated on every access, so it follows each switch of the signed-in player.
        /// </summary>
        static Mailman Mail => Player.Game.mailman;

        /// <summary>
        /// send is handed a callback that stores the result, and the test polls for up to 15
        /// seconds. A null result fails with "no reply from the server".
        /// </summary>
        static RequestResult Call(Player p, Action<RequestCompleteCallback> send)
        {
            RequestResult got = null;
            send(r => got = r);
            Assert.True(p.WaitFor(() => got != null, 15), "no reply from the server");
            return got;
        }

        static string Request(Player p, string text) =>
            Call(p, cb => Mail.CreateRequest(text, cb)).body.requests[0].requestguid;

        /// <summary>
        /// The current user's guid is sent as the replier. An empty sticker means the reply carries
        /// none.
        /// </summary>
        static string Reply(Player p, string requestguid, string text, string sticker = "") =>
            Call(p, cb => Mail.CreateResponse(Mail.userStatus.guid, text, requestguid, sticker, cb)).body.responses[0].responseguid;

        /// <summary>
        /// On failure the message includes the whole current screen from Look.
        /// </summary>
        static void See(Player p, string part) => Assert.True(p.WaitToSee(part, 15), "never saw \"" + part + "\":\n" + p.Look());

        static void Mode<T>(Player p) => Assert.True(p.WaitForMode<T>(15), "not in " + typeof(T).Name + ":\n" + p.Look());

        [Fact]
        public void J8_InboxOpensReplyShowsNewStickerThanksAndHistory()
        {
            using var game = new TestGame();
            var alice = game.ToRoom("alice");
            // The requester makes a request, then the replier signs in and answers it with the rug
            // sticker.
            string req = Request(alice, "Tell me about your favourite tree.");
            var bob = game.ToRoom("bob");
            Reply(bob, req, "The old oak by the river.", "rug");
            // Signing back in at the title means startButton runs the sign-in check for unopened
            // letters.
            alice = game.ToTitle("alice");
            Click(alice, "startButton");
            Mode<GameModeNewLetters>(alice); // an unopened letter at sign-in
            // After 7 seconds, a mouse move takes the new-letters screen on to the inbox.
            alice.RunSeconds(7);
            alice.Do("mouse");
            Mode<GameModeInboxSortedByResponses>(alice);
            See(alice, "From: ");
            Click(alice, "GameModeInboxSortedByResponses.backButton");
            Mode<GameModeRoom>(alice);
            Click(alice, "inboxButton");
            Mode<GameModeInboxSortedByResponses>(alice);
            See(alice, "From: ");
            See(alice, "Tell me about your favourite tree.");
            // Opening the reply first shows the new sticker it carried, Cozy Rug for "rug", and
            // adds it to the user's stickers.
            Click(alice, "openButton");
            Mode<GameModeNewSticker>(alice);
            See(alice, "Cozy Rug");
            Click(alice, "GameModeNewSticker.backButton");
            See(alice, "The old oak by the river.");
            Assert.Contains("rug", Mail.userStatus.stickers);
            Click(alice, "thanks");
            Mode<GameModeSelectStickerForLetter>(alice);
            // Choosing the plant as the thanks sticker sends the thanks.
            Click(alice, "Bedroom.plant");
            See(alice, "Sending your thanks...");
            Click(alice, "advanceButton");
            See(alice, "Your thanks are on their way.");
            // Once the thanks is sent, the thanks button is no longer shown for this reply.
            Assert.DoesNotContain(Player.Visible(), v => v.label.EndsWith(".thanks"));
            Click(alice, "advanceButton");
            Click(alice, "sortByRequests");
            Mode<GameModeFullHistory>(alice);
            See(alice, "The old oak by the river.");
            // Page 0 holds this one reply, and the server records plant as its ack sticker.
            Assert.Equal("plant", Call(alice, cb => Mail.GetInboxSortedByNewest(0, cb)).body.responses.Single().acksticker);
        }

        [Fact]
        public void J9_PollBringsAdminMessageThanksWithNewStickerAndNewLetters()
        {
            // The test game is started with one announcement, and ToRoom waits for it to be shown.
            using var game = new TestGame(new[] { "The post office closes at noon." });
            var p = game.ToRoom("carol", "The post office closes at noon.");
            Click(p, "advanceButton");
            Click(p, "inboxButton"); // announcements wait while the inbox is open
            string rsp = Reply(p, Request(p, "What makes you smile?"), "Puppies.");
            // The player thanks their own reply with a rug sticker, which the next poll reports as
            // new thanks.
            Call(p, cb => Mail.CreateResponseAck(rsp, "rug", cb));
            // 160 seconds is enough for a poll to run. While the inbox is open the thanks is held
            // back.
            p.RunSeconds(160);
            Click(p, "GameModeInboxSortedByResponses.backButton");
            See(p, "Someone thanked you for your letter, and sent you a new sticker!");
            Click(p, "advanceButton");
            Mode<GameModeNewSticker>(p);
            See(p, "Cozy Rug");
            Click(p, "GameModeNewSticker.backButton");
            Mode<GameModeNewLetters>(p);
            p.RunSeconds(7);
            p.Do("mouse");
            Mode<GameModeInboxSortedByResponses>(p);
            See(p, "What makes you smile?");
            // Once shown, the thanks is cleared on the server.
            Assert.Empty(Call(p, cb => Mail.UpdateUserStatus(cb)).body.user.newThanks);
        }

        [Fact]
        public void ThanksWaitForTheRoomAndAnOwnedStickerIsOnlyTold()
        {
            using var game = new TestGame();
            var p = game.ToRoom("dan");
            string rsp = Reply(p, Request(p, "Any advice?"), "Drink water.");
            Click(p, "inboxButton");
            Mode<GameModeInboxSortedByResponses>(p);
            Call(p, cb => Mail.CreateResponseAck(rsp, "plant", cb));
            // Even 300 seconds of polling does not pull the player out of the inbox.
            p.RunSeconds(300);
            Assert.IsType<GameModeInboxSortedByResponses>(Player.Mode);
            Click(p, "GameModeInboxSortedByResponses.backButton");
            // The player already owns a plant, so the thanks only mentions it, with no new-sticker
            // screen.
            See(p, "They sent you a plant sticker.");
            Click(p, "advanceButton");
            Mode<GameModeRoom>(p);
            Assert.Empty(Call(p, cb => Mail.UpdateUserStatus(cb)).body.user.newThanks);
        }

        [Fact]
        public void PagingPastTenRepliesFetchesTheNextPageAndBack()
        {
            using var game = new TestGame();
            var p = game.ToRoom("erin");
            // Eleven requests, each with a reply, are sent oldest first, so the inbox opens at
            // Question 11.
            for (int i = 1; i <= 11; i++) Reply(p, Request(p, "Question " + i), "Answer " + i);
            Click(p, "inboxButton");
            See(p, "Question 11");
            // Stepping back from 10 to 2 stays on the first page of ten. The pause lets each
            // letter settle before the next click.
            for (int i = 10; i >= 2; i--)
            {
                Click(p, "nextLetter");
                See(p, "Question " + i);
                p.RunSeconds(1);
            }
            // Question 1 is the eleventh letter, so reaching it needs the next page.
            Click(p, "nextLetter");
            See(p, "Question 1");
            // The last letter has no next button.
            Assert.DoesNotContain(Player.Visible(), v => v.label.EndsWith("nextLetter"));
            Click(p, "previousLetter");
            See(p, "Question 2");
        }

        [Fact]
        public void RetireAReplyAndDeleteARequestConfirmTellAndGoBack()
        {
            using var game = new TestGame();
            var p = game.ToRoom("fay");
            string req = Request(p, "Is it raining?");
            Reply(p, req, "Only a little.");
            // Two replies to one request. The newest, "Sunny here.", opens first and is the one
            // retired.
            Reply(p, req, "Sunny here.");
            Click(p, "inboxButton");
            See(p, "From: ");
            Click(p, "openButton");
            Click(p, "retireResponseButton");
            See(p, "Retire this reply?");
            Click(p, "affirmativeButton");
            See(p, "Retiring this reply...");
            Click(p, "advanceButton");
            See(p, "That reply has been retired.");
            Click(p, "advanceButton");
            Mode<GameModeRoom>(p);
            // Only the older reply remains on the server.
            Assert.Equal("Only a little.", Call(p, cb => Mail.GetInboxSortedByNewest(0, cb)).body.responses.Single().response);
            Click(p, "inboxButton");
            See(p, "From: ");
            Click(p, "deleteButton");
            See(p, "Delete this request?");
            Click(p, "affirmativeButton");
            Click(p, "advanceButton");
            See(p, "Your request is gone.");
            Click(p, "advanceButton");
            Mode<GameModeRoom>(p);
            // After the delete, the user's first request page is empty.
            Assert.Empty(Call(p, cb => Mail.GetRequestSet(0, cb)).body.requests);
        }

        [Fact]
        public void FullHistoryShowsEachRequestWithItsReplies()
        {
            using var game = new TestGame();
            var p = game.ToRoom("gus");
            Reply(p, Request(p, "First request"), "First answer");
            Request(p, "Second request");
            Click(p, "inboxButton");
            Click(p, "sortByRequests");
            Mode<GameModeFullHistory>(p);
            // Full history lists the newest request first.
            See(p, "Second request");
            Click(p, "nextRequest");
            See(p, "First request");
            // The reply's sender line shows the replier, here the same player.
            See(p, "From: g");
            Click(p, "sortByResponses");
            Mode<GameModeInboxSortedByResponses>(p);
        }

        [Fact]
        public void ThanksForARetiredReplyTellsTheServersError()
        {
            using var game = new TestGame();
            var p = game.ToRoom("hal");
            string rsp = Reply(p, Request(p, "Hello?"), "Hi!");
            Click(p, "inboxButton");
            See(p, "From: ");
            Click(p, "openButton");
            Assert.True(p.WaitToSee("thanks", 10));   // the open's reply is in before the retire
            // The reply is retired on the server after it was opened, so the thanks sent next is
            // refused.
            Call(p, cb => Mail.RetireResponse(rsp, cb));
            Click(p, "thanks");
            Click(p, "Bedroom.plant");
            Click(p, "advanceButton");
            See(p, "Oh no, I couldn't send your thanks.");
            Click(p, "advanceButton");
            // The server's error text is relayed by the deer after the general failure line.
            See(p, "That letter is not one of yours.");
        }
    }
}
