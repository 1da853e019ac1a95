// Stand-in for the engine's particle system: particles are simulated (emission, bursts, lifetime, motion) and drawn nowhere.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemTriggerEventType { Inside, Enter }

    public struct ParticleCollisionEvent { }

    public class ParticleSystem : Behaviour
    {
        /// <summary>
        /// Holds only a constant, unlike Unity's MinMaxCurve, which can also hold curves and random
        /// ranges.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct Burst
        {
            public float time, repeatInterval;
            public MinMaxCurve count;
            public int cycleCount;
            public Burst(float _time, MinMaxCurve _count) : this(_time, _count, 1, 0.01f) { }
            public Burst(float _time, MinMaxCurve _count, int _cycleCount, float _repeatInterval)
            {
                time = _time; count = _count; cycleCount = _cycleCount; repeatInterval = _repeatInterval;
            }
        }

        public struct Particle
        {
            public Vector3 position, velocity;
            public float startSize, startLifetime, remainingLifetime;
        }

        public struct EmitParams
        {
            float size, life;
            internal bool hasSize, hasLife;
            public float startSize { get => size; set { size = value; hasSize = true; } }
            public float startLifetime { get => life; set { life = value; hasLife = true; } }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionOn; set => ps.emissionOn = value; }
            public void SetBurst(int index, Burst burst)
            {
                while (ps.bursts.Count <= index) ps.bursts.Add(new Burst(0f, 0f));
                ps.bursts[index] = burst;
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            /// <summary>
            /// Only stored: emission never reads it, while in Unity the shape texture affects the
            /// particles it emits.
            /// </summary>
            public Texture2D texture { get => ps.shapeTexture; set => ps.shapeTexture = value; }
        }

        const float duration = 5f;
        int maxParticles = 1000;
        MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, rate = 10f;
        bool emissionOn = true;
        Texture2D shapeTexture;
        readonly List<Burst> bursts = new List<Burst>();
        readonly List<Particle> live = new List<Particle>();
        readonly List<int> triggered = new List<int>();
        float cycleTime, rateCarry;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public void Emit(int count) => Emit(new EmitParams(), count);

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && live.Count < maxParticles; i++)
            {
                // Each particle flies off in a random direction whatever the shape settings;
                // Unity's default shape emits within a cone.
                var d = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                if (d.magnitude > 0f) d = d / d.magnitude;
                float life = emitParams.hasLife ? emitParams.startLifetime : startLifetime.constant;
                live.Add(new Particle
                {
                    position = transform.position, velocity = d * startSpeed.constant,
                    startSize = emitParams.hasSize ? emitParams.startSize : startSize.constant,
                    startLifetime = life, remainingLifetime = life,
                });
            }
        }

        // Inside the trigger are the live particles while emission is on.
        public int GetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
            particles.Clear(); triggered.Clear();
            // Enter gives the same particles as Inside here, while Unity gives only those that
            // entered a trigger this frame.
            if (emissionOn && (type == ParticleSystemTriggerEventType.Inside || type == ParticleSystemTriggerEventType.Enter))
                for (int i = 0; i < live.Count; i++)
                    if (live[i].remainingLifetime > 0f) { triggered.Add(i); particles.Add(live[i]); }
            return particles.Count;
        }

        public void SetTriggerParticles(ParticleSystemTriggerEventType type, List<Particle> particles)
        {
            for (int i = 0; i < particles.Count && i < triggered.Count; i++) live[triggered[i]] = particles[i];
        }

        void Update()
        {
            float dt = Time.deltaTime;
            triggered.Clear();
            for (int i = live.Count - 1; i >= 0; i--)
            {
                var p = live[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { live.RemoveAt(i); continue; }
                p.position += p.velocity * dt;
                live[i] = p;
            }
            float t0 = cycleTime, t1 = cycleTime + dt;
            if (emissionOn)
            {
                rateCarry += rate.constant * dt;
                int n = (int)rateCarry;
                rateCarry -= n;
                Emit(n);
                FireBursts(t0, System.Math.Min(t1, duration));
                if (t1 >= duration) FireBursts(0f, t1 - duration);
            }
            cycleTime = t1 >= duration ? t1 - duration : t1;
            // Sent every frame while particles live and emission is on, unlike Unity, which sends
            // it only when the trigger module is on and some particle meets its conditions.
            if (emissionOn && live.Count > 0) gameObject.SendMessage("OnParticleTrigger", SendMessageOptions.DontRequireReceiver);
        }

        void FireBursts(float from, float to)
        {
            foreach (var b in bursts)
            {
                if (b.count.constant < 1f) continue;
                float step = System.Math.Max(b.repeatInterval, 0.0001f);
                long cycles = b.cycleCount > 0 ? b.cycleCount : long.MaxValue;
                for (long k = System.Math.Max(0L, (long)System.Math.Ceiling((from - b.time) / step)); k < cycles; k++)
                {
                    float at = b.time + k * step;
                    if (at >= to || at >= duration) break;
                    if (at >= from) Emit((int)b.count.constant);
                }
            }
        }
    }
}
