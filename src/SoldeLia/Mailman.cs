/*
 * Client for the letter server. It picks a server list, probes the listed servers and keeps the
 * first that answers ok, then sends each action as a POST form to that server and hands the parsed
 * result to the caller's callback. Every public request builds a Form with an action field and
 * goes through MakeRequest, which appends the user fields and starts RequestRoutine on the owning
 * MonoBehaviour. Failures go through a small recovery state machine: one resend, then
 * re-initialization, then one try on the new server. InitializeNetwork must finish first, since
 * requests read networkStatus.currentServer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SoldeLia
{
	public class Mailman
	{
		public delegate void InitializeNetworkCallback(NetworkStatus networkStatus);

		/// <summary>
		/// Sent on every request and on the checkVersion probe.
		/// </summary>
		private int apiVersion = 5;
		/// <summary>
		/// Seconds, applied to each UnityWebRequest.
		/// </summary>
		public int requestTimeout = 30;
		/// <summary>
		/// Not sent on any request here; it is only returned by ClientVersion.
		/// </summary>
		private string clientVersion = "2022.07.07";
		public UserStatus userStatus = new UserStatus();
		public NetworkStatus networkStatus;

		/// <summary>
		/// Remote server-list locations, tried in order until one parses.
		/// </summary>
		public string[] serverListURLs = new string[] {"https://primary-server.example/kindwordsserver/serverlist.json",
			"https://studio-server.example/kindwordsserver/serverlist.json"};
		public string[] serverListURLsDev = new string[] {"http://localhost/~developer/kindwordsserver/serverlist-dev.json",
			"https://studio-server.example/dev/kindwordsserver/serverlist-dev.json"};

		/// <summary>
		/// Candidate API servers: the bundled resource list first, replaced by a local file or a
		/// downloaded list.
		/// </summary>
		public string[] serverURLs;
		public Log log = new Log();
		public Cache cache = new Cache();

		/// <summary>
		/// Set by AuthenticateUser and sent as the secret field with each request.
		/// </summary>
		private string secret = "";

		/// <summary>
		/// NONE means no recovery; RETRY, one resend to the same server was made;
		/// FIND_FALLBACK_SERVER, the network is being re-initialized; TRYING_NEW_SERVER, the form
		/// was resent to a newly found server.
		/// </summary>
		private enum ErrorRecoveryStates { NONE, RETRY, FIND_FALLBACK_SERVER, TRYING_NEW_SERVER}
		private ErrorRecoveryStates errorRecoveryState = ErrorRecoveryStates.NONE;
		public bool isDevelopment;
		/// <summary>
		/// Runs the request and initialization coroutines.
		/// </summary>
		MonoBehaviour coroutineOwner;

		/// <summary>
		/// Each holds a single pending callback, so a second call before the first reply replaces
		/// it and both replies go to the later callback.
		/// </summary>
		RequestCompleteCallback authenticationCallback;
		RequestCompleteCallback getUserStatusCallback;

		/// <summary>
		/// Shape of a server-list JSON document: an object holding a urls array.
		/// </summary>
		private class ServerList{
			public string[] urls;
		}

		public Mailman(MonoBehaviour coroutineOwner)
		{
			this.coroutineOwner = coroutineOwner;
		}

		public string ClientVersion()
		{
			return clientVersion;
		}

		/// <summary>
		/// Stores the guid and secret so MakeRequest sends them, clears the authenticated flag,
		/// then sends getUser.
		/// </summary>
		public void AuthenticateUser(string guid, string secret, RequestCompleteCallback onComplete)
		{
			userStatus.guid = guid;
			this.secret = secret;

			userStatus.isAuthenticated = false;

			authenticationCallback = onComplete;

			Form form = new Form();
			form.AddField("action", "getUser");
			MakeRequest(form, PostAuthenticationAttempt);
		}

		private void PostAuthenticationAttempt(RequestResult result)
		{
			// On success the whole userStatus is replaced by the parsed user; on error the old
			// status, with isAuthenticated false, stays.
			if (result.status != "error")
				userStatus = result.body.user;
			authenticationCallback(result);
		}

		/// <summary>
		/// The same getUser request, but it keeps the current guid, secret and flag until a
		/// successful reply replaces userStatus.
		/// </summary>
		public void UpdateUserStatus(RequestCompleteCallback onComplete)
		{
			getUserStatusCallback = onComplete;

			Form form = new Form();
			form.AddField("action", "getUser");
			MakeRequest(form, PostGetUserStatusAttempt);
		}

		private void PostGetUserStatusAttempt(RequestResult result)
		{
			if (result.status != "error")
				userStatus = result.body.user;
			getUserStatusCallback(result);
		}

		/// <summary>
		/// Form.AddField ignores repeated names, so a caller's own userguid or secret field would
		/// win over these.
		/// </summary>
		private void MakeRequest(Form form, RequestCompleteCallback onComplete)
		{
			// Stored on the form so recovery can call it after a resend.
			form.onCompleteCallback = onComplete;

			// The int value goes to WWWForm's own int overload, not Form's string one, so it is
			// neither kept in fieldsAsText, and so absent from logs, nor checked for duplicates.
			form.AddField("apiVersion", apiVersion);
			form.AddField("userguid", userStatus.guid);
			form.AddField("secret", secret);

			// Unity's bool test fails for a destroyed object as well as null; the request is then
			// dropped and onComplete is never called.
			if (!coroutineOwner)
			{
				Debug.LogError ("Error: coroutineOwner not set");
				return;
			}
			coroutineOwner.StartCoroutine(RequestRoutine(form, onComplete));
		}


		public void CreateUser(string signature, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "createUser");
			form.AddField("signature", signature);

			MakeRequest(form, onComplete);
		}

		public void GetPublicRequests(RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "getPublicRequests");
			MakeRequest(form, onComplete);
		}

		/// <summary>
		/// offset is an int, so like apiVersion it is missing from the logged fields.
		/// </summary>
		public void GetRequestSet(int offset, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "getRequestSet");
			form.AddField("offset", offset);

			MakeRequest(form, onComplete);
		}

		public void GetResponseSet(string requestguid, int offset, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "getResponseSet");
			form.AddField("requestguid", requestguid);
			form.AddField("offset", offset);

			MakeRequest(form, onComplete);
		}

		public virtual void CreateResponse(string responderguid, string response, string requestguid, string stickerid, RequestCompleteCallback onComplete, bool confirm = false)
		{
			// The guid is made here, so each call creates a new id, while recovery resends the
			// same Form and keeps it; confirm adds confirm=true only when set.
			Guid responseguid = Guid.NewGuid();
			Form form = new Form();
			form.AddField("action", "createResponse");
			form.AddField("responseguid", responseguid.ToString());
			form.AddField("response", response);
			form.AddField("requestguid", requestguid);
			form.AddField("responderguid", responderguid);
			form.AddField("stickerid", stickerid);

			if (confirm)
				form.AddField("confirm", "true");

			MakeRequest(form, onComplete);
		}

		public void GetInboxSortedByNewest(int offset, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "getInboxSortedByNewestResponse");
			form.AddField("offset", offset);

			MakeRequest(form, onComplete);
		}

		public virtual void GetAirplanes(string head, string tail, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "getAirplanes");
			// head and tail travel as the upper and lower fields.
			form.AddField("upper", head);
			form.AddField("lower", tail);

			MakeRequest(form, onComplete);
		}

		public virtual void CreateAirplane(string content, RequestCompleteCallback onComplete, bool confirm = false)
		{
			// Same guid rule as CreateResponse: new per call, kept across recovery resends.
			Guid contentguid = Guid.NewGuid();
			Form form = new Form();
			form.AddField("action", "createAirplane");
			form.AddField("contentguid", contentguid.ToString());
			form.AddField("content", content);

			if (confirm)
				form.AddField("confirm", "true");

			MakeRequest(form, onComplete);
		}

		public void UpdateSignature(string signature, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "updateSignature");
			form.AddField("signature", signature);
			MakeRequest(form, onComplete);
		}

		public virtual void CreateRequest(string request, RequestCompleteCallback onComplete, bool confirm = false)
		{
			// Same guid rule as CreateResponse: new per call, kept across recovery resends.
			Guid requestguid = Guid.NewGuid();
			Form form = new Form();
			form.AddField("action", "createRequest");
			form.AddField("requestguid", requestguid.ToString());
			form.AddField("request", request);

			if (confirm)
				form.AddField("confirm", "true");

			MakeRequest(form, onComplete);
		}

		public void CreateResponseAck(string responseguid, string stickerid, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "createResponseAck");
			form.AddField("responseguid", responseguid);
			form.AddField("stickerid", stickerid);

			MakeRequest(form, onComplete);
		}

		public void MarkResponseAckReceived(string responseguid, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "markResponseAckReceived");
			form.AddField("responseguid", responseguid);
			MakeRequest(form, onComplete);
		}

		public void OpenResponse(string responseguid, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "openResponse");
			form.AddField("responseguid", responseguid);
			MakeRequest(form, onComplete);
		}

		public void DeleteRequest(string requestguid, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "deleteRequest");
			form.AddField("requestguid", requestguid);

			MakeRequest(form, onComplete);
		}

		public void RetireResponse(string contentguid, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			// The server action is named quarantineOwnedResponse, with the guid in a contentguid
			// field.
			form.AddField("action", "quarantineOwnedResponse");
			form.AddField("contentguid", contentguid);

			MakeRequest(form, onComplete);
		}

		public void ReportContent(string contentguid, string contentType, string reason, List<string> labels, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "reportContent");
			form.AddField("contentGUID", contentguid);
			form.AddField("contentType", contentType);
			form.AddField("reason", reason);
			// Labels are joined with "|": ["spam", "rude"] sends "spam|rude", and an empty list
			// sends an empty string.
			form.AddField("labelList", string.Join("|", labels));

			MakeRequest(form, onComplete);
		}

		public void ReportResponse(string responseguid,  string reason, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "reportResponse");
			form.AddField("responseguid", responseguid);
			form.AddField("reason", reason);

			MakeRequest(form, onComplete);
		}

		public void ReportRequest(string requestguid,  string reason, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "reportRequest");
			form.AddField("requestguid", requestguid);
			form.AddField("reason", reason);

			MakeRequest(form, onComplete);
		}

		public void SendFeedback(string feedback, RequestCompleteCallback onComplete)
		{
			Form form = new Form();
			form.AddField("action", "userFeedback");
			form.AddField("feedback", feedback);

            MakeRequest(form, onComplete);
		}

		/// <summary>
		/// Moves one step per failure and always acts on lastForm. Example: the first failure
		/// resends, the second re-initializes the network, and a failure on the new server hands
		/// the saved result to the caller. No case matches FIND_FALLBACK_SERVER, so a failure
		/// reported in that state does nothing.
		/// </summary>
		private void AttemptToRecoverFromError(RequestResult result)
		{
			switch (errorRecoveryState)
			{
				case ErrorRecoveryStates.NONE:
					errorRecoveryState = ErrorRecoveryStates.RETRY;
					log.Record ("Resending form to same server", networkStatus.currentServer.URL);
					// Resends the same Form object, with its fields and generated guids unchanged.
					coroutineOwner.StartCoroutine (RequestRoutine (lastForm, lastForm.onCompleteCallback));
					break;

				case ErrorRecoveryStates.RETRY:
					log.Record ("Error recovery fail", errorRecoveryState.ToString());
					errorRecoveryState = ErrorRecoveryStates.FIND_FALLBACK_SERVER;
					FallbackToAnotherServer ();
					break;

				case ErrorRecoveryStates.TRYING_NEW_SERVER:
					log.Record ("Error recovery fail", "passing failure along to invoker.");
					errorRecoveryState = ErrorRecoveryStates.NONE;
					// lastForm.result holds the failed RequestResult that RequestRoutine stored.
					lastForm.onCompleteCallback(lastForm.result);
					break;
			}
		}

		/// <summary>
		/// Called when a request succeeds during recovery; it resets the state and gives the result
		/// to the form's own callback.
		/// </summary>
		private void OnErrorRecoverySuccessful(RequestResult result)
		{
			log.Record ("Error recovery", "successful");
			errorRecoveryState = ErrorRecoveryStates.NONE;
			lastForm.onCompleteCallback(result);
		}

		private void FallbackToAnotherServer()
		{
			// Reloads the server lists and probes again; this replaces networkStatus with a new
			// object.
			InitializeNetwork (ReinitializationComplete, coroutineOwner, isDevelopment);
		}

		/// <summary>
		/// If a server answered, lastForm is resent to it; otherwise recovery ends and the caller
		/// gets the stored failure.
		/// </summary>
		private void ReinitializationComplete(NetworkStatus networkStatus)
		{
			log.Record ("Reinitialization complete", networkStatus.networkState.ToString());
			if (networkStatus.networkState == NetworkStates.UP)
			{
				log.Record ("Recovery process found a server", networkStatus.currentServer.URL);
				errorRecoveryState = ErrorRecoveryStates.TRYING_NEW_SERVER;
				coroutineOwner.StartCoroutine (RequestRoutine (lastForm, lastForm.onCompleteCallback));
			}
			else
			{
				log.Record ("Error recovery could not find a valid server", networkStatus.networkState.ToString());
				errorRecoveryState = ErrorRecoveryStates.NONE;
				lastForm.onCompleteCallback (lastForm.result);
			}
		}

		private void OnErrorRecoveryFailed()
		{
			Debug.LogError ("Could not recover from error");
		}

		/// <summary>
		/// Form most recently sent by RequestRoutine; with two requests in flight, recovery acts on
		/// whichever started last.
		/// </summary>
		Form lastForm;

		/// <summary>
		/// Posts the form to the current server with "?json" appended, turns the reply into a
		/// RequestResult, and sends errors into recovery. On success it calls onComplete, or
		/// OnErrorRecoverySuccessful while recovery is running.
		/// </summary>
		private IEnumerator RequestRoutine(Form form, RequestCompleteCallback onComplete)
		{
			lastForm = form;

			// Cleared below only when the request succeeds.
			networkStatus.inProgress = true;
			var www = UnityWebRequest.Post(networkStatus.currentServer.URL + "?json", form);
			www.timeout = requestTimeout;

			yield return www.SendWebRequest();

			RequestResult requestResult = new RequestResult();

			// A transport or HTTP error status: its text becomes the result, and the whole log is
			// printed.
			if (www.isNetworkError || www.isHttpError)
			{
				log.Record ("WWW action", form.action + "\n" + form.ToString());
				log.Record ("WWW error", www.error);
				requestResult.status = "error";
				requestResult.errorMessage = www.error;
				// Set after the error message, so form.response holds the error text.
				form.response = requestResult.errorMessage;
				form.result = requestResult;
				log.PrintAll ();
			}
			else
			{
				log.Record ("WWW action", form.action + "\n" + form.ToString());
				// A successful status with an empty body is still treated as an error.
				if (string.IsNullOrEmpty (www.downloadHandler.text))
				{
					requestResult.status = "error";
					requestResult.errorMessage = "Empty server reply";
					Debug.Log(requestResult.body);
					foreach(KeyValuePair<string, string> entry in form.headers)
					{
						Debug.Log(entry.Key + ": " + entry.Value);
					}
					Debug.Log (UnityEngine.StackTraceUtility.ExtractStackTrace ());
				}
				else
				{
					try
					{
						// Top-level fields such as status come from JsonUtility; body and user are
						// pulled out as raw JSON with JsonHelper and parsed on their own.
						requestResult = JsonUtility.FromJson<RequestResult>(www.downloadHandler.text);
						if (requestResult.status != "error")
						{
							string body = JsonHelper.GetJsonObject (www.downloadHandler.text, "body");
							// Without a body object the result gets an empty Body, whose lists
							// start empty.
							if (body != null)
							{
								string user = JsonHelper.GetJsonObject (body, "user");
								requestResult.body = JsonUtility.FromJson<RequestResult.Body>(body);
								requestResult.body.user = JsonUtility.FromJson<UserStatus>(user);
							}
							else
								requestResult.body = new RequestResult.Body();
						}
					}
					catch
					{
						// Any exception while parsing turns the reply into an error that enters
						// recovery.
						requestResult.status = "error";
						requestResult.errorMessage = "Could not understand webserver reply";
						log.PrintAll();
					}
				}
				// Saved so that recovery can hand the last failure to the invoker, an empty reply
				// included.
				form.result = requestResult;
			}

			if (requestResult.status == "error")
			{
				AttemptToRecoverFromError(requestResult);
			}
			else
			{
				networkStatus.inProgress = false;
				// Outside recovery the result goes to the given callback; during recovery it goes
				// through OnErrorRecoverySuccessful, which also resets the state.
				if (errorRecoveryState == ErrorRecoveryStates.NONE)
					onComplete(requestResult);
				else
					OnErrorRecoverySuccessful (requestResult);
			}
		}

		/// <summary>
		/// Starts a fresh NetworkStatus, so references to the old one stop updating. It loads both
		/// bundled lists, picks one by mode, and runs InitializeNetworkRoutine on coroutineParent.
		/// The serverlist and serverlist-dev text assets are parsed in every mode.
		/// </summary>
		public void InitializeNetwork(InitializeNetworkCallback completedCallback, MonoBehaviour coroutineParent, bool isDevelopment = false)
		{
			networkStatus = new NetworkStatus ();
			networkStatus.inProgress = true;
			string[] defaultInitialServerListURLs = JsonUtility.FromJson<ServerList>
				(Resources.Load<TextAsset>("serverlist").text).urls;
			
			string[] devInitialServerListURLs = JsonUtility.FromJson<ServerList>
				(Resources.Load<TextAsset>("serverlist-dev").text).urls;

			this.isDevelopment = isDevelopment;

			//by default fill the serverURLs with what's simply in the our serverlist
			serverURLs = defaultInitialServerListURLs;
			// Development mode swaps both the download locations and the starting server list.
			if (isDevelopment)
			{
				serverListURLs = serverListURLsDev;
				serverURLs = devInitialServerListURLs;
			}



			coroutineParent.StartCoroutine(InitializeNetworkRoutine (completedCallback));
		}

		/// <summary>
		/// Picks the server list (a local file, else the first remote list that parses, else the
		/// bundled one), registers every listed server, then probes them in order with checkVersion
		/// and stops at the first ok. The callback always runs at the end with networkStatus.
		/// </summary>
		IEnumerator InitializeNetworkRoutine(InitializeNetworkCallback completedCallback)
		{
			var logInit = log.Record ("Initializing", "");
			networkStatus.networkState = NetworkStates.SEARCHING_FOR_SERVERS;
			bool foundServerList = false;

            bool loadedServerListFromFile = false;
			// A serverlist.json in the working directory skips every remote download.
			if (System.IO.File.Exists("serverlist.json"))
			{
                string text = System.IO.File.ReadAllText("serverlist.json");
				serverURLs = JsonUtility.FromJson<ServerList>(text).urls;
				loadedServerListFromFile = true;
                foundServerList = true;
                log.Record("Using serverlist from file", text);
            }

			if (!loadedServerListFromFile)
			{
				foreach (string serverListURL in serverListURLs)
				{
					var logDownloadServerList = log.Record("Acquiring server list", serverListURL);
					bool okToMakeRequest = true;
					// Placeholder request; if Get throws, nothing is sent for this URL.
					UnityWebRequest www = new UnityWebRequest();
					www.timeout = requestTimeout;
					try
					{
						www = UnityWebRequest.Get(serverListURL);
						www.timeout = requestTimeout;
					}
					catch (UriFormatException e)
					{
						log.Record(e.Message, serverListURL);
						okToMakeRequest = false;
					}
					catch
					{
						log.Record("Error composing request for url", serverListURL);
						okToMakeRequest = false;
					}


					if (okToMakeRequest)
					{
						yield return www.SendWebRequest();
					}

					if (okToMakeRequest)
					{
						if (www.isNetworkError)
						{
							// A network error sets NETWORK_ERROR, which is kept as the final state
							// if no server answers ok; an HTTP error only logs.
							networkStatus.networkState = NetworkStates.NETWORK_ERROR;
							log.Record("Failed to acquire server list", www.error);
						}
						else if (www.isHttpError)
						{
							log.Record("Failed to acquire server list", www.error);
						}
						else
						{
							if (string.IsNullOrEmpty(www.downloadHandler.text))
							{
								log.Record("Blank server list response", serverListURL);
							}
							else
							{
								try
								{
									ServerList serverList = JsonUtility.FromJson<ServerList>(www.downloadHandler.text);
									foundServerList = true;
									serverURLs = serverList.urls;
									// The first list that parses ends the loop; later list URLs
									// are not tried.
									break; //stops requesting servers from the serverlist requests
								}
								catch
								{
									log.Record("Malformed server list", serverListURL);
									log.Record("Server response", www.downloadHandler.text);
								}
							}
						}
					}
					logDownloadServerList.StopTimer();
				}

				if (!foundServerList)
				{
					log.Record("Failed to find server list", "Using fallback list");
				}
            }

            var logServerList = log.Record ("Checking server list", serverURLs.Length.ToString () + " servers");
			networkStatus.networkState = NetworkStates.CONNECTING_TO_SERVER;
			bool foundAserver = false;

			// The servers list belongs to the fresh NetworkStatus, so each initialization starts
			// empty.
			foreach (string URL in serverURLs)
			{
				ServerDetails server = new ServerDetails();
				server.URL = URL;
				server.serverState = ServerStates.UNINITIALIZED;
				networkStatus.servers.Add (server);
			}
				
			foreach (ServerDetails server in networkStatus.servers)
			{
				var logTest = log.Record ("Checking server", server.ToString());
				// A plain WWWForm with only action and apiVersion; it skips MakeRequest, so no
				// user guid or secret is sent.
				WWWForm form = new WWWForm();
				form.AddField("action", "checkVersion");
				form.AddField("apiVersion", apiVersion);

				bool okToMakeRequest = true;
				UnityWebRequest www = new UnityWebRequest();
				www.timeout = requestTimeout;
				try
				{
					www = UnityWebRequest.Post(server.URL + "?json", form);
					www.timeout = requestTimeout;
				}
				catch (UriFormatException e)
				{
					log.Record(e.Message, server.URL);
					okToMakeRequest = false;
				}
				catch
				{
					log.Record("Error composing request for url", server.URL);
					okToMakeRequest = false;
				}

				if (okToMakeRequest)
				{
					yield return www.SendWebRequest();

					RequestResult requestResult = new RequestResult();
					try
					{
						// Parsed before the error checks; a parse exception skips the server
						// without making it current.
						requestResult = JsonUtility.FromJson<RequestResult>(www.downloadHandler.text);
					}
					catch
					{
						requestResult.status = "error";
						log.Record("Error parsing response", www.downloadHandler.text);
						logTest.StopTimer();
						continue;
					}
					if (www.isNetworkError)
					{
						//it may be retrying the same URL if this is a fallback strategy
						networkStatus.networkState = NetworkStates.NETWORK_ERROR;
						log.Record("Error checking server", www.error);
						networkStatus.currentServer = server;
					}
					else if (www.isHttpError)
					{
						log.Record("Error checking server", www.error);
						server.serverState = ServerStates.ERROR;
						server.errorMessage = www.error;
						networkStatus.currentServer = server;
					}
					else
					{
						if (requestResult == null)
						{
							log.Record("Null server response from", www.url);
							server.serverState = ServerStates.ERROR;
							server.errorMessage = "Null server response";
							// A failing server is still made current, as on the network and HTTP
							// errors above, so currentServer is never null once a server was tried.
							networkStatus.currentServer = server;
						}
						else
						{
							if (requestResult.status == "ok")
							{
								// The first ok server becomes current and the loop breaks, so the
								// servers after it stay UNINITIALIZED.
								networkStatus.networkState = NetworkStates.UP;
								server.serverState = ServerStates.UP;
								server.latestClientVersion = requestResult.latestClientVersion;
								if (!foundAserver)
								{
									foundAserver = true;
									networkStatus.currentServer = server;
								}
								logTest.StopTimer();
								break;
							}
							else
							{
								log.Record("Server error", requestResult.errorMessage);
								server.serverState = ServerStates.ERROR;
								server.errorMessage = requestResult.errorMessage;
								networkStatus.currentServer = server;
							}
						}
					}
					logTest.StopTimer();
				}
			}

			// With no ok server, a NETWORK_ERROR from either phase is kept and any other state
			// becomes ERROR; currentServer may then be the last server that failed.
			if (!foundAserver)
			{
				if (networkStatus.networkState != NetworkStates.NETWORK_ERROR)
					networkStatus.networkState = NetworkStates.ERROR;
			}

			logServerList.StopTimer();
			logInit.StopTimer();

			networkStatus.inProgress = false;
			completedCallback(networkStatus);
		}

		public string NotificationsURL()
		{
			// Example: a server URL S and guid abc give "S?action=notifications&id=abc".
			return networkStatus.currentServer.URL + "?action=notifications&id=" + userStatus.guid;
		}
	}
}
