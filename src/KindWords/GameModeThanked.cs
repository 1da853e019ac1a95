/*
 * Handles the thanks on a reply: it marks the acknowledgement on the server, tells the player
 * through the deer overlay, and then shows the sticker screen if the attached sticker is new.
 * SetLetter must be called before DoStart.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


namespace KindWords{
	public class GameModeThanked : GameModeBase{
		
		
		SoldeLia.LetterResponse letter;
		
		bool showingSticker;
		
		public void SetLetter(SoldeLia.LetterResponse letter){
			this.letter = letter;
		}
		
		bool HasNewSticker(SoldeLia.LetterResponse letter){
			return !gm.mailman.userStatus.stickers.Contains(letter.acksticker);
		}
		
		public override void DoStart(DoStartCompleteDelegate onComplete){
			base.DoStart(onComplete);
			
			// The start completes at once, before the server call is sent.
			onComplete();
			// The sticker is new only if the player does not own acksticker and acksticker is valid
			// in the index.
			showingSticker = HasNewSticker(letter) && gm.stickerIndex.IsValid(letter.acksticker);
			
			gm.mailman.MarkResponseAckReceived(letter.responseguid, OnMailmanDone);
			
			// Without a new sticker this mode is replaced outright; with one it stays beneath the
			// overlay, so GainFocus runs when the overlay is popped.
			if(!showingSticker){
				Stringy.SetVariable("Sticker", letter.acksticker);
				gm.deerTalk.Queue(Stringy.Get("ThanksReceived"));
				gm.modes.ReplaceSelf<GameModeDeerOverlay>();
			}else{
				gm.mailman.userStatus.stickers.Add(letter.acksticker);
				gm.mailman.userStatus.newStickers.Remove(letter.acksticker);
				gm.deerTalk.Queue(Stringy.Get("ThanksReceivedNewSticker"));
				gm.modes.Push<GameModeDeerOverlay>();
			}
		}
		
		void OnMailmanDone(SoldeLia.RequestResult result){
		}
		
		public override void GainFocus(){
				if(showingSticker){
					gm.modes.Get<GameModeNewSticker>().SetSticker(letter.acksticker);
					gm.modes.ReplaceSelf<GameModeNewSticker>();
					// Cleared so later focus gains do nothing.
					showingSticker = false;
				}
		}
		
		public override void LoseFocus(ExitCompleteDelegate onComplete){
			onComplete();
		}
	}
}
