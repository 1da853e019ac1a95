/*
 * Plays named sound effects from a pool of 30 AudioSources, created from sourcePrefab as children
 * of this object. Play looks an effect up by name, takes the first idle source after resetting it
 * to default settings, and gives it a random clip and a pitch offset. The sfx and music toggles
 * are stored in PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SFX : MonoBehaviour
{
  public AudioMixer mixer;
  public AudioSource sourcePrefab;

  private int audioPoolMax = 30;
  private AudioSource[] sourcePool;
  private Dictionary<string, Effect> index = new Dictionary<string, Effect>();

  public bool sfxOn = true;
  public bool musicOn = true;

  [System.Serializable]
  public class Effect
  {
    public string name;
    public float pitchVariation;
    public AudioClip[] clips;
  }

  public Effect[] effects;

  public void Awake()
  {
    sourcePool = new AudioSource[audioPoolMax];
    for (int i = 0; i < audioPoolMax; i++)
    {
      sourcePool[i] = Instantiate(sourcePrefab);
      sourcePool[i].transform.parent = gameObject.transform;
    }

    foreach (Effect e in effects)
    {
      // Add throws when two effects share a name.
      index.Add(e.name, e);
    }
  }

  void Start()
  {
    // A missing key reads as 1, so on first launch both sfx and music start on.
    sfxOn = PlayerPrefs.GetInt("SFX", 1) > 0 ? true : false;
    SetSFX(sfxOn);

    musicOn = PlayerPrefs.GetInt("Music", 1) > 0 ? true : false;
    SetMusic(musicOn);
  }

  public void SetSFX(bool on)
  {
    sfxOn = on;
    PlayerPrefs.SetInt("SFX", sfxOn ? 1 : 0);
  }

  public void SetMusic(bool on)
  {
    musicOn = on;
    PlayerPrefs.SetInt("Music", musicOn ? 1 : 0);
  }

  public void Play(string name)
  {
    // An unknown name throws a KeyNotFoundException.
    Effect e = index[name];
    AudioSource src = GetNextAudioSource();

    // Pitch starts at 1 from GetNextAudioSource, so a pitchVariation of 0.1 gives a pitch between
    // 0.9 and 1.1.
    src.pitch += Random.Range(-e.pitchVariation, e.pitchVariation);
    src.clip = e.clips[Random.Range(0, e.clips.Length)];

    src.Play();
  }

  public void Play(string name, Vector3 position)
  {
    Effect e = index[name];
    AudioSource src = GetNextAudioSource();

    // Mostly 3D, so the sound seems to come from position.
    src.spatialBlend = 0.75f;
    src.transform.position = position;
    src.pitch += Random.Range(-e.pitchVariation, e.pitchVariation);
    src.clip = e.clips[Random.Range(0, e.clips.Length)];

    src.Play();
  }

  private AudioSource GetNextAudioSource()
  {
    for (int i = 0; i < audioPoolMax; i++)
    {
      if (sourcePool[i].isPlaying == false)
      {
        sourcePool[i].volume = 1f;
        sourcePool[i].spatialBlend = 0f;
        sourcePool[i].pitch = 1f;
        sourcePool[i].loop = false;
        sourcePool[i].spatialBlend = 0f;
        return sourcePool[i];
      }
    }

    // When all 30 sources are busy, slot 0 is stopped and reused.
    Debug.LogWarning("Ran out of available audio sources");
    sourcePool[0].Stop();
    sourcePool[0].volume = 1f;
    sourcePool[0].spatialBlend = 0f;
    sourcePool[0].pitch = 1f;
    sourcePool[0].loop = false;
    return sourcePool[0];
  }
}
