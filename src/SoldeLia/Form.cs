/*
 * Extends Unity's WWWForm so each request form also keeps a readable copy of its string fields,
 * the action name, the server reply, the parsed result and the completion callback, which Mailman
 * uses for logging and resending.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SoldeLia
{
	public class Form : WWWForm
	{
		public Dictionary<string, string> fieldsAsText = new Dictionary<string, string>();
		public string response = "";
		public string action = "";
		public RequestCompleteCallback onCompleteCallback;
		public RequestResult result;

		public void AddField(string fieldName, string value)
		{
			// A repeated field name is ignored, so the first value set for a name wins.
			if (!fieldsAsText.ContainsKey(fieldName))
			{
				// Copies the action value out so logs can name the request.
				if (fieldName == "action")
					action = value;
				AddField(fieldName, value, Encoding.UTF8);
				fieldsAsText.Add(fieldName, value);
			}
		}

		public override string ToString()
		{
			string s = "";
			foreach (KeyValuePair<string, string> entry in fieldsAsText)
			{
				// The secret value is masked so printed logs don't carry it.
				if (entry.Key == "secret")
					s += "\t" + entry.Key + ": " + "redacted" + "\n";
				else
					s += "\t" + entry.Key + ": " + entry.Value + "\n";
			}
			s += "\n" + "Response:"+ "\n" + response;
			return s;
		}
	}
}
