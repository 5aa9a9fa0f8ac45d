// Stand-in for the Unity engine (UnityEngine): legacy animation. Nothing is animated; states keep their time, weight and playing flag.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public enum AnimationBlendMode { Blend = 0, Additive = 1 }

	public class TrackedReference {
		public static bool operator ==(TrackedReference x, TrackedReference y) { return ReferenceEquals(x, y); }
		public static bool operator !=(TrackedReference x, TrackedReference y) { return !ReferenceEquals(x, y); }
		public static implicit operator bool(TrackedReference r) { return !ReferenceEquals(r, null); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
	}

	public sealed class AnimationClip : Object {
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		public float frameRate { get; set; } = 60f;
	}

	public sealed class AnimationState : TrackedReference {
		internal readonly Animation owner;
		internal bool mEnabled;
		internal float mStart, mTimeAtStart, pending = -1f;
		float mSpeed = 1f;
		readonly List<Transform> mixing = new List<Transform>();

		internal AnimationState(Animation owner, string name) {
			this.owner = owner;
			this.name = name;
		}

		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		public float weight { get; set; }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get; internal set; }

		internal float Raw { get { return mEnabled ? (Time.time - mStart) * mSpeed + mTimeAtStart : mTimeAtStart; } }
		internal bool Loops {
			get {
				WrapMode w = wrapMode == WrapMode.Default ? owner.wrapMode : wrapMode;
				return w == WrapMode.Loop || w == WrapMode.PingPong || w == WrapMode.ClampForever;
			}
		}
		internal float Remaining {
			get {
				if (!mEnabled || Loops || mSpeed == 0f) return 0f;
				return Math.Max(0f, (mSpeed > 0f ? length - Raw : Raw) / Math.Abs(mSpeed));
			}
		}
		internal void Check() {
			if (!mEnabled || Loops || Time.time <= mStart) return;
			float t = Raw;
			if (mSpeed >= 0f ? t >= length : t <= 0f) {
				mEnabled = false;
				mTimeAtStart = 0f;
			}
		}
		internal void Begin() {
			pending = -1f;
			if (mEnabled) return;
			mEnabled = true;
			mStart = Time.time;
		}
		internal void Halt() {
			mEnabled = false;
			mTimeAtStart = 0f;
			pending = -1f;
		}

		public bool enabled {
			get { owner.Refresh(); return mEnabled; }
			set {
				owner.Refresh();
				if (value) Begin();
				else if (mEnabled) {
					mTimeAtStart = Raw;
					mEnabled = false;
				}
			}
		}
		public float time {
			get { owner.Refresh(); return Raw; }
			set {
				owner.Refresh();
				mTimeAtStart = value;
				mStart = Time.time;
			}
		}
		public float speed {
			get { return mSpeed; }
			set {
				owner.Refresh();
				mTimeAtStart = Raw;
				mStart = Time.time;
				mSpeed = value;
			}
		}
		public float normalizedTime {
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
		public float normalizedSpeed {
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}
		public void AddMixingTransform(Transform mix) { AddMixingTransform(mix, true); }
		/// <summary>
		/// recursive is ignored, and the list is only ever added to in this stub, so mixing has no
		/// effect. In Unity it limits the state to the given transforms.
		/// </summary>
		public void AddMixingTransform(Transform mix, bool recursive) { mixing.Add(mix); }
	}

	public sealed class Animation : Behaviour, IEnumerable {
		[NonSerialized] readonly List<AnimationState> states = new List<AnimationState>();
		readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }

		internal void Refresh() {
			float now = Time.time;
			foreach (AnimationState s in states) {
				if (s.pending < 0f || now < s.pending) continue;
				foreach (AnimationState o in states)
					if (o != s && o.layer == s.layer && o.pending < 0f) o.Halt();
				s.mEnabled = true;
				s.mStart = s.pending;
				s.mTimeAtStart = s.speed >= 0f ? 0f : s.length;
				s.pending = -1f;
			}
			foreach (AnimationState s in states) s.Check();
		}

		AnimationState Get(string name) {
			foreach (AnimationState s in states)
				if (s.name == name) return s;
			AnimationState n = new AnimationState(this, name);
			AnimationClip c;
			if (clips.TryGetValue(name, out c)) {
				n.clip = c;
				n.length = c.length;
				n.wrapMode = c.wrapMode;
			}
			states.Add(n);
			return n;
		}

		/// <summary>
		/// A name with no clip still gives a state here: Get makes a new one and keeps it in the
		/// list. Unity's indexer gives null for a name it does not know.
		/// </summary>
		public AnimationState this[string name] { get { Refresh(); return Get(name); } }

		public IEnumerator GetEnumerator() {
			foreach (string name in new List<string>(clips.Keys)) Get(name);
			Refresh();
			return states.ToArray().GetEnumerator();
		}

		public void AddClip(AnimationClip clip, string newName) {
			clips[newName] = clip;
			AnimationState s = Get(newName);
			s.clip = clip;
			s.length = clip.length;
			s.wrapMode = clip.wrapMode;
		}
		public AnimationClip GetClip(string name) {
			AnimationClip c;
			return clips.TryGetValue(name, out c) ? c : null;
		}

		public bool isPlaying {
			get {
				Refresh();
				foreach (AnimationState s in states)
					if (s.mEnabled) return true;
				return false;
			}
		}
		public bool IsPlaying(string name) {
			Refresh();
			foreach (AnimationState s in states)
				if (s.name == name) return s.mEnabled;
			return false;
		}

		public bool Play() {
			if (clip == null) return false;
			if (!clips.ContainsKey(clip.name)) AddClip(clip, clip.name);
			return Play(clip.name);
		}
		public bool Play(string animation) {
			Refresh();
			AnimationState s = Get(animation);
			foreach (AnimationState o in states)
				if (o != s && o.layer == s.layer) o.Halt();
			s.Begin();
			// Always true, even for a name with no clip. Unity's Play returns false when the
			// animation can't be played.
			return true;
		}
		/// <summary>
		/// Both overloads switch at once, as Play does, and fadeLength is ignored. Unity fades the
		/// weights over the fade time.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
		public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
		/// <summary>
		/// The weight jumps to targetWeight at once and fadeLength is ignored. Unity fades the
		/// weight toward it over fadeLength.
		/// </summary>
		public void Blend(string animation, float targetWeight, float fadeLength) {
			Refresh();
			AnimationState s = Get(animation);
			s.weight = targetWeight;
			s.Begin();
		}
		public AnimationState PlayQueued(string animation) {
			Refresh();
			AnimationState s = Get(animation);
			float wait = 0f;
			bool any = false;
			foreach (AnimationState o in states) {
				if (o.pending >= 0f && o != s) {
					any = true;
					float run = o.Loops || o.speed == 0f ? 0f : o.length / Math.Abs(o.speed);
					wait = Math.Max(wait, o.pending - Time.time + run);
				} else if (o.mEnabled) {
					any = true;
					wait = Math.Max(wait, o.Remaining);
				}
			}
			if (!any) Play(animation);
			else s.pending = Time.time + wait;
			return s;
		}
		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }

		public void Stop() {
			foreach (AnimationState s in states) s.Halt();
		}
		public void Stop(string name) {
			foreach (AnimationState s in states)
				if (s.name == name) s.Halt();
		}
		public void Rewind() {
			foreach (AnimationState s in states) s.time = 0f;
		}
		public void Rewind(string name) {
			foreach (AnimationState s in states)
				if (s.name == name) s.time = 0f;
		}
		/// <summary>
		/// Does nothing. Unity applies the current animation states to the transforms at once.
		/// </summary>
		public void Sample() { }
	}
}
