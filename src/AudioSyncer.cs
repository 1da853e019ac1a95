using UnityEngine;

/// <summary>
/// Follows AudioSpectrum.spectrumValue and calls OnBeat when it crosses bias, at most once per
/// timeStep; subclasses react in OnBeat and OnUpdate.
/// </summary>
public class AudioSyncer : MonoBehaviour
{
	public float bias;
	public float timeStep;
	public float timeToBeat;
	public float restSmoothTime;

	float m_previousAudioValue;
	float m_audioValue;
	float m_timer;

	protected bool m_isBeat;

	void Update()
	{
		OnUpdate();
	}

	public virtual void OnUpdate()
	{
		m_previousAudioValue = m_audioValue;
		m_audioValue = AudioSpectrum.spectrumValue;

		// A crossing either way counts as a beat once the time step has passed.
		bool crossed = (m_previousAudioValue > bias) != (m_audioValue > bias);
		if (crossed && m_timer > timeStep)
		{
			OnBeat();
		}

		m_timer += Time.deltaTime;
	}

	public virtual void OnBeat()
	{
		m_timer = 0;
		m_isBeat = true;
	}
}
