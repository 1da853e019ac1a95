/*
 * Runs once a letter has been sent. It raises the saved sent count, picks deer lines that announce
 * a song unlock or give a plain thank-you, names itself as the deer's event recipient, and
 * replaces itself with the deer overlay. UnlockSong unlocks and plays the next locked track.
 */
using UnityEngine;

namespace KindWords
{
	public class GameModeLetterSent : GameModeBase
	{
		public override void DoStart(DoStartCompleteDelegate onComplete){
			// Update save state
			gm.saves.IncrementLettersSent();

			// Queue deller text
			int lettersSent = gm.saves.Get().lettersSent;
			// The first letter always announces a song; later letters need a track still locked
			// and a day since the last unlock.
			if(lettersSent == 1){
				Music.Track nextSongToUnlock = gm.music.GetNextLockedTrack();
				// The variables are set before GetList so the queued lines can include the title
				// and artist.
				Stringy.SetVariable("Song", nextSongToUnlock.title);
				Stringy.SetVariable("Artist", nextSongToUnlock.artist);
				gm.deerTalk.Queue(Stringy.GetList("FirstSongUnlocked"));
			}
			else if(gm.music.HasTracksToUnlock() && gm.saves.HasItBeenADaySinceTheLastMusicUnlock()){
				Music.Track nextSongToUnlock = gm.music.GetNextLockedTrack();
				Stringy.SetVariable("Song", nextSongToUnlock.title);
				Stringy.SetVariable("Artist", nextSongToUnlock.artist);
				gm.deerTalk.Queue(Stringy.GetList("SongUnlocked"));
			}
			else{
				gm.deerTalk.Queue(Stringy.GetList("LetterSent"));
			}
			gm.deerTalk.SetEventRecipient(gameObject);
			gm.modes.ReplaceSelf<GameModeDeerOverlay>();
			base.DoStart(onComplete);
		}

		public void UnlockSong(){
			Music.Track nextSongToUnlock = gm.music.GetNextLockedTrack();
			gm.music.UnlockTrack(nextSongToUnlock);
			gm.music.Play(nextSongToUnlock);
		}
	}
}
