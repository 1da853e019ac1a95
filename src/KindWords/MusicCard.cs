/*
 * One track card on the music screen. It shows the track's title, artist, website text and
 * license, opens the website or license URL in the browser, and writes the playlist toggle to the
 * saves keyed by the track's resource.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace KindWords
{
    public class MusicCard : MonoBehaviour
    {
        public TMP_Text title;
        public TMP_Text artist;
        public TMP_Text website;
        public TMP_Text license;

        public Music.Track track;

        public Button websiteButton;
        public Button licenseButton;

        public Toggle includeInPlaylistToggle;

        /// <summary>
        /// Meant to be called once per card: it adds the button listeners without removing any.
        /// </summary>
        public void Set( Music.Track track )
        {
            websiteButton.onClick.AddListener( OnWebsite );
            licenseButton.onClick.AddListener( OnLicense );

            this.track = track;

            title.text = track.title;
            artist.text = track.artist;
            website.text = track.urlDescription;
            license.text = track.licenseURL;

            // Setting the toggle without notify keeps it from calling OnIncludeInPlaylistToggle
            // and writing a save while the card is filled in.
            includeInPlaylistToggle.SetIsOnWithoutNotify( !track.skip );
        }

        public void OnIncludeInPlaylistToggle( bool newValue )
        {
            // skip is the inverse of the toggle. Ticking the box sets skip to false and saves
            // inclusion as true.
            this.track.skip = !newValue;
            GameManager.instance.saves.SetMusicTrackInclusion( !this.track.skip, this.track.resource );
        }

        private void OnWebsite()
        {
            Application.OpenURL( track.url );
        }

        private void OnLicense()
        {
            Application.OpenURL( track.licenseURL );
        }
    }
}
