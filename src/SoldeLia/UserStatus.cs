/*
 * User record parsed from a reply's body.user and kept as Mailman.userStatus, holding the guid,
 * signature, client IP, stickers, new thanks, admin messages and the time of the latest unopened
 * letter; ToString leaves out the secret and the lists.
 */
using System.Collections.Generic;

namespace SoldeLia
{
	public class UserStatus
	{
		public string timestampOfMostRecentUnopenedLetter;
		public bool isAuthenticated;
		public string ip = "";
		public string signature = "";
		public string guid = "";
		public string secret = "";
		public List<string> stickers = new List<string>();
		public List<string> newStickers = new List<string>();
		public List<string> adminMessage = new List<string>();
		public List<LetterResponse> newThanks = new List<LetterResponse>();

		public override string ToString()
		{
			return "[User] Signature: " + signature + " GUID: " + guid + " IP: " + ip;
		}
	}
}
