// Stand-in for the Unity engine (UnityEngine): components, behaviours and coroutines. Not the engine's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	public class Component : Object {

		internal GameObject mGameObject;

		public GameObject gameObject {
			get { return mGameObject; }
		}

		public Transform transform {
			get { return mGameObject.transform; }
		}

		public override string name {
			get { return mGameObject.name; }
			set { mGameObject.name = value; }
		}

		public string tag {
			get { return mGameObject.tag; }
			set { mGameObject.tag = value; }
		}

		public Animation animation {
			get { return GetComponent<Animation>(); }
		}

		public AudioSource audio {
			get { return GetComponent<AudioSource>(); }
		}

		public Collider collider {
			get { return GetComponent<Collider>(); }
		}

		public Renderer renderer {
			get { return GetComponent<Renderer>(); }
		}

		public ParticleEmitter particleEmitter {
			get { return GetComponent<ParticleEmitter>(); }
		}

		public ParticleSystem particleSystem {
			get { return GetComponent<ParticleSystem>(); }
		}

		public Camera camera {
			get { return GetComponent<Camera>(); }
		}

		public T GetComponent<T>() where T : Component {
			return mGameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type) {
			return mGameObject.GetComponent(type);
		}

		public Component GetComponent(string type) {
			return mGameObject.GetComponent(type);
		}

		public Component[] GetComponents(Type type) {
			return mGameObject.GetComponents(type);
		}

		public T[] GetComponents<T>() where T : Component {
			return mGameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>() where T : Component {
			return mGameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : Component {
			return mGameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component {
			return mGameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type t) {
			return mGameObject.GetComponentsInChildren(t);
		}

		public Component[] GetComponentsInChildren(Type t, bool includeInactive) {
			return mGameObject.GetComponentsInChildren(t, includeInactive);
		}

		public void SendMessage(string methodName) {
			mGameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value) {
			mGameObject.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, SendMessageOptions options) {
			mGameObject.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			mGameObject.SendMessage(methodName, value, options);
		}

		internal override void DestroyNow() {
			if (mDestroyed) {
				return;
			}
			if (this is Transform) {
				Debug.LogError("Can't destroy Transform component of '" + name + "'.");
				return;
			}
			Engine.ComponentDestroyed(this);
			mGameObject.mComponents.Remove(this);
		}
	}

	public class Behaviour : Component {

		internal bool mEnabled = true;

		public bool enabled {
			get { return mEnabled; }
			set {
				if (value == mEnabled) {
					return;
				}
				mEnabled = value;
				Engine.EnabledChanged(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour {

		internal bool mAwoken;
		internal bool mStarted;
		internal readonly List<Coroutine> mRoutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) {
			return StartRoutine(routine, null);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine) {
			return StartRoutine(routine, null);
		}

		public Coroutine StartCoroutine(string methodName) {
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value) {
			object result = Engine.Call(this, methodName, value);
			IEnumerator routine = result as IEnumerator;
			if (routine == null) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartRoutine(routine, methodName);
		}

		internal Coroutine StartRoutine(IEnumerator routine, string methodName) {
			if (routine == null) {
				throw new NullReferenceException("routine is null");
			}
			if (!gameObject.activeInHierarchy) {
				Debug.LogWarning("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return new Coroutine(this, routine, methodName) { done = true };
			}
			Coroutine c = new Coroutine(this, routine, methodName);
			mRoutines.Add(c);
			c.Step();
			return c;
		}

		public void StopCoroutine(string methodName) {
			foreach (Coroutine c in mRoutines.ToArray()) {
				if (c.methodName == methodName) {
					c.Stop();
				}
			}
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (Coroutine c in mRoutines.ToArray()) {
				if (c.routine == routine) {
					c.Stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null) {
				routine.Stop();
			}
		}

		public void StopAllCoroutines() {
			foreach (Coroutine c in mRoutines.ToArray()) {
				c.Stop();
			}
		}

		public static void print(object message) {
			Debug.Log(message);
		}
	}

	public class YieldInstruction {
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {
	}

	public sealed class WaitForFixedUpdate : YieldInstruction {
	}

	public class AsyncOperation : YieldInstruction {
		internal bool mDone;

		public bool isDone {
			get { return mDone; }
		}

		/// <summary>
		/// Stays at 0.9 until done, then jumps to 1. In Unity, progress rises gradually from 0
		/// while the load runs.
		/// </summary>
		public float progress {
			get { return mDone ? 1f : 0.9f; }
		}

		public bool allowSceneActivation = true;
	}

	/// A running coroutine: resumed by the frame loop when what it waits for has come.
	public sealed class Coroutine : YieldInstruction {

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal bool done;
		Coroutine mWaiter;
		object mWait;
		float mResumeTime;
		int mResumeFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
		}

		internal void Stop() {
			done = true;
			owner.mRoutines.Remove(this);
		}

		void Finish() {
			Stop();
			if (mWaiter != null && !mWaiter.done) {
				mWaiter.Step();
			}
		}

		/// True when the coroutine may go on in this phase of the frame.
		internal bool Ready(bool endOfFrame) {
			if (done) {
				return false;
			}
			if (mWait is WaitForEndOfFrame) {
				return endOfFrame;
			}
			if (endOfFrame || Time.frameCount < mResumeFrame) {
				return false;
			}
			if (mWait is WaitForSeconds) {
				return Time.time >= mResumeTime;
			}
			if (mWait is Coroutine) {
				return ((Coroutine)mWait).done;
			}
			if (mWait is AsyncOperation) {
				return ((AsyncOperation)mWait).isDone;
			}
			// WaitForFixedUpdate, null and any other yielded value all resume on the next frame
			// here. Unity resumes WaitForFixedUpdate only after the next physics step.
			return true;
		}

		internal void Step() {
			bool more;
			try {
				more = routine.MoveNext();
			} catch (Exception e) {
				Engine.LogException(e);
				more = false;
			}
			if (!more) {
				Finish();
				return;
			}
			mWait = routine.Current;
			if (mWait is Coroutine) {
				((Coroutine)mWait).mWaiter = this;
			}
			mResumeFrame = Time.frameCount + 1;
			if (mWait is WaitForSeconds) {
				mResumeTime = Time.time + ((WaitForSeconds)mWait).seconds;
			} else if (mWait is Coroutine) {
				mResumeFrame = Time.frameCount;
			} else if (mWait is WaitForEndOfFrame) {
				mResumeFrame = Time.frameCount;
			}
		}
	}
}
