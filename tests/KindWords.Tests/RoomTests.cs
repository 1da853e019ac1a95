/*
 * Checks the music screen and playlist, room decorating, and the options screen, each followed by
 * a restart to see which choices persist. Restart writes PlayerPrefs, points the persistent data
 * path at the game's folder, makes PlayerPrefs read back from disk, and starts the same player
 * again. Gm reads Player.Game on each use, because a restart or reset replaces the manager.
 * Objects taken from the old one, such as the post-process profile, are looked up again
 * afterwards. Tests set the audio source to loop where a track must not end while the screen is in
 * use.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace KindWords.Tests
{
    // J12 music, J13 decorate, J14 options, and the rules they rest on.
    public class RoomTests
    {
        /// <summary>
        /// Read on every use, so after a restart it points at the new manager.
        /// </summary>
        static GameManager Gm => Player.Game;

        // Ends the session as the start does at exit (preferences to disk), drops the preferences held in memory so they are
        // read back from the file as a new process would, and starts the player again in the same folder.
        static Player Restart(TestGame game, string name, Action atMain = null)
        {
            PlayerPrefs.Save();
            EngineHost.persistentDataPath = game.root;
            PlayerPrefs.HasKey("");
            // The atMain hook runs during the start, in time to set looping before the first track
            // can end.
            return game.ToRoom(name, null, atMain);
        }

        static void See(Player p, params string[] parts)
        {
            string look = p.Look();
            // A failure names the missing part and prints the whole screen dump.
            foreach (var part in parts) Assert.True(look.Contains(part), "missing '" + part + "' in:\n" + look);
        }

        /// <summary>
        /// First throws when no object has the name, which fails the test.
        /// </summary>
        static GameObject Find(string name) => EngineHost.AllObjects().First(g => g.name == name);

        [Fact]
        public void J12_MusicScreenPlaysCardsKeepsChoicesAndMovesOnWhenATrackEnds()
        {
            using var game = new TestGame();
            var p = game.ToRoom("ann");
            var music = Gm.music;
            Assert.Equal("Ponderer", music.GetCurrent().title);
            music.musicAudioSource.loop = true; // the placeholder tracks are short: the playing one holds while the screen is used
            // Two unlocks give three tracks to step through; the steps below show them as
            // Ponderer, Pushing Up, Mid-century.
            music.UnlockTrack(music.GetNextLockedTrack());
            music.UnlockTrack(music.GetNextLockedTrack());

            // Do returns a short report of the action, checked here once.
            Assert.Equal("clicked Stereo", p.Do("click Stereo"));
            Assert.True(p.WaitForMode<GameModeMusicControls>(5));
            See(p, "MusicCard.title: Ponderer", "MusicCard.license: https://zalvetro.com/music-license", "muteButton");
            p.Do("click websiteButton");
            // Opening a link is checked through the log entry it writes.
            Assert.True(game.Logged("OpenURL: https://zalvetro.com"));
            p.Do("click next");
            Assert.Equal("Pushing Up", music.GetCurrent().title);
            See(p, "MusicCard.title: Pushing Up");
            // Takes the track on screen out of the playlist; the rest of the test relies on this.
            p.Do("click includeInPlaylistToggle");
            p.Do("wait 1");
            p.Do("click previous");
            Assert.Equal("Ponderer", music.GetCurrent().title);
            p.Do("slide musicVolumeSlider 0.4");
            p.Do("slide sfxVolumeSlider 0.3");
            // Compared to three decimal places, since the slider gives a float.
            Assert.Equal(0.4f, music.musicAudioSource.volume, 3);
            p.Do("click muteButton");
            // Mute sets the volume to zero but keeps the slider's value, which unmute restores at
            // the end.
            Assert.Equal(0f, music.musicAudioSource.volume);
            See(p, "unmuteButton");
            p.Do("click doneButton");
            Assert.True(p.WaitForMode<GameModeRoom>(5));

            // Ponderer ends: the excluded Pushing Up is passed over.
            music.musicAudioSource.loop = false;
            Assert.True(p.WaitFor(() => music.GetCurrent().title != "Ponderer", 10));
            // Next after Ponderer is the excluded Pushing Up, so Mid-century plays.
            Assert.Equal("Mid-century", music.GetCurrent().title);
            Assert.True(music.musicAudioSource.isPlaying);

            // The save holds Ponderer as the last track: the start plays the next one that isn't excluded.
            p = Restart(game, "ann", () => Gm.music.musicAudioSource.loop = true);
            Assert.Equal("Mid-century", Gm.music.GetCurrent().title);
            p.Do("click musicButton");
            Assert.True(p.WaitForMode<GameModeMusicControls>(5));
            // Mute and both slider values survive the restart.
            See(p, "unmuteButton", "musicVolumeSlider = 0.4", "sfxVolumeSlider = 0.3");
            Assert.Equal(0f, Gm.music.musicAudioSource.volume);
            See(p, "MusicCard.title: Mid-century");
            p.Do("click previous");
            // The exclusion survives as well, shown by the toggle being off.
            See(p, "MusicCard.title: Pushing Up", "includeInPlaylistToggle [off]");
            p.Do("click unmuteButton");
            Assert.Equal(0.4f, Gm.music.musicAudioSource.volume, 3);
        }

        [Fact]
        public void PlaylistRepeatsTheOnlyPlayableTrackAndStopsWhenEveryTrackIsExcluded()
        {
            using var game = new TestGame();
            var p = game.ToRoom("ann");
            var music = Gm.music;
            // Waits for the first play of the track to end, then one frame in which the only
            // playable track is expected to start again.
            Assert.True(p.WaitFor(() => !music.musicAudioSource.isPlaying, 10));
            p.Frame();
            Assert.Equal("Ponderer", music.GetCurrent().title);
            Assert.True(music.musicAudioSource.isPlaying);

            p.Do("click Stereo");
            // Excluding the only track leaves nothing to play.
            p.Do("click includeInPlaylistToggle");
            p.Do("click doneButton");
            Assert.False(music.HasAnyTracksToPlay());
            Assert.True(p.WaitFor(() => !music.musicAudioSource.isPlaying, 10));
            // Thirty frames check that playback doesn't come back on its own.
            p.RunFrames(30);
            Assert.False(music.musicAudioSource.isPlaying);

            // At the next start the excluded track stays silent, also when the last track saved is no longer listed.
            Restart(game, "ann").RunFrames(30);
            Assert.False(Gm.music.musicAudioSource.isPlaying);
            // The last track is set to one that isn't listed and written to disk so the next start
            // reads it.
            Gm.saves.SetLastTrack("Music/Gone");
            Gm.saves.WriteToDisk();
            Restart(game, "ann").RunFrames(30);
            Assert.False(Gm.music.musicAudioSource.isPlaying);
            // The unknown last track must not end in a null dereference during the start.
            Assert.False(game.Logged("NullReferenceException"));
        }

        [Fact]
        public void J13_DecorateShowsMyStickersTogglesObjectsSwitchesRoomsAndKeepsThem()
        {
            using var game = new TestGame();
            var p = game.ToRoom("bea");
            p.Do("click decorateButton");
            Assert.True(p.WaitForMode<GameModeRoomDecorate>(5));
            var seen = Player.Visible().Where(s => s.kind == "button").Select(s => s.label).ToList();
            // Sticker labels carry the sheet index before the slash, and only owned bedroom
            // stickers appear.
            Assert.Equal(new[] { "0/Bedroom.plant", "0/Bedroom.lamp" }, seen.Where(l => l.Contains("/Bedroom.")));

            p.Do("click plant");
            // The toggle starts off because the plant isn't shown in the room.
            See(p, "detailsObjectName: Potted Plant", "detailsBlurb: It grows a little with every kind word.", "detailsToggle [off]");
            var plant = Gm.roomDisplay.currentRoom.GetObject("plant");
            // One frame lets the camera brain switch to the object's virtual camera.
            p.RunFrames(1);
            Assert.Same(plant.cam, Gm.cam.brain.ActiveVirtualCamera);   // the model is hidden, its camera is live
            Assert.DoesNotContain(Player.Clickables(), g => g.name == "plant.model");
            // Toggling on adds the model to what can be clicked, and toggling off removes it
            // again.
            p.Do("click detailsToggle");
            Assert.Contains(Player.Clickables(), g => g.name == "plant.model");
            p.Do("click detailsToggle");
            Assert.DoesNotContain(Player.Clickables(), g => g.name == "plant.model");
            p.RunFrames(1);
            Assert.Same(plant.cam, Gm.cam.brain.ActiveVirtualCamera);
            // A third toggle leaves the plant shown, which the restart below checks.
            p.Do("click detailsToggle");

            p.Do("click next");
            Assert.Equal("garden", Gm.roomDisplay.currentRoom.id);
            // The next room is the garden, with its stickers on sheet 1. The details panel of the
            // bedroom object is gone.
            See(p, "1/Garden.flowers", "1/Garden.birdhouse");
            Assert.DoesNotContain("detailsToggle", p.Look());
            p.Do("click doneButton");
            Assert.True(p.WaitForMode<GameModeRoom>(5));

            p = Restart(game, "bea");
            // The chosen room and the shown plant both come back after the restart.
            Assert.Equal("garden", Gm.roomDisplay.currentRoom.id);
            p.Do("click decorateButton");
            p.Do("click previous");
            Assert.Equal("default", Gm.roomDisplay.currentRoom.id);
            Assert.Contains(Player.Clickables(), g => g.name == "plant.model");
            p.Do("click plant");
            See(p, "detailsToggle [on]");
            p.Do("click detailsToggle");
            Assert.False(Gm.roomDisplay.currentRoom.GetObject("plant").IsShowing());
            // Hiding it again removes the plant from the saved list.
            Assert.DoesNotContain("plant", Gm.saves.Get().displayedRoomObjects);
        }

        [Fact]
        public void CheatShowsEveryStickerButTheRoomShowsOnlyObjectsIOwn()
        {
            using var game = new TestGame();
            var p = game.ToRoom("cal");
            // The cheat is set after the player is in the room, before decorating opens.
            Gm.settings.cheats.allStickers = true;
            p.Do("click decorateButton");
            var labels = Player.Visible().Where(s => s.kind == "button").Select(s => s.label).ToList();
            // With the cheat the bedroom sheet offers six stickers, and still none from the
            // garden.
            Assert.Equal(6, labels.Count(l => l.StartsWith("0/Bedroom.")));
            Assert.DoesNotContain(labels, l => l.Contains("/Garden."));
            p.Do("click rug");
            See(p, "detailsObjectName: Cozy Rug");
            p.Do("click detailsToggle");
            Assert.Contains(Player.Clickables(), g => g.name == "rug.model");
            p.Do("click doneButton");

            // The rug is saved as shown, but a start shows only the stickers the server says I own.
            Restart(game, "cal");
            // The shown rug is saved as displayed, yet after a start the room shows no model for
            // it.
            Assert.Contains("rug", Gm.saves.Get().displayedRoomObjects);
            Assert.DoesNotContain(Player.Clickables(), g => g.name == "rug.model");
        }

        [Fact]
        public void SignatureIsOfferedOnlyWhenSignedInAndAFailedUpdateShowsTheError()
        {
            using var game = new TestGame();
            // At the title the player isn't signed in, so the options show no Signature field.
            var p = game.ToTitle("eve");
            p.Do("click optionsButton");
            Assert.True(p.WaitForMode<GameModeOptions>(5));
            See(p, "\"Bloom\" [on]");
            Assert.DoesNotContain("Signature", p.Look());
            p.Do("click backButton");

            p = game.ToRoom("eve");
            p.Do("click moreButton");
            p.Do("click optionsButton");
            // The server is stopped before the edit, so the update fails.
            game.server.Stop();
            p.Do("click Signature");
            // Backspace removes the one-letter signature and "k" replaces it.
            p.Do("key Backspace");
            p.Do("type k");
            Assert.True(p.WaitToSee("something went wrong trying to update your signature", 15));
            // After the failure the stored signature is still the old one.
            Assert.Equal("e", Gm.mailman.userStatus.signature);
        }

        [Fact]
        public void J14_OptionsBuildWidgetsApplyGraphicsSendSignatureKeepSettingsAndReset()
        {
            using var game = new TestGame();
            var p = game.ToRoom("dan");
            p.Do("click moreButton");
            p.Do("click optionsButton");
            Assert.True(p.WaitForMode<GameModeOptions>(5));
            // The widgets come from the settings, with their defaults and the signature from the
            // server.
            See(p, "label: Graphics", "\"Bloom\" [on]", "\"Limit to 30 fps\" [off]", "label: Player", "\"Signature\": \"d\"");

            // The bloom flag is read from the post-process profile to check that the option is
            // applied.
            var profile = Find("PostProcessVolume").GetComponent<PostProcessVolume>().profile;
            profile.TryGetSettings(out Bloom bloom);
            p.Do("click Bloom");
            Assert.False(bloom.enabled.value);
            p.Do("click Background Glitter");
            Assert.False(Find("Glitter").activeSelf);
            p.Do("click Limit to 30 fps");
            p.Do("wait 2");
            // Thirty frames a second is 1000 / 30 = 33.3 ms per frame, which the frame readout
            // shows after the wait.
            See(p, "gui 33.3 ms (30 fps)");

            p.Do("click Signature");
            p.Do("key Backspace");
            p.Do("type zq");
            // Typing "zq" leaves "z", so the field keeps one character.
            See(p, "\"Signature\": \"z\"");
            Assert.True(p.WaitFor(() => game.Logged("Signature updated!"), 10));
            p.Do("click backButton");
            Assert.True(p.WaitForMode<GameModeRoom>(5));

            p = Restart(game, "dan");
            // After the restart the signature comes from the server, and bloom stays off from the
            // saved settings.
            Assert.Equal("z", Gm.mailman.userStatus.signature);
            profile = Find("PostProcessVolume").GetComponent<PostProcessVolume>().profile;
            profile.TryGetSettings(out bloom);
            Assert.False(bloom.enabled.value);
            p.Do("click moreButton");
            p.Do("click optionsButton");
            See(p, "(30 fps)", "\"Bloom\" [off]", "\"Limit to 30 fps\" [on]", "\"Background Glitter\" [off]", "\"Signature\": \"z\"");

            // The old manager is kept to detect the new one that the reset starts.
            var oldGm = Gm;
            p.Do("click resetButton");
            See(p, "COMPLETELY WIPE");
            p.Do("click affirmativeButton");
            See(p, "To be super clear");
            // Reset asks twice before it wipes anything.
            p.Do("click affirmativeButton");
            // Waits until a new manager exists and has entered a mode.
            Assert.True(p.WaitFor(() => Gm != null && Gm != oldGm && Player.Mode != null, 10));
            Assert.False(Gm.saves.HasSave());
            Assert.False(PlayerPrefs.HasKey("graphics|bloom"));
            // With the saved setting gone, bloom is back at its default of on.
            Assert.True(Gm.settings.graphics.bloom);
        }
    }
}
