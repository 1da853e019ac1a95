/*
 * Serializable record of one letter request, plus a wrapper type whose requests field lets
 * JsonUtility, which reads objects, parse a list of them.
 */
using System;
using System.Collections.Generic;

namespace SoldeLia
{
	[Serializable]
	public class LetterRequest
	{
		public string requestguid;
		public string request;
		public string userguid;
		public string signature;
		public string timestamp;
		public int responses;

		public override string ToString()
		{
			// Summary string for logs.
			return "[Request] " + request + " Signature:" + signature + " Responses: " + responses.ToString() + " GUID: " + requestguid + " Timestamp: " + timestamp + " User guid: " + userguid;
		}
	}

	[Serializable]
	public class LetterRequestList
	{
		public List<LetterRequest> requests;
	}
}
