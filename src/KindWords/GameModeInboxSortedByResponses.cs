/*
 * Shows the player's inbox as one streamed pile of responses, newest first, with a card for the
 * request each response answered. Each inbox page replaces the pile and also carries the related
 * requests, and each of those is added to the mailman cache. When the selected response changes,
 * its request is looked up by guid in that cache to fill requestCard. As in the full history view,
 * setup runs only on a fresh entry, not on a return from a mode pushed on top.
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
	public class GameModeInboxSortedByResponses : GameModeInboxBase
	{
		public LetterRequestCard requestCard;
		public Button nextRequest;
		public Button previousRequest;
		public Button sortByRequests;

		public override void GainFocus(){
			gm.cam.SwitchCam(gm.cam.player);

			if(!backgrounded){
				backButton.onClick.AddListener(()=>{gm.modes.Pop();});
				reportButton.onClick.AddListener(MakeReport);
				currentOffset = 0;
				responsesPile.ResetStreamingState();
				responsesPile.streamRemoteContent = true;
				responsesPile.loops = false;
				responsesPile.loadContentFunction = LoadResponsePileContent;
				responsesPile.contentFetchedCallback = OnMailmanDoneLoadingInboxSet;
				responsesPile.nextButton = nextLetter;
				responsesPile.previousButton = previousLetter;
				// Keeps requestCard in step with the response pile; the pile calls this when its
				// index changes.
				responsesPile.OnIndexChanged = OnResponseChanged;
				gm.mailman.GetInboxSortedByNewest(0, OnMailmanDoneLoadingInboxSet);
				loadingRequests = true;
				gm.canvasGroupFader.In(loadingOverlay);
				gm.roomDisplay.currentRoom.kid.AnimReading();
			}

			backgrounded = false;
			base.GainFocus ();
		}

		void OnMailmanDoneLoadingInboxSet(RequestResult result){
			if(result.status != "error"){
				gm.mailman.userStatus.newStickers = result.body.user.newStickers;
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
				// the GameMode holds the requests the responses are attached to so we can expand the card
				requests = result.body.requests;
				foreach(LetterRequest request in result.body.requests){
					gm.mailman.cache.Add(request);
				}
				responsesPile.Populate(cards);
				letterDisplayPrefab.gameObject.SetActive(false);
				
				SwitchButtons();
				gm.canvasGroupFader.Out(loadingOverlay);
			}
			else{
				gm.deerTalk.Queue(Stringy.GetList("InboxFetchError"));
				gm.modes.ReplaceSelf<GameModeDeerOverlay>();
				return;
			}
		}

		// Request Card Pile Streaming
		public void LoadRequestPileContent(int offset, RequestCompleteCallback callback){
			gm.canvasGroupFader.In(loadingOverlay);
			gm.mailman.GetRequestSet(offset, callback);
		}

		public void OnResponseChanged(){
			if(responsesPile.cards.Count > 0){
				LetterResponse currentResponse = responsesPile.cards[responsesPile.CurrentIndex()].GetComponent<LetterDisplay>().letter;
				// The request card is hidden when the cache has no entry for the response's
				// requestguid, and currentRequest is cleared to match.
				requestCard.gameObject.SetActive(gm.mailman.cache.Has(currentResponse.requestguid));
				if(gm.mailman.cache.Has(currentResponse.requestguid)){
					currentRequest = gm.mailman.cache.GetRequest(currentResponse.requestguid);
					// the pile for the response requests is seperarate from the response pile, so we have to change that card when changing response cards
					requestCard.Set(currentRequest);
				}
				else{
					currentRequest = null;
				}
			}
			else{
				// An empty pile hides the request card and clears the current request.
				requestCard.gameObject.SetActive(false);
				currentRequest = null;
			}
		}

		// Response Pile Streaming
		public void LoadResponsePileContent(int offset, RequestCompleteCallback callback){
			gm.canvasGroupFader.In(loadingOverlay);
			// Later inbox pages are fetched by offset, and the pile supplies the callback that
			// receives them.
			gm.mailman.GetInboxSortedByNewest(offset, callback);
		}
		
		// Navigation
		public void OnSortByRequests(){
			// Switches view by replacing this mode instead of pushing, so only one inbox view is
			// on the mode stack.
			gm.modes.ReplaceSelf<GameModeFullHistory>();
		}
	}
}
