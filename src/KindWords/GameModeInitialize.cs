/*
 * Starts the game after the save has loaded. It checks the save load status, brings up the
 * network, then authenticates a returning user or pushes the logos mode when there is no save.
 * Problems end either as an error message through gm.error or as a confirm modal that offers the
 * save file manager. While the connection is slow, DoUpdate shows a connecting message.
 */
using UnityEngine;
using TMPro;


namespace KindWords{
	public class GameModeInitialize : GameModeBase{
		
		/// <summary>
		/// When set, GainFocus turns production on whatever its inspector value;
		/// InitializeNetwork's third argument is the negation of production.
		/// </summary>
		public bool forceProductionInBuilds = true;
		public bool production;
		
		public GameObject connectingMessageParent;
		public TMP_Text connectingMessage;
		
		/// <summary>
		/// Seconds after the network start before the connecting message may appear.
		/// </summary>
		float timeBeforeShowingConnecting = 7f;
		
		float connectingClock;
		bool tryingToConnect;
		
		public override void GainFocus(){
			if(forceProductionInBuilds){
				production = true;
			}
			
			tryingToConnect = false;
			switch(gm.saves.loadStatus){
				case Saves.LOAD_STATUSES.GOOD:
					// The clock and the flag are set only for a GOOD load, so other statuses never
					// show the connecting message.
					gm.mailman.InitializeNetwork(InitializationComplete, gm, !production);
					tryingToConnect = true;
					connectingClock = 0f;
					break;
					
				case Saves.LOAD_STATUSES.NO_PRIMARY_SAVE_BUT_ALTERNATES_EXIST :
					gm.confirmModal.Show(Stringy.Get("OnlyFoundSecondarySaveFiles"),
										 "Ok", OnOpenSaveFileManager,
										 "No", OnRefuseToDoAnything, false);
					break;
					
				default:
					gm.confirmModal.Show(Stringy.Get("ErrorReadingSaveFile"),
										 "Ok", OnOpenSaveFileManager,
										 "No", OnRefuseToDoAnything, false);
					break;
			}
		}
		
		public override void DoUpdate(){
			connectingClock += Time.deltaTime;
			// Past seven seconds the message follows networkStatus.inProgress, so it hides again
			// once the attempt ends.
			if(tryingToConnect && connectingClock > timeBeforeShowingConnecting){
				connectingMessageParent.gameObject.SetActive(gm.mailman.networkStatus.inProgress);
			}
			base.DoUpdate();
		}
		
		public void InitializationComplete(SoldeLia.NetworkStatus networkStatus){
			switch(networkStatus.networkState){
				case SoldeLia.NetworkStates.UP:
					BeginGame();
					gm.modes.Get<GameModeTitle>().SetVersion(networkStatus.currentServer.latestClientVersion);
					break;
					
				case SoldeLia.NetworkStates.NETWORK_ERROR:
					gm.error.Run(new string[]{"Hmmm. I'm having trouble. Is your internet working?"}, AfterError);
					break;
					
				case SoldeLia.NetworkStates.ERROR:
					gm.error.Run(new string[]{networkStatus.currentServer.errorMessage}, AfterError);
					gm.mailman.log.PrintAll();
					break;
					
				default:
					gm.error.Run(new string[]{"Unable to connect to network"}, AfterError);
					gm.mailman.log.PrintAll();
					break;
			}
		}
		
		public void BeginGame(){
			if(gm.saves.HasSave()){
				// A save without a secret cannot be authenticated, so it is deleted and the player
				// is told through an error.
				if(string.IsNullOrEmpty(gm.saves.Get().secret)){
					gm.saves.Delete();
					gm.error.Run(Stringy.GetList("UserAccountMissingSecret"), AfterError);
				}else{
					gm.mailman.AuthenticateUser(gm.saves.Get().userGUID, gm.saves.Get().secret, OnAuthenticationCompleted);
				}
			}else{
				// With no save, the logos mode is pushed without any authentication.
				gm.modes.Push<GameModeLogos>();
			}
		}
		
		void OnAuthenticationCompleted(SoldeLia.RequestResult result){
			if(result.status != "error"){
				gm.modules.OnLogin();
				
				gm.modes.Push<GameModeLogos>();
			}else{
				string message = result.errorMessage;
				// Matches exact error strings from the mailman.
				switch(message){
					case "Cannot resolve destination host":
					case "Cannot connect to destination host":
						gm.error.Run(Stringy.GetList("NoConnection"), AfterError);
						break;
					// Both unknown-user messages offer the save file manager through the same
					// modal.
					case "User does not exist":
						gm.confirmModal.Show(Stringy.Get("UserNotRecognized"),
											 "Ok", OnOpenSaveFileManager,
											 "No", OnRefuseToDoAnything, false);
						break;
					case "Could not recognize user id format":
						gm.confirmModal.Show(Stringy.Get("UserNotRecognized"),
											 "Ok", OnOpenSaveFileManager,
											 "No", OnRefuseToDoAnything, false);
						break;
						
					default:
						gm.error.Run(new string[]{"Oh no! Something went wrong!", result.errorMessage}, AfterError);
						break;
				}
			}
		}
		
		public void OnAgreeToDelete(){
			gm.saves.Delete();
			gm.error.Run(new string[]{"Restarting..."}, AfterError);
		}
		
		public void OnOpenSaveFileManager(){
			gm.modes.Push<GameModeManageSaveFiles>();
		}
		
		public void OnRefuseToDoAnything(){
			gm.error.Run(new string[]{"Restarting..."}, AfterError);
		}
		
		public void OnRefuseToDelete(){
			gm.modes.Push<GameModeManageSaveFiles>();
		}
		
		public void AfterError(){
			
		}
		
		/// <summary>
		/// Hides the connecting message on leaving, since only DoUpdate shows it.
		/// </summary>
		public override void DoExit(ExitCompleteDelegate onExitComplete){
			connectingMessageParent.gameObject.SetActive(false);
			base.DoExit(onExitComplete);
		}
	}
}
