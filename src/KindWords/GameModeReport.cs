/*
 * Report screen for a request, response or airplane. A caller sets the guid and kind with one of
 * the Set methods before the mode starts. DoStart then shows the matching instructions and opens a
 * label picker with that kind's labels. The picked labels and a free-text reason go out through
 * ReportContent: on success this mode is replaced by a thank-you from the deer, and on error the
 * error is shown and the buttons come back. The first report ever also pushes a one-time warning
 * from the deer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using KindWords;
using TMPro;
using SoldeLia;

namespace KindWords
{
	public class GameModeReport : GameModeBase
	{
		enum MODES {
			REQUEST,
			RESPONSE,
			AIRPLANE
		}

		/// <summary>
		/// Stays empty unless a Set method runs before the report is sent.
		/// </summary>
		string guidToReport = "";
		public List<String> requestLabels = new List<string>(){
			"Inappropriate", 
			"Not a request",
			"Worrying",
			"Personal Information", 
			"Nonsense", 
			"Would be better as an airplane" };
		public List<String> responseLabels = new List<string>(){
			"Inappropriate", 
			"Mean", 
			"Gibberish", 
			"Off-topic", 
			"Worrying",
			"Personal Information" };
		public List<String> airplaneLabels = new List<string>(){
			"Inappropriate", 
			"Mean", 
			"Gibberish", 
			"Off-topic", 
			"Worrying",
			"Personal Information"};
		List<string> labels = new List<string>();
		public GameObject requestInstructions;
		public GameObject responseInstructions;
		public GameObject airplaneInstructions;
		public TMP_InputField reasonText;
		public Button backButton;
		public Button reportButton;
		public ReportLabelModal labelModal;
		/// <summary>
		/// Holds REQUEST, the first enum member, if no Set method is called.
		/// </summary>
		MODES mode;

		public void SetResponseGUID(string guid){
			mode = MODES.RESPONSE;
			guidToReport = guid;
		}

		public void SetRequestGUID(string guid){
			mode = MODES.REQUEST;
			guidToReport = guid;
		}
		public void SetAirplaneGUID(string guid){
			mode = MODES.AIRPLANE;
			guidToReport = guid;
		}

		public override void DoStart (DoStartCompleteDelegate onComplete)
		{
			backButton.onClick.AddListener(()=>{gm.modes.Pop();});
			reportButton.onClick.AddListener(()=>{SendReport();});
			reasonText.text = "";
			reportButton.gameObject.SetActive(true);
			backButton.gameObject.SetActive(true);
			
			// Each kind shows only its own instructions object and its own label list.
			switch(mode){
				case MODES.REQUEST:
					requestInstructions.SetActive(true);
					responseInstructions.SetActive(false);
					airplaneInstructions.SetActive(false);
					labelModal.Show(requestLabels, OnLabelsSet);
				break;
				case MODES.RESPONSE:
					requestInstructions.SetActive(false);
					responseInstructions.SetActive(true);
					airplaneInstructions.SetActive(false);
					labelModal.Show(responseLabels, OnLabelsSet);
				break;
				case MODES.AIRPLANE:
					requestInstructions.SetActive(false);
					responseInstructions.SetActive(false);
					airplaneInstructions.SetActive(true);
					labelModal.Show(airplaneLabels, OnLabelsSet);
				break;
			}

			// one time warning
			if(!gm.saves.HasFlag("ShownReportWarning")){
				gm.saves.SetFlag("ShownReportWarning", true);
				gm.deerTalk.Queue(Stringy.GetList("ComposeFirstReport"));
				gm.modes.Push<GameModeDeerOverlay>();
			}

			base.DoStart (onComplete);
		}

		void OnLabelsSet(){
			// The selection is kept for SendReport, and focus then moves to the reason field.
			labels = labelModal.lastLabelsSelected;
			Focus();
		}

		void Focus(){
			GameManager.instance.StartCoroutine(WhyDoIHaveToWaitToFocusRoutine());
		}

		/// <summary>
		/// Waits three frames before activating the reason field, then one more frame before moving
		/// the caret to the end without selecting text.
		/// </summary>
		IEnumerator WhyDoIHaveToWaitToFocusRoutine(){
			yield return null;
			yield return null;
			yield return null;
			reasonText.ActivateInputField();
			yield return null;
			reasonText.MoveTextEnd(false);
		}

		void SendReport(){
			// Each of the three modes overrides this default.
			string type = "reason";
			switch(mode){
				case MODES.REQUEST:
				type = "request";
				break;
				case MODES.RESPONSE:
				type = "response";
				break;
				case MODES.AIRPLANE:
				type = "airplane";
				break;
			}
			// The buttons are hidden while the report is in flight, so it can't be sent twice or
			// left; AfterError shows them again.
			reportButton.gameObject.SetActive(false);
			backButton.gameObject.SetActive(false);
			gm.mailman.ReportContent(guidToReport, type, reasonText.text, labels, OnMailmanDone);
		}

		void OnMailmanDone(RequestResult result){
			if(result.status != "error"){
				gm.deerTalk.Queue("Thank you for being kind!");
				backButton.onClick.RemoveAllListeners();
				reportButton.onClick.RemoveAllListeners();
				gm.modes.ReplaceSelf<GameModeDeerOverlay>();
			}
			else{
				gm.error.Run(new string[]{"Oh no! Something went wrong!", result.errorMessage}, AfterError);
			}
		}

		void AfterError(){
			reportButton.gameObject.SetActive(true);
			backButton.gameObject.SetActive(true);
		}

		public override void LoseFocus (ExitCompleteDelegate onComplete)
		{
			// Completes at once without calling the base LoseFocus.
			onComplete();
		}

		public override void DoExit(ExitCompleteDelegate onExitComplete)
		{
			backButton.onClick.RemoveAllListeners();
			reportButton.onClick.RemoveAllListeners();
			base.DoExit(onExitComplete);
		}
	}
}
