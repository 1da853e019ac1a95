/*
 * Shows errors through the deer. Run logs each message, queues them all on the deer talk module,
 * keeps the dismissal callback and pushes this mode onto the mode stack. GainFocus alternates: the
 * first focus pushes the deer overlay, and the next focus pops this mode and calls the stored
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KindWords
{
	public class GameModeError : GameModeBase
	{
		DoStartCompleteDelegate onErrorDismissedCallback;

		public void Run(List<string> messages, DoStartCompleteDelegate onErrorDismissedCallback)
		{
			gm = GameManager.instance;

			foreach (string message in messages)
				Debug.LogError(message);
			gm.deerTalk.Queue(messages);
			this.onErrorDismissedCallback = onErrorDismissedCallback;
			gm.modes.Push<GameModeError>();
		}

		public void Run(string[] messages, DoStartCompleteDelegate onErrorDismissedCallback)
		{
			Run(messages.ToList(), onErrorDismissedCallback);
		}

		/// <summary>
		/// Flips on every focus gain, so two gains make one show-and-dismiss cycle.
		/// </summary>
		bool showingError = false;

		public override void GainFocus()
		{
			base.GainFocus();
			if (!showingError)
			{
				showingError = true;
				gm.modes.Push<GameModeDeerOverlay>();
			}
			else
			{
				showingError = false;
				gm.modes.Pop();
				onErrorDismissedCallback();
			}
		}
	}
}
