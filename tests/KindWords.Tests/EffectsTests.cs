/*
 * Tests for the visual, audio and capture effect scripts. Each test starts its own TestGame,
 * drives a Player with text commands (Do, Look, WaitFor, RunSeconds, RunFrames) and then reads the
 * components directly. Objects are found by exact name among all objects EngineHost reports, so
 * each lookup sees the scene that is loaded at that moment. The network tests work differently.
 * They write serverlist.json, reload the network check scene and read the outcome from the game's
 * log rather than from components.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;

namespace KindWords.Tests
{
    public class EffectsTests
    {
        /// <summary>
        /// First throws when no object has the exact name, so a renamed object fails at the lookup
        /// rather than later as a null component.
        /// </summary>
        static GameObject Obj(string name) => EngineHost.AllObjects().First(g => g.name == name);
        static T Get<T>(string name) where T : Component => Obj(name).GetComponent<T>();
        /// <summary>
        /// TryGetSettings leaves d null when the profile has no DepthOfField layer, and callers
        /// then dereference it without a check.
        /// </summary>
        static DepthOfField Dof() { Get<PostProcessVolume>("PostProcessVolume").profile.TryGetSettings(out DepthOfField d); return d; }

        [Fact]
        public void EffectScriptsChangeWhatTheyDriveInTheRoom()
        {
            using var game = new TestGame();
            var p = game.ToRoom("eve");
            var gm = GameManager.instance;

            // 16.7 ms is 1000 / 60, the label shown at the default 60 fps cap before any option
            // changes it.
            Assert.Contains("gui 16.7 ms (60 fps)", p.Look());
            // Space writes exactly one screenshot and no numbered video frames, because video
            // capture is not filming here.
            p.Do("key Space");
            Assert.Single(Directory.GetFiles(".", "*_Screenshot.png"));
            Assert.Empty(Directory.GetFiles(".", "Image_*.png"));
            // The logo typer's text component still holds its complete line after the logos have
            // been passed on the way to the room.
            Assert.Equal("Zalvetro presents... a game about writing kind letters", Get<TextTyper>("GameModeLogos.topCanvasGroup").tmp.text);

            var bg = Get<BackgroundTextureChanger>("Background");
            var pt = Get<ParticleTextureChanger>("ParticleTextures");
            // Indices are taken before the wait so the expected next texture can be computed with
            // wraparound. For example, with 3 particle textures and index 2, the next one is (2 +
            // 1) % 3 = 0.
            int bgAt = bg.currentTexture, ptAt = pt.currentTexture;
            var scroll = Get<SpriteRenderer>("EmissionScroll").material.GetTextureOffset("_MainTex");
            // Just over one 10-second step, so each changer advances exactly once.
            p.Do("wait 10.1");
            Assert.Equal(bg.textures[(bgAt + 1) % bg.textures.Count], Get<SpriteRenderer>("Background").sprite);
            Assert.Equal(pt.textures[(ptAt + 1) % pt.textures.Count], Get<ParticleSystem>("ParticleTextures").shape.texture);
            // The emission scroll moves its texture offset forward along x over time.
            Assert.True(Get<SpriteRenderer>("EmissionScroll").material.GetTextureOffset("_MainTex").x > scroll.x);

            var beat = new List<ParticleSystem.Particle>();
            // Inside fills the list with the particles currently inside the trigger. The resting
            // emission has a lifetime of 3 and a size near 1.
            Get<ParticleSystem>("BeatParticles").GetTriggerParticles(ParticleSystemTriggerEventType.Inside, beat);
            Assert.Contains(beat, q => q.startLifetime == 3f && Mathf.Abs(q.startSize - 1f) < 0.1f);
            // A beat whose lerp at full fraction rounds off beatScale still ends, and resting emission comes back.
            var sync = Get<AudioSyncScaleParticle>("BeatParticles");
            float size = beat[beat.Count - 1].startSize;
            // The empty loop raises beatScale by 0.001 from 0.1 until float rounding makes
            // Lerp(size, beatScale, 1) differ from beatScale. That yields a beat whose end value
            // never equals its target exactly.
            for (sync.beatScale = 0.1f; Mathf.Lerp(size, sync.beatScale, 1f) == sync.beatScale; sync.beatScale += 0.001f) { }
            sync.OnBeat();
            // 3.5 s outlasts the 3-second particle lifetime, so any particle still inside now was
            // emitted after the beat.
            p.Do("wait 3.5");
            Get<ParticleSystem>("BeatParticles").GetTriggerParticles(ParticleSystemTriggerEventType.Inside, beat);
            Assert.Contains(beat, q => q.startLifetime == 3f);

            var deer = gm.roomDisplay.currentRoom.deer;
            var idle = deer.GetComponent<IdleDecider>();
            // The deer's Idle_2 flag is set exactly when the IdleDecider's guess is 4, and Idle_3
            // exactly when it is 7.
            Assert.Equal(idle.guess == 4, deer.GetBool("Idle_2"));
            Assert.Equal(idle.guess == 7, deer.GetBool("Idle_3"));

            Assert.Equal(30, Obj("SFX").GetComponentsInChildren<AudioSource>().Length);
            // A default of -1 separates a missing key from a stored value; both preferences are
            // stored as 1.
            Assert.Equal(1, PlayerPrefs.GetInt("SFX", -1));
            Assert.Equal(1, PlayerPrefs.GetInt("Music", -1));

            var start = gm.cam.room.transform.position;
            // A 200-pixel horizontal drag moves the room camera more than half a unit.
            p.Do("drag 200 0");
            Assert.True(Vector3.Distance(start, gm.cam.room.transform.position) > 0.5f);

            var more = Obj("GameModeRoom.moreButton").transform;
            p.Do("click moreButton");
            // The more button grows to 1.1 while its menu is open, and it shrinks back to 1 when
            // another button is chosen.
            Assert.Equal(1.1f, more.localScale.x, 3);

            // This is the focal length at rest, before any camera blend.
            float min = Dof().focalLength.value;
            p.Do("click decorateButton");
            Assert.Equal(1f, more.localScale.x, 3);
            // During the blend to the decorate camera the focal length rises more than 1 above
            // rest, and the effect stays enabled by default.
            Assert.True(p.WaitFor(() => Dof().focalLength.value > min + 1f, 5));
            Assert.True(Dof().enabled.value);

            p.Do("click plant");
            p.Do("click detailsToggle");
            p.Do("click doneButton");
            // Closing the details panel takes Bedroom.plant out of the visible list, so the next
            // click on plant lands on plant.model and starts its click animation.
            Assert.True(p.WaitFor(() => !p.Look().Contains("Bedroom.plant"), 5));
            Assert.Equal("clicked plant.model", p.Do("click plant"));
            Assert.True(Get<Animator>("plant.model").GetBool("ClickAnimation"));

            p.Do("click moreButton");
            p.Do("click optionsButton");
            p.Do("click Background Glitter");
            // The glitter option switches the Glitter object off at once, without a restart.
            Assert.False(Obj("Glitter").activeSelf);
        }

        [Fact]
        public void LogoLineIsTypedALetterAtATimeWithoutItsPauseMarks()
        {
            using var game = new TestGame();
            var p = game.Play("tia");
            TestGame.Click(p, "playButton");
            Assert.True(p.WaitForMode<GameModeLogos>(20));
            const string full = "Zalvetro presents... a game about writing kind letters";
            var seen = new List<string>();
            // The offset 25 is the length of the "text GameModeLogos.text: " prefix. An empty
            // string stands for a frame where that line is not shown.
            string Line() => p.Look().Split('\n').FirstOrDefault(l => l.StartsWith("text GameModeLogos.text: "))?.Substring(25) ?? "";
            // Only changes of the line are recorded, and the wait ends when the title mode takes
            // over.
            Assert.True(p.WaitFor(() => { var l = Line(); if (l != (seen.LastOrDefault() ?? "")) seen.Add(l); return Player.Mode is GameModeTitle; }, 20));
            seen.RemoveAll(l => l == "");
            Assert.True(seen.Count > 40);
            // Each recorded line is paired with the one before it. Every step must add exactly one
            // character, so letters are neither skipped nor repeated.
            Assert.All(seen.Skip(1).Zip(seen), x => Assert.Equal(x.Second.Length + 1, x.First.Length));
            // xUnit's StartsWith(expected, actual) checks that the full line starts with each
            // shown text. So no pause mark is ever shown.
            Assert.All(seen, l => Assert.StartsWith(l, full));
            Assert.Contains("Zalvetro presents...", seen);
        }

        [Fact]
        public void DepthOfFieldFollowsItsSettingAndSkipsExceptedBlends()
        {
            using var game = new TestGame();
            var p = game.ToRoom("dov");
            p.Do("click moreButton");
            p.Do("click optionsButton");
            // This click turns the Depth of Field setting off.
            p.Do("click Depth of Field");
            p.Do("click GameModeOptions.backButton");
            Assert.True(p.WaitForMode<GameModeRoom>(5));
            var gm = GameManager.instance;
            var dof = Obj("Main Camera").GetComponent<DOFControl>();
            float min = dof.minFocalLength, most = 0f;
            p.Do("click decorateButton");
            Assert.True(p.WaitFor(() => Dof().focalLength.value > min + 1f, 5));
            // The focal length still animates during the blend, but with the setting off the layer
            // stays disabled.
            Assert.False(Dof().enabled.value);
            // At the end of the blend the focal length settles back to its minimum.
            Assert.True(p.WaitFor(() => Dof().focalLength.value < min + 0.01f && gm.cam.brain.ActiveBlend == null, 10));

            // Listing the decorate-to-room blend as a transition pair excepts it from the depth of
            // field animation.
            dof.transitionPairs = new[] { new DOFControl.TransitionPair { fromCam = gm.cam.decorate, toCam = gm.cam.room } };
            p.Do("click doneButton");
            Assert.NotNull(gm.cam.brain.ActiveBlend);
            // most keeps the largest focal length sampled during the blend. The wait ends only
            // after a nonzero sample and the end of the blend.
            Assert.True(p.WaitFor(() => (most = Mathf.Max(most, Dof().focalLength.value)) > 0f && gm.cam.brain.ActiveBlend == null, 5));
            // Within 0.01 of the minimum, so the excepted blend never raised the focal length.
            Assert.True(most < min + 0.01f);

            // A longer blend eases out before its end, where the layer is switched off.
            gm.cam.brain.m_DefaultBlend = new Cinemachine.CinemachineBlendDefinition(6f);
            p.Do("click decorateButton");
            Assert.True(p.WaitFor(() => Dof().focalLength.value > min + 1f, 5));
            Assert.True(p.WaitFor(() => gm.cam.brain.ActiveBlend == null, 10));
            // With a 6-second blend, the focal length has already eased back below min + 1 when
            // the blend ends.
            Assert.True(Dof().focalLength.value < min + 1f);
        }

        [Fact]
        public void TextureChangersStepEveryBufferTimeAndWrapAround()
        {
            using var game = new TestGame();
            var p = game.Play("tex", Scenes.Main);
            var bg = Get<BackgroundTextureChanger>("Background");
            var pt = Get<ParticleTextureChanger>("ParticleTextures");
            var steps = new List<(int, int)>();
            // The 5-second offset puts each sample midway between 10-second steps, so a sample
            // never lands on a step.
            p.RunSeconds(5f);
            for (int i = 0; i < 4; i++) { p.RunSeconds(10f); steps.Add((bg.currentTexture, pt.currentTexture)); }
            // The background counts 1 to 4, so it has at least 5 textures. The particle changer
            // goes 1, 2, 0, 1, so it wraps after 3 textures.
            Assert.Equal(new[] { (1, 1), (2, 2), (3, 0), (4, 1) }, steps);
            Assert.Equal(bg.textures[4], Get<SpriteRenderer>("Background").sprite);
            Assert.Equal(pt.textures[1], Get<ParticleSystem>("ParticleTextures").shape.texture);
        }

        [Fact]
        public void DragOrbitsTheRoomCameraUpToItsEdgeAndLettingGoReturnsIt()
        {
            using var game = new TestGame();
            var p = game.ToRoom("rob");
            var cam = GameManager.instance.cam.room.transform;
            var start = cam.position;
            p.Do("drag 200 0");
            // Vector3.Angle measures the turn about the world origin, which is the orbit point at
            // this stage.
            float small = Vector3.Angle(start, cam.position);
            p.Do("drag 2000 0");
            float far = Vector3.Angle(start, cam.position);
            Assert.InRange(small, 5f, 20f);
            // A ten-times-longer drag turns further, but the angle is clamped at 33 degrees.
            Assert.InRange(far, small + 5f, 33f);
            p.Do("wait 3");
            // Three seconds after letting go, the camera is back within 0.01 of where it started.
            Assert.True(Vector3.Distance(start, cam.position) < 0.01f);

            // Away from the world origin the orbit point is still what the camera turns around and comes back from.
            var orbit = Get<RotateCamera>("RotateCamera").CameraOrbit;
            // Moving the orbit point off the origin checks that angles are measured about it and
            // that the return still reaches the original position.
            orbit.position = new Vector3(0f, 0f, 3f);
            p.Do("drag 2000 0");
            Assert.InRange(Vector3.Angle(start - orbit.position, cam.position - orbit.position), 25f, 33f);
            p.Do("wait 3");
            Assert.True(Vector3.Distance(start, cam.position) < 0.01f);
        }

        [Fact]
        public void SaveVideoWritesANumberedFrameEachFrameOnlyWhileFilming()
        {
            using var game = new TestGame();
            var p = game.Play("vid", Scenes.Main);
            var video = Get<SaveVideo>("SaveVideo");
            // isFilming is set directly, so exactly the three frames run while it is true produce
            // files.
            video.isFilming = true;
            p.RunFrames(3);
            video.isFilming = false;
            p.RunFrames(3);
            // Frames are numbered from 0 with no padding. The three frames run after filming stops
            // add no files.
            Assert.Equal(new[] { "Image_0.png", "Image_1.png", "Image_2.png" }, Directory.GetFiles(".", "Image_*.png").Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void FpsLabelFollowsTheFrameRateCap()
        {
            using var game = new TestGame();
            var p = game.ToTitle("fps");
            Assert.Contains("gui 16.7 ms (60 fps)", p.Look());
            p.Do("click optionsButton");
            p.Do("click Limit to 30 fps");
            // Within half a second the 60 fps label is gone, because the label changes along with
            // the cap.
            p.Do("wait 0.5");
            Assert.DoesNotContain("gui 16.7 ms", p.Look());
            p.Do("wait 3");
            // 33.3 ms is 1000 / 30.
            Assert.Contains("gui 33.3 ms (30 fps)", p.Look());
        }

        [Fact]
        public void GlitterAndSoundPreferencesAreAppliedAtTheNextStart()
        {
            using var game = new TestGame();
            var p = game.ToTitle("gil");
            Assert.True(Obj("Glitter").activeSelf);
            Assert.True(Get<SFX>("SFX").sfxOn);
            p.Do("click optionsButton");
            p.Do("click Background Glitter");
            p.Do("click backButton");
            // Saving the preferences before the second Play makes them visible to the fresh start.
            PlayerPrefs.Save();

            game.Play("gil", Scenes.Main);
            // The glitter choice holds after the restart, and sound stays on because only glitter
            // was changed.
            Assert.False(Obj("Glitter").activeSelf);
            Assert.True(Get<SFX>("SFX").sfxOn);
        }

        // ---- J25: the network check scene ----

        static void Check(TestGame game, Player p, params string[] urls)
        {
            // Builds {"urls": [...]} by quoting each URL as it stands, with no escaping.
            File.WriteAllText("serverlist.json", "{\"urls\": [" + string.Join(",", urls.Select(u => "\"" + u + "\"")) + "]}");
            // Waits for the current scene's own status line, so its check has finished before the
            // log is cleared.
            Assert.True(p.WaitFor(() => game.Logged("Network Status : "), 20));
            // The log is locked while it is cleared, because the game appends to it as messages
            // are logged.
            lock (game.Log) game.Log.Clear();
            // Reloading the scene makes it read the file written above.
            SceneManager.LoadScene(Scenes.NetworkTest);
            Assert.True(p.WaitFor(() => game.Logged("Network Status : "), 20));
        }

        [Fact]
        public void NetworkCheckLogsStatusChosenServerAndEachServer()
        {
            using var game = new TestGame();
            var p = game.Play("net", Scenes.NetworkTest);
            string url = "http://127.0.0.1:" + game.Port + "/";
            Assert.True(p.WaitFor(() => game.Logged("Network Status : "), 20));
            // The default server list holds one server, the test game's own server, and it answers
            // UP.
            Assert.True(game.Logged("Network Status : [Network Status] Status UP. Server count: 1"));
            Assert.True(game.Logged("Server selected: [Server] UP - " + url + " - Latest client version: 2022.07.07"));
            Assert.Contains("[Server] UP - " + url + " - Latest client version: 2022.07.07", game.Log);
            // This marks that the server list came from serverlist.json.
            Assert.True(game.Logged("[Using serverlist from file]"));
        }

        [Fact]
        public void ServersAreCheckedInOrderAndTheFirstToAnswerIsChosen()
        {
            using var game = new TestGame();
            var p = game.Play("ord", Scenes.NetworkTest);
            string dead = "http://127.0.0.1:" + TestGame.ClosedPort() + "/", live = "http://127.0.0.1:" + game.Port + "/";
            // The order is a closed port first, then the live server, then a second path on the
            // live server.
            Check(game, p, dead, live, live + "second/");
            // Checking the closed port logs a connection error, and checking moves on to the next
            // server.
            Assert.True(game.Logged("[Error checking server] Cannot connect to destination host"));
            Assert.True(game.Logged("Status UP. Server count: 3"));
            // The first server to answer is the one selected.
            Assert.True(game.Logged("Server selected: [Server] UP - " + live + " -"));
            // The failed server and the one after the selected server both stay UNINITIALIZED.
            Assert.Contains("[Server] UNINITIALIZED - " + dead + " - Latest client version: ", game.Log);
            Assert.Contains("[Server] UNINITIALIZED - " + live + "second/ - Latest client version: ", game.Log);
        }

        [Fact]
        public void NoServerAnsweringEndsInNetworkErrorOrError()
        {
            using var game = new TestGame();
            var p = game.Play("err", Scenes.NetworkTest);
            Check(game, p, "http://127.0.0.1:" + TestGame.ClosedPort() + "/");
            // When a well-formed address fails to connect, the status is NETWORK_ERROR, no server
            // is selected and no user message is logged.
            Assert.True(game.Logged("Network Status : [Network Status] Status NETWORK_ERROR. Server count: 1"));
            Assert.False(game.Logged("Server selected"));
            Assert.False(game.Logged("Unable to connect to network"));

            Check(game, p, "not an address");
            // When a string is not an address at all, the status is ERROR and "Unable to connect
            // to network" is logged.
            Assert.True(game.Logged("Network Status : [Network Status] Status ERROR. Server count: 1"));
            Assert.True(game.Logged("Unable to connect to network"));
            Assert.Contains("[Server] UNINITIALIZED - not an address - Latest client version: ", game.Log);
        }
    }
}
