/*
 * Runs the first-launch conversation with the deer as a state machine that ends with a new user
 * account. DoUpdate acts on the current state only when the deer has stopped talking, so each step
 * waits for queued dialogue to finish. Waiting states are moved on instead by the input callbacks
 * (OnLetterEntered, OnNameEntered), by PauseRoutine after a delay, or by the server callbacks. The
 * path runs from greeting to letter, name, user creation and authentication, then to the room
 * mode. A failed creation goes back to asking for the name, and a failed authentication reloads
 * the first scene.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace KindWords{
	public class GameModeFirstTime : GameModeBase{
		
		public TMP_Text textBox;
		public Button advanceButton;
		public CanvasGroup messagePanel;
		public enum STATES{
			INITIALIZE,
			GREETING,//opening dialog with the deer
			WAITING_FOR_LETTER,//waiting for the player to write a letter
			POST_LETTER,//responding to how nice the letter is
			WAITING_FOR_NAME,//waiting for the name in the letter
			NAME_GREETING,//greeting to the user
			PAUSE,//a dialog pause
			CREATE_USER,//creating a user
			CREATING_USER,//creating a user
			ERROR,//something has gone wrong
			SUCCESS,//the user has been made
			EXITING//we're done here
		}
		
		/// <summary>
		/// Starts in PAUSE so nothing runs until DoStart's three-second PauseRoutine sets
		/// INITIALIZE.
		/// </summary>
		protected STATES state = STATES.PAUSE;
		protected string nameEntered;
		
		protected DeerTalk deer;
		
		public GameObject glitter;

		public override void DoStart(DoStartCompleteDelegate onComplete){
			deer = gm.modules.Get<DeerTalk>();
			deer.SetButton(advanceButton);
			deer.SetTextBox(textBox);
			deer.SetMessagePanel(messagePanel);
			
			gm.cam.SwitchCam(gm.cam.deer);
			
			gm.StartCoroutine(PauseRoutine(3f, STATES.INITIALIZE));
			
			glitter.gameObject.SetActive(gm.settings.graphics.backgroundGlitter);
			
			base.DoStart(onComplete);
			
		}
		
		void OnUserCreated(SoldeLia.RequestResult result){
			// A null result and an error status both take the retry branch, which sets POST_LETTER
			// so DoUpdate asks for the name again once the deer finishes speaking.
			if(result != null && result.status != "error"){
				Debug.Log("Created user: " + result.body.user + " - "+result.body.user.signature);
				
				
				// The GUID and secret go into the saves before authentication is tried with the
				// same pair.
				gm.saves.SetUserGUID(result.body.user.guid);
				gm.saves.SetSecret(result.body.user.secret);
				gm.mailman.AuthenticateUser(result.body.user.guid, result.body.user.secret, OnUserLoaded);
			}else{
				if(result == null){
					deer.Queue("Oh no! The post office is on <color=#992222>fire</color>!");
					deer.Queue("I heard the postmaster yell something about <color=#222299>a null response from the server</color>!");
					deer.Queue("Let's try that again! What did you say your name was?");
					deer.Say();
					state = STATES.POST_LETTER;
				}else{
					Debug.Log("Error creating user: " + result.errorMessage);
					deer.Queue("Oh no! The post office is on <color=#992222>fire</color>!");
					deer.Queue( "I heard the postmaster yell something about <color=#222299>\"" + result.errorMessage + "\"</color>");
					deer.Queue("Let's try that again! What did you say your name was?");
					deer.Say();
					state = STATES.POST_LETTER;
				}
			}
		}
		
		void OnUserLoaded(SoldeLia.RequestResult result){
			if(result.status != "error"){
				state = STATES.SUCCESS;
				
				gm.modules.OnLogin();
			}else{
				deer.Queue(Stringy.Get("PostOfficeOnFire"));
				deer.Queue(result.errorMessage);
				deer.Say();
				// ERROR makes DoUpdate call OnError once these lines are spoken, and OnError
				// reloads scene 0.
				state = STATES.ERROR;
			}
		}
		
		public override void DoUpdate(){
			if(!gm.modules.Get<DeerTalk>().IsTalking()){
				
				switch(state){
					case STATES.INITIALIZE: Init(); break;
					
					case STATES.GREETING: CameraToLetter(); break;
					case STATES.WAITING_FOR_LETTER: break;
					
					case STATES.POST_LETTER: OnLetterWritten(); break;
					case STATES.WAITING_FOR_NAME: break;
					case STATES.NAME_GREETING: CameraOut(); break;
					
					
					case STATES.CREATE_USER: CreateUser(); break;
					
					case STATES.ERROR: OnError(); break;
					case STATES.SUCCESS: OnSucceed(); break;

					case STATES.EXITING: OnExit(); break;
				}
			}
		}
		
		void Init(){
			deer.Say(Stringy.GetList("HelloWriteMeALetter"));
			state = STATES.GREETING;
		}
		
		void CameraToLetter(){
			gm.cam.SwitchCam(gm.cam.deerWriting);
			gm.modules.Get<DeerTalk>().ListenForLetter(OnLetterEntered);
			state = STATES.WAITING_FOR_LETTER;		
		}
		
		void OnLetterWritten(){
			gm.modules.Get<DeerTalk>().ListenForName(OnNameEntered);
			state = STATES.WAITING_FOR_NAME;
		}
		
		void CameraOut(){
			List<string> greeting = new List<string>();
			
			Stringy.SetVariable("PlayerName", nameEntered);
			
			deer.Say(Stringy.GetList("PreUserCreated"));
			deer.Say(greeting);

			gm.StartCoroutine(PauseRoutine(3f, STATES.CREATE_USER));
			// DoUpdate ignores PAUSE; the routine started above moves to CREATE_USER after three
			// seconds.
			state = STATES.PAUSE;		
		}
		
		void CreateUser(){
			// Moving to CREATING_USER first keeps DoUpdate from sending the request again on later
			// frames while the reply is pending.
			state = STATES.CREATING_USER;
			// Only the first character of the entered name is sent.
			gm.mailman.CreateUser(""+nameEntered[0], OnUserCreated);
		}
		
		void OnError(){
			gm.modules.Get<DeerTalk>().DoneTalking();
			SceneManager.LoadScene(0);
		}
		
		void OnSucceed(){
			deer.Say(Stringy.GetList("UserCreated"));
			state = STATES.EXITING;
		}
		
		void OnExit(){
			gm.modules.Get<DeerTalk>().DoneTalking();
			// The glitter is switched off four seconds later, after the mode has moved on to the
			// room.
			StartCoroutine(LateGlitterKill());
			gm.cam.SwitchCam(gm.cam.room);
			gm.modes.Push<GameModeRoom>();
		}
		
		IEnumerator LateGlitterKill(){
			yield return new WaitForSeconds(4f);
			glitter.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Sets newState only after the wait; until then the state stays PAUSE, which DoUpdate
		/// ignores.
		/// </summary>
		protected IEnumerator PauseRoutine(float seconds, STATES newState){
			yield return new WaitForSeconds(seconds);
			state = newState;
		}
		
		public void OnLetterEntered(string letter){
			StartCoroutine(OnLetterEnteredRoutine(letter));
			
		}
		
		/// <summary>
		/// Turns the camera back to the deer and waits 1.5 seconds before the reply dialogue;
		/// POST_LETTER then runs once that dialogue ends.
		/// </summary>
		IEnumerator OnLetterEnteredRoutine(string letter){
			gm.cam.SwitchCam(gm.cam.deer);
			yield return new WaitForSeconds(1.5f);
			deer.Say(Stringy.GetList("OnLetterWritten"));
			state = STATES.POST_LETTER;
		}
		
		public void OnNameEntered(string name){
			nameEntered = name;
			Debug.Log("Name entered:\"" + nameEntered + "\"");
			// DoUpdate answers NAME_GREETING with CameraOut, which puts nameEntered into the
			// PlayerName variable.
			state = STATES.NAME_GREETING;
			
			gm.cam.SwitchCam(gm.cam.deer);
		}
	}
}
