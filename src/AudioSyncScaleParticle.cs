/*
 * Drives a particle system from the AudioSyncer beat callbacks, with emitParams as the state
 * shared between beat and rest. On a beat, a coroutine eases the start size toward beatScale over
 * timeToBeat seconds, with the short upbeat lifetime and a burst on slot 0, and then clears
 * m_isBeat. While m_isBeat is false, OnUpdate drifts the size toward restScale, emits
 * particleEmitSize particles each frame with the long downbeat lifetime, and resets burst 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioSyncScaleParticle : AudioSyncer
{
	
	public float beatScale;
	public float restScale;

	public float particleBurstSize = 800;
	public float particleSetLifetimeUpbeat = 0.1f;
	public float particleSetLifetimeDownbeat = 3f;
	public int particleEmitSize = 800;
	public ParticleSystem particles;
	ParticleSystem.EmitParams emitParams;
	ParticleSystem.EmissionModule particlesEmission;
	ParticleSystem.Burst origBurst;

    public void Start()
    {
		particles = GetComponent<ParticleSystem>();
		origBurst = new ParticleSystem.Burst(0f, 0f, 0, 0f);
	}

    private IEnumerator MoveToSize(float _target)
    {
		
		float _curr = emitParams.startSize;
		float _initial = _curr;
        float _timer = 0;

		// Once _timer reaches timeToBeat the size is set to _target itself, since a float lerp
		// at full fraction can round off it, and the loop ends.
		while (_curr != _target)
		{
			_curr = _timer >= timeToBeat ? _target : Mathf.Lerp(_initial, _target, _timer / timeToBeat);
			_timer += Time.deltaTime;
			emitParams.startSize = _curr;
			emitParams.startLifetime = particleSetLifetimeUpbeat;
			ParticleSystem.EmissionModule _emission = particles.emission;
			_emission.enabled = true;
			_emission.SetBurst(0, new ParticleSystem.Burst(0f, particleBurstSize));
			yield return null;
		}
		m_isBeat = false;
	}

    public override void OnUpdate()
    {
		base.OnUpdate();

		if (m_isBeat) return;
		// Lerp takes restSmoothTime * deltaTime as its fraction. For example, a restSmoothTime of
		// 5 at 0.02 s frames gives 0.1, so a size of 2 heading to rest 1 becomes 1.9.
		emitParams.startSize = Mathf.Lerp (emitParams.startSize, restScale, restSmoothTime * Time.deltaTime);
		emitParams.startLifetime = particleSetLifetimeDownbeat;
		particles.Emit (emitParams, particleEmitSize);
		particles.emission.SetBurst(0, origBurst);
	}

    public override void OnBeat()
    {
		base.OnBeat();
		// Stopping the running ease first makes a new beat restart it from the current size
		// instead of running two eases at once.
		StopCoroutine("MoveToSize");
		StartCoroutine("MoveToSize", beatScale);
	}
}
