/*
 * Parsed server reply handed to request callbacks; status "error" marks failure, and body carries
 * the user and any requests, responses or airplanes.
 */
using System.Collections.Generic;

namespace SoldeLia
{
	public delegate void RequestCompleteCallback(RequestResult result);

	public class RequestResult
	{
		public Body body;
		public string errorMessage;
		public string status;
		public string latestClientVersion;

		public class Body
		{
			public UserStatus user;
			public int requestsFullSetSize;
			public int responsesFullSetSize;
			public List<LetterRequest> requests = new List<LetterRequest>();
			public List<LetterResponse> responses = new List<LetterResponse>();
			public List<Airplane> airplanes = new List<Airplane>();
		}
	}
}
