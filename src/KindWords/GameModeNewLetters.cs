/*
 * Plays the new-letter scene: the camera moves to the window, the deer animates and the overlay
 * fades in. Once that ends, a mouse click replaces this mode with the inbox.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace KindWords{
	public class GameModeNewLetters : GameModeBase{
		
		enum STATES{
			ANIMATING,
			WAITING
		};
		
		/// <summary>
		/// Clicks are ignored while ANIMATING, which lasts through the routine's six seconds of
		/// waits.
		/// </summary>
		STATES state = STATES.WAITING;
		
		public CanvasGroup overlayCanvasGroup;
		
		public Animator deer;
		
		public override void GainFocus(){
			state = STATES.ANIMATING;
			base.GainFocus();
			StartCoroutine(AnimateRoutine());
		}
		
		IEnumerator AnimateRoutine(){
			gm.cam.SwitchCam(gm.cam.windowFocus);
			
			yield return new WaitForSeconds(1f);
			
			gm.roomDisplay.currentRoom.deer.SetTrigger("New Letter");
			
			yield return new WaitForSeconds(4f);
			gm.canvasGroupFader.In(overlayCanvasGroup, 0f);
			yield return new WaitForSeconds(1f);
			state = STATES.WAITING;
		}
		
		public override void DoUpdate(){
			if(state == STATES.WAITING){
				if(Input.GetMouseButtonUp(0)){
					gm.canvasGroupFader.Out(overlayCanvasGroup, 0f);
					gm.modes.ReplaceSelf<GameModeInboxSortedByResponses>();
				}
			}
		}
		
		/// <summary>
		/// Only logs letters that arrive while this mode is active.
		/// </summary>
		public override void OnNewLettersArrived(){
			Debug.Log("New letter(s) while being told about new letters!");
		}
	}
}
