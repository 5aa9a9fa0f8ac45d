// Stand-in for the Unity engine (UnityEngine): particle systems. Nothing is simulated or drawn; they keep their state.
using System;

namespace UnityEngine {
	/// <summary>
	/// Only state is kept: Play, Stop, Pause and Simulate set flags and time, and particleCount
	/// changes only through SetParticles, Clear and a restarting Simulate, whereas Unity's systems
	/// emit and move particles over time.
	/// </summary>
	public class ParticleSystem : Component {
		public struct Particle {
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float size { get; set; }
			public float rotation { get; set; }
			public float angularVelocity { get; set; }
			public Color32 color { get; set; }
			public float lifetime { get; set; }
			public float startLifetime { get; set; }
		}

		bool mPlaying, mPaused;
		float mTime;
		Particle[] mParticles = new Particle[0];
		int mCount;

		public bool isPlaying { get { return mPlaying; } }
		public bool isPaused { get { return mPaused; } }
		public bool isStopped { get { return !mPlaying && !mPaused; } }
		public float time { get { return mTime; } set { mTime = value; } }
		public int particleCount { get { return mCount; } }

		ParticleSystem[] Systems(bool withChildren) {
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[] { this };
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren) {
			foreach (ParticleSystem p in Systems(withChildren)) {
				p.mPlaying = true;
				p.mPaused = false;
			}
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) {
			foreach (ParticleSystem p in Systems(withChildren)) {
				p.mPlaying = false;
				p.mPaused = false;
			}
		}
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) {
			foreach (ParticleSystem p in Systems(withChildren)) {
				if (!p.mPlaying) continue;
				p.mPlaying = false;
				p.mPaused = true;
			}
		}
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) {
			foreach (ParticleSystem p in Systems(withChildren)) {
				p.mParticles = new Particle[0];
				p.mCount = 0;
			}
		}
		public void Simulate(float t) { Simulate(t, true, true); }
		public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
		public void Simulate(float t, bool withChildren, bool restart) {
			foreach (ParticleSystem p in Systems(withChildren)) {
				if (restart) {
					p.mTime = 0f;
					p.mCount = 0;
				}
				p.mTime += t;
				p.mPlaying = false;
				p.mPaused = true;
			}
		}
		public void SetParticles(Particle[] particles, int size) {
			mCount = Math.Max(0, Math.Min(size, particles.Length));
			mParticles = new Particle[mCount];
			Array.Copy(particles, mParticles, mCount);
		}
		public int GetParticles(Particle[] particles) {
			int n = Math.Min(mCount, particles.Length);
			Array.Copy(mParticles, particles, n);
			return n;
		}
	}

	public class ParticleEmitter : Component {
		public bool enabled { get; set; } = true;
		public bool emit { get; set; } = true;
		public int emitted;
		public int particleCount { get; private set; }
		public void Emit() { Emit(1); }
		public void Emit(int count) {
			emitted += count;
			particleCount += count;
		}
		public void ClearParticles() { particleCount = 0; }
	}
}
