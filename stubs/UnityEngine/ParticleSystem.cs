// Stand-in for the Unity engine: ParticleSystem (Shuriken) with real particles that are emitted, move and age, but are never drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Holds only position, velocity and remaining lifetime, and the lifetime is internal;
        /// Unity's Particle also has size, colour, rotation and more, and its remainingLifetime is
        /// public. A Particle built outside this assembly therefore keeps lifetime 0, and
        /// SetParticles drops it.
        /// </summary>
        public struct Particle
        {
            private Vector3 mPosition;
            private Vector3 mVelocity;
            private float mLifetime;

            public Vector3 position { get { return mPosition; } set { mPosition = value; } }
            public Vector3 velocity { get { return mVelocity; } set { mVelocity = value; } }
            internal float lifetime { get { return mLifetime; } set { mLifetime = value; } }
        }

        private bool mPlayOnAwake = true;
        private bool mPlaying;
        private bool mPaused;
        private bool mEmitting;
        private float mTime;
        private float mEmitAccumulator;
        private float mDuration = 5.0f;
        private bool mLoop = true;
        private bool mEnableEmission = true;
        private float mEmissionRate = 10.0f;
        private float mStartSize = 1.0f;
        private float mStartSpeed = 5.0f;
        private float mStartLifetime = 5.0f;
        private int mMaxParticles = 1000;
        private ParticleSystemSimulationSpace mSimulationSpace = ParticleSystemSimulationSpace.Local;
        private List<Particle> mParticles = new List<Particle>();

        public bool loop { get { return mLoop; } set { mLoop = value; } }
        public bool enableEmission { get { return mEnableEmission; } set { mEnableEmission = value; } }
        public float emissionRate { get { return mEmissionRate; } set { mEmissionRate = value; } }
        /// <summary>
        /// Stored but never applied, since particles here have no size; Unity gives each new
        /// particle this size.
        /// </summary>
        public float startSize { get { return mStartSize; } set { mStartSize = value; } }
        public int maxParticles { get { return mMaxParticles; } set { mMaxParticles = Mathf.Max(0, value); } }
        public ParticleSystemSimulationSpace simulationSpace { get { return mSimulationSpace; } set { mSimulationSpace = value; } }
        public bool isPlaying { get { return mPlaying && !mPaused; } }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.PlaySelf();
            }
        }

        public void Stop()
        {
            Stop(true);
        }

        // Stopping ends emission; the particles already out live on until their lifetime runs out.
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.mPlaying = false;
                system.mPaused = false;
                system.mEmitting = false;
                system.mTime = 0.0f;
            }
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.mPlaying)
                {
                    system.mPaused = true;
                }
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.mParticles.Clear();
            }
        }

        public void Simulate(float t)
        {
            Simulate(t, true, true);
        }

        public void Simulate(float t, bool withChildren)
        {
            Simulate(t, withChildren, true);
        }

        // Advances the system by t seconds at once and leaves it paused, as Unity does; restart starts it over first.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (restart)
                {
                    system.mParticles.Clear();
                    system.mTime = 0.0f;
                    system.mEmitAccumulator = 0.0f;
                    system.mEmitting = true;
                }
                else if (!system.mPlaying)
                {
                    system.mEmitting = true;
                }
                system.mPlaying = true;
                system.Advance(t);
                system.mPaused = true;
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                EmitOne();
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int count = Mathf.Min(particles.Length, mParticles.Count);
            for (int i = 0; i < count; ++i)
            {
                particles[i] = mParticles[i];
            }
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            mParticles.Clear();
            int count = Mathf.Min(Mathf.Min(size, particles.Length), mMaxParticles);
            for (int i = 0; i < count; ++i)
            {
                if (particles[i].lifetime > 0.0f)
                {
                    mParticles.Add(particles[i]);
                }
            }
        }

        internal override void EngineAwake()
        {
            if (mPlayOnAwake)
            {
                PlaySelf();
            }
        }

        internal override void EngineUpdate(float deltaTime)
        {
            if (mPaused)
            {
                return;
            }
            if (mPlaying || mParticles.Count > 0)
            {
                Advance(deltaTime);
            }
        }

        private void PlaySelf()
        {
            if (mPaused)
            {
                mPaused = false;
                return;
            }
            if (!mPlaying)
            {
                mTime = 0.0f;
                mEmitAccumulator = 0.0f;
            }
            mPlaying = true;
            mEmitting = true;
        }

        private void Advance(float deltaTime)
        {
            float dt = deltaTime;
            for (int i = mParticles.Count - 1; i >= 0; --i)
            {
                Particle p = mParticles[i];
                p.lifetime = p.lifetime - dt;
                p.position = p.position + p.velocity * dt;
                if (p.lifetime <= 0.0f)
                {
                    mParticles.RemoveAt(i);
                }
                else
                {
                    mParticles[i] = p;
                }
            }
            if (!mPlaying)
            {
                return;
            }
            mTime += dt;
            if (mEmitting && mEnableEmission)
            {
                mEmitAccumulator += mEmissionRate * dt;
                while (mEmitAccumulator >= 1.0f)
                {
                    mEmitAccumulator -= 1.0f;
                    EmitOne();
                }
            }
            if (mTime >= mDuration)
            {
                if (mLoop)
                {
                    mTime -= mDuration;
                }
                else
                {
                    mEmitting = false;
                    if (mParticles.Count == 0)
                    {
                        mPlaying = false;
                        mTime = 0.0f;
                    }
                }
            }
        }

        // A new particle starts at the emitter and moves along the emitter's forward axis.
        private void EmitOne()
        {
            if (mParticles.Count >= mMaxParticles)
            {
                return;
            }
            Particle p = new Particle();
            // Unity spreads new particles over the emitter's shape, a cone by default. Here no
            // particle gets any spread in start position or direction.
            if (mSimulationSpace == ParticleSystemSimulationSpace.World)
            {
                p.position = transform.position;
                p.velocity = transform.forward * mStartSpeed;
            }
            else
            {
                p.position = Vector3.zero;
                p.velocity = Vector3.forward * mStartSpeed;
            }
            p.lifetime = mStartLifetime;
            mParticles.Add(p);
        }

        private List<ParticleSystem> Systems(bool withChildren)
        {
            List<ParticleSystem> systems = new List<ParticleSystem>();
            if (withChildren)
            {
                systems.AddRange(GetComponentsInChildren<ParticleSystem>(true));
                if (!systems.Contains(this))
                {
                    systems.Insert(0, this);
                }
            }
            else
            {
                systems.Add(this);
            }
            return systems;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
