// Stand-in for the Unity engine (UnityEngine): the player loop that the host drives. Not the engine's code.
// The host (the Player, a test) builds scenes between BeginBuild and EndBuild, sets the scene list and the
// scene loader, and calls Step once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {

		static readonly List<GameObject> sObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Component> sPendingAwake = new List<Component>();
		static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
		static int sBuilding;
		static string sPendingLevel;
		static AsyncOperation sPendingOperation;

		/// The scenes in build order, as the build settings hold them.
		public static readonly List<string> scenes = new List<string>();
		/// Builds the named scene's objects; called on LoadLevel once the old scene is gone.
		public static Action<string> sceneLoader;
		/// Script execution order: lower runs its Awake first (default 0).
		public static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
		/// Every exception that the game's code threw into the engine.
		public static readonly List<Exception> exceptions = new List<Exception>();
		public static bool quitRequested;

		/// Clears every object, the time, input, prefs and pending work: a fresh start for the host.
		public static void Reset() {
			foreach (GameObject go in sObjects.ToArray()) {
				go.mKeepOnLoad = false;
			}
			DestroyScene(true);
			sObjects.Clear();
			sBehaviours.Clear();
			sDestroyQueue.Clear();
			sPendingAwake.Clear();
			sBuilding = 0;
			sPendingLevel = null;
			sPendingOperation = null;
			exceptions.Clear();
			quitRequested = false;
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reset();
			Physics.Reset();
			Resources.Clear();
			Application.Reset();
			Screen.SetResolution(1280, 720, false);
		}

		internal static IEnumerable<GameObject> SceneObjects() {
			return sObjects.ToArray();
		}

		internal static void Register(GameObject go) {
			sObjects.Add(go);
		}

		internal static void Unregister(GameObject go) {
			sObjects.Remove(go);
		}

		internal static void MarkAsset(GameObject go) {
			go.mAsset = true;
		}

		/// Objects made until the matching EndBuild wait for their Awake, as a scene's objects do while it loads.
		public static void BeginBuild() {
			sBuilding++;
		}

		public static void EndBuild() {
			if (--sBuilding > 0) {
				return;
			}
			List<Component> pending = new List<Component>(sPendingAwake);
			sPendingAwake.Clear();
			List<Component> ordered = new List<Component>(pending);
			ordered.Sort((a, b) => {
				int c = Order(a).CompareTo(Order(b));
				return c != 0 ? c : pending.IndexOf(a).CompareTo(pending.IndexOf(b));
			});
			foreach (Component c in ordered) {
				if (!c.mDestroyed && c.gameObject.activeInHierarchy) {
					Wake(c);
				}
			}
		}

		static int Order(Component c) {
			int order;
			return executionOrder.TryGetValue(c.GetType(), out order) ? order : 0;
		}

		internal static void ComponentAdded(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				sBehaviours.Add(mb);
			}
			if (sBuilding > 0) {
				sPendingAwake.Add(c);
			} else if (c.gameObject.activeInHierarchy) {
				Wake(c);
			}
		}

		/// Awake (once) then OnEnable, for a component whose object has become active.
		static void Wake(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.mDestroyed) {
				return;
			}
			if (!mb.mAwoken) {
				mb.mAwoken = true;
				SendMessageTo(mb, "Awake", null, false);
			}
			if (mb.mEnabled && !mb.mDestroyed && mb.gameObject.activeInHierarchy) {
				SendMessageTo(mb, "OnEnable", null, false);
			}
		}

		internal static void AwakeTree(GameObject root) {
			foreach (Component c in root.GetComponentsInChildren(typeof(MonoBehaviour), true)) {
				sBehaviours.Add((MonoBehaviour)c);
			}
			if (sBuilding > 0) {
				sPendingAwake.AddRange(root.GetComponentsInChildren(typeof(Component), true));
				return;
			}
			foreach (Component c in root.GetComponentsInChildren(typeof(MonoBehaviour), false)) {
				Wake(c);
			}
		}

		internal static void ActivationChanged(GameObject go, bool active) {
			if (sBuilding > 0 && active) {
				return;
			}
			foreach (Component c in go.GetComponentsInChildren(typeof(MonoBehaviour), true)) {
				MonoBehaviour mb = (MonoBehaviour)c;
				if (active) {
					if (mb.gameObject.activeInHierarchy) {
						Wake(mb);
					}
				} else if (mb.mAwoken && mb.mEnabled && !mb.mDestroyed) {
					if (!IsActiveIgnoring(mb.gameObject, go)) {
						continue;
					}
					mb.StopAllCoroutines();
					SendMessageTo(mb, "OnDisable", null, false);
				}
			}
		}

		/// Was this object active before `changed` went inactive?
		static bool IsActiveIgnoring(GameObject go, GameObject changed) {
			for (Transform t = go.transform; t != null; t = t.parent) {
				if (t.gameObject != changed && !t.gameObject.mActiveSelf) {
					return false;
				}
			}
			return true;
		}

		internal static void EnabledChanged(Behaviour b) {
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.mAwoken || !mb.gameObject.activeInHierarchy) {
				return;
			}
			SendMessageTo(mb, mb.mEnabled ? "OnEnable" : "OnDisable", null, false);
		}

		internal static void ComponentDestroyed(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				if (mb.mAwoken && mb.mEnabled && mb.gameObject.activeInHierarchy) {
					SendMessageTo(mb, "OnDisable", null, false);
				}
				mb.StopAllCoroutines();
				if (mb.mAwoken) {
					SendMessageTo(mb, "OnDestroy", null, false);
				}
				sBehaviours.Remove(mb);
			}
			c.mDestroyed = true;
		}

		internal static void QueueDestroy(Object obj, float time) {
			sDestroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
		}

		static MethodInfo FindMethod(Type type, string name, bool withArgument) {
			string key = type.FullName + ":" + name + ":" + withArgument;
			MethodInfo found;
			if (sMethods.TryGetValue(key, out found)) {
				return found;
			}
			for (Type t = type; t != null && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length == (withArgument ? 1 : 0) && !m.IsGenericMethodDefinition) {
						found = m;
						break;
					}
				}
			}
			sMethods[key] = found;
			return found;
		}

		/// Calls the named method as the engine does with its messages; a returned IEnumerator runs as a coroutine.
		internal static bool SendMessageTo(object target, string name, object value, bool allowArgument) {
			MethodInfo m = null;
			if (allowArgument) {
				m = FindMethod(target.GetType(), name, true);
				if (m != null && value != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(value)) {
					m = null;
				}
			}
			object[] args = m != null ? new object[] { value } : null;
			if (m == null) {
				m = FindMethod(target.GetType(), name, false);
			}
			if (m == null) {
				return false;
			}
			try {
				object result = m.Invoke(target, args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && target is MonoBehaviour) {
					((MonoBehaviour)target).StartRoutine(routine, name);
				}
			} catch (TargetInvocationException e) {
				LogException(e.InnerException);
			}
			return true;
		}

		internal static object Call(object target, string name, object value) {
			MethodInfo m = FindMethod(target.GetType(), name, value != null) ?? FindMethod(target.GetType(), name, false);
			if (m == null) {
				return null;
			}
			return m.Invoke(target, m.GetParameters().Length == 1 ? new object[] { value } : null);
		}

		internal static void LogException(Exception e) {
			exceptions.Add(e);
			Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		static MonoBehaviour[] Live() {
			return sBehaviours.ToArray();
		}

		static bool Runs(MonoBehaviour mb) {
			return !mb.mDestroyed && mb.mAwoken && mb.mEnabled && mb.gameObject.activeInHierarchy;
		}

		static void Broadcast(string message) {
			foreach (MonoBehaviour mb in Live()) {
				if (Runs(mb) && mb.mStarted) {
					SendMessageTo(mb, message, null, false);
				}
			}
		}

		/// One frame of the player loop.
		public static void Step() {
			Time.Advance();
			Input.BeginFrame();
			foreach (MonoBehaviour mb in Live()) {
				if (Runs(mb) && !mb.mStarted) {
					mb.mStarted = true;
					SendMessageTo(mb, "Start", null, false);
					// A script converted from UnityScript holds its body in Main, which starts with Start.
					SendMessageTo(mb, "Main", null, false);
				}
			}
			while (Time.BeginFixedStep()) {
				Broadcast("FixedUpdate");
				Physics.UpdateContacts();
				Time.EndFixedStep();
			}
			Broadcast("Update");
			ResumeCoroutines(false);
			Broadcast("LateUpdate");
			GUILayout.NewFrame();
			Broadcast("OnGUI");
			ResumeCoroutines(true);
			EndFrame();
		}

		static void ResumeCoroutines(bool endOfFrame) {
			foreach (MonoBehaviour mb in Live()) {
				foreach (Coroutine c in mb.mRoutines.ToArray()) {
					if (!mb.mDestroyed && c.Ready(endOfFrame)) {
						c.Step();
					}
				}
			}
		}

		static void EndFrame() {
			KeyValuePair<Object, float>[] due = sDestroyQueue.FindAll(p => p.Value <= Time.time).ToArray();
			sDestroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due) {
				if (p.Key) {
					p.Key.DestroyNow();
				}
			}
			if (sPendingLevel != null) {
				string level = sPendingLevel;
				AsyncOperation op = sPendingOperation;
				sPendingLevel = null;
				sPendingOperation = null;
				LoadNow(level);
				if (op != null) {
					op.mDone = true;
				}
			}
		}

		internal static AsyncOperation RequestLevel(string name) {
			sPendingLevel = name;
			sPendingOperation = new AsyncOperation();
			return sPendingOperation;
		}

		static void DestroyScene(bool all) {
			foreach (GameObject go in sObjects.ToArray()) {
				if (!go.mDestroyed && go.transform.parent == null && !go.mAsset && (all || !go.mKeepOnLoad)) {
					go.DestroyNow();
				}
			}
		}

		/// Replaces the scene at once: the objects not kept are destroyed and the loader builds the new one.
		public static void LoadNow(string name) {
			DestroyScene(false);
			sDestroyQueue.RemoveAll(p => !p.Key);
			Application.SetLoaded(name);
			if (sceneLoader != null) {
				sceneLoader(name);
			}
		}
	}
}
