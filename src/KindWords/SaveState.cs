/*
 * Holds a player's persisted progress as a serializable record of strings, a letter count and
 * string lists, with defaults for a fresh save. Equals gives value equality, and the == and !=
 * operators route through it, with two nulls counting as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
		/// <summary>
		/// New saves carry this version string, and Equals compares it, so saves with different
		/// versions are never equal.
		/// </summary>
		public string saveVersion = "20190717";
		public string airplaneListHead = "";
		public string airplaneListTail = "";
		public int lettersSent = 0;
		public List<string> flags = new List<string>();
		public List<string> unlockedMusicTracks = new List<string>();
		public List<string> displayedRoomObjects = new List<string>();
		public List<string> musicTracksToSkip = new List<string>();

		/// <summary>
		/// Every field is compared, and the lists entry by entry in order.
		/// </summary>
		public override bool Equals(object obj)
		{
			// If the passed object is null, return False
			SaveState other = obj as SaveState;
			// A null argument or one that is not a SaveState makes "as" yield null, so both return
			// false; ReferenceEquals skips the overloaded == below.
			if (ReferenceEquals(other, null)) return false;
			if (other.userGUID != this.userGUID) return false;
			if (other.secret != this.secret) return false;
			if (other.roomID != this.roomID) return false;
			if (other.chosenName != this.chosenName) return false;
			if (other.group != this.group) return false;
			if (other.lastMusicTrackResource != this.lastMusicTrackResource) return false;
			if (other.lastMusicUnlockedDay != this.lastMusicUnlockedDay) return false;
			if (other.saveVersion != this.saveVersion) return false;
			if (other.lettersSent != this.lettersSent) return false;
			if (other.airplaneListHead != this.airplaneListHead) return false;
			if (other.airplaneListTail != this.airplaneListTail) return false;
			// Order matters here: flags ["a", "b"] and ["b", "a"] are unequal.
			if (!flags.SequenceEqual(other.flags)) return false;
			if (!unlockedMusicTracks.SequenceEqual(other.unlockedMusicTracks)) return false;
			if (!displayedRoomObjects.SequenceEqual(other.displayedRoomObjects)) return false;
			if (!musicTracksToSkip.SequenceEqual(other.musicTracksToSkip)) return false;

			return true;
		}

		public static bool operator ==(SaveState x, SaveState y)
		{
			// A null left side is equal only to a null right side; a non-null left side defers to
			// Equals, which returns false for a null right side.
			if (ReferenceEquals(x, null))
				return ReferenceEquals(y, null);
			return x.Equals(y);
		}

		public static bool operator !=(SaveState x, SaveState y)
		{
			// Defined as the exact negation of ==, so the two operators never disagree.
			return !(x == y);
		}
	}
}
