using System;
using System.Collections.Generic;

namespace KindWords
{
	[Serializable]
	public class SaveState
	{
		public string userGUID;
		public string secret;
		public string roomID = "1";
		public string chosenName = "";
		public string group = "";
		public string lastMusicTrackResource = "";
		public string lastMusicUnlockedDay = "";
		public string saveVersion = "20190717";
		public string airplaneListHead = "";
		public string airplaneListTail = "";
		public int lettersSent = 0;
		public List<string> flags = new List<string>();
		public List<string> unlockedMusicTracks = new List<string>();
		public List<string> displayedRoomObjects = new List<string>();
		public List<string> musicTracksToSkip = new List<string>();

		/// <summary>
		/// List contents are not compared, only their lengths, so flags ["a"] and ["b"] count as
		/// equal; chosenName, group and lastMusicTrackResource are not compared at all.
		/// </summary>
		public override bool Equals(object obj)
		{
			// If the passed object is null, return False
			SaveState other = obj as SaveState;
			if (ReferenceEquals(other, null)) return false;
			if (other.userGUID != this.userGUID) return false;
			if (other.secret != this.secret) return false;
			if (other.roomID != this.roomID) return false;
			if (other.lastMusicUnlockedDay != this.lastMusicUnlockedDay) return false;
			if (other.saveVersion != this.saveVersion) return false;
			if (other.lettersSent != this.lettersSent) return false;
			if (other.airplaneListHead != this.airplaneListHead) return false;
			if (other.airplaneListTail != this.airplaneListTail) return false;
			if (flags.Count != other.flags.Count) return false;
			if (unlockedMusicTracks.Count != other.unlockedMusicTracks.Count) return false;
			if (displayedRoomObjects.Count != other.displayedRoomObjects.Count) return false;
			if (musicTracksToSkip.Count != other.musicTracksToSkip.Count) return false;

			return true;
		}

		/// <summary>
		/// ReferenceEquals is needed here because == would call this operator again and recurse.
		/// </summary>
		public static bool operator ==(SaveState x, SaveState y)
		{
			if (ReferenceEquals(x, null))
				return ReferenceEquals(y, null);
			return x.Equals(y);
		}

		public static bool operator !=(SaveState x, SaveState y)
		{
			return !(x == y);
		}
	}
}
