// Stand-in for the engine's audio: sources keep their clip and play it out in game time; nothing sounds.
using System;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}

namespace UnityEngine
{
    public enum FFTWindow { Hamming }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend;
        public bool loop;
        float time;
        bool playing;
        float oneShotLeft;

        public bool isPlaying => playing || oneShotLeft > 0f;

        public void Play() { time = 0f; playing = clip != null; }
        public void Stop() { playing = false; time = 0f; oneShotLeft = 0f; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) oneShotLeft = Math.Max(oneShotLeft, clip.length / Math.Max(Math.Abs(pitch), 1e-6f));
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (oneShotLeft > 0f) oneShotLeft -= dt;
            if (!playing) return;
            if (clip == null) { playing = false; return; }
            time += dt * Math.Abs(pitch);
            if (time < clip.length) return;
            if (loop && clip.length > 0f) time %= clip.length;
            else { playing = false; time = 0f; }
        }
    }

    public class AudioListener : Behaviour
    {
        /// <summary>
        /// Fills the buffer with zeros, unlike Unity, which writes the live output spectrum into
        /// it.
        /// </summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples);
    }
}
