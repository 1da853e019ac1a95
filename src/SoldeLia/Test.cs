/*
 * Test component that on Start creates a Mailman owned by itself, starts network initialization
 * and logs the state once a second until it ends. The completion callback logs the outcome, the
 * chosen server, the whole Mailman log and every server.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoldeLia
{
	public class Test : MonoBehaviour {

		Mailman mailman;
		// Use this for initialization
		void Start () {
			mailman = new Mailman (this);
			mailman.InitializeNetwork (InitializationComplete, this);
	        // Holds the NetworkStatus that InitializeNetwork just created; a later
	        // re-initialization would make a new one this loop doesn't see.
	        StartCoroutine(PollNetworkProgress(mailman.networkStatus));
		}

	    IEnumerator PollNetworkProgress(NetworkStatus networkStatus)
	    {
	        while (networkStatus.inProgress)
	        {
	            yield return new WaitForSecondsRealtime(1.0f);
	            Debug.Log(networkStatus.networkState);
	        }
	    }

	    public void InitializationComplete(NetworkStatus networkStatus)
		{
			Debug.Log ("Network Status : " + networkStatus);
			// NETWORK_ERROR and the in-progress states get no message of their own.
			switch (networkStatus.networkState)
			{
				case NetworkStates.UP:
					Debug.Log ("Server selected: " + networkStatus.currentServer);
					break;

				case NetworkStates.ERROR:
					Debug.Log ("Unable to connect to network");
					break;
			}
			mailman.log.PrintAll ();

			foreach (ServerDetails server in networkStatus.servers)
			{
				Debug.Log (server);
			}
		}
	}
}
