/*
 * Plays background music through one AudioSource from a track list read out of a JSON text asset.
 * Awake parses the list. Start applies the save's unlocked and skipped tracks and resumes after
 * the last track played. Update moves to the next playable track whenever the source stops or
 * playNextTrack is set. A track is playable when it is neither locked nor skipped, and Play
 * records each started track's resource in the save and applies the mute and volume settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KindWords
{
    [Serializable]
    public class Music : ModuleBase
    {
        [Serializable]
        public class TrackListings
        {
            public List<Track> tracks = new List<Track>();
        }

        [Serializable]
        public class Track
        {
            public string resource = "Music/something";
            public string title = "Title";
            public string artist = "Creator";
            public string url = "zalvetro.com";
            public string urlDescription = "Zalvetro's Website";
            public string licenseURL = "";
            public bool locked = true;
            public bool skip = false;

            public override string ToString()
            {
                return this.title + " by " + this.artist + "[" + this.resource + "] locked: " + this.locked.ToString() + " skip: " + this.skip.ToString();
            }
            public override bool Equals(object obj)
            {
                // Equality uses only the resource path, which matches GetHashCode.
                return this.resource == (obj as Music.Track).resource;
            }

            public override int GetHashCode()
            {
                return this.resource.GetHashCode();
            }
        }

        /// <summary>
        /// List order sets the play order and which track GetNextLockedTrack returns.
        /// </summary>
        List<Track> tracks;

        public TextAsset trackJSON;
        public AudioSource musicAudioSource;

        Track currentTrack;
        /// <summary>
        /// Setting this makes Update skip to the next playable track on its next run; Update clears
        /// it again.
        /// </summary>
        public bool playNextTrack = false;

        public override void Awake()
        {
            // Parsed here so the list exists before Start reads it.
            this.tracks = JsonUtility.FromJson<TrackListings>(this.trackJSON.text).tracks;
            base.Awake();
        }

        public void Play(Track track)
        {
            this.currentTrack = track;
            this.gm.saves.SetLastTrack(track.resource);
            this.musicAudioSource.clip = Resources.Load<AudioClip>(track.resource);
            this.musicAudioSource.Play();
            // Muting works through volume, so a muted track keeps playing silently.
            this.musicAudioSource.volume = this.gm.settings.audio.musicMute ? 0f : this.gm.settings.audio.musicVolume;
        }

        public void Stop()
        {
            this.musicAudioSource.Stop();
        }

        public override void Start()
        {
            // tracks[0] is the fallback even when it is locked or skipped, and it plays only if
            // some track is playable. An empty list throws here.
            Track first = this.tracks[0];
            if (this.gm.saves.HasSave())
            {
                foreach (Track t in this.tracks)
                {
                    // Only tracks locked in the JSON consult the save's unlock list, while skip is
                    // always taken from the save.
                    if (t.locked)
                    {
                        t.locked = !this.gm.saves.Get().unlockedMusicTracks.Contains(t.resource);
                    }
                    t.skip = this.gm.saves.Get().musicTracksToSkip.Contains(t.resource);
                }
                string lastResource = this.gm.saves.Get().lastMusicTrackResource;
                if (!string.IsNullOrEmpty(lastResource))
                {
                    // GetTrack returns null for a resource no longer in the list, and GetNextTrack
                    // then starts from the first playable track.
                    Track last = this.GetTrack(lastResource);
                    first = this.GetNextTrack(last);
                }
            }

            if (this.HasAnyTracksToPlay())
            {
                this.Play(first);
            }
            base.Start();
        }

        public void UnlockTrack(Track trackToUnlock)
        {
            for (int x = 0; x < this.tracks.Count; x++)
            {
                // Here == is reference equality because Track defines no operator, so only an
                // instance taken from this list matches.
                if (this.tracks[x] == trackToUnlock)
                {
                    this.tracks[x].locked = false;
                    this.gm.saves.UnlockTrack(this.tracks[x].resource);
                    break;
                }
            }
        }

        public Track GetCurrent()
        {
            return this.currentTrack;
        }

        Track GetTrack(string resource)
        {
            for (int x = 0; x < this.tracks.Count; x++)
            {
                if (resource == this.tracks[x].resource)
                {
                    return this.tracks[x];
                }
            }
            Debug.LogError("Could not find track based on resource: " + resource);
            return null;
        }

        public bool HasAnyTracksToPlay()
        {
            foreach (Track t in this.tracks)
            {
                if (!t.locked && !t.skip)
                {
                    return true;
                }
            }
            return false;
        }

        Track GetNextTrack(Track startTrack)
        {
            Track nextTrack = this.tracks[0];
            // Example: A playable, B is startTrack, C locked. Pass one sets passedStartTrack at B
            // and skips C, and pass two picks A. If startTrack is not in the list,
            // passedStartTrack never turns true and both passes find nothing.
            bool passedStartTrack = startTrack == null;
            bool foundATrack = false;
            for (int n = 0; n < 2; n++) // we need to search in the 2nd loop for a track before the startTrack.
            {
                foreach (Track t in this.tracks)
                {
                    if (passedStartTrack && !t.locked && !t.skip)
                    {
                        nextTrack = t;
                        foundATrack = true;
                        break;
                    }
                    else if (startTrack == t)
                    {
                        passedStartTrack = true;
                    }
                }
                if (foundATrack)
                {
                    break;
                }
            }
            // When nothing else is playable, startTrack repeats if it is itself playable; a null
            // startTrack leaves tracks[0].
            if (!foundATrack && startTrack != null)
            {
                if (!startTrack.skip && !startTrack.locked)
                {
                    nextTrack = startTrack;
                }
            }
            return nextTrack;
        }

        public bool HasTracksToUnlock()
        {
            // True while at least one track is still locked.
            return this.GetUnlockedTracks().Count < this.tracks.Count;
        }

        public Track GetNextLockedTrack()
        {
            // With nothing locked this returns tracks[0], so only HasTracksToUnlock tells whether
            // any locked tracks remain.
            Track nextLocked = this.tracks[0];
            foreach (Track t in this.tracks)
            {
                if (t.locked)
                {
                    nextLocked = t;
                    break;
                }
            }
            return nextLocked;
        }

        public List<Track> GetUnlockedTracks()
        {
            List<Track> unlocked = new List<Track>();
            foreach (Track t in this.tracks)
            {
                if (!t.locked)
                {
                    unlocked.Add(t);
                }
            }
            return unlocked;
        }

        public void SetVolume(float newVolume)
        {
            // The volume is stored even while muted, so unmuting restores it.
            this.gm.settings.audio.musicVolume = newVolume;
            this.musicAudioSource.volume = this.gm.settings.audio.musicMute ? 0f : newVolume;
        }

        public void SetMute(bool muted)
        {
            this.gm.settings.audio.musicMute = muted;
            this.musicAudioSource.volume = this.gm.settings.audio.musicMute ? 0f : this.gm.settings.audio.musicVolume;
        }

        public override void Update()
        {
            // isPlaying is false once a clip ends and also after Stop, so either case moves on to
            // the next track.
            if (!this.musicAudioSource.isPlaying || this.playNextTrack)
            {
                this.playNextTrack = false;
                // With nothing playable the flag is still cleared, and the check repeats every
                // frame.
                if (this.HasAnyTracksToPlay())
                {
                    this.Play(this.GetNextTrack(this.currentTrack));
                }
            }
        }
    }
}
