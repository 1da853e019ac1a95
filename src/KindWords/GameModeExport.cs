using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.IO;
using System.Net;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace KindWords{
	/// <summary>
	/// Exports every request the player wrote and every reply to them into a local HTML page under
	/// persistentDataPath/Export, then opens that folder.
	/// </summary>
	public class GameModeExport : GameModeBase{
		int requestOffset = 0;
		int replyOffset = 0;
		
		public List<SoldeLia.LetterRequest> requests;
		public List<SoldeLia.LetterResponse> replies;
		
		bool allRequestsFetched;
		bool allRepliesFetched;
		bool fetching;
		// Set by a failed fetch: the routine stops, and AfterError leaves the export.
		bool failed;
		public override void GainFocus(){
			// Focus comes back from the error mode after a failed fetch; AfterError then leaves.
			if(failed){
				return;
			}
			// always reset
			allRequestsFetched = false;
			requests = new List<SoldeLia.LetterRequest>();
			replies = new List<SoldeLia.LetterResponse>();
			requestOffset = replyOffset = 0;
			
			gm.modes.Get<GameModeDeerOverlay>().SkipMode(Stringy.GetList("Exporting"));
			StartCoroutine(FetchAllRoutine());
		}
		
		// loads all requests
		// then all responses
		IEnumerator FetchAllRoutine(){
			// Caps the request loop at 11 pages, so a server whose reported full set size is never
			// reached cannot spin this coroutine forever.
			int emergencyBreak = 0;			
			while(!allRequestsFetched){
				fetching = true;
				gm.mailman.GetRequestSet(requestOffset, OnMailmanDoneLoadingRequestSet);
				// The mailman callbacks clear this flag, on error as well as on success, so each
				// page is awaited before the next offset is requested.
				while(fetching){
					yield return null;
				}
				if(failed){
					yield break;
				}
				
				emergencyBreak++;
				if(emergencyBreak > 10){
					break;
				}
			}
			
			foreach(SoldeLia.LetterRequest request in requests){
				// Reply paging restarts for each request; replies from all requests pile up in one
				// list.
				replyOffset = 0;
				allRepliesFetched = false;
				// This loop has no cap; an error response ends the routine.
				while(!allRepliesFetched){
					fetching = true;
					gm.mailman.GetResponseSet(request.requestguid, replyOffset, OnMailmanDoneLoadingResponseSet);
					while(fetching){
						yield return null;
					}
					if(failed){
						yield break;
					}
				}
			}
			
			yield return null;
			
			WriteHTML();
			
			GameManager.instance.deerTalk.DoneTalking();
			GameManager.instance.modes.Get<GameModeDeerOverlay>().Hide();
			gm.modes.Pop();
		}
		
		void OnMailmanDoneLoadingRequestSet(SoldeLia.RequestResult result){
			if(result.status != "error"){
				requests.AddRange(result.body.requests);
				Debug.Log("Got " + requestOffset + " to " + (requestOffset + result.body.requests.Count) + " of " + result.body.requestsFullSetSize);
				if(requests.Count >= result.body.requestsFullSetSize){
					allRequestsFetched = true;
				}
				requestOffset += result.body.requests.Count;
			}else{
				failed = true;
				gm.error.Run(new string[]{"Oh no! Something went wrong!", result.errorMessage}, AfterError);
			}
			
			fetching = false;
		}
		
		void OnMailmanDoneLoadingResponseSet(SoldeLia.RequestResult result){
			if(result.status != "error"){
				replies.AddRange(result.body.responses);
				// This request's running total (replyOffset plus this page) is compared with its
				// own responsesFullSetSize; the replies list spans every request.
				if(replyOffset + result.body.responses.Count >= result.body.responsesFullSetSize){
					allRepliesFetched = true;
				}
				replyOffset += result.body.responses.Count;
			}else{
				failed = true;
				gm.error.Run(new string[]{"Oh no! Something went wrong!", result.errorMessage}, AfterError);
			}
			fetching = false;
		}
		
		void WriteHTML(){
			string fileName = "KindWords.html";
			string parentpath = Application.persistentDataPath + Path.DirectorySeparatorChar + "Export";
			// Assets go in an Export/style folder because the generated page links them with the
			// relative path style/.
			string basepath = Application.persistentDataPath + Path.DirectorySeparatorChar + "Export" + Path.DirectorySeparatorChar + "style";
			string htmlpath = parentpath + Path.DirectorySeparatorChar + fileName;
			
			if(!Directory.Exists(parentpath)){
				Directory.CreateDirectory(parentpath);
			}
			
			
			if(!Directory.Exists(basepath)){
				Directory.CreateDirectory(basepath);
			}
			
			TextAsset styleAsset = Resources.Load("Export/style/kw.css") as TextAsset;
			File.WriteAllBytes(basepath + Path.DirectorySeparatorChar +"kw.css", styleAsset.bytes);
			
			
			Texture2D tex = Resources.Load<Texture2D>("Export/style/KindWordsPoster");
			// The poster and background are written as JPG at quality 90, while the two letter
			// backgrounds stay PNG; the file names must match those in kw.css and the HTML.
			File.WriteAllBytes(basepath + Path.DirectorySeparatorChar +"KindWordsPoster.jpg", tex.EncodeToJPG(90));
			
			tex = Resources.Load<Texture2D>("Export/style/background");
			File.WriteAllBytes(basepath + Path.DirectorySeparatorChar +"background.jpg", tex.EncodeToJPG(90));
			
			tex = Resources.Load<Texture2D>("Export/style/RequestBackground");
			File.WriteAllBytes(basepath + Path.DirectorySeparatorChar +"RequestBackground.png", tex.EncodeToPNG());
			
			tex = Resources.Load<Texture2D>("Export/style/LetterBackground");
			File.WriteAllBytes(basepath + Path.DirectorySeparatorChar +"LetterBackground.png", tex.EncodeToPNG());
			
			string html = "<html>\n<head>\n<title>[ Kind Words ] (lo fi chill beats to write to)</title>\n<link type=\"text/css\" rel=\"stylesheet\" media=\"all\" href=\"style/kw.css\"/>\n";
			
			html += "<style>@import url('https://fonts.googleapis.com/css?family=Stylish&display=swap');</style>";
			
			html += "</head>\n";
			html += "<body>\n";
			html += "<div id=\"title-image\"><center><img src=\"style/KindWordsPoster.jpg\" /></center></div>\n";
			
			foreach(SoldeLia.LetterRequest request in requests){
				// A request with no reply is left out of the page.
				foreach(SoldeLia.LetterResponse reply in replies){
					if(reply.requestguid == request.requestguid){
				
						html += "<div class=\"page\">\n";
							html += "\t<div class=\"request\">\n";
								// Text is HTML-encoded before newlines become br tags; in the
								// other order the tags would be escaped.
								html += WebUtility.HtmlEncode(request.request).Replace("\n","<br/>");
							html += "\n\t</div><!-- end request -->\n";
							
							html += "\t<div class=\"reply\">\n";
								html += WebUtility.HtmlEncode(reply.response).Replace("\n","<br/>");
							html +="\t\t<div class=\"signature\">\n";
							html +="- "+WebUtility.HtmlEncode(reply.signature);
							html +="\n\t\t</div><!-- end signature -->\n";
							html+="\n\t</div><!-- end reply-->\n";						
						html+="\n</div><!-- end page-->\n";
					}
				}
			}
			
			html += "</body>\n";
			html += "</html>";
			
			File.WriteAllText(htmlpath, html);
			
			Application.OpenURL(parentpath);
		}
		
		public void AfterError(){
			failed = false;
			gm.modes.Pop();
		}
		/// <summary>
		/// Opens a path in the macOS Finder through the open command. A folder opens to show its
		/// contents; a file is revealed with -R. The path is quoted so spaces survive.
		/// </summary>
		public static void OpenInMac(string path)
		{
			bool openInsidesOfFolder = false;

			// try mac
			string macPath = path.Replace("\\", "/"); // mac finder doesn't like backward slashes

			if (Directory.Exists(macPath)) // if path requested is a folder, automatically open insides of that folder
			{
				openInsidesOfFolder = true;
			}

			if (!macPath.StartsWith("\""))
			{
				macPath = "\"" + macPath;
			}

			if (!macPath.EndsWith("\""))
			{
				macPath = macPath + "\"";
			}

			string arguments = (openInsidesOfFolder ? "" : "-R ") + macPath;

			try
			{
				System.Diagnostics.Process.Start("open", arguments);
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				// tried to open mac finder in windows
				// just silently skip error
				// we currently have no platform define for the current OS we are in, so we resort to this
				e.HelpLink = ""; // do anything with this variable to silence warning about not using it
			}
		}


	}
}
