// Stand-in for the Unity engine (UnityEngine): audio types. Nothing is heard; sources keep their state and play time in real time.
using System;

namespace UnityEngine {
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object {
		public float length { get; private set; }
		public AudioClip() { }
		public AudioClip(string name, float length) {
			this.name = name;
			this.length = length;
		}
	}

	public class AudioSource : Behaviour {
		bool mPlaying;
		float mStart, mTime;
		AudioClip mClip;
		public AudioClip clip {
			get { return mClip; }
			set { mClip = value; Stop(); }
		}
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public int priority { get; set; } = 128;
		public float panLevel { get; set; } = 1f;
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool bypassEffects { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int oneShots;

		/// <summary>
		/// Play time follows real time whatever the pitch is. In Unity, pitch changes how fast the
		/// clip plays and so how soon it ends.
		/// </summary>
		float Elapsed() { return Time.realtimeSinceStartup - mStart; }

		public bool isPlaying {
			get {
				if (!mPlaying || clip == null) return false;
				if (!loop && Elapsed() >= clip.length) {
					mPlaying = false;
					mTime = 0f;
					return false;
				}
				return true;
			}
		}
		public float time {
			get {
				if (!isPlaying) return mTime;
				float t = Math.Max(0f, Elapsed());
				return loop && clip.length > 0f ? t % clip.length : t;
			}
			set {
				mTime = value;
				mStart = Time.realtimeSinceStartup - value;
			}
		}

		public void Play() { PlayDelayed(0f); }
		public void Play(ulong delay) { PlayDelayed(delay / 44100f); }
		public void PlayDelayed(float delay) {
			if (isPlaying) mTime = 0f;
			mStart = Time.realtimeSinceStartup + delay - mTime;
			mPlaying = true;
		}
		public void Stop() {
			mPlaying = false;
			mTime = 0f;
		}
		public void Pause() {
			if (!isPlaying) return;
			mTime = time;
			mPlaying = false;
		}
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		/// <summary>
		/// Only counts the call: the clip and volumeScale are ignored.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots++; }
	}

	public sealed class AudioListener : Behaviour {
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}
}
