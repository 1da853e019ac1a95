/*
 * Shows the player's past requests as a streamed card pile and, for the selected request, a second
 * streamed pile of the responses it received. GainFocus sets up both piles only on a fresh entry
 * and then fetches the first page of requests. Choosing a request clears the response pile and
 * fetches responses for its guid. Both piles fetch further pages by offset through
 * loadContentFunction, and those pages reach the same handlers used for the first fetch. The
 * handlers also manage the loading overlay, errors and the report button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using KindWords;
using SoldeLia;

namespace KindWords
{
	public class GameModeFullHistory : GameModeInboxBase
	{
		public ContentPile requestPile;
		public Button nextRequest;
		public Button previousRequest;
		public Button sortByResponses;

		public override void GainFocus(){
			gm.cam.SwitchCam(gm.cam.player);

			// Coming back from a mode pushed on top (backgrounded) keeps the piles and listeners
			// as they were; only a fresh entry sets them up again.
			if(!backgrounded){
				backButton.onClick.AddListener(()=>{gm.modes.Pop();});
				reportButton.onClick.AddListener(MakeReport);
				currentOffset = 0;
				
				// Initialize the pile that holds these cards
				requestPile.ResetStreamingState();
				requestPile.streamRemoteContent = true;
				requestPile.loops = false;
				requestPile.loadContentFunction = LoadRequestPileContent;
				requestPile.contentFetchedCallback = OnMailmanDoneLoadingRequestSet;
				requestPile.nextButton = nextRequest;
				requestPile.previousButton = previousRequest;
				requestPile.OnIndexChanged = OnRequestCardChanged;

				responsesPile.ResetStreamingState();
				responsesPile.streamRemoteContent = true;
				responsesPile.loops = false;
				responsesPile.loadContentFunction = LoadResponsePileContent;
				responsesPile.contentFetchedCallback = OnMailmanDoneLoadingResponseSet;
				responsesPile.nextButton = nextLetter;
				responsesPile.previousButton = previousLetter;
				
				gm.mailman.GetRequestSet(0, OnMailmanDoneLoadingRequestSet);
				loadingRequests = true;
				gm.canvasGroupFader.In(loadingOverlay);
				gm.roomDisplay.currentRoom.kid.AnimReading();
			}
			
			backgrounded = false;
			currentRequest = null;
			// This isn't the request sorted view
			SwitchButtons();
			base.GainFocus ();
		}

		void OnMailmanDoneLoadingRequestSet(RequestResult result){
			if(result.status != "error"){
				List<GameObject> cards = new List<GameObject>();
				// The prefab is switched on while cloning so the copies start active, then
				// switched off again once the pile is populated.
				letterRequestCardPrefab.gameObject.SetActive(true);
				requests = result.body.requests;
				// Records this page's count against requestsFullSetSize for the pile's paging.
				requestPile.SetStreamingState(requests.Count, result.body.requestsFullSetSize);
				foreach(LetterRequest request in requests){
					LetterRequestCard card = Instantiate(letterRequestCardPrefab);
					card.Set(request);
					cards.Add(card.gameObject);
				}

				// If the page is empty, no request is current.
				if(requests.Count() > 0){
					currentRequest = requests[0];
				}
				else{
					currentRequest = null;
				}
				requestPile.Populate(cards);
				letterRequestCardPrefab.gameObject.SetActive(false);
			}
			else{
				gm.error.Run(new string[]{"Oh no! Something went wrong!", result.errorMessage}, AfterError);
			}
			// The loading overlay fades out and loadingRequests is cleared on both success and
			// error.
			gm.canvasGroupFader.Out(loadingOverlay);
			loadingRequests = false;
		}

		void OnMailmanDoneLoadingResponseSet(RequestResult result){
			if(result.status != "error"){
				gm.mailman.userStatus.newStickers = result.body.user.newStickers;
				// Each response page replaces the pile and the letters list instead of adding to
				// them.
				responsesPile.Clear();
				letters.Clear();
				List<GameObject> cards = new List<GameObject>();
				letterDisplayPrefab.gameObject.SetActive(true);
				responsesPile.SetStreamingState(result.body.responses.Count, result.body.responsesFullSetSize);
				foreach(LetterResponse response in result.body.responses){
					LetterDisplay card = Instantiate(letterDisplayPrefab);
					card.Set(response);
					letters.Add(card);
					cards.Add(card.gameObject);
				}
				responsesPile.Populate(cards);
				letterDisplayPrefab.gameObject.SetActive(false);
				SwitchButtons();
				gm.canvasGroupFader.Out(loadingOverlay);
			}
			else{
				gm.deerTalk.Queue(Stringy.GetList("InboxFetchError"));
				// On failure the inbox is replaced by the deer overlay, which speaks the fetch
				// error, and the return skips the report button update.
				gm.modes.ReplaceSelf<GameModeDeerOverlay>();
				return;
			}
			// Show the inline report button unless there aren't any letters
			reportButton.gameObject.SetActive(letters.Count > 0);
		}

		// Request Card Pile Streaming
		public void LoadRequestPileContent(int offset, RequestCompleteCallback callback){
			gm.canvasGroupFader.In(loadingOverlay);
			gm.mailman.GetRequestSet(offset, callback);
		}

		// Response Pile Streaming
		public void LoadResponsePileContent(int offset, RequestCompleteCallback callback){
			gm.canvasGroupFader.In(loadingOverlay);
			// Responses are paged for whichever request requestPile shows now, so the offset
			// counts within that request's responses.
			gm.mailman.GetResponseSet(requests[requestPile.CurrentIndex()].requestguid, offset, callback);
		}

		public void OnRequestCardChanged(){
			// The previous request's responses are dropped before the new request's first page
			// loads from offset 0; with no requests, nothing is fetched and the pile stays empty.
			responsesPile.Clear();
			responsesPile.ResetStreamingState();
			if(requests.Count>0){
				currentRequest = requests[requestPile.CurrentIndex()];
				gm.mailman.GetResponseSet(requests[requestPile.CurrentIndex()].requestguid, 0, OnMailmanDoneLoadingResponseSet);
			}
		}

		public void OnNextRequest(){
			requestPile.OnNext();
		}
		public void OnPreviousRequest(){
			requestPile.OnPrevious();
		}
		public void OnSortByResponses(){
			gm.modes.ReplaceSelf<GameModeInboxSortedByResponses>();
		}
		public override void DoExit (ExitCompleteDelegate onExitComplete)
		{
			requestPile.Clear();
			base.DoExit (onExitComplete);
		}
	}
}
