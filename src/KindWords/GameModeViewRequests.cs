/*
 * Shows public letter requests as a browsable pile of cards and hands the chosen one to
 * GameModeComposeLetter. Each GainFocus fetches the list again, and a loading overlay appears only
 * if the reply takes two seconds or more. A failed fetch or an empty list replaces this mode with
 * a deer overlay message. Otherwise one card is built per request, the pile is filled and the last
 * position is restored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace KindWords
{
    public class GameModeViewRequests : GameModeBase
    {
        public Button backButton;
        public CanvasGroup loadingOverlay;

        public GameObject requestButtonsParent;

        public Button reply;
        public Button next;
        public Button previous;

        public LetterRequestCard letterRequestCardPrefab;
        public Button reportButton;

        public List<LetterRequestCard> cards = new List<LetterRequestCard>();
        public ContentPile pile;


        public List<SoldeLia.LetterRequest> publicRequestList = new List<SoldeLia.LetterRequest>();

        /// <summary>
        /// Pile position kept across focus changes, so returning from composing lands on the same
        /// card; it is reset only in DoStart.
        /// </summary>
        int lastIndexUsed = 0;

        float loadingDisplayDelay = 2f;
        public CanvasGroup canvasGroupControls;

        bool isLoading = false;
        float loadingClock = 0f;
        bool showingLoadingMessage = false;

        public override void DoStart(DoStartCompleteDelegate onComplete)
        {
            base.DoStart(onComplete);
            lastIndexUsed = 0;
        }

        public void AfterError()
        {
            gm.modes.Pop();
        }

        /// <summary>
        /// Next and previous need at least two requests, and reply needs at least one.
        /// </summary>
        void SwitchButtons()
        {
            next.gameObject.SetActive(publicRequestList.Count > 1);
            previous.gameObject.SetActive(publicRequestList.Count > 1);
            reply.gameObject.SetActive(publicRequestList.Count > 0);
        }


        public override void GainFocus()
        {
            gm.cam.SwitchCam(gm.cam.deskCloseup);

            gm.mailman.GetPublicRequests(OnGetPublicRequestsComplete);

            isLoading = true;
            showingLoadingMessage = false;
            loadingClock = 0f;

            base.GainFocus();

        }

        public void OnGetPublicRequestsComplete(SoldeLia.RequestResult result)
        {

            isLoading = false;

            // The overlay is faded out only if the delay had passed and it was shown.
            if (showingLoadingMessage)
                gm.canvasGroupFader.Out(loadingOverlay, 0f);



            if (result.status == "error")
            {
                gm.deerTalk.Queue(Stringy.GetList("RequestFetchError"));
                gm.modes.ReplaceSelf<GameModeDeerOverlay>();
                return;
            }

            showingLoadingMessage = false;

            publicRequestList = result.body.requests;

            if (publicRequestList.Count == 0)
            {
                gm.deerTalk.Queue(Stringy.GetList("NoRequests"));
                gm.modes.ReplaceSelf<GameModeDeerOverlay>();
                return;
            }

            gm.canvasGroupFader.In(canvasGroupControls, 0f);

            SwitchButtons();
            // Listeners are added on each successful fetch, and LoseFocus and DoExit remove them,
            // so a refetch after returning doesn't double them.
            backButton.onClick.AddListener(OnBack);
            backButton.Select();
            backButton.OnSelect(null);

            reportButton.onClick.AddListener(MakeReport);


            // The template is activated so its clones start active, then deactivated again so the
            // template itself stays hidden.
            letterRequestCardPrefab.gameObject.SetActive(true);
            List<GameObject> pileStuff = new List<GameObject>();
            cards.Clear();

            foreach (SoldeLia.LetterRequest req in publicRequestList)
            {
                LetterRequestCard newCard = Instantiate(letterRequestCardPrefab);
                newCard.Set(req);
                cards.Add(newCard);
                pileStuff.Add(newCard.gameObject);
            }

            letterRequestCardPrefab.gameObject.SetActive(false);

            pile.Populate(pileStuff);
            // When fewer requests come back, an index past the end is refused by the pile, which
            // stays on its first card.
            pile.SetIndex(lastIndexUsed);

            gm.roomDisplay.currentRoom.kid.AnimReading();


        }


        public override void DoUpdate()
        {
            if (isLoading && !showingLoadingMessage)
            {
                loadingClock += Time.deltaTime;
                // The overlay shows once, after two seconds of waiting, and the clock stops once
                // it is shown or the reply arrives.
                if (loadingClock >= loadingDisplayDelay)
                {
                    gm.canvasGroupFader.In(loadingOverlay, 0f);
                    showingLoadingMessage = true;
                }
            }
            base.DoUpdate();
        }



        void MakeReport()
        {
            // cards was built in the same order as the pile, so the pile's index finds the
            // matching request.
            gm.modes.Get<GameModeReport>().SetRequestGUID(cards[pile.CurrentIndex()].request.requestguid);
            gm.modes.Push<GameModeReport>();
        }


        public void OnNext()
        {
            pile.OnNext();
        }

        public void OnPrevious()
        {
            pile.OnPrevious();
        }

        public void OnBack()
        {
            gm.modes.Pop();
        }

        public void OnRequestSelected()
        {
            GameManager.instance.modes.Get<GameModeComposeLetter>().SetRequest(cards[pile.CurrentIndex()].request);
            GameManager.instance.modes.Push<GameModeComposeLetter>();
        }

        public override void LoseFocus(ExitCompleteDelegate onComplete)
        {
            // Saved before the pile is cleared, so the next successful fetch can restore this
            // position.
            lastIndexUsed = pile.CurrentIndex();

            pile.Clear();
            backButton.onClick.RemoveListener(OnBack);
            reportButton.onClick.RemoveAllListeners();

            if (topCanvasGroup != null)
                gm.canvasGroupFader.Out(topCanvasGroup, 0f);

            gm.canvasGroupFader.Out(canvasGroupControls, 0f);

            onComplete();
        }


        public override void DoExit(ExitCompleteDelegate onExitComplete)
        {
            pile.Clear();
            // The kid stops reading only on exit, and LoseFocus leaves that animation to whatever
            // mode comes next.
            gm.roomDisplay.currentRoom.kid.AnimStopReading();

            backButton.onClick.RemoveListener(OnBack);
            reportButton.onClick.RemoveAllListeners();

            gm.canvasGroupFader.Out(canvasGroupControls, 0f);

            base.DoExit(onExitComplete);
        }
    }

}
