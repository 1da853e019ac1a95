/*
 * Lets the player write a paper airplane in a writing-camera view and submit it through the
 * mailman. DoStart resets the input and, on the first compose only, queues an intro from the deer
 * and pushes the deer overlay. GainFocus wires the buttons, and DoExit unwires them. Sending
 * passes through a confirm modal and then CreateAirplane. The reply is handled in a coroutine that
 * waits for the deer to finish, and a "confirm" status offers a second prompt that resends with an
 * extra true argument.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using KindWords;
using SoldeLia;

namespace KindWords
{
	public class GameModeCreateAirplane : GameModeBase
	{
		public Button sendButton;
		public Button backButton;
		public LimitedInput input;
		  
		public override void DoStart(DoStartCompleteDelegate onComplete)
		{
			gm.cam.SwitchCam(gm.cam.writing);
			input.Reset();
			// The flag is set here so the intro lines are queued only on the first compose.
			if(!gm.saves.HasFlag("Composed First Airplane")){
				gm.saves.SetFlag("Composed First Airplane", true);
				gm.deerTalk.Queue(Stringy.GetList("ComposeFirstAirplane"));
				gm.modes.Push<GameModeDeerOverlay>();
			}
			base.DoStart (onComplete);
		}

		public override void GainFocus(){
			gm.roomDisplay.currentRoom.kid.AnimWriting();
			sendButton.onClick.AddListener(OnSend);
			backButton.onClick.AddListener(OnBack);
			input.Focus();
			base.GainFocus ();
		}

		public void OnHelp(){
			gm.modes.Push<GameModeHelp>();
		}

		public void OnBack(){
			// If they've typed something, give them a confirm dialog
			if(!input.Empty()){
				// Discard pops this mode; Cancel returns focus to the input so the text is kept
				// and typing can continue.
				gm.confirmModal.Show(Stringy.Get("DiscardAirplaneConfirm"), "Discard", gm.modes.Pop, "Cancel", input.Focus);
					return;
			}
			gm.modes.Pop();
		}

		public void OnSend(){
			// If they haven't typed anything, give them some reminders
			if(input.Value().Length <= 0){
				gm.deerTalk.Queue(Stringy.Get("BlankAirplane"));
				gm.modes.Push<GameModeDeerOverlay>();
				return;
			}
			// The writing animation stops while the confirm modal is up; OnCancelSend starts it
			// again.
			gm.roomDisplay.currentRoom.kid.AnimStopWriting();
			gm.confirmModal.Show(Stringy.Get("SendAirplaneConfirm"), "Send", Send, "Not yet", OnCancelSend);
		}

		public void OnCancelSend(){
			gm.roomDisplay.currentRoom.kid.AnimWriting();
			input.Focus();
		}

		public void Send(){
			// Shows the "sending" lines through the overlay without pushing it as a mode, so this
			// mode stays on top of the stack while the request runs.
			gm.modes.Get<GameModeDeerOverlay>().SkipMode(Stringy.GetList("SendingAirplane"));
			gm.mailman.CreateAirplane(input.Value(), OnMailmanDone);
		}

		void OnMailmanDone(RequestResult result){
			gm.StartCoroutine(OnMailmanDoneRoutine(result));
		}

		System.Collections.IEnumerator OnMailmanDoneRoutine(RequestResult result){
			DeerTalk deer = GameManager.instance.deerTalk;
			// Waits until the "sending" lines are finished so the result lines don't cut them off.
			while(deer.IsTalking()){
				yield return null;
			}
			// A "confirm" status carries its prompt text in errorMessage; the modal either resends
			// through ConfirmSend or returns to editing.
			if(result.status == "confirm"){
				// turn off initial deer
				GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();
				// give the user options
				gm.confirmModal.Show(result.errorMessage, "Send it!", ConfirmSend, "Edit it!", OnCancelSend, true);
			}
			else{
				if(result.status == "ok"){
					deer.Queue(Stringy.GetList("AirplaneSent"));
				}
				else{
					deer.Queue(Stringy.GetList("ErrorMakingAirplane"));
					deer.Queue(result.errorMessage);
				}
				deer.Say();
				while(deer.IsTalking()){
					yield return null;
				}
				// quit out of the modal we used to display messages
				GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();
				// Only success leaves this mode; on error the player stays here with the text
				// intact to try again.
				if(result.status == "ok"){
					GameManager.instance.modes.Pop();
				}
			}
		}

		public void ConfirmSend(){
			gm.modes.Get<GameModeDeerOverlay>().SkipMode(Stringy.GetList("SendingAirplane"));
			// Same as Send but passes true, and it is used after the player accepts the "confirm"
			// prompt.
			gm.mailman.CreateAirplane(input.Value(), OnMailmanDone, true);
		}

		public override void DoLateUpdate(){
			input.DoLateUpdate();
		}

		public override void DoExit(ExitCompleteDelegate onExitComplete)
		{
			gm.roomDisplay.currentRoom.kid.AnimStopWriting();
			backButton.onClick.RemoveAllListeners();
			sendButton.onClick.RemoveAllListeners();
			base.DoExit (onExitComplete);
		}
	}
}
