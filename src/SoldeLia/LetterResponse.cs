/*
 * Serializable reply to a letter request. Opened and acknowledged are plain strings, where any
 * non-empty value counts as set, and SetOpen and SetAcknowledged fill them locally. Equality and
 * hashing use responseguid alone, so two copies of the same reply compare equal.
 */
using System;
using KindWords;

namespace SoldeLia
{
	[Serializable]
	public class LetterResponse
	{
		public string acknowledged;
		public string acksticker;
		public string requestguid;
		public string signature;
		public string responseguid;
		public string responderguid;
		public string response;
		public string stickerid;
		public string timestamp;
		public string opened;

		public override string ToString()
		{
			return "[Response] " + response + " GUID: " + responseguid + " Timestamp: " + timestamp + " Responder guid: " + responderguid + " Sticker: " + stickerid + " AckSticker: " + acksticker;
		}

		public override bool Equals(object obj)
		{
			// Equality uses responseguid only; null or a non-LetterResponse argument is not equal.
			LetterResponse other = obj as LetterResponse;
			return other != null && other.responseguid == responseguid;
		}

		public override int GetHashCode()
		{
			// Kept consistent with Equals, so hash-based sets treat copies of one reply as one
			// entry.
			return responseguid.GetHashCode();
		}

		public void SetOpen()
		{
			opened = "opened locally";
		}

		public void SetAcknowledged()
		{
			acknowledged = "acknowledged locally";
		}

		public bool WasOpened()
		{
			// The reply with guid "default" keeps its opened state in the save flags instead of in
			// this object.
			if (responseguid == "default")
				return GameManager.instance.saves.HasFlag("Default Letter Opened");
			// Any non-empty value counts, whether from the server or set by SetOpen.
			return !string.IsNullOrEmpty(opened);
		}

		public bool WasAcknowledged()
		{
			return !string.IsNullOrEmpty(acknowledged);
		}
	}
}
