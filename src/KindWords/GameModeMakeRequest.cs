/*
 * A screen for writing a new request. The player types into a LimitedInput capped by line and
 * character limits, confirms, and the text is sent through gm.mailman. The server can answer
 * "confirm" with a message; the player then sees it in a modal, and "Send it!" sends again with
 * the last argument set to true. Success speaks a line and pops the mode. An error speaks the
 * message and keeps the screen, so the typed text stays. Leaving with text in the box always asks
 * first.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{
    public class GameModeMakeRequest : GameModeBase
    {
        public Button sendButton;
        public Button backButton;
        public Button pastButton;

        public TMP_Text signature;

        /// <summary>
        /// Only characterLimit is public, so it can be changed on the component. DoStart copies
        /// both limits into the input on every entry.
        /// </summary>
        private int lineLimit = 7;
        public int characterLimit = 217;

        public STATES state;

        public enum STATES
        {
            WRITING,
            SENDING,
            SENT,
            ERROR
        }

        public LimitedInput input;

        public override void DoStart( DoStartCompleteDelegate onComplete )
        {
            gm.cam.SwitchCam( gm.cam.writing );

            // The input is reset before the limits are applied, so each visit starts empty.
            input.Reset();
            input.lineLimit = lineLimit;
            input.characterLimit = characterLimit;

            signature.text = "- " + gm.mailman.userStatus.signature;

            // These listeners are added on each start and removed in DoExit, so they do not pile
            // up over visits.
            sendButton.onClick.AddListener( OnSend );
            backButton.onClick.AddListener( OnBack );

            // The flag is set before the overlay is pushed, so the first-time hint plays only
            // once.
            if ( !gm.saves.HasFlag( "Composed First Request" ) )
            {
                gm.saves.SetFlag( "Composed First Request", true );

                gm.deerTalk.Queue( Stringy.GetList( "ComposeFirstRequest" ) );
                gm.modes.Push<GameModeDeerOverlay>();
            }

            base.DoStart( onComplete );
        }

        public override void GainFocus()
        {
            gm.roomDisplay.currentRoom.kid.AnimWriting();
            // Hides the top canvas group instantly with a zero duration, and also hides the past
            // button while writing.
            gm.canvasGroupFader.Out( topCanvasGroup, 0f );
            pastButton.gameObject.SetActive( false );
            input.Focus();

            base.GainFocus();
        }

        public override void DoLateUpdate()
        {
            input.DoLateUpdate();

            // Checked every frame, so the send button appears as soon as there is any text.
            sendButton.gameObject.SetActive( input.Value().Length > 0 );
        }

        public void OnHelp()
        {
            gm.modes.Push<GameModeHelp>();
        }

        /// <summary>
        /// Asks only when there is text to lose. Cancel returns focus to the input.
        /// </summary>
        public void OnPast()
        {
            if ( input.Value().Length > 0 )
            {
                gm.confirmModal.Show
                (
                    "Are you sure you want to discard this request?", "Discard", GoToPast, "Cancel", input.Focus
                );
            }
            else
            {
                GoToPast();
            }
        }

        public void GoToPast()
        {
            gm.canvasGroupFader.Out( topCanvasGroup, 0f );
            gm.modes.Push<GameModeFullHistory>();
        }

        public void OnBack()
        {
            // Same guard as OnPast, but confirming pops this mode instead of opening the history.
            if ( input.Value().Length > 0 )
            {
                gm.confirmModal.Show
                (
                    "Are you sure you want to discard this request?", "Discard", gm.modes.Pop, "Cancel", input.Focus
                );
            }
            else
            {
                gm.modes.Pop();
            }
        }

        public void OnSend()
        {
            // The writing animation stops while the dialog is open. Choosing "Not yet" runs
            // OnCancelSend, which starts it again and refocuses the input.
            gm.roomDisplay.currentRoom.kid.AnimStopWriting();

            gm.confirmModal.Show
            (
                "Are you sure you want to send this request?", "Send", Send, "Not yet", OnCancelSend
            );
        }

        public void OnCancelSend()
        {
            gm.roomDisplay.currentRoom.kid.AnimWriting();
            input.Focus();
        }

        public void Send()
        {
            gm.modes.Get<GameModeDeerOverlay>().SkipMode( Stringy.GetList( "SendingRequest" ) );
            // The final argument is false on a first send. ConfirmSend repeats the call with true
            // after the server asked for confirmation.
            gm.mailman.CreateRequest( input.Value(), OnMailmanDone, false );
        }

        private void OnMailmanDone( SoldeLia.RequestResult result )
        {
            gm.StartCoroutine( OnMailmanDoneRoutine( result ) );
        }

        IEnumerator OnMailmanDoneRoutine( SoldeLia.RequestResult result )
        {
            DeerTalk deer = GameManager.instance.deerTalk;

            // Don't clobber whatever they're talking about now.
            while ( deer.IsTalking() )
            {
                yield return null;
            }

            // "confirm" skips the deer and shows the server's text in a modal that passes true as
            // its extra argument. "Edit it!" goes back to writing.
            if ( result.status == "confirm" )
            {
                GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();
                
                gm.confirmModal.Show
                (
                    result.errorMessage, "Send it!", ConfirmSend,
                    "Edit it!", OnCancelSend, true
                );
            }
            else
            {   
                if ( result.status == "ok" )
                {
                    deer.Queue( Stringy.GetList( "RequestSent" ) );
                }
                else
                {
                    Debug.LogError( "Something went wrong: " + result.errorMessage );
                    deer.Queue( Stringy.GetList( "ErrorMakingRequest" ) );
                    deer.Queue( result.errorMessage );
                }

                deer.Say();

                while ( deer.IsTalking() )
                {
                    yield return null;
                }

                GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();

                // Only a successful send leaves the screen; after an error the player can edit and
                // retry.
                if ( result.status == "ok" )
                {
                    GameManager.instance.modes.Pop();
                }
            }
        }

        /// <summary>
        /// The same call as Send, with the final argument true.
        /// </summary>
        public void ConfirmSend()
        {
            gm.modes.Get<GameModeDeerOverlay>().SkipMode( Stringy.GetList( "SendingRequest" ) );
            gm.mailman.CreateRequest( input.Value(), OnMailmanDone, true );
        }

        public void OnViewRequests()
        {
            gm.modes.Push<GameModeViewRequests>();
        }

        public override void LoseFocus( ExitCompleteDelegate onComplete )
        {
            gm.roomDisplay.currentRoom.kid.AnimStopWriting();
            onComplete();
        }

        public override void DoExit( ExitCompleteDelegate onExitComplete )
        {
            gm.roomDisplay.currentRoom.kid.AnimStopWriting();

            backButton.onClick.RemoveAllListeners();
            sendButton.onClick.RemoveAllListeners();

            base.DoExit( onExitComplete );
        }
    }
}
