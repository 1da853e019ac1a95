/*
 * Settings screen for music and sound. It shows a card pile of unlocked tracks, where stepping
 * through the pile plays the track on the shown card, plus music and effects volume sliders and a
 * mute toggle. GainFocus builds the pile and copies the current audio settings into the controls;
 * DoExit writes saves and settings and clears the pile and button listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{
	public class GameModeMusicControls : GameModeBase
	{
		/// <summary>
		/// Kept in the same order as the pile's cards, so pile.CurrentIndex() picks the matching
		/// track from this list.
		/// </summary>
		public List<MusicCard> cards = new List<MusicCard>();
		public Button doneButton;
		public Button play;
		public Button next;
		public Button previous;
		public Button muteButton;
		public Button unmuteButton;
		public MusicCard cardPrefab;
		public Slider musicVolumeSlider;
		public Slider sfxVolumeSlider;
		public ContentPile pile;

		public override void GainFocus ()
		{
			doneButton.onClick.AddListener(()=>{gm.modes.Pop();});
			next.onClick.AddListener(OnNext);
			previous.onClick.AddListener(OnPrevious);
			play.onClick.AddListener(OnPlay);
			gm.cam.SwitchCam(gm.roomDisplay.currentRoom.musicCamera);
			PopulateCards();
			muteButton.gameObject.SetActive(!gm.settings.audio.musicMute);
			unmuteButton.gameObject.SetActive(gm.settings.audio.musicMute);
			musicVolumeSlider.value = gm.settings.audio.musicVolume;
			sfxVolumeSlider.value = gm.settings.audio.sfxVolume;
			base.GainFocus ();
		}

		void PopulateCards(){
			cardPrefab.gameObject.SetActive(true);
			Music.Track current = gm.modules.Get<Music>().GetCurrent();
			List<GameObject> cardObjs = new List<GameObject>();
			// Stays 0 if the current track is not among the unlocked ones, so the pile then opens
			// on the first card.
			int currentIndex = 0;
			int index = 0;
			cards.Clear();
			foreach(Music.Track track in gm.modules.Get<Music>().GetUnlockedTracks()){
				MusicCard card = Instantiate(cardPrefab);
				card.Set(track);
				cards.Add(card);
				cardObjs.Add(card.gameObject);
				if(current == track){
					currentIndex = index;
				}
				index++;
			}
			cardPrefab.gameObject.SetActive(false);
			pile.Populate(cardObjs);
			pile.SetIndex(currentIndex);
		}

		public void OnNext(){
			pile.OnNext();
			// The index is read after OnNext, so the track that plays is the one on the card just
			// moved to.
			gm.modules.Get<Music>().Play(cards[pile.CurrentIndex()].track);
		}
		public void OnPrevious(){
			pile.OnPrevious();
			gm.modules.Get<Music>().Play(cards[pile.CurrentIndex()].track);
		}
		void OnPlay(){
		}

		// Just forwarding these so the UI object stuff works
		public void SetMusicVolume(float volume){
			gm.music.SetVolume(musicVolumeSlider.value);
		}
		public void SetSFXVolume(float volume){
			// Only the in-memory setting changes here; settings.Save in DoExit stores it.
			gm.settings.audio.sfxVolume = volume;
		}
		public void ToggleMute(bool muted){
			muteButton.gameObject.SetActive(!muted);
			unmuteButton.gameObject.SetActive(muted);
			gm.music.SetMute(muted);
		}

		public override void DoExit (ExitCompleteDelegate onExitComplete)
		{
			gm.saves.WriteToDisk();
			gm.settings.Save();
			pile.Clear();
			doneButton.onClick.RemoveAllListeners();
			next.onClick.RemoveAllListeners();
			previous.onClick.RemoveAllListeners();
			play.onClick.RemoveAllListeners();
			base.DoExit (onExitComplete);
		}
	}
}
