/*
 * Shows the help screen, whose five panels ChangeFocus shows one at a time, and lets the player
 * send feedback through the mailman. The back button's listener is added on each focus and removed
 * in DoExit.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace KindWords{
	public class GameModeHelp : GameModeBase{
		
		List<CanvasGroup> allCanvases = new List<CanvasGroup>();
		
		public CanvasGroup resources;
		public CanvasGroup privacy;
		public CanvasGroup howToWriteRequests;
		public CanvasGroup howToWriteLetters;
		public CanvasGroup gameSupport;
		
		public Button back;
		public Button sendButton;
		public Button thanksDismiss;
		public TMP_InputField feedbackInput;
		public CanvasGroup feedbackThanks;
		public override void GainFocus(){
			
			allCanvases.Add(resources);
			allCanvases.Add(privacy);
			allCanvases.Add(howToWriteRequests);
			allCanvases.Add(howToWriteLetters);
			allCanvases.Add(gameSupport);
			
			ChangeFocus(resources);
		
			back.onClick.AddListener(()=> {
				gm.modes.Pop();
			});
			
			feedbackThanks.alpha = 0f;
			feedbackInput.text = "";
			base.GainFocus();
		}
		
		/// <summary>
		/// Every registered panel except cg fades out instantly and cg fades in; a cg that is not
		/// in the list is left as it was.
		/// </summary>
		public void ChangeFocus(CanvasGroup cg){
			foreach(CanvasGroup c in allCanvases){
				if(c != cg){
					gm.canvasGroupFader.Out(c, 0f);
				}else{
					gm.canvasGroupFader.In(c, 0f);
				}
			}
		}
		
		public void OnSendFeedback(){
			GameManager.instance.mailman.SendFeedback(feedbackInput.text, OnMailmanDone);
			// The thanks panel shows at once, without waiting for the server reply.
			gm.canvasGroupFader.In(feedbackThanks, 0f);
		}
		
		public void OnFeedbackDismiss(){
			gm.canvasGroupFader.Out(feedbackThanks, 0f);
			feedbackInput.text = "";
		}
		
		void OnMailmanDone(SoldeLia.RequestResult result){
			// Any status other than ok queues the error for the deer and pushes the overlay so it
			// is spoken.
			if(result.status != "ok"){
				Debug.LogError("Something went wrong: " + result.errorMessage);
				
				DeerTalk deer = GameManager.instance.deerTalk;
				deer.Queue(Stringy.GetList("PostOfficeOnFire"));
				deer.Queue(result.errorMessage);
				GameManager.instance.modes.Push<GameModeDeerOverlay>();
			}
		}
		
		public override void DoExit(ExitCompleteDelegate onExitComplete){
			back.onClick.RemoveAllListeners();
			base.DoExit(onExitComplete);
		}
	}
}
