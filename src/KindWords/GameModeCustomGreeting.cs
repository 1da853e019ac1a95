/*
 * Runs a greeting scene on top of GameModeFirstTime. On start it wires the DeerTalk module to this
 * mode's button, text box and panel, switches to the deer camera and starts PauseRoutine with 3
 * seconds and INITIALIZE. Each update, once the deer is silent in INITIALIZE, it queues two lines
 * and moves to GREETING.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{
	public class GameModeCustomGreeting : GameModeFirstTime
	{
		public override void DoStart(DoStartCompleteDelegate onComplete)
		{
			deer = gm.modules.Get<DeerTalk>();
			deer.SetButton(advanceButton);
			deer.SetTextBox(textBox);
			deer.SetMessagePanel(messagePanel);
			gm.cam.SwitchCam(gm.cam.deer);
			gm.StartCoroutine(PauseRoutine(3.0f, STATES.INITIALIZE));
			glitter.gameObject.SetActive(gm.settings.graphics.backgroundGlitter);

			base.DoStart(onComplete);
		}

		public override void DoUpdate()
		{
			if (!gm.modules.Get<DeerTalk>().IsTalking() && state == STATES.INITIALIZE)
			{
				deer.Queue("one");
				deer.Queue("two");
                deer.Say();
				// Leaving INITIALIZE keeps the two lines from being queued again on later frames.
				state = STATES.GREETING;
			}
		}
	}
}
