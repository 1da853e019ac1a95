/*
 * Progress and outcome of network initialization: the overall state, an in-progress flag, each
 * probed server with its own state, error text and reported latest client version, and the server
 * chosen for requests.
 */
using System.Collections.Generic;

namespace SoldeLia
{
	public class NetworkStatus
	{
		public bool inProgress;
		public NetworkStates networkState;
		public List<ServerDetails> servers = new List<ServerDetails>();
		/// <summary>
		/// The first ok server, or the last one that failed when none answered.
		/// </summary>
		public ServerDetails currentServer;
		public override string ToString ()
		{
			return "[Network Status] Status " + networkState.ToString () + ". Server count: " + servers.Count.ToString ();
		}
	}

	public class ServerDetails
	{
		public string URL;
		public ServerStates serverState;
		public string errorMessage = "";
		public string latestClientVersion;
		public override string ToString()
		{
			return "[Server] " + serverState.ToString () + " - " + URL + " - Latest client version: " + latestClientVersion;
		}
	}
}
