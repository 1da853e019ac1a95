/*
 * Runs the deer's dialogue overlay by handing its text box, advance button and panel to the shared
 * DeerTalk module and starting speech. It works in two ways: as a pushed mode that pops itself
 * once speech ends, or through SkipMode and Hide, which show and close it without any change to
 * the mode stack.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{
	public class GameModeDeerOverlay : GameModeBase
	{
		public TMP_Text textBox;
		public Button advanceButton;
		public CanvasGroup messagePanel;

		DeerTalk deer;
		public Camera deerCam;

		public override void DoStart (DoStartCompleteDelegate onComplete)
		{
			gm = GameManager.instance;
			deerCam.gameObject.SetActive(true);
			deer = gm.modules.Get <DeerTalk>();
			deer.SetButton(advanceButton);
			deer.SetTextBox(textBox);
			deer.SetMessagePanel(messagePanel);
			base.DoStart (onComplete);
			deer.Say();
		}

		public override void DoUpdate ()
		{
			// Checked every update; once the queued lines are done, the overlay pops itself.
			if(!deer.IsTalking()){
				deer.DoneTalking();
				gm.modes.Pop();	
			}
		}

		// Used by other game modes to back load an overlay
		public void SkipMode(List<string> strings){
			deer = gm.modules.Get <DeerTalk>();
			deerCam.gameObject.SetActive(true);
			deer.SetButton(advanceButton);
			deer.SetTextBox(textBox);
			deer.SetMessagePanel(messagePanel);
			deer.Queue(strings);
			gm.canvasGroupFader.In(topCanvasGroup, 0);
			deer.Say();
		}

		public void Hide(){
			deer.DoneTalking();
			deerCam.gameObject.SetActive(false);
			gm.canvasGroupFader.Out(topCanvasGroup, 0);
		}
	}
}
