/*
 * Shows the responses to one of the player's letters as a pile of cards and runs the actions on
 * the card in front: opening it, thanking with a sticker, reporting, retiring the response and
 * deleting the request. LetterDisplay draws one response as either a sealed envelope or an open
 * page by setting the alpha of two canvas groups. GameModeInboxBase looks up the current card with
 * responsesPile.CurrentIndex() in its own letters list, so the list and the pile must stay in the
 * same order. SwitchButtons runs after each move or server reply to match the buttons to the
 * current letter. Server actions go through gm.mailman, and their callbacks start coroutines that
 * wait for the deer to finish talking, queue a result line, then hide the overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{
    /// <summary>
    /// One response card. The pile switches it between envelope and page by alpha only; its text is
    /// filled once, in Set.
    /// </summary>
    public class LetterDisplay : MonoBehaviour, IContentPileItem
    {
        public TMP_Text body;
        public TMP_Text signature;
        /// <summary>
        /// The response this card shows. Open, UpdateVisibility and the inbox buttons all read its
        /// opened and acknowledged state from here.
        /// </summary>
        public SoldeLia.LetterResponse letter;

        public CanvasGroup page;
        public CanvasGroup envelope;

        public TMP_Text envelopeTo;
        public TMP_Text envelopeFrom;
        public Image sticker;

        /// <summary>
        /// Fills the page text and the sticker, then shows the page if the letter was already
        /// opened and the envelope if not. The envelope labels are written only in the unopened
        /// case, because an opened letter never shows them.
        /// </summary>
        public void Set(SoldeLia.LetterResponse letter)
        {
            this.letter = letter;
            body.text = letter.response;
            signature.text = "- " + letter.signature;

            // A null or empty sticker id hides the sticker, and so does an id the sticker index
            // cannot find.
            if (letter.stickerid != null && letter.stickerid != "")
            {
                StickerIndex.StickerMeta stickerMeta = GameManager.instance.stickerIndex.Get(letter.stickerid);

                if (stickerMeta != null)
                {
                    sticker.sprite = stickerMeta.sprite;
                    sticker.enabled = true;
                }
                else
                {
                    sticker.enabled = false;
                }
            }
            else
            {
                sticker.enabled = false;
            }

            if (letter.WasOpened())
            {
                page.alpha = 1;
                envelope.alpha = 0;
            }
            else
            {
                page.alpha = 0;
                envelope.alpha = 1;
                // The envelope is addressed with the player's own signature from the mailman's
                // user status, and the sender line uses the letter's signature.
                envelopeTo.text = "Kindred Spirit " + GameManager.instance.mailman.userStatus.signature;
                envelopeFrom.text = "From: " + letter.signature;
            }
        }

        /// <summary>
        /// Fades the envelope out and the page in. It does not mark the letter as opened; OnOpen
        /// calls SetOpen before calling this.
        /// </summary>
        public void Open()
        {
            GameManager.instance.canvasGroupFader.Out(envelope);
            GameManager.instance.canvasGroupFader.In(page);
        }

        /// <summary>
        /// When hidden, both canvas groups go to zero. When shown, it makes the same
        /// envelope-or-page choice as Set but leaves the text alone.
        /// </summary>
        public void UpdateVisibility( bool shouldShow )
        {
            if ( !shouldShow )
            {
                page.alpha = 0;
                envelope.alpha = 0;
            }
            else
            {
                if (letter.WasOpened())
                {
                    page.alpha = 1;
                    envelope.alpha = 0;
                }
                else
                {
                    page.alpha = 0;
                    envelope.alpha = 1;
                }
            }
        }
    }


    public class GameModeInboxBase : GameModeBase
    {
        /// <summary>
        /// One display per response, in the same order as responsesPile, so
        /// letters[responsesPile.CurrentIndex()] is the card being shown.
        /// </summary>
        public List<LetterDisplay> letters = new List<LetterDisplay>();
        public ContentPile responsesPile;

        public CanvasGroup loadingOverlay;

        public Button reportButton;
        public Button deleteButton;
        public Button backButton;
        public Button nextLetter;
        public Button previousLetter;
        public CanvasGroup openButtonCanvasGroup;
        public Button thanks;
        public GameObject retireResponseButton;

        public List<SoldeLia.LetterRequest> requests = new List<SoldeLia.LetterRequest>();

        public SoldeLia.LetterRequest currentRequest;

        public LetterRequestCard letterRequestCardPrefab;
        public LetterDisplay letterDisplayPrefab;

        protected int currentOffset;
        protected bool loadingRequests;

        protected int fullRequestSetSize;

        /// <summary>
        /// Set to true in LoseFocus and cleared in DoExit.
        /// </summary>
        protected bool backgrounded;

        protected void AfterError()
        {
            
        }

        /// <summary>
        /// The pile moves first so that SwitchButtons reads the new index.
        /// </summary>
        public void OnNextLetter()
        {
            responsesPile.OnNext();
            SwitchButtons();
        }

        public void OnPreviousLetter()
        {
            responsesPile.OnPrevious();
            SwitchButtons();
        }

        /// <summary>
        /// The letter is marked opened before the card fades and before OnLetterOpened runs, so
        /// that SwitchButtons hides the open button and offers thanks.
        /// </summary>
        public void OnOpen()
        {
            LetterDisplay letterDisplay = letters[responsesPile.CurrentIndex()];
            SoldeLia.LetterResponse letter = letterDisplay.letter;

            letter.SetOpen();
            letterDisplay.Open();

            // The "default" letter has no server record. Opening it only sets a save flag and
            // calls the handler directly with an empty result.
            if ( letter.responseguid == "default" )
            {
                gm.saves.SetFlag( "Default Letter Opened", true );
                OnLetterOpened( new SoldeLia.RequestResult() );
            }
            else
            {
                gm.mailman.OpenResponse( letter.responseguid, OnLetterOpened );
            }

            // A sticker still listed in newStickers moves into stickers, so its first opening
            // counts as the reward. Opening the letter again finds nothing left in newStickers.
            if ( gm.mailman.userStatus.newStickers.Contains( letter.stickerid ) )
            {
                gm.mailman.userStatus.stickers.Add( letter.stickerid );
                gm.mailman.userStatus.newStickers.Remove( letter.stickerid );

                // The sticker is moved into stickers even when the index does not know the id. The
                // new-sticker screen is pushed only for an id the index knows.
                if ( gm.stickerIndex.IsValid(letter.stickerid) )
                {
                    // That was a new sticker that exists. Awesome! Show the user!
                    gm.modes.Get<GameModeNewSticker>().SetSticker( letter.stickerid );
                    gm.modes.Push<GameModeNewSticker>();
                }
            }
        }

        /// <summary>
        /// The report button is first shown whenever any letter exists, then hidden again for the
        /// "default" letter. For example, an opened letter that has not been acknowledged shows
        /// thanks and retire, and hides open. The next and previous buttons are only ever hidden
        /// here.
        /// </summary>
        protected void SwitchButtons()
        {
            reportButton.gameObject.SetActive( letters.Count > 0 );
            // The delete button depends only on whether a request is selected, not on the letters.
            deleteButton.gameObject.SetActive( currentRequest != null );

            if ( letters.Count > 0 )
            {
                LetterDisplay letterCurrentlyShown = letters[responsesPile.CurrentIndex()];
                reportButton.gameObject.SetActive( letterCurrentlyShown.letter.responseguid != "default" );
                openButtonCanvasGroup.gameObject.SetActive( !letterCurrentlyShown.letter.WasOpened() );
                thanks.gameObject.SetActive( letterCurrentlyShown.letter.WasOpened() && !letterCurrentlyShown.letter.WasAcknowledged() );

                retireResponseButton.SetActive( letterCurrentlyShown.letter.WasOpened() && 
                                                letterCurrentlyShown.letter.responseguid != "default");
            }
            else
            {
                openButtonCanvasGroup.gameObject.SetActive( false );
                thanks.gameObject.SetActive( false );
                nextLetter.gameObject.SetActive( false );
                previousLetter.gameObject.SetActive( false );
                retireResponseButton.SetActive( false );
            }
        }

        /// <summary>
        /// The picker calls OnStickerSelected when the player chooses a sticker.
        /// </summary>
        public void OnSayThanks()
        {
            gm.modes.Get<GameModeSelectStickerForLetter>().SetCallback( OnStickerSelected );
            gm.modes.Push<GameModeSelectStickerForLetter>();
        }

        protected void OnLetterOpened(SoldeLia.RequestResult result)
        {
            SwitchButtons();
        }

        /// <summary>
        /// Invalid ids, including null from "none", send nothing.
        /// </summary>
        public void OnStickerSelected( string stickerID )
        {
            if ( gm.stickerIndex.IsValid(stickerID) )
            {
                gm.modes.Get<GameModeDeerOverlay>().SkipMode( Stringy.GetList( "SendingThanks" ) );

                // The response is read at the current pile index when the sticker is chosen. It is
                // marked acknowledged before the server replies, so the thanks button stays hidden
                // whatever the result.
                SoldeLia.LetterResponse response = letters[responsesPile.CurrentIndex()].letter;
                response.SetAcknowledged();

                gm.mailman.CreateResponseAck( response.responseguid, stickerID, OnMailmanDoneWithThanks );
            }
        }

        /// <summary>
        /// The buttons are refreshed at once. The coroutine runs on GameManager, so it depends on
        /// that object being active, not on this mode.
        /// </summary>
        protected void OnMailmanDoneWithThanks(SoldeLia.RequestResult result)
        {
            SwitchButtons();
            GameManager.instance.StartCoroutine( OnMailmanDoneWithThanksRoutine( result ) );
        }
        
        /// <summary>
        /// Waits for any current speech to end, queues a success line, or an error line plus the
        /// raw error message, waits for the deer to finish speaking, then hides the overlay.
        /// </summary>
        IEnumerator OnMailmanDoneWithThanksRoutine(SoldeLia.RequestResult result)
        {
            DeerTalk deer = GameManager.instance.deerTalk;

            // Don't clobber whatever they're talking about now.
            while ( deer.IsTalking() )
            {
                yield return null;
            }

            if (result.status == "ok" )
            {
                deer.Queue( Stringy.GetList( "ThanksSent" ) );
            }
            else
            {
                Debug.LogError("Something went wrong: " + result.errorMessage );
                deer.Queue( Stringy.GetList( "ErrorSendingThanks" ) );
                deer.Queue( result.errorMessage );
            }

            deer.Say();

            while ( deer.IsTalking() )
            {
                yield return null;
            }

            GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();
        }

        protected void MakeReport()
        {
            // The report screen gets the guid of the current letter before it is pushed.
            gm.modes.Get<GameModeReport>().SetResponseGUID( letters[responsesPile.CurrentIndex()].letter.responseguid);
            gm.modes.Push<GameModeReport>();
        }

        public void OnDelete()
        {
            // Cancel passes null, so dismissing the dialog does nothing.
            gm.confirmModal.Show( Stringy.Get( "ConfirmDeleteRequest" ), "Delete", Delete, "Cancel", null );
        }

        public virtual void Delete()
        {
            gm.modes.Get<GameModeDeerOverlay>().SkipMode( Stringy.GetList( "DeletingRequest" ) );
            // This uses currentRequest, which DoExit clears, so it needs a selected request.
            gm.mailman.DeleteRequest( currentRequest.requestguid, OnMailmanDoneWithDelete );
        }

        protected void OnMailmanDoneWithDelete( SoldeLia.RequestResult result )
        {
            GameManager.instance.StartCoroutine( OnMailmanDoneWithDeleteRoutine( result ) );
        }

        /// <summary>
        /// Same speaking sequence as the thanks routine, but afterwards the mode is popped whether
        /// the delete succeeded or failed.
        /// </summary>
        IEnumerator OnMailmanDoneWithDeleteRoutine( SoldeLia.RequestResult result )
        {
            DeerTalk deer = GameManager.instance.deerTalk;

            // Don't clobber whatever they're talking about now.
            while ( deer.IsTalking() )
            {
                yield return null;
            }

            if ( result.status == "ok" )
            {
                deer.Queue( Stringy.GetList( "RequestDeleted" ) );
            }
            else
            {
                Debug.LogError( "Something went wrong: " + result.errorMessage );
                deer.Queue( Stringy.GetList( "ErrorDeletingRequest" ) );
                deer.Queue( result.errorMessage );
            }

            deer.Say();

            while ( deer.IsTalking() )
            {
                yield return null;
            }

            GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();
            gm.modes.Pop();
        }

        public void OnRetireResponse()
        {
            gm.confirmModal.Show( Stringy.Get("ConfirmDeleteResponse"), "Delete", RetireResponse, "Cancel", null);
        }

        public virtual void RetireResponse()
        {
            // The current card is captured before the overlay opens. Its responseguid is the one
            // sent to the server.
            LetterDisplay currentletterDisplay = letters[responsesPile.CurrentIndex()];
            
            gm.modes.Get<GameModeDeerOverlay>().SkipMode( Stringy.GetList( "DeletingResponse" ) );
            gm.mailman.RetireResponse( currentletterDisplay.letter.responseguid, OnMailmanDoneWithRetireResponse );
        }

        protected void OnMailmanDoneWithRetireResponse( SoldeLia.RequestResult result )
        {
            GameManager.instance.StartCoroutine( OnMailmanDoneWithRetireResponseRoutine( result ) );
        }

        /// <summary>
        /// Pops the mode when done, on success or error, in the same way as the delete routine.
        /// </summary>
        IEnumerator OnMailmanDoneWithRetireResponseRoutine( SoldeLia.RequestResult result )
        {
            DeerTalk deer = GameManager.instance.deerTalk;

            // Don't clobber whatever they're talking about now.
            while ( deer.IsTalking() )
            {
                yield return null;
            }

            if ( result.status == "ok" )
            {
                deer.Queue( Stringy.GetList( "ResponseDeleted" ) );
            }
            else
            {
                Debug.LogError( "Something went wrong: " + result.errorMessage );
                deer.Queue( Stringy.GetList( "ErrorDeletingResponse" ) );
                deer.Queue( result.errorMessage );
            }

            deer.Say();

            while ( deer.IsTalking() )
            {
                yield return null;
            }

            GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();
            gm.modes.Pop();
        }

        /// <summary>
        /// Only records that the mode went to the background and finishes at once.
        /// </summary>
        public override void LoseFocus( ExitCompleteDelegate onComplete )
        {
            backgrounded = true;

            onComplete();
        }

        public override void DoExit( ExitCompleteDelegate onExitComplete )
        {
            // The request and the pile are cleared, and listeners are removed from the back and
            // report buttons, so the next entry starts empty.
            currentRequest = null;

            responsesPile.Clear();
            
            backButton.onClick.RemoveAllListeners();
            reportButton.onClick.RemoveAllListeners();
            gm.roomDisplay.currentRoom.kid.AnimStopReading();

            backgrounded = false;

            base.DoExit( onExitComplete );
        }
    }
}
