/*
 * Lets the player write a reply to one letter request and send it with an optional sticker.
 * SetRequest must run before the mode is pushed, because Send reads the stored request's guid.
 * Sending goes through a confirmation modal and then gm.mailman.CreateResponse with a false flag.
 * A "confirm" status shows the server's message and lets ConfirmSend resend with true, while "ok"
 * replaces this mode with GameModeLetterSent. GainFocus adds the button listeners, and both
 * LoseFocus and DoExit remove them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace KindWords
{
    public class GameModeComposeLetter : GameModeBase
    {
        /// <summary>
        /// Empty means no sticker, and only OnStickerSelected with a valid ID sets anything else.
        /// </summary>
        private string stickerID = "";
        public Button sendButton;
        public Button stickersButton;
        public Button backButton;


        private SoldeLia.LetterRequest request;

        public TMP_Text requestBodyText;
        public TMP_Text requestorNameText;
        public Sprite missingStickerSprite; // Invalid sticker
        public TMP_Text addStickerText;


        public LimitedInput input;


        int lineLimit = 14;
        public int characterLimit = 420;



        public override void GainFocus()
        {
            gm.cam.SwitchCam(gm.cam.writing);

            // The limits are pushed into the input each time focus returns.
            input.lineLimit = lineLimit;
            input.characterLimit = characterLimit;

            sendButton.onClick.AddListener(OnSend);
            backButton.onClick.AddListener(OnBack);

            backButton.gameObject.SetActive(true);
            sendButton.gameObject.SetActive(true);

            gm.roomDisplay.currentRoom.kid.AnimWriting();

            stickersButton.onClick.AddListener(OnStickers);


            // The flag is saved before the tutorial is pushed, so the tutorial shows only once.
            // Input focus is skipped because the overlay goes on top.
            if (!gm.saves.HasFlag("Composed First Letter"))
            {
                gm.saves.SetFlag("Composed First Letter", true);
                gm.deerTalk.Queue(Stringy.GetList("ComposeFirstLetter"));
                gm.modes.Push<GameModeDeerOverlay>();
            }
            else
            {
                input.Focus();
            }

            base.GainFocus();

        }


        /// <summary>
        /// Resets the sticker display and stickerID, so a sticker chosen for an earlier letter is
        /// not sent with this one unless it is picked again.
        /// </summary>
        public void SetRequest(SoldeLia.LetterRequest request)
        {
            this.request = request;
            requestBodyText.text = request.request;
            requestorNameText.text = "-- " + request.signature;

            addStickerText.gameObject.SetActive(true);
            stickersButton.image.sprite = missingStickerSprite;
            stickerID = "";

        }


        public override void DoLateUpdate()
        {
            input.DoLateUpdate();

            // Send is hidden while the text is empty.
            sendButton.gameObject.SetActive(input.Value().Length > 0);

        }



        public void OnBack()
        {

            if (input.Value().Length > 0)
            {
                gm.confirmModal.Show("Are you sure you want to discard this letter?", "Discard", gm.modes.Pop, "Cancel", input.Focus, false);
                return;
            }
            gm.modes.Pop();

        }

        public void OnSend()
        {
            // The kid reads while the confirmation is open, and OnCancelSend returns it to
            // writing.
            gm.roomDisplay.currentRoom.kid.AnimStopWriting();
            gm.roomDisplay.currentRoom.kid.AnimReading();

            gm.confirmModal.Show("Are you sure you want to send this letter?", "Send", Send, "Not yet", OnCancelSend, false);

        }

        public void OnCancelSend()
        {
            gm.roomDisplay.currentRoom.kid.AnimWriting();
            input.Focus();
        }


        public void Send()
        {
            gm.modes.Get<GameModeDeerOverlay>().SkipMode(Stringy.GetList("SendingLetter"));


            // The final false marks a first attempt, and ConfirmSend repeats the same call with
            // true after the server asks for confirmation.
            gm.mailman.CreateResponse(gm.mailman.userStatus.guid, input.Value(), request.requestguid, stickerID, OnMailmanDone, false);

        }

        void OnMailmanDone(SoldeLia.RequestResult result)
        {
            // The result is handled in a coroutine so it can wait until the deer has finished
            // talking before it changes screens.
            GameManager.instance.StartCoroutine(OnMailmanDoneRoutine(result));
        }

        IEnumerator OnMailmanDoneRoutine(SoldeLia.RequestResult result)
        {
            while (GameManager.instance.deerTalk.IsTalking())
                yield return null;

            if (result.status == "confirm")
            {
                GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();

                // For a confirm status the server's text arrives in errorMessage; "Send it!" calls
                // ConfirmSend and "Edit it!" goes back to writing.
                gm.confirmModal.Show(result.errorMessage, "Send it!", ConfirmSend, "Edit it!", OnCancelSend, true);

                yield break;
            }

            if (result.status == "ok")
            {
                GameManager.instance.modes.ReplaceSelf<GameModeLetterSent>();
                yield break;
            }

            // Any other status speaks the error lines and the server's message, then hides the
            // overlay, which leaves the typed letter in place for another try.
            Debug.LogError("Something went wrong: " + result.errorMessage);

            GameManager.instance.deerTalk.Queue(Stringy.GetList("ErrorSendingLetter"));
            GameManager.instance.deerTalk.Queue(result.errorMessage);
            GameManager.instance.deerTalk.Say();
            while (GameManager.instance.deerTalk.IsTalking())
                yield return null;
            GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();


        }

        public void ConfirmSend()
        {
            gm.modes.Get<GameModeDeerOverlay>().SkipMode(Stringy.GetList("SendingLetter"));

            gm.mailman.CreateResponse(gm.mailman.userStatus.guid, input.Value(), request.requestguid, stickerID, OnMailmanDone, true);

        }

        public void OnViewRequests()
        {
            gm.modes.Push<GameModeViewRequests>();

        }

        public void OnStickers()
        {
            // The callback is registered before the push, so the selection screen reports back to
            // this instance.
            gm.modes.Get<GameModeSelectStickerForLetter>().SetCallback(OnStickerSelected);
            gm.modes.Push<GameModeSelectStickerForLetter>();
        }

        /// <summary>
        /// An invalid ID resets the button to the placeholder and clears stickerID, so the letter
        /// goes without a sticker as the screen shows.
        /// </summary>
        public void OnStickerSelected(string stickerID)
        {
            if (gm.stickerIndex.IsValid(stickerID))
            {
                this.stickerID = stickerID;
                stickersButton.image.sprite = gm.stickerIndex.Get(stickerID).sprite;

                addStickerText.gameObject.SetActive(false);
            }
            else
            {
                addStickerText.gameObject.SetActive(true);
                stickersButton.image.sprite = missingStickerSprite;
                this.stickerID = "";
            }
        }


        /// <summary>
        /// RemoveAllListeners also clears anything else attached to these buttons, not only the
        /// handlers added in GainFocus.
        /// </summary>
        private void RemoveButtonListeners()
        {
            backButton.onClick.RemoveAllListeners();
            sendButton.onClick.RemoveAllListeners();
            stickersButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// The input is not reset here, so the draft survives a trip to the sticker picker or an
        /// overlay, and only DoExit clears it.
        /// </summary>
        public override void LoseFocus(ExitCompleteDelegate onComplete)
        {
            backButton.gameObject.SetActive(false);
            sendButton.gameObject.SetActive(false);

            gm.roomDisplay.currentRoom.kid.AnimStopWriting();

            RemoveButtonListeners();
            onComplete();
        }

        public override void DoExit(ExitCompleteDelegate onExitComplete)
        {
            gm.roomDisplay.currentRoom.kid.AnimStopWriting();

            input.Reset();

            RemoveButtonListeners();
            base.DoExit(onExitComplete);
        }



    }

}
